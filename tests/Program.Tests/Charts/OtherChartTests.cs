using System.Drawing;
using System.Linq;
using Sumo.GUI.Charts.Barcharts;
using Sumo.GUI.Charts.Piecharts;
using Sumo.GUI.Charts.Tables;
using Sumo.Engine;
using Xunit;

namespace Program.Tests.Charts
{
    /// <summary>
    /// Shares the engine collection so these tests never run in parallel with other engine tests.
    /// </summary>
    [Collection("Engine")]
    public class OtherChartTests
    {
        [Fact]
        public void BarChart_DrawsABarPerVariable_AndKeepsRowsThroughProjectXml()
        {
            using (var p = new ChartProject())
            {
                var tab = new BarChartTab(p.Plant, p.Engine);
                tab.Chart.AddParameter(p.Variable("Sumo__Plant__Q"));
                tab.Chart.AddParameter(p.Variable("Sumo__Plant__T"));
                var h = tab.Chart.Chart;
                // One value column; each added variable becomes a row.
                var col = h.Columns.Single();
                h.Rows[0].Cells[col] = 4.0;
                h.Rows[1].Cells[col] = 9.0;
                h.Rows[1].Color = Color.FromArgb(0x11, 0x22, 0x33);
                h.Width = 640;
                h.Height = 400;

                Assert.True(ChartProject.Paint(g => h.Paint(g, 0, 0)) > 500);

                var back = new BarChartTab(p.Plant, p.Engine);
                // Round-trip through the tab's project XML into a fresh tab.
                back.FromXML(ChartProject.ToXml(sb => tab.ObjectXML(sb, "")));
                var h2 = back.Chart.Chart;
                Assert.Equal(new[] { col.Name }, h2.Columns.Select(c => c.Name).ToArray());
                Assert.Equal(new[] { "Sumo__Plant__Q", "Sumo__Plant__T" }, h2.Rows.Select(r => r.Reference.FullName).ToArray());
                // Compared by ToArgb, since Color equality also compares how the colour was made,
                // not only its value.
                Assert.Equal(Color.FromArgb(0x11, 0x22, 0x33).ToArgb(), h2.Rows[1].Color.ToArgb());
            }
        }

        [Fact]
        public void PieChart_DrawsASlicePerVariable_AndKeepsValuesThroughProjectXml()
        {
            using (var p = new ChartProject())
            {
                var tab = new PieChartTab(p.Project);
                // Each slice's value is the last argument; 3 and 1 must survive the XML.
                tab.Chart.AddSimulatedParameter(p.Variable("Sumo__Plant__Q"), -1, 3);
                tab.Chart.AddSimulatedParameter(p.Variable("Sumo__Plant__T"), -1, 1);
                var pie = tab.Chart.Chart;
                pie.Width = 640;
                pie.Height = 400;

                Assert.True(ChartProject.Paint(g => pie.Paint(g, 0, 0)) > 500);

                var back = new PieChartTab(p.Project);
                back.FromXML(ChartProject.ToXml(sb => tab.ObjectXML(sb, "")));
                var d2 = back.Chart.Chart.Data;
                Assert.Equal(new[] { "Sumo__Plant__Q", "Sumo__Plant__T" }, d2.Select(d => d.Name).ToArray());
                Assert.Equal(new[] { 3.0, 1.0 }, d2.Select(d => d.Value).ToArray());
            }
        }

        [Fact]
        public void TableChart_DrawsItsCells_AndKeepsColumnsRowsAndValuesThroughProjectXml()
        {
            using (var p = new ChartProject())
            {
                p.LoadModel();
                var tab = new TableTab(p.Plant, p.Engine);
                tab.Chart.AddParameter(p.Variable("Sumo__Plant__Q"));
                tab.Chart.AddParameter(p.Variable("Sumo__Plant__T"));
                var col = tab.Chart.Columns.Single();
                tab.Chart.Rows[0].Cells[col].Value = 12.5;
                // Type REAL makes the integer 7 come back as 7.0.
                tab.Chart.Rows[0].Cells[col].Type = CType_e.REAL;
                tab.Chart.Rows[1].Cells[col].Value = 7;
                tab.Chart.Rows[1].Cells[col].Type = CType_e.REAL;
                var t = tab.Chart.Chart;
                t.Width = 640;
                t.Height = 400;

                Assert.True(ChartProject.Paint(g => t.Paint(g)) > 200);

                var back = new TableTab(p.Plant, p.Engine);
                back.FromXML(ChartProject.ToXml(sb => tab.ObjectXML(sb, "")));
                Assert.Equal(new[] { col.Title }, back.Chart.Columns.Select(c => c.Title).ToArray());
                Assert.Equal(new[] { "Q", "T" }, back.Chart.Rows.Select(r => r.Variable.Symbol).ToArray());
                var c2 = back.Chart.Columns[0];
                Assert.Equal(new[] { 12.5, 7.0 }, back.Chart.Rows.Select(r => r.Cells[c2].Value).ToArray());
            }
        }
    }
}
