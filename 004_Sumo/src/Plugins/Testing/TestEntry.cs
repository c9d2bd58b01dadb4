/*
 * Records one test case's load outcome as text plus a cell colour, and whether the project should
 * be saved afterwards; it also renders the whole HTML result row, whose later cells come from its
 * TestRunEntry.
 */
using System.Text;
using System.IO;

namespace Sumo.Plugins.Testing
{
	class TestEntry
	{
		public string Name { get; set; }
		public string LoadingColor { get; set; }
		public string Loading { get; set; }
		public TestRunEntry Entry { get; private set; }
		public bool Save { get; set; }

		public string ModelOptions { get; set; }

		public TestEntry(string name)
		{
			Name = name;
			Save = false;
			LoadingColor = "white";
			Loading = "N/A";
			Entry = new TestRunEntry();
		}

		public string GetTestResultRow()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<tr><td>");
			// Doubles backslashes so the full path survives inside the JavaScript alert string;
			// the visible text is only the file name and the model options.
			sb.Append(string.Format("<div onclick=\"alert('{0}');\">{1}<br/>{2}</div>", Name.Replace(@"\", @"\\"), Path.GetFileName(Name), ModelOptions));
			sb.Append("</td><td bgcolor=\"");
			sb.Append(LoadingColor);
			sb.Append("\"><div>");
			sb.Append(Loading);
			sb.Append("</div></td><td></td>");
			sb.Append(Entry.GetTestResultRow());
			sb.Append("</tr>");

			return sb.ToString();
		}
	}
}
