/*
 * Collects the build, run and result status of one test case, plus free-form notes. Each status is
 * a text and a background colour, starting as N/A on white. It also holds the reference and result
 * TSV paths, and renders the status as HTML table cells.
 */
using System.Linq;
using System.Text;

namespace Sumo.Plugins.Testing
{
	class TestRunEntry
	{
		public string BuildingColor { get; set; }
		public string PassedColor { get; set; }
		public string RunningColor { get; set; }
		public string Building { get; set; }
		public string Running { get; set; }
		public string Passed { get; set; }
		public string Notes { get; set; }

		public string ReferenceTSV { get; set; }
		public string ResultTSV { get; set; }
		public string ReferenceHeaders { get; set; }

		public TestRunEntry()
		{
			BuildingColor = "white";
			Building = "N/A";
			Running = "N/A";
			Passed = "N/A";
			PassedColor = "white";
			RunningColor = "white";
			Notes = "";
		}

		/// <summary>
		/// Emits the cells in the order Building, Running, Passed, Notes, matching the header
		/// columns that follow TestEntry's Name, Loading and blank cells; Notes gets no colour.
		/// </summary>
		public string GetTestResultRow()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<td bgcolor=\"");
			sb.Append(BuildingColor);
			sb.Append("\"><div>");
			sb.Append(Building);
			sb.Append("</div></td><td bgcolor=\"");
			sb.Append(RunningColor);
			sb.Append("\"><div>");
			sb.Append(Running);
			sb.Append("</div></td><td bgcolor=\"");
			sb.Append(PassedColor);
			sb.Append("\"><div>");
			sb.Append(Passed);
			sb.Append("</div></td><td><div>");
			sb.Append(Notes);
			sb.Append("</div></td>");

			return sb.ToString();
		}
	}
}
