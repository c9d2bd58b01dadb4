/*
 * A UserControl that draws the plant as a Sankey chart, with pipe widths scaled to the current
 * value of one engine variable per pipe. Each paint rebuilds three lookup tables in a fixed order
 * under DataLock: unit and port directions first, then pipe values and their maximum, then port
 * positions. It then draws pipes, unit arrows and optional value labels. The same paint also
 * writes pipe IDs as colours into an off-screen bitmap, which SelectPipe reads back for hover
 * hit-testing. Scrolling and zooming go through PlantView, and the attached DyScrollBars are kept
 * in sync with it. The _ignorescroll flag stops that sync from feeding back into the scroll
 * handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml;
using Sumo.Engine;
using Sumo.GUI.Basic;
using Sumo.GUI.Basic.Drawingboards;
using Sumo.GUI.Basic.ScrollBars;
using Sumo.GUI.Basic.ToolTips;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Drawing;
using Sumo.Support.EventArguments;
using Sumo.Support.Initialization;
using Sumo.Support.Logging;

namespace Sumo.GUI.Charts.SankeyCharts
{
	internal class SankeyContainer : UserControl
	{
		// Basics for drag and select
		private DragEnum _dragging;
		private PointF _mpos;       // Mouse Position translated to table coordinates
		private PointF _mposstart;  // Mouse position when start drag translated to table coordinates
		private Point _mrealpos;    // Real internal coordinates of the mouse
		/// <summary>
		/// Holds zoom, scroll offsets and the hovered pipe; created in Init, so SetScrollBars, the
		/// mouse handlers and the zoom methods need Init to have run first.
		/// </summary>
		private PlantView _plantview;
		private WorkingTable _table;

		public string SankeySymbol
		{
			get { return _sankeySymbol; }
			// PositionHeaders reads _table, so this setter only works once a table has been
			// assigned.
			set { _sankeySymbol = value; PositionHeaders(); }
		}

		public IFormatter Formatter { get; set; }
		public bool Redraw { get; set; }
		public BasicProject Project { get; set; }

		public String MUnit
		{
			get { return _mUnit; }
			set { _mUnit = value; PositionHeaders(); }
		}

		public Dictionary<Pipe, SankeyPipeData> PipeData
		{
			get => this._pipeData;
		}


		// We want multiple scrollbars
		private DyScrollBar _hscrollbar, _vscrollbar;
		public DragEnum DraggingState { get { return _dragging; } }

		/// <summary>
		/// Shared by every instance; the setters below keep the old value when given NaN.
		/// </summary>
		private static float _drawingboardmovespeed = 30;
		private static float _drawingboardmovemargin = 20;

		public static float DrawingBoardMoveSpeed
		{
			set { if (!float.IsNaN(value)) _drawingboardmovespeed = value; }
			get { return _drawingboardmovespeed; }
		}
		public static float DrawingBoardMoveMargin
		{
			set { if (!float.IsNaN(value)) _drawingboardmovemargin = value; }
			get { return _drawingboardmovemargin; }
		}

		public WorkingTable Table { set => this._table = value; }

		/// <summary>
		/// True while code copies PlantView's scroll into the scrollbars, so
		/// BasicDrawingBoard_Scroll does not write the same values back.
		/// </summary>
		private bool _ignorescroll;

		// DATA
		private Func<double, double>[] functions = new Func<double, double>[] { f_identity, f_logarithmic };
		private string _sankeySymbol = "";
		private String _mUnit = "";
		private Sumo.Support.Conversion.DecimalFormatter _formatter = new Support.Conversion.DecimalFormatter(3);
		/// <summary>
		/// Last offset from a unit's Location found by SelectPUMargin.
		/// </summary>
		private Vector2D _dragVec = Vector2D.UnitX;

		/// <summary>
		/// One style object is shared by every generated pipe; paintUnitsAndPipes sets its Value,
		/// MaxValue and Selected just before each pipe is painted.
		/// </summary>
		private SankeyPipeStyle _sankey = new SankeyPipeStyle("Sankey");
		/// <summary>
		/// These three maps are cleared and refilled on every paint, keyed by the real plant
		/// objects.
		/// </summary>
		private Dictionary<Connector, SankeyPortData> _portData = new Dictionary<Connector, SankeyPortData>();
		private Dictionary<ProcUnit, SankeyProcUnitData> _unitData = new Dictionary<ProcUnit, SankeyProcUnitData>();
		private Dictionary<Pipe, SankeyPipeData> _pipeData = new Dictionary<Pipe, SankeyPipeData>();

		/// <summary>
		/// Data lock is required for this PlantView, because some info is calculated during DrawPlantView
		/// instead of RecalcPlantView, this means that sometimes we get ourselves in weird loops which lead
		/// to crashes.
		/// </summary>
		public Lock DataLock { get; private set; } = new Lock();

		/// <summary>
		/// Unhooks the old scrollbars before hooking the new ones, so a replaced bar no longer
		/// drives this view. Either bar may be null. Only the horizontal bar takes shifted wheel
		/// input.
		/// </summary>
		public void SetScrollBars(DyScrollBar hscroll, DyScrollBar vscroll)
		{
			//Deattach existing scrollbars
			if (_hscrollbar != null)
			{
				_hscrollbar.AttachedToControl = null;
				_hscrollbar.ValueChanged.Unregister(BasicDrawingBoard_Scroll);
			}
			if (_vscrollbar != null)
			{
				_vscrollbar.AttachedToControl = null;
				_vscrollbar.ValueChanged.Unregister(BasicDrawingBoard_Scroll);
			}

			_hscrollbar = hscroll;
			_vscrollbar = vscroll;

			if (_hscrollbar != null)
			{
				_hscrollbar.SmallChange = 20;
				_hscrollbar.AttachedToControl = this;
				_hscrollbar.Bounded = false;
				_hscrollbar.Value = _plantview.ScrollHorizontal;
				_hscrollbar.ValueChanged.RegisterProject(BasicDrawingBoard_Scroll);
				_hscrollbar.WheelShift = true;
			}
			if (_vscrollbar != null)
			{
				_vscrollbar.SmallChange = 20;
				_vscrollbar.AttachedToControl = this;
				_vscrollbar.Bounded = false;
				_vscrollbar.Value = _plantview.ScrollVertical;
				_vscrollbar.ValueChanged.RegisterProject(BasicDrawingBoard_Scroll);
				_vscrollbar.WheelShift = false;
			}
			// Sets scroll limits for the new bars from the plant extent at the current zoom.
			ForceBoundaryFix();
		}

		public bool ShowNumbers { get; set; }

		public SankeyContainer(BasicProject project)
		{
			// The designer controls must exist before Init and the SankeySymbol setter, because
			// PositionHeaders positions them.
			InitializeComponent();
			this.Init(project.Plant);
			SankeySymbol = "Q";
			this.DoubleBuffered = true;
			MouseWheel += SankeyContainer_MouseWheel;

			Formatter = new Sumo.Support.Conversion.DecimalFormatter();
			project.Engine.SystemStateLoaded.RegisterProject(Engine_SystemStateLoaded);

			// Selecting index 0 before the language handler runs gives it a valid index to restore
			// after it rebuilds the items.
			cb_function.SelectedIndex = 0;
			HoverFocusHelper.RegisterControl(this, null);

			LanguageSupport.Instance().AddControl(cb_cap, LanguageSupport.ControlText, "@TR_SANKEY_CAPPEDAT");
			LanguageSupport.Instance().LanguageChanged.RegisterProject(SankeyContainer_LanguageChanged);
			this.SankeyContainer_LanguageChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Clearing the items resets the selection, so the index is saved first and put back
		/// afterwards; CalculatePipe indexes the function array with it.
		/// </summary>
		private void SankeyContainer_LanguageChanged(object sender, EventArgs e)
		{
			int index = this.cb_function.SelectedIndex;
			this.cb_function.Items.Clear();
			this.cb_function.Items.Add(LanguageSupport.Instance().Translate("@TR_SANKEY_IDENTITY"));
			this.cb_function.Items.Add(LanguageSupport.Instance().Translate("@TR_SANKEY_LOGARITHMIC"));
			this.cb_function.SelectedIndex = index;
		}

		void PositionHeaders()
		{
			// Re-enters itself on the UI thread when called from another thread, since it changes
			// control text and layout.
			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(delegate ()
				{
					this.PositionHeaders();
				}));
				return;
			}

			var sankeyVariable = this.SankeySymbol;

			// When names are preferred, the label uses the formatted name of the variable for this
			// symbol on any pipe that has one; the last matching pipe in the loop wins.
			if (SumoSettings.GUISettings.VariableIdentifier == SumoSettings.VarIdentifier_e.Name &&
				this._table.Project.Environment.Engine.Core.Variables != null)
			{
				foreach (Pipe pipe in this._table.Pipes.Values)
				{
					var sumoName = HumanToAsciiConversion.SumoName(pipe, this.SankeySymbol);

					if (this._table.Project.Environment.Engine.Core.Variables.ContainsKey(sumoName))
					{
						sankeyVariable = this._table.Project.Environment.Engine.Core.Variables[sumoName].FormattedName;
					}
				}
			}

			this.lb_variable.Text = string.Format("{0} ({1})", sankeyVariable, this.MUnit);

			// Lays the combo box, check box and number box out in a row to the right of the label,
			// 10 DPI-scaled pixels apart, each centred on the label's vertical middle.
			var spacing = (int)(Constants.DPI.DPIScale * 10);
			var middle = this.lb_variable.Top + (this.lb_variable.Height / 2);

			this.cb_function.Left = this.lb_variable.Right + spacing;
			this.cb_function.Top = middle - (this.cb_function.Height / 2);

			this.cb_cap.Left = this.cb_function.Right + spacing;
			this.cb_cap.Top = middle - (this.cb_cap.Height / 2);

			this.nud_max.Left = this.cb_cap.Right + spacing;
			this.nud_max.Top = middle - (this.nud_max.Height / 2);
		}

		public void Init(WorkingTable table)
		{
			this._table = table;
			this._plantview = new PlantView(this._table);

			var languageSupport = LanguageSupport.Instance();
			SankeySymbol = "Q";
			MUnit = UnitConverter.MasterInstance.GetCurrentUnitForInCodeUnit("m3.d-1");
			// The hit-test bitmap matches the client size here; SankeyContainer_Resize replaces it
			// whenever the size changes.
			_pipebitmap = new Bitmap(Width, Height);
			this.Load += SankeyContainer_Load;
		}

		private void SankeyContainer_Load(object sender, EventArgs e)
		{
			this.PositionHeaders();
			this.ZoomToPlantView();
		}

		public void Engine_SystemStateLoaded(object sender, StringEventArgs e)
		{
			// Forces a redraw even when Redraw is false, so newly loaded values show up.
			this.PleaseRefresh(true);
		}

		private void nud_max_ValueChanged(object sender, EventArgs e)
		{
			this.Refresh();
		}

		private void cb_cap_CheckedChanged(object sender, EventArgs e)
		{
			// The cap value is editable only while capping is on; CalculatePipe reads both
			// controls on the next paint.
			this.nud_max.Enabled = this.cb_cap.Checked;
			this.Refresh();
		}

		private void cb_function_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.Refresh();
		}

		public void Reset()
		{

		}

		private void SankeyContainer_MouseWheel(object sender, MouseEventArgs e)
		{
			// Only Ctrl plus wheel zooms. The step is Delta times the configured zoom step and
			// wheel multiplier, so the zoom change follows the sign of Delta.
			if ((Control.ModifierKeys & Keys.Control) != Keys.None)
			{
				_mrealpos = e.Location;
				_mpos = _plantview.TableCoords(e.X, e.Y);

				switch (SumoSettings.GUISettings.ZoomType)
				{
					case ZoomType.TopLeftCorner:
						_plantview.ZoomAt(0, 0, _plantview.Zoom + e.Delta * SumoSettings.GUISettings.ZoomStep * SumoSettings.GUISettings.MouseWheelMultiplier);
						break;
					case ZoomType.MousePosition:
					default:
						// Zooming at the table point under the cursor keeps that point fixed on
						// screen.
						_plantview.ZoomAt(_mpos.X, _mpos.Y, _plantview.Zoom + e.Delta * SumoSettings.GUISettings.ZoomStep * SumoSettings.GUISettings.MouseWheelMultiplier);
						break;
				}

				this._ignorescroll = true;
				_hscrollbar.Value = this._plantview.ScrollHorizontal;
				_vscrollbar.Value = this._plantview.ScrollVertical;
				this._ignorescroll = false;
				// Recomputed because the same screen position maps to a different table point
				// after the zoom.
				_mpos = this._plantview.TableCoords(e.X, e.Y);

				this.ForceBoundaryFix();
				this.PleaseRefresh(false);
			}
		}

		/// <summary>
		/// Runs when the user moves a scrollbar. It copies both bar values into PlantView and
		/// refreshes the cached table position of the mouse.
		/// </summary>
		private void BasicDrawingBoard_Scroll(object sender, EventArgs e)
		{
			if (this._ignorescroll)
				return;
			this._plantview.ScrollHorizontal = this._hscrollbar.Value;
			this._plantview.ScrollVertical = this._vscrollbar.Value;
			this._mpos = this._plantview.TableCoords(this._mrealpos.X, this._mrealpos.Y);
			this.ForceBoundaryFix();
			this.PleaseRefresh(false);
		}

		private void SankeyContainer_Paint(object sender, PaintEventArgs e)
		{
			if (this._table != null)
			{
				e.Graphics.Save();
				this.paintUnitsAndPipes(e.Graphics);
			}
		}

		/// <summary>
		/// Gives each connector a unit vector from its GUIPos, which lies in a 0 to 100 box. Below
		/// both diagonals it points up (for example (50,10), since 10 &lt; 50 and 10 &lt; 50);
		/// above both it points down; otherwise it points left when X &lt; 50 and right by default.
		/// Mirroring flips one axis, and each rotation step applies Right() once.
		/// </summary>
		private void CalculateDirections(ProcUnit pu)
		{
			SankeyProcUnitData u = new SankeyProcUnitData();
			this._unitData[pu] = u;
			foreach (Connector con in pu.Connectors)
			{
				Vector2D dir = Vector2D.UnitX;
				if (con.GUIPos.Y < con.GUIPos.X && con.GUIPos.Y < 100 - con.GUIPos.X)
				{
					dir = -1f * Vector2D.UnitY;
				}
				else if (con.GUIPos.Y > con.GUIPos.X && con.GUIPos.Y > 100 - con.GUIPos.X)
				{
					dir = Vector2D.UnitY;
				}
				else if (con.GUIPos.X < 50)
				{
					dir = -1f * Vector2D.UnitX;

				}
				if (pu.HorizontalMirror) dir = new Vector2D(-dir.X, dir.Y);
				if (pu.VerticalMirror) dir = new Vector2D(dir.X, -dir.Y);
				// We rotate it for every rotation step
				for (int i = 0; i < pu.Rotates; ++i)
				{
					dir = dir.Right();
				}
				SankeyPortData p = new SankeyPortData();
				p.Port = con;
				// A copy of the connector that generated pipes attach to, so the real connector's
				// pipe list stays unchanged.
				p.GeneratedPort = new Connector(pu, con.OriginalName, con.AType, con.CType, (PointF)con.GUIPos, "", 0);
				this._portData[con] = p;
				p.ArrowDir = dir;
			}
			if (pu.Connectors.Count > 0)
			{
				// The unit's arrow takes the direction of its SankeyPort, which must already be in
				// _portData; that is true for this unit's own connectors.
				u.ArrowDir = this._portData[pu.SankeyPort].ArrowDir;
				Connector concomp = pu.Connectors[0];

				u.ArrowPos = new Vector2D(
					0.5f * (concomp.AbsPos.X * (1 - Math.Abs(u.ArrowDir.X)) + pu.Location.X * Math.Abs(u.ArrowDir.X)), //Could be abstracted into method... ah well.
					(concomp.AbsPos.Y * (1 - Math.Abs(u.ArrowDir.Y)) + pu.Location.Y * Math.Abs(u.ArrowDir.Y)));
			}
			else
			{
				u.ArrowDir = Vector2D.UnitX;
				u.ArrowPos = new Vector2D(pu.Location.X * 0.5f, pu.Location.Y);
			}

			// Stores the angle between the unit arrow and each port's flow direction; input
			// directions are reversed first, so flow into the unit is compared the same way as
			// flow out.
			foreach (Connector con in pu.Connectors)
			{

				SankeyPortData p = this._portData[con];
				if (con.CType == ConIO.Outp)
				{
					p.CompareValue = u.ArrowDir.Angle(p.ArrowDir);
				}
				else
				{
					p.CompareValue = u.ArrowDir.Angle(-1f * p.ArrowDir);
				}
			}
		}

		/// <summary>
		/// Builds the drawable twin of one pipe and returns the running maximum of the scaled
		/// values. The value stays 1 when no model is loaded or the variable is missing or not
		/// REAL, which gives such pipes equal widths. Needs CalculateDirections to have run for
		/// both end units.
		/// </summary>
		private double CalculatePipe(Pipe w, double sankey_max)
		{
			string simname = HumanToAsciiConversion.SumoName(w, SankeySymbol);
			double flow = 1;
			SankeyPipeData p = new SankeyPipeData();
			this._pipeData[w] = p;
			p.NativeValue = 0;
			p.GeneratedPipe = new Pipe();
			p.GeneratedPipe.Parent = w.Parent;
			p.GeneratedPipe.Identifier = w.Identifier;
			p.GeneratedPipe.PipeStyle = this._sankey;
			Connector inpconnector = this._portData[w.Input].GeneratedPort;
			Connector outconnector = this._portData[w.Output].GeneratedPort;
			p.GeneratedPipe.InputDir = w.InputDir;
			p.GeneratedPipe.OutputDir = w.OutputDir;
			p.GeneratedPipe.InputStart = w.InputStart;
			p.GeneratedPipe.OutputStart = w.OutputStart;
			p.GeneratedPipe.Input = inpconnector;
			p.GeneratedPipe.Output = outconnector;
			inpconnector.Pipes.Add(p.GeneratedPipe);
			outconnector.Pipes.Add(p.GeneratedPipe);

			if (this._table.Project.Engine.IsModelLoaded && this._table.Project.Engine.Core.Variables.ContainsKey(simname))
			{
				Sumo.Engine.Variable v = this._table.Project.Engine.Core.Variables[simname];
				if (v.Type == CType_e.REAL)
				{
					flow = this._table.Project.Engine.GetCurrentValue(v.FullName);
					try
					{
						// Steps in order: convert to the display unit, keep the unscaled value for
						// labels and tooltips, cap, clamp negatives to 0, apply the chosen
						// function. For example, 250 capped at 100 stays 100 under identity and
						// becomes about 4.6 under log.
						flow = UnitConverter.MasterInstance.FromNative(flow, this.MUnit, v.Unit);
						p.NativeValue = flow;
						if (this.cb_cap.Checked && flow > (double)this.nud_max.Value)
						{
							flow = (double)this.nud_max.Value;
						}
						if (flow < 0)
						{
							flow = 0.0;
						}
						flow = this.functions[this.cb_function.SelectedIndex](flow);
						if (flow > sankey_max)
						{
							sankey_max = flow;
						}
					}
					catch (Exception)
					{
						flow = 0;
						p.NativeValue = Double.NaN;
					}
				}
			}
			p.CalculatedValue = flow;
			return sankey_max;
		}

		/// <summary>
		/// Sets port widths from pipe values times widthMulti, which is max width divided by the
		/// largest value, so the largest pipe gets the full max width. It then stacks inputs and
		/// outputs side by side, centred on the arrow axis.
		/// </summary>
		private void CalculateProcessUnits(ProcUnit pu, double widthMulti)
		{
			SankeyProcUnitData u = this._unitData[pu];
			u.WidthIn = 0;
			u.WidthOut = 0;
			List<SankeyPortData> ps = new List<SankeyPortData>();
			foreach (Connector con in pu.Connectors)
			{
				SankeyPortData p = this._portData[con];
				ps.Add(p);
				if (con.Pipes.Count > 0)
				{

					// Only the first pipe on each connector counts; its entry was filled by
					// CalculatePipe earlier in the same paint.
					double width = this._pipeData[con.Pipes[0]].CalculatedValue * widthMulti;
					if (Double.IsNaN(width) || Double.IsInfinity(width))
					{
						// A log of 0 gives an infinite width, which is replaced by half the
						// maximum width.
						width = SumoSettings.GUISettings.SankeyPipeMaxWidth * 0.5;
					}
					p.Width = (float)width;

					if (con.CType == ConIO.Inp)
					{
						u.WidthIn += width;
					}
					else
					{
						u.WidthOut += width;
					}
				}
			}
			ps.Sort();
			// Each port is placed at the centre of its slot. With inputs 10 and 30 wide, WidthIn
			// is 40 and xin starts at -20: the first port lands at -15, and the second at +5 after
			// xin has moved to -10.
			double xin = -u.WidthIn * 0.5;
			double xout = -u.WidthOut * 0.5;
			Vector2D dir = u.ArrowDir;
			Vector2D sideways = u.ArrowDir.Right();
			foreach (SankeyPortData p in ps)
			{
				double halfwidth = p.Width * 0.5;
				if (p.Port.CType == ConIO.Inp)
				{
					xin += halfwidth;
					// Inputs sit half an arrow length behind ArrowPos and outputs half ahead;
					// outputs use the opposite sideways sign.
					p.GeneratedPort.AbsPos = u.ArrowPos - 0.5f * u.ArrowWidth * dir + sideways * (float)(xin);
					xin += halfwidth;
				}
				else
				{
					xout += halfwidth;
					p.GeneratedPort.AbsPos = u.ArrowPos + 0.5f * u.ArrowWidth * dir - sideways * (float)(xout);
					xout += halfwidth;
				}
			}
		}

		/// <summary>
		/// Draws two filled bands in screen coordinates: the inflow band from the back edge to the
		/// centre, WidthIn wide, and the outflow band from the centre to the front, WidthOut wide.
		/// Units marked by Rule_SankeyRole also get a red arrow shape, and names are centred above
		/// the arrow.
		/// </summary>
		private void DrawArrow(Graphics gr, ProcUnit pu, float zoom)
		{
			SankeyProcUnitData u = this._unitData[pu];
			float arrowWidth = u.ArrowWidth;
			Vector2D pos = zoom * this._unitData[pu].ArrowPos;
			Vector2D dir = u.ArrowDir;
			// _br is static and shared, so its colour is set right before each fill.
			_br.Color = this._sankey.DefaultColor;

			dir *= zoom;
			Vector2D dir2 = dir.Right();
			dir *= 0.5f * arrowWidth;
			dir2 *= 0.5f;
			using (GPWrapper gpw = new GPWrapper())
			{
				gpw.Start(pos - dir + dir2 * (float)u.WidthIn);
				gpw.LineTo(pos + dir2 * (float)u.WidthIn);
				gpw.LineTo(pos - dir2 * (float)u.WidthIn);
				gpw.LineTo(pos - dir - dir2 * (float)u.WidthIn);
				gr.FillPath(_br, gpw.ClosePath());
				gpw.Start(pos + dir + dir2 * (float)u.WidthOut);
				gpw.LineTo(pos + dir2 * (float)u.WidthOut);
				gpw.LineTo(pos - dir2 * (float)u.WidthOut);
				gpw.LineTo(pos + dir - dir2 * (float)u.WidthOut);
				gr.FillPath(_br, gpw.ClosePath());

				// From here dir2 spans half the arrow width sideways, which sets the size of the
				// red marker.
				dir2 *= arrowWidth;

				if (pu.Rule_SankeyRole)
				{
					gpw.Start(pos - .5f * dir);
					gpw.LineTo(pos - dir + dir2);
					gpw.LineTo(pos + dir2 + dir * 0.5f);
					gpw.LineTo(pos + dir);
					gpw.LineTo(pos - dir2 + dir * 0.5f);
					gpw.LineTo(pos - dir - dir2);
					_br.Color = Color.Red;
					gr.FillPath(_br, gpw.ClosePath());
				}
			}
			if (pu.ShowName)
			{
				_br.Color = Color.Black;
				SizeF size = gr.MeasureString(pu.VisibleName, SystemFonts.DefaultFont);
				Vector2D _size = new Vector2D(size.Width * 0.5f, size.Height);
				gr.DrawString(pu.VisibleName, SystemFonts.DefaultFont, _br, (PointF)(pos - arrowWidth * zoom * Vector2D.UnitY - _size));
			}
		}

		/// <summary>
		/// Draw 2 images. One of the units and another masks of the pipes showing their IDs
		/// </summary>
		public void paintUnitsAndPipes(Graphics gr)
		{
			this.DataLock.Protect(() =>
			{
				// Starting at 1 makes widthMulti the plain max width when every value is 1 or
				// less, so small values are never scaled up.
				double sankey_max = 1;
				Graphics gr_pipes = Graphics.FromImage(this._pipebitmap);
				_br.Color = Color.Black;
				// Clearing the mask to black means only pixels covered by a pipe ID give a pipe in
				// SelectPipe.
				gr_pipes.FillRectangle(_br, 0, 0, this._pipebitmap.Width, this._pipebitmap.Height);
				float ff = 1.0f;

				// Both surfaces scroll by the same offset, so mask pixels line up with what is on
				// screen.
				gr.TranslateTransform(-this._plantview.ScrollHorizontal, -this._plantview.ScrollVertical);
				gr_pipes.TranslateTransform(-this._plantview.ScrollHorizontal, -this._plantview.ScrollVertical);

				bool scalefonts = INIManager.Instance.GetBoolean("ScaleText");

				ff = this._plantview.Zoom;

				gr.SmoothingMode = SmoothingMode.AntiAlias;
				this._portData.Clear();
				this._unitData.Clear();
				this._pipeData.Clear();
				// The order matters: pipes need port data from the first pass, and port placement
				// needs every pipe value and the final maximum.
				foreach (ProcUnit pu in this._table.Units.Values)
				{
					this.CalculateDirections(pu);
				}

				foreach (Pipe w in this._table.Pipes.Values)
				{
					sankey_max = this.CalculatePipe(w, sankey_max);
				}

				foreach (ProcUnit pu in this._table.Units.Values)
				{
					this.CalculateProcessUnits(pu, SumoSettings.GUISettings.SankeyPipeMaxWidth / sankey_max);
				}


				// Draw pipes
				foreach (Pipe w in this._table.Pipes.Values)
				{
					SankeyPipeData p = this._pipeData[w];
					this._sankey.MaxValue = (float)sankey_max;
					this._sankey.Value = (float)p.CalculatedValue;
					this._sankey.Selected = (w == this._plantview.SelectedPipe);
					p.GeneratedPipe.Paint(gr, ff, false);
					// Draws the same pipe into the mask, with its ID encoded as colour.
					p.GeneratedPipe.PipeStyle.DrawPipeID(gr_pipes, ff, w, 1.2f);
				}

				// Draw Procunits
				foreach (ProcUnit pu in this._table.Units.Values)
				{
					// Only regular units get an arrow.
					if (pu.Shared.MultiPU.ProcUnitType == ProcUnitType.Regular)
					{
						DrawArrow(gr, pu, ff);
					}
				}

				if (this.ShowNumbers)
				{
					foreach (Pipe w in this._table.Pipes.Values)
					{
						SankeyPipeData p = this._pipeData[w];
						p.GeneratedPipe.PaintName(gr, ff, this._formatter.Format(p.NativeValue) + this.MUnit);
					}
				}
				gr_pipes.Dispose();
			});
		}

		/// <summary>
		/// Takes client coordinates and returns the pipe whose ID colour is at that pixel, or null
		/// outside the bitmap or over empty space.
		/// </summary>
		public Pipe SelectPipe(int x, int y)
		{
			if (x >= this._pipebitmap.Width || x < 0 || y >= this._pipebitmap.Height || y < 0)
				return null;
			int id = DConv.IDFromColor(this._pipebitmap.GetPixel(x, y));
			if (id >= 0)
			{
				if (this._table.Pipes.ContainsKey(id))
				{
					return this._table.Pipes[id];
				}
			}
			return null;
		}

		private void MsMove_None(float curx, float cury)
		{
			Connector prevConn = this._plantview.SelectedConn;
			Pipe prevWire = this._plantview.SelectedPipe;
			// The hovered pipe becomes the selected pipe, which paint highlights.
			this._plantview.SelectedPipe = SelectPipe(this._mrealpos.X, this._mrealpos.Y);

			Pipe cwire = this._plantview.SelectedPipe;
			if (cwire != null)
			{
				// Shows the unformatted native value.
				ToolTipWindow.ShowToolTip(SankeySymbol, string.Format("{0} {1}", this._pipeData[cwire].NativeValue, MUnit), -5, -5, 5, 5, 0, 0);
			}
			// Repaints only when the hovered pipe changes, so moving within one pipe does not
			// trigger a redraw.
			if (prevWire != this._plantview.SelectedPipe)
			{
				this.Refresh();
			}
		}

		private void SankeyContainer_MouseMove(object sender, MouseEventArgs e)
		{
			this._mrealpos = e.Location;
			this._mpos = this._plantview.TableCoords(e.X, e.Y);

			switch (this._dragging)  //depending on hit despick, behave different
			{
				case DragEnum.None:
					this.MsMove_None(e.X, e.Y);
					break;
				case DragEnum.DragBoard:
					this.MsMove_DragBoard(e.Location);
					break;
			}
		}

		/// <summary>
		/// Moves the scrollbars by the table distance since the drag started, converted to pixels.
		/// Their change handler updates PlantView. Redraw stays off meanwhile, so only the single
		/// refresh at the end draws.
		/// </summary>
		private void MsMove_DragBoard(Point realmousepos)
		{
			this.Redraw = false;
			if (this._hscrollbar != null)
				this._hscrollbar.Value -= (int)((this._mpos.X - this._mposstart.X) * this._plantview.Zoom);
			if (this._vscrollbar != null)
				this._vscrollbar.Value -= (int)((this._mpos.Y - this._mposstart.Y) * this._plantview.Zoom);
			// Re-reading the table position after the scroll keeps the grabbed point under the
			// cursor for the next move.
			this._mpos = this._plantview.TableCoords(realmousepos.X, realmousepos.Y);
			this.Redraw = true;
			this.PleaseRefresh(false);
		}

		private void SankeyContainer_MouseDown(object sender, MouseEventArgs e)
		{
			this._mrealpos = e.Location;
			this._mpos = this._plantview.TableCoords(e.X, e.Y);

			// A middle-button press starts panning; the table point under the cursor becomes the
			// anchor.
			if (e.Button == MouseButtons.Middle && this._dragging == DragEnum.None)
			{
				this._dragging = DragEnum.DragBoard;
				this._mposstart = this._mpos;
			}
		}

		/// <summary>
		/// Decides whether the user clicked on a pipe terminal, but off the wire.
		/// </summary>
		/// <param name="mpos"></param>
		/// <returns></returns>
		private ProcUnit SelectPUMargin(PointF mpos)
		{
			foreach (ProcUnit pu in this._plantview.SelectedUnits)
			{
				// A hit needs the point inside the unit box grown by 20 on each side, and farther
				// from Location than half the box diagonal. For a 40 by 30 unit the half diagonal
				// is 25, so a point 30 away matches.
				if (mpos.X > pu.Left - 20 && mpos.Y > pu.Top - 20 && mpos.X < pu.Left + pu.Width + 20 && mpos.Y < pu.Top + pu.Height + 20)
				{
					this._dragVec = (Vector2D)mpos - (Vector2D)pu.Location;
					if (this._dragVec.Length * this._dragVec.Length * 4 > pu.Width * pu.Width + pu.Height * pu.Height)
					{
						return pu;
					}
				}
			}
			return null;
		}

		private void SankeyContainer_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Middle)
			{
				if (this._dragging == DragEnum.DragBoard)
				{
					this._dragging = DragEnum.None;
				}
				this.ForceBoundaryFix();
			}
			this.PleaseRefresh(false);
		}

		/// <summary>
		/// Zoom is the smaller of 2·Width/plant width and (Height − 2·header bottom)/plant height.
		/// For example, width 600 over 300 gives 4, and (400 − 56)/172 gives 2, so the zoom is 2.
		/// The view is then centred on a point computed from the plant bounds.
		/// </summary>
		public void ZoomToPlantView()
		{
			this.Redraw = false;
			RectangleF rectf = this._table.GetPlantBoundaries();
			float mulx = 2 * this.Width / rectf.Width;
			float muly = (this.Height - this.cb_function.Bottom * 2) / rectf.Height;
			float mul = muly < mulx ? muly : mulx;
			this._plantview.ZoomAt(0, 0, mul);
			PointF p = new PointF(0.5f * rectf.Left + rectf.Width * 0.25f, rectf.Top + rectf.Height * 0.5f);
			this.JumpToPoint(p);
			this.PleaseRefresh(true);
		}

		/// <summary>
		/// Scroll limits are the plant bounds padded by 10% of their size on each side, scaled by
		/// zoom. For example, Left 0 and Width 100 at zoom 1 give a minimum of −10 and a maximum of
		/// 110 minus the control width. Skipped while hidden.
		/// </summary>
		public void ForceBoundaryFix()
		{
			if (!Visible)
				return;
			RectangleF r = this._table.GetPlantBoundaries();
			float top = r.Top - r.Height * .1f;
			float left = r.Left - r.Width * .1f;
			float bot = r.Bottom + r.Height * .1f;
			float right = r.Right + r.Width * .1f;
			//Set bounds.
			if (this._hscrollbar != null)
			{
				this._hscrollbar.ViewArea = this.Width * this._plantview.Zoom;
				this._hscrollbar.PreferredMinimum = left * this._plantview.Zoom;
				this._hscrollbar.PreferredMaximum = right * this._plantview.Zoom - this.Width;
			}
			if (this._vscrollbar != null)
			{
				this._vscrollbar.ViewArea = Height * this._plantview.Zoom;
				this._vscrollbar.PreferredMinimum = top * this._plantview.Zoom;
				this._vscrollbar.PreferredMaximum = bot * this._plantview.Zoom - this.Height;
			}
		}

		public void PleaseRefresh(bool forcerefresh = false)
		{
			// A forced request sets Redraw and leaves it set; otherwise nothing is drawn while
			// Redraw is false, as during a drag.
			Redraw |= forcerefresh;

			if (Redraw)
			{
				if (this.InvokeRequired)
				{
					this.Invoke(new MethodInvoker(delegate ()
					{
						this.Refresh();
					}));
				}
				else
				{
					this.Refresh();
				}
			}
		}

		/// <summary>
		/// Writes the chart settings as attributes of a self-closing sankey element; FromXML reads
		/// the same names.
		/// </summary>
		public void ObjectXML(IStringBuilder sbuilder, string tab)
		{
			ProjectXmlHelper.StartXmlTag(sbuilder, "sankey");
			ProjectXmlHelper.AddXmlParam(sbuilder, "sumosymbol", SankeySymbol);
			ProjectXmlHelper.AddXmlParam(sbuilder, "munit", MUnit);
			ProjectXmlHelper.AddXmlParam(sbuilder, "func", this.cb_function.SelectedIndex.ToString());
			ProjectXmlHelper.AddXmlParam(sbuilder, "cap", this.cb_cap.Checked.ToString());
			ProjectXmlHelper.AddXmlParam(sbuilder, "max", this.nud_max.Value.ToString());
			sbuilder.Append("/>\n");
		}

		public void FromXML(XmlNode node, WorkingTable table)
		{
			// The table is set first because the two property setters below call PositionHeaders,
			// which reads it.
			this._table = table;
			SankeySymbol = ProjectXmlHelper.ReadParamString(node, "sumosymbol", "Q");
			// The munit default is a marker string that is passed through as it stands.
			MUnit = ProjectXmlHelper.ReadParamString(node, "munit", "!!SystemDefault!!");
			this.cb_function.SelectedIndex = ProjectXmlHelper.ReadParamInt(node, "func", 0);
			this.cb_cap.Checked = ProjectXmlHelper.ReadParamBool(node, "cap", false);
			this.nud_max.Value = (decimal)ProjectXmlHelper.ReadParamDouble(node, "max", 0.0);
		}

		/// <summary>
		/// Implementation processing resizing control.
		/// </summary>
		private void SankeyContainer_Resize(object sender, EventArgs e)
		{
			try
			{
				SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "RESIZE: sankey");
				if (this.Width <= 0 || this.Height <= 0 || this._table == null)
					return;
				if (this._pipebitmap != null)
					this._pipebitmap.Dispose();
				// The mask must match the client size, since SelectPipe indexes it with mouse
				// coordinates.
				this._pipebitmap = new Bitmap(this.Width, this.Height);

				this.ZoomToPlantView();

				this.ForceBoundaryFix();
				this.PleaseRefresh(false);
			}
			catch (Exception ex)
			{
				SumoLogger.LogError(LogCategory.GUI_OPERATION, "Resize Error");
				SumoLogger.LogException(ex);
				SumoMessageBox.Show("Resize error occured. Please send the log to support@simvendor.example (logs are found at View->Directories->Logs)");
			}
		}

		/// <summary>
		/// Finds the table point now at the control's centre and scrolls by its offset from center,
		/// converted to pixels, so center ends up in the middle. The scrollbars are then synced
		/// without firing the scroll handler.
		/// </summary>
		protected void JumpToPoint(PointF center)
		{
			PointF shift = this._plantview.TableCoords(this.Width * .5f, this.Height * .5f);
			this._plantview.ScrollHorizontal -= (int)((shift.X - center.X) * this._plantview.Zoom);
			this._plantview.ScrollVertical -= (int)((shift.Y - center.Y) * this._plantview.Zoom);

			this._ignorescroll = true;
			this._hscrollbar.Value = this._plantview.ScrollHorizontal;
			this._vscrollbar.Value = this._plantview.ScrollVertical;
			this._ignorescroll = false;
		}

		public void UpdateFromEngine(ProtoEngine engine)
		{
			// Rebuilds the header, whose variable name is looked up in the engine's variables.
			this.PositionHeaders();
		}

		public void RegisterListeners()
		{
		}

		private void pb_numbers_MouseEnter(object sender, EventArgs e)
		{
			var pictureBox = (PictureBox)sender;
			pictureBox.BackColor = Color.LightBlue;
			var curPos = this.pb_numbers.PointToClient(System.Windows.Forms.Cursor.Position);

			ToolTipWindow.ShowToolTip(
				 "",
				 LanguageSupport.Instance().Translate("@TR_SANKEYCHART_TOOLTIP_NUMBERS"),
				 0,
				 0,
				 this.pb_numbers.Width,
				 this.pb_numbers.Height,
				 curPos.X,
				 curPos.Y);
		}

		private void pb_numbers_MouseLeave(object sender, EventArgs e)
		{
			var pictureBox = (PictureBox)sender;
			// Blue marks that value labels are on, white that they are off.
			pictureBox.BackColor = this.ShowNumbers ? Color.Blue : Color.White;
		}

		private void pb_numbers_Click(object sender, EventArgs e)
		{
			// Labels are drawn in paintUnitsAndPipes when ShowNumbers is set.
			this.ShowNumbers = !this.ShowNumbers;
			this.PleaseRefresh(false);
		}

		public void UnregisterListeners()
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			this._pipebitmap.Dispose();
			base.Dispose(disposing);
		}
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.cb_cap = new System.Windows.Forms.CheckBox();
			this.cb_function = new System.Windows.Forms.ComboBox();
			this.nud_max = new System.Windows.Forms.NumericUpDown();
			this.lb_variable = new System.Windows.Forms.Label();
			this.pb_numbers = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.nud_max)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pb_numbers)).BeginInit();
			this.SuspendLayout();
			//
			// cb_cap
			//
			this.cb_cap.AutoSize = true;
			this.cb_cap.Location = new System.Drawing.Point(322, 5);
			this.cb_cap.Name = "cb_cap";
			this.cb_cap.Size = new System.Drawing.Size(126, 21);
			this.cb_cap.TabIndex = 2;
			this.cb_cap.Text = "maximum value";
			this.cb_cap.UseVisualStyleBackColor = true;
			this.cb_cap.CheckedChanged += new System.EventHandler(this.cb_cap_CheckedChanged);
			//
			// cb_function
			//
			this.cb_function.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_function.FormattingEnabled = true;
			this.cb_function.Items.AddRange(new object[] {
            "Identity",
            "Logaritmic"});
			this.cb_function.Location = new System.Drawing.Point(109, 4);
			this.cb_function.Name = "cb_function";
			this.cb_function.Size = new System.Drawing.Size(159, 24);
			this.cb_function.TabIndex = 3;
			this.cb_function.SelectedIndexChanged += new System.EventHandler(this.cb_function_SelectedIndexChanged);
			//
			// nud_max
			//
			this.nud_max.Enabled = false;
			this.nud_max.Location = new System.Drawing.Point(443, 4);
			this.nud_max.Maximum = new decimal(new int[] {
            -1,
            -1,
            -1,
            0});
			this.nud_max.Name = "nud_max";
			this.nud_max.Size = new System.Drawing.Size(120, 22);
			this.nud_max.TabIndex = 4;
			this.nud_max.ValueChanged += new System.EventHandler(this.nud_max_ValueChanged);
			//
			// lb_variable
			//
			this.lb_variable.AutoSize = true;
			this.lb_variable.Location = new System.Drawing.Point(3, 6);
			this.lb_variable.Name = "lb_variable";
			this.lb_variable.Size = new System.Drawing.Size(64, 17);
			this.lb_variable.TabIndex = 5;
			this.lb_variable.Text = "Q (m3/d)";
			//
			// pb_numbers
			//
			this.pb_numbers.BackgroundImage = global::Sumo.Support.DataManipulation.ImageCache.TimeChart_Full;
			this.pb_numbers.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.pb_numbers.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pb_numbers.Location = new System.Drawing.Point(6, 36);
			this.pb_numbers.Name = "pb_numbers";
			this.pb_numbers.Size = new System.Drawing.Size(30, 30);
			this.pb_numbers.TabIndex = 6;
			this.pb_numbers.TabStop = false;
			this.pb_numbers.Click += new System.EventHandler(this.pb_numbers_Click);
			this.pb_numbers.MouseEnter += new System.EventHandler(this.pb_numbers_MouseEnter);
			this.pb_numbers.MouseLeave += new System.EventHandler(this.pb_numbers_MouseLeave);
			//
			// SankeyContainer
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.pb_numbers);
			this.Controls.Add(this.lb_variable);
			this.Controls.Add(this.nud_max);
			this.Controls.Add(this.cb_function);
			this.Controls.Add(this.cb_cap);
			this.Name = "SankeyContainer";
			this.Size = new System.Drawing.Size(616, 392);
			this.Load += new System.EventHandler(this.SankeyContainer_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.SankeyContainer_Paint);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SankeyContainer_MouseDown);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.SankeyContainer_MouseMove);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.SankeyContainer_MouseUp);
			this.Resize += new System.EventHandler(this.SankeyContainer_Resize);
			((System.ComponentModel.ISupportInitialize)(this.nud_max)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pb_numbers)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private IContainer components;

		private CheckBox cb_cap;
		private ComboBox cb_function;
		private NumericUpDown nud_max;
		private Label lb_variable;
		/// <summary>
		/// Math.Log returns negative infinity for 0 and negative values for inputs below 1;
		/// CalculateProcessUnits replaces non-finite widths.
		/// </summary>
		private static System.Func<double, double> f_identity = x => x;
		private static System.Func<double, double> f_logarithmic = x => Math.Log(x);

		private static System.Drawing.SolidBrush _br = new System.Drawing.SolidBrush(Color.Black);
		/// <summary>
		/// Off-screen mask of pipe IDs, the same size as the control.
		/// </summary>
		private Bitmap _pipebitmap;
		private PictureBox pb_numbers;
	}
}
