using System.Collections.Generic;
using System.Drawing;
using Sumo.Logic.Plants;
using Sumo.Logic.SystemCodes;
using Sumo.Support.Conversion;
using Sumo.GUI.Charts.SankeyCharts;
using Sumo.GUI.Charts.Timecharts;
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Xunit;

namespace Program.Tests.Charts
{
    [Collection("Engine")]
    public class SankeyAndAxisTests
    {
        /// <summary>
        /// Adds a unit to the plant under the given id, replacing any unit already there. Hidden
        /// units get the component name "pipe" and all others "tank".
        /// </summary>
        private static ProcUnit Unit(ChartProject p, string name, int id, ProcUnitType type, float left)
        {
            var pu = new ProcUnit { Name = name, Identifier = id, Parent = p.Plant, Width = 40, Height = 30, Left = left, Top = 100 };
            pu.Shared.MultiPU = new MultiProcessUnit { ProcUnitType = type, CompName = type == ProcUnitType.Hidden ? "pipe" : "tank" };
            p.Plant.Units[id] = pu;
            return pu;
        }

        [Fact]
        public void Sankey_chart_draws_the_flow_of_its_variable_through_the_pipes_and_keeps_its_settings_through_project_xml()
        {
            using (var p = new ChartProject())
            {
                p.LoadModel();
                var sc = new SystemCode("");
                sc.SumoConv = new Dictionary<string, string>();
                HumanToAsciiConversion.Init(sc);
                UnitConverter.MasterInstance.Add("m3/d", "SI", "m3/d", 1);
                // The plant gets a plantwide unit under id -1 before its tanks are added.
                Unit(p, "", -1, ProcUnitType.Plantwide, 0);
                var a = Unit(p, "Tank1", 1, ProcUnitType.Regular, 100);
                var b = Unit(p, "Tank2", 2, ProcUnitType.Regular, 300);
                Unit(p, "P1", 3, ProcUnitType.Hidden, 0);
                var outp = new Connector(a, "out", "Water", ConIO.Outp, new PointF(100, 50), "", 8);
                var inp = new Connector(b, "in", "Water", ConIO.Inp, new PointF(0, 50), "", 8);
                a.Connectors.Add(outp);
                b.Connectors.Add(inp);
                // Each tank's SankeyPort is the connector that the pipe joins.
                a.SankeyPort = outp;
                b.SankeyPort = inp;
                var pipe = new Pipe { Input = inp, Output = outp, Identifier = 3, Parent = p.Plant };
                pipe.Name = "P1";
                inp.Pipes.Add(pipe);
                outp.Pipes.Add(pipe);
                // The pipe takes the same identifier and name as the hidden unit "P1", and is
                // registered under that id in the plant's pipe table.
                p.Plant.Pipes[3] = pipe;

                var tab = new SankeyTab(p.Project);
                var sankey = tab.Chart;
                sankey.MUnit = "m3/d";
                sankey.Size = new Size(640, 400);
                using (var bmp = new Bitmap(640, 400))
                {
                    sankey.DrawToBitmap(bmp, new Rectangle(0, 0, 640, 400));
                    // More than 500 inked pixels out of 640 x 400 means the chart drew more than
                    // its frame.
                    Assert.True(ChartProject.Inked(bmp) > 500);
                }
                Assert.Equal(250, sankey.PipeData[pipe].NativeValue, 6);

                // The symbol is changed after drawing, so the XML below must carry it, along with
                // the unit set earlier.
                sankey.SankeySymbol = "T";
                var back = new SankeyTab(p.Project);
                back.FromXML(ChartProject.ToXml(sb => tab.ObjectXML(sb, "")));
                Assert.Equal("T", back.Chart.SankeySymbol);
                Assert.Equal("m3/d", back.Chart.MUnit);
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
                // With every bound at zero, SetMax takes the axis ranges from the data alone.
                c.MaxX = c.MinX = c.MaxY = c.MinY = 0;

                c.SetMax();
                Assert.Equal(30, c.MaxY, 9);   // 23.7 * 1.2 = 28.4 -> 30
                Assert.Equal(-100, c.MinY, 9); // -83 * 1.2 = -99.6 -> -100
                Assert.Equal(10, c.MaxX, 9);   // a growing time axis ends at the stop time

                c.HackFixXMaxAuto = 0;         // without a stop time: 10 * 1.2 = 12 -> 20
                c.MaxX = 0;
                c.SetMax();
                Assert.Equal(20, c.MaxX, 9);
                // The axis is already past the data and the round-up of 12. A growing axis keeps
                // 50 rather than shrinking back to 20.
                c.MaxX = 50;
                c.SetMax();
                Assert.Equal(50, c.MaxX, 9);

                c.AutoXMin = c.AutoXMax = AutoMode.Window;
                // The window trails the last point at x = 10: MinX = 10 - 4 = 6.
                c.AutoXWindow = 4;
                c.SetMax();
                Assert.Equal(10, c.MaxX, 9);
                Assert.Equal(6, c.MinX, 9);
            }
        }
    }
}
