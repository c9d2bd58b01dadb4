/*
 * Flattens an Open XML element's descendants to text: each Text's inner text in order, plus "_"
 * per vertical alignment with a value, trimmed.
 */
namespace Utl
{
	using DocumentFormat.OpenXml;
	using DocumentFormat.OpenXml.Spreadsheet;

	public static class OpenXmlElementExtension
	{
		public static string ToSumoFormat(this OpenXmlElement source)
		{
			var toTrim = SumoStringBuilderCache.Acquire();
			foreach (var o in source.Descendants<OpenXmlElement>())
			{
				if (o is Text t) {
					toTrim.Append(t.InnerText);
				} else {
					if (o is VerticalTextAlignment vta) {
						if (vta.Val.HasValue) {
							toTrim.Append("_");
						}
					}
				}
			}
			return SumoStringBuilderCache.GetStringAndRelease(toTrim).Trim();
		}
	}
}
