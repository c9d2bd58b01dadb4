/*
 * Tests the plant configuration panel and the drawing board it draws on, each step on the shared
 * UI thread through Ui.Run. The constructor puts a new board into an environment, builds a
 * PanelHost on it, gives panel and board the host's plant and connects them. Each test adds its
 * own tanks and drives private handlers by reflection, checking refusals, zoom, copy, search and
 * pipe bends.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Sumo.GUI.Basic.CategoryViewers;
using Sumo.GUI.Basic.Drawingboards;
using Sumo.GUI.Panels.PlantConfiguration;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Xunit;

namespace Program.Tests.Panels
{
    /// <summary>The plant configuration panel over the shared drawing board.</summary>
    [Collection("Engine")]
    public class DrawingBoardTests : IDisposable
    {
        private PanelHost _host;
        private DrawingBoard _panel;
        private BasicDrawingBoard _board;

        public DrawingBoardTests() => Ui.Run(() =>
        {
            // MainForm: one drawing board, given the plant and moved into the plant panel
            _board = new BasicDrawingBoard();
            var env = new BasicEnvironment { PlantSetup = new DrawingBoard(), DrawingBoard = _board };
            // PanelHost gives this environment the DPI handler and builds the project on it, so
            // the panel and board set here are the ones the project uses.
            _host = new PanelHost(env);
            _panel = env.PlantSetup;
            // Panel and board share the host's WorkingTable, so units added later through
            // _host.Add show on the board the tests read.
            _panel.Init(_host.Plant);
            _board.Init(_host.Plant);
            _panel.ConnectBDBToPanel(_board);
        });

        public void Dispose() => Ui.Run(() => _host.Dispose());

        [Fact]
        public void A_unit_dragged_from_the_toolbox_is_refused_and_zoom_selection_and_copy_act_on_the_plant() => Ui.Run(() =>
        {
            var drag = new ObjectSelectedEventArgs { Object = UnitPalette.Instance().Units["tank"] };
            var e = new DragEventArgs(new DataObject(drag), 0, 10, 10, DragDropEffects.All, DragDropEffects.None);
            // DragEnter and then DragDrop are called as the board raises them for a palette tank;
            // the licence check turns the drop away and raises LicenseInactive, which Refused
            // counts.
            PanelHost.Call(_panel, "pn_DragEnter", _board, e);
            PanelHost.Call(_panel, "pn_DragDrop", _board, e);
            Assert.True(_host.Refused > 0);

            ProcUnit t1 = _host.Add("tank"), t2 = _host.Add("tank");
            t1.Location = new PointF(100, 100);
            t2.Location = new PointF(300, 100);
            PlantView view = _board.PlantView;
            // zooming keeps the table point under the same pixel, within 0.05 to 8
            view.ZoomAt(100, 100, 2);
            // Zooming by 2 around (100, 100) leaves that point fixed: it maps to pixel (100, 100)
            // and back to the same table point.
            Assert.Equal(new PointF(100, 100), view.TableCoords(view.PictureBoxCoords(100, 100).X, view.PictureBoxCoords(100, 100).Y));
            Assert.Equal(new PointF(100, 100), view.PictureBoxCoords(100, 100));
            view.ZoomAt(0, 0, 20);
            Assert.Equal(8, view.Zoom);
            view.ZoomAt(0, 0, 1);

            view.SelectAll();
            Assert.Contains(t1, view.SelectedUnits);
            Assert.Contains(t2, view.SelectedUnits);
            view.ClipboardCopyUnits();
            // The copied text starts with the sumoguiclipboard root and names both tanks, Tank1
            // and Tank2.
            string copied = ClipboardWrapper.GetText(true);
            Assert.StartsWith("<sumoguiclipboard>", copied);
            Assert.Contains("Tank1", copied);
            Assert.Contains("Tank2", copied);
        });

        [Fact]
        public void The_opened_search_box_lists_the_units_of_the_plant() => Ui.Run(() =>
        {
            ProcUnit t1 = _host.Add("tank"), t2 = _host.Add("tank");
            _board.ActivateSearchField();
            var cb = PanelHost.Field<ComboBox>(_board, "cb_search");
            Assert.Contains(t1.VisibleName, cb.Items.Cast<object>());
            Assert.Contains(t2.VisibleName, cb.Items.Cast<object>());
        });

        [Fact]
        public void A_pipe_between_two_ports_facing_down_bends_below_both_ports() => Ui.Run(() =>
        {
            ProcUnit t1 = _host.Add("tank"), t2 = _host.Add("tank");
            // a quarter turn puts the first tank's effluent at its bottom, three put the second
            // tank's influent there; the influent lies lower, so the input stub is clamped to 2
            t1.Rotates = 1;
            t2.Rotates = 3;
            t1.Location = new PointF(100, 100);
            t2.Location = new PointF(300, 300);
            Pipe pipe = _host.Plant.Connect(t1.GetConnector("Effluent"), t2.GetConnector("Influent"));
            // InputStart and the pipe's points are read after the board's private Paint handler
            // has drawn the plant once into a 500 by 500 bitmap.
            using (var bmp = new Bitmap(500, 500))
            using (Graphics g = Graphics.FromImage(bmp))
                PanelHost.Call(_board, "BasicDrawingBoard_Paint", _board, new PaintEventArgs(g, new Rectangle(0, 0, 500, 500)));

            Assert.Equal(2f, pipe.InputStart);
            // With InputStart 2, InputPoint.Y is the input connector's absolute Y plus 2, to three
            // decimals; the output end follows OutputStart the same way.
            Assert.Equal(pipe.Input.AbsPos.Y + pipe.InputStart, pipe.InputPoint.Y, 3);
            Assert.Equal(pipe.Output.AbsPos.Y + pipe.OutputStart, pipe.OutputPoint.Y, 3);
        });
    }
}
