/*
 * Tests for the time-chart and XY-chart tabs built on a ChartProject, or an InputProject in one
 * case. Each test fills a tab's chart with lines and points, then checks one of these: that it
 * paints, that its settings survive a round trip through the tab's project XML into a fresh tab,
 * that an engine refresh keeps its lines, that copying settings can be undone, what the axes
 * dialog reads from it, or what a clone keeps. Each round trip has the same shape: ObjectXML
 * writes the XML, ChartProject.ToXml parses it, and FromXML on a new tab reads it back.
 */
using System.Linq;
using System.Xml;
using Sumo.Engine;
using Sumo.GUI.Charts.Timecharts;
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Xunit;

namespace Program.Tests.Charts
{
    /// <summary>
    /// Joins the "Engine" collection, so xUnit does not run these tests in parallel with the others
    /// in that collection; ChartProject sets process-wide language and DPI state and clears the
    /// undo manager's core when it is disposed.
    /// </summary>
    [Collection("Engine")]
    public class TimeChartTests
    {
        [Fact]
        public void TimeChart_DrawsItsLines_AndKeepsThemThroughProjectXml()
        {
            using (var p = new ChartProject())
            {
                var tab = new TimeChartTab(p.Project, 10);
                var chart = tab.Chart;
                var a = chart.AddSimulatedParameter(p.Variable("Sumo__Plant__Q"), -1);
                var b = chart.AddSimulatedParameter(p.Variable("Sumo__Plant__T"), -1);
                // Adds eleven points to each line for x = 0 to 10: Q rises from 0 to 20 and T
                // falls from 20 to 10.
                for (int i = 0; i <= 10; i++)
                {
                    chart.Chart.AddDataPoint(a, new PointD(i, i * 2.0));
                    chart.Chart.AddDataPoint(b, new PointD(i, 20 - i));
                }
                // These values differ from what the chart starts with, so the assertions after the
                // round trip show they were saved and read back.
                chart.Chart.SplitY = 7;
                chart.Chart.AutoYMax = false;
                chart.Chart.MaxY = 25;
                // Matches the 640x400 bitmap that ChartProject.Paint draws on, so the whole chart
                // lands inside the picture.
                chart.Chart.Width = 640;
                chart.Chart.Height = 400;

                // Paint counts pixels that differ from the white background; more than 500 means
                // something visible was drawn.
                Assert.True(ChartProject.Paint(g => chart.Chart.Paint(g, 0, 0)) > 500);
                // Axes and labels in the background colour: what still inks the picture are the lines.
                chart.Chart.ForeColor = chart.Chart.BackColor;
                Assert.True(ChartProject.Paint(g => chart.Chart.Paint(g, 0, 0)) > 500);

                // A second tab on the same project reads the XML the first tab wrote; only the
                // saved settings can make its chart match.
                var back = new TimeChartTab(p.Project, 10);
                back.FromXML(ChartProject.ToXml(sb => tab.ObjectXML(sb, "")));
                var c2 = back.Chart.Chart;
                Assert.Equal(new[] { "Sumo__Plant__Q", "Sumo__Plant__T" }, c2.TimeLines.Select(t => t.Name).ToArray());
                // Colours are compared by their ARGB values, because Color equality also compares
                // whether the colour is named, which could differ after a reload.
                Assert.Equal(new[] { a.Color.ToArgb(), b.Color.ToArgb() }, c2.TimeLines.Select(t => t.Color.ToArgb()).ToArray());
                Assert.Equal(7, c2.SplitY);
                Assert.False(c2.AutoYMax);
                Assert.Equal(25, c2.MaxY);
            }
        }

        [Fact]
        public void TimeChart_KeepsAPlantWideModelParameterThroughProjectXmlAndRebuild()
        {
            using (var p = new Inputs.InputProject())
            {
                var tab = new TimeChartTab(p.Project, 10);
                // The full name has a param segment but no unit segment, which makes it a
                // plant-wide model parameter.
                tab.Chart.AddSimulatedParameter(VariableItem.Create(p.Engine, p.Plant, "Sumo__Plant__param__Sumo1__mu"), -1);

                var back = new TimeChartTab(p.Project, 10);
                back.FromXML(ChartProject.ToXml(sb => tab.ObjectXML(sb, "")));
                // after a build the main window refreshes the lines from the engine
                back.UpdateFromEngine(p.Engine);
                Assert.Equal(new[] { "Sumo__Plant__param__Sumo1__mu" }, back.Chart.Chart.TimeLines.Select(t => t.Name).ToArray());
            }
        }

        [Fact]
        public void TimeChart_KeepsALineWhoseUnitIsNotInThePlantThroughAnEngineRefresh()
        {
            using (var p = new ChartProject())
            {
                // Loads the core's variable table from Data/Charts/plant.model so that
                // UpdateFromEngine has variables to look up.
                p.LoadModel();
                var tab = new TimeChartTab(p.Project, 10);
                // the plant has no unit Tank1, so the path stays unresolved
                tab.Chart.AddSimulatedParameter(p.Variable("Sumo__Plant__Tank1__param__V"), -1);

                // after a build the main window refreshes the lines from the engine
                tab.UpdateFromEngine(p.Engine);
                var line = tab.Chart.Chart.TimeLines.Single();
                Assert.Equal("Sumo__Plant__Tank1__param__V", line.Name);
                // The line is not only kept but also gets its native unit from the refresh,
                // although its path could not be resolved in the plant.
                Assert.Equal("m3", line.MeasuredNativeUnit);
            }
        }

        [Fact]
        public void XYChart_DrawsAgainstItsXVariable_AndKeepsItThroughProjectXml()
        {
            using (var p = new ChartProject())
            {
                var tab = new XYChartTab(p.Project, 10);
                var chart = tab.Chart;
                // The x axis is the variable T. The y series Q is drawn against it, not against
                // time.
                chart.SumoNameXAxle = p.Variable("Sumo__Plant__T");
                var y = chart.AddSimulatedParameter(p.Variable("Sumo__Plant__Q"), -1);
                // The points run from x = 0, 3, …, 30 with y = i squared, from 0 to 100.
                for (int i = 0; i <= 10; i++)
                    chart.Chart.AddDataPoint(y, new PointD(i * 3.0, i * i));
                // SplitX is set to a value the tab does not start with, so the assertion after the
                // reload shows that the XML carries it.
                chart.Chart.SplitX = 4;
                chart.Chart.Width = 640;
                chart.Chart.Height = 400;

                Assert.True(ChartProject.Paint(g => chart.Chart.Paint(g, 0, 0)) > 500);

                var back = new XYChartTab(p.Project, 10);
                back.FromXML(ChartProject.ToXml(sb => tab.ObjectXML(sb, "")));
                Assert.Equal("Sumo__Plant__T", back.Chart.SumoNameXAxle.FullName);
                Assert.Equal(new[] { "Sumo__Plant__Q" }, back.Chart.Chart.TimeLines.Select(t => t.Name).ToArray());
                Assert.Equal(4, back.Chart.Chart.SplitX);
            }
        }

        /// <summary>
        /// The source chart has one line and the target has two. The copy has to apply the first
        /// line's settings and leave the target's extra line alone.
        /// </summary>
        [Fact]
        public void Copying_settings_from_a_chart_with_fewer_lines_and_undoing_it()
        {
            using (var p = new ChartProject())
            {
                var to = new TimeChartTab(p.Project, 10);
                to.Chart.AddSimulatedParameter(p.Variable("Sumo__Plant__Q"), -1);
                to.Chart.AddSimulatedParameter(p.Variable("Sumo__Plant__T"), -1);
                to.Chart.Chart.AutoYMin = false;
                to.Chart.Chart.MinY = -5;
                var from = new TimeChartTab(p.Project, 10);
                from.Chart.AddSimulatedParameter(p.Variable("Sumo__Plant__Q"), -1);
                from.Chart.Chart.AutoYMin = false;
                from.Chart.Chart.MinY = 2;

                var cmd = new Sumo.GUI.Charts.Timecharts.Commands.CommandCopyTimechartSettings(p.Project, from.Chart.Chart, to.Chart.Chart);
                // Execute copies MinY (2 over -5) and the first line's colour; Undo must put back
                // the target's own -5.
                cmd.Execute();
                Assert.Equal(2, to.Chart.Chart.MinY);
                Assert.Equal(from.Chart.Chart.TimeLines[0].Color, to.Chart.Chart.TimeLines[0].Color);
                cmd.Undo();
                Assert.Equal(-5, to.Chart.Chart.MinY);
            }
        }

        [Fact]
        public void Axes_dialog_keeps_fixed_and_automatic_x_limits_as_the_chart_has_them()
        {
            using (var p = new ChartProject())
            {
                var tab = new TimeChartTab(p.Project, 10);
                var c = tab.Chart.Chart;
                // One limit is fixed (MinX = 2, no auto mode) and the other grows automatically.
                // The dialog's working copy must keep each limit as it is.
                c.AutoXMin = AutoMode.None;
                c.AutoXMax = AutoMode.Growing;
                c.MinX = 2;

                using (var dialog = new AxesConfiguration())
                {
                    dialog.ApplyChart(c, InitialPage.Axes);
                    Assert.Equal(AutoMode.None, dialog.ModifiedChart.AutoXMin);
                    Assert.Equal(2, dialog.ModifiedChart.MinX);
                    Assert.Equal(AutoMode.Growing, dialog.ModifiedChart.AutoXMax);
                }
            }
        }

        [Fact]
        public void A_series_whose_variable_is_gone_leaves_the_saved_data_of_the_others_on_their_own_lines()
        {
            using (var p = new ChartProject())
            {
                var tab = new TimeChartTab(p.Project, 10);
                var q = tab.Chart.AddSimulatedParameter(p.Variable("Sumo__Plant__Q"), -1);
                var t = tab.Chart.AddSimulatedParameter(p.Variable("Sumo__Plant__T"), -1);
                var lab = tab.Chart.AddMeasuredParameter("Lab");
                // Q gets 100 to 104 and T gets 200 to 204 at x = 0 to 4. The measured line Lab
                // gets a single point (1.5, 7).
                for (int i = 0; i <= 4; i++)
                {
                    tab.Chart.Chart.AddDataPoint(q, new PointD(i, 100 + i));
                    tab.Chart.Chart.AddDataPoint(t, new PointD(i, 200 + i));
                }
                tab.Chart.Chart.AddDataPoint(lab, new PointD(1.5, 7));
                XmlNode xml = ChartProject.ToXml(sb => tab.ObjectXML(sb, ""));
                // the model no longer has Q
                xml.SelectSingleNode("timechart/simulated_serie[@name='Sumo__Plant__Q']").Attributes["name"].Value = "Sumo__Plant__Gone__Q";

                var back = new TimeChartTab(p.Project, 10);
                back.FromXML(xml);
                var lines = back.Chart.Chart.TimeLines;
                Assert.Equal(new[] { "Sumo__Plant__T", "Lab" }, lines.Select(l => l.Name).ToArray());
                // T must get its own values (200…) and not Q's (100…), and Lab keeps its one
                // point. This shows that each saved block of data is matched to its own line even
                // though one series was dropped.
                Assert.Equal(new[] { 200.0, 201, 202, 203, 204 }, Ys(lines[0]));
                Assert.Equal(new[] { 7.0 }, Ys(lines[1]));
            }
        }

        [Fact]
        public void An_XYChart_series_whose_variable_is_gone_leaves_the_saved_data_of_the_others_on_their_own_lines()
        {
            using (var p = new ChartProject())
            {
                var tab = new XYChartTab(p.Project, 10);
                tab.Chart.SumoNameXAxle = p.Variable("Sumo__Plant__T");
                var q = tab.Chart.AddSimulatedParameter(p.Variable("Sumo__Plant__Q"), -1);
                var v = tab.Chart.AddSimulatedParameter(p.Variable("Sumo__Plant__V"), -1);
                for (int i = 0; i <= 4; i++)
                {
                    tab.Chart.Chart.AddDataPoint(q, new PointD(i, 100 + i));
                    tab.Chart.Chart.AddDataPoint(v, new PointD(i, 300 + i));
                }
                XmlNode xml = ChartProject.ToXml(sb => tab.ObjectXML(sb, ""));
                // Same change for the XY chart; its series sit under an xychart element instead of
                // timechart.
                xml.SelectSingleNode("xychart/simulated_serie[@name='Sumo__Plant__Q']").Attributes["name"].Value = "Sumo__Plant__Gone__Q";

                var back = new XYChartTab(p.Project, 10);
                back.FromXML(xml);
                var line = back.Chart.Chart.TimeLines.Single();
                Assert.Equal("Sumo__Plant__V", line.Name);
                // V keeps its own values from 300 to 304 and does not take the values of the
                // dropped Q series.
                Assert.Equal(new[] { 300.0, 301, 302, 303, 304 }, Ys(line));
            }
        }

        private static double[] Ys(TimeLine line)
        {
            var ys = new System.Collections.Generic.List<double>();
            // Points is a linked list. The loop walks from start along next until it reaches null,
            // so the Y values come out in the order the points are linked.
            for (var curr = line.Points.start; curr != null; curr = curr.next)
                ys.Add(curr.value.Y);
            return ys.ToArray();
        }

        [Fact]
        public void A_cloned_XYChart_keeps_its_measured_line_and_points()
        {
            using (var p = new ChartProject())
            {
                var tab = new XYChartTab(p.Project, 10);
                tab.Chart.SumoNameXAxle = p.Variable("Sumo__Plant__T");
                var lab = tab.Chart.AddMeasuredParameter("Lab");
                tab.Chart.Chart.AddDataPoint(lab, new PointD(1, 4));
                tab.Chart.Chart.AddDataPoint(lab, new PointD(2, 5));

                // Clone returns an object, so the result is cast back to XYChartTab. The checks
                // show that the measured line and both of its points are in the copy.
                var clone = (XYChartTab)tab.Clone();
                var line = clone.Chart.Chart.TimeLines.Single();
                Assert.Equal("Lab", line.Name);
                Assert.Equal(2, line.Points.Count);
            }
        }
    }
}
