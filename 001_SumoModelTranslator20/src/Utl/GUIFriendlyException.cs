/*
 * An exception that carries a display message key and an error source, and reads its Data entries
 * keyed by ExDataKey as strings.
 */
using System;
using System.Linq;

namespace Utl
{
	public class GUIFriendlyException : Exception
	{
		public string LangEntry { get; set; }
		public ExceptionSource ProcessCodeError { get; set; }

		public GUIFriendlyException(string normalmessage, string guimessage, ExceptionSource pcError, Exception innerEx) : base(normalmessage, innerEx)
		{
			ProcessCodeError = pcError;
			LangEntry = guimessage;
		}

		public GUIFriendlyException(string normalmessage, string guimessage, ExceptionSource pcError) : base(normalmessage)
		{
			ProcessCodeError = pcError;
			LangEntry = guimessage;
		}

		private string GetData(ExDataKey key)
		{
			// Missing keys and null values both become "[N/A]".
			return Data.Contains(key) && Data[key] != null ? Data[key].ToString() : "[N/A]";
		}

		public string[] GetLangParams()
		{
			var ret = new string[20];
			// Fills a fixed 20-slot array indexed by each key's integer value; slots below
			// ExDataKey.File's value, if any, stay null.
			for (var i = ExDataKey.File; (int)i < 20; i++)
				ret[(int)i] = GetData(i);

			return ret;
		}

		public string DataToString()
		{
			var keys = Data.Keys.OfType<ExDataKey>();
			return string.Join(", ", keys.Select(k => $"{k}: {(Data[k]==null ? "" : Data[k].ToString())}"));
		}
	}
}
