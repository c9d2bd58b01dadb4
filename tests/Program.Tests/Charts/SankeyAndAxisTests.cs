using System.Drawing;
using Sumo.GUI.Charts.SankeyCharts;
using Sumo.GUI.Charts.Timecharts;
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Xunit;

namespace Program.Tests.Charts
{
    [Collection("Engine")]
    public class SankeyAndAxisTests
    {
        [Fact]
        public void Sankey_chart_of_a_flow_variable_draws_and_keeps_its_settings_through_project_xml()
        {
            using (var p = new ChartProject())
            {
                var tab = new SankeyTab(p.Project);
                var sankey = tab.Chart;
                sankey.SankeySymbol = "T";
                sankey.MUnit = "C";
                sankey.Size = new Size(640, 400);
                using (var bmp = new Bitmap(640, 400))
                {
                    sankey.DrawToBitmap(bmp, new Rectangle(0, 0, 640, 400));
                    Assert.True(ChartProject.Inked(bmp) > 0);
                }

                var back = new SankeyTab(p.Project);
                back.FromXML(ChartProject.ToXml(sb => tab.ObjectXML(sb, "")));
                Assert.Equal("T", back.Chart.SankeySymbol);
                Assert.Equal("C", back.Chart.MUnit);
            }
        }

        [Fact]
        public void Axes_widen_to_the_next_round_number_growing_never_shrinks_and_the_window_trails_the_data()
        {
            using (var p = new ChartProject())
            {
                var tab = new TimeChartTab(p.Project, 10);
                var c = tab.Chart.Chart;
                var line = tab.Chart.AddSimulatedParameter(p.Variable("Sumo__Plant__Q"), -1);
                c.AddDataPoint(line, new PointD(0, -83));
                c.AddDataPoint(line, new PointD(10, 23.7));
                c.AutoYMax = c.AutoYMin = true;
                c.AutoXMin = c.AutoXMax = AutoMode.Growing;
                c.MaxX = c.MinX = c.MaxY = c.MinY = 0;

                c.SetMax();
                Assert.Equal(30, c.MaxY, 9);   // 23.7 * 1.2 = 28.4 -> 30
                Assert.Equal(-100, c.MinY, 9); // -83 * 1.2 = -99.6 -> -100
                Assert.Equal(10, c.MaxX, 9);   // a growing time axis ends at the stop time

                c.HackFixXMaxAuto = 0;         // without a stop time: 10 * 1.2 = 12 -> 20
                c.MaxX = 0;
                c.SetMax();
                Assert.Equal(20, c.MaxX, 9);
                c.MaxX = 50;
                c.SetMax();
                Assert.Equal(50, c.MaxX, 9);

                c.AutoXMin = c.AutoXMax = AutoMode.Window;
                c.AutoXWindow = 4;
                c.SetMax();
                Assert.Equal(10, c.MaxX, 9);
                Assert.Equal(6, c.MinX, 9);
            }
        }
    }
}
