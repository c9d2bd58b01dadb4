/*
 * Plots each series against a chosen X variable instead of time. The X variable is held in a
 * VariableItem; assigning it rewrites the axis label and resets the chart. ObjectXML first writes
 * all point data to a binary file through SimpleBinaryTimeChartSerializer, then writes chart
 * settings and one element per series as XML. FromXML reads the settings, recreates the series in
 * XML order while collecting them in a list, and only then hands that list to the serializer, so
 * each data block is matched to its line by position. Clone recreates simulated series from their
 * variable and copies measured ones.
 */
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using System;
using System.IO;
using System.Xml;
using Sumo.Logic.Projects.V1;
using Sumo.Engine.Interfaces;
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Sumo.Engine;
using System.Windows.Forms;
using Sumo.Support.Logging;

namespace Sumo.GUI.Charts.Timecharts {
	///<summary>
	///an XY-plot - a timecharts that plots a value against another
	///</summary>
	class XYChart : TimeChart {
		/// <summary>
		/// Written only through SumoNameXAxle and read by UpdateFromEngine, which refreshes it from
		/// the engine and takes the X unit from the variable it refers to.
		/// </summary>
		VariableItem _sumonamexaxle;
		///<summary>Gets/Sets the SumoName to use on the X axle</summary>
		public VariableItem SumoNameXAxle {
			get => _sumonamexaxle;
			// Any assignment, even of the current item, resets the chart, turns Fast off and
			// redraws. The value must not be null, since ComputeFormattedName is called on it.
			set {
				_sumonamexaxle = value;
				_chart.XAxle = _sumonamexaxle.ComputeFormattedName(-1);
				_chart.Reset();
				_chart.Fast = false;
				Refresh();
			}
		}

		///<summary>constructor</summary>
		///<inheritdoc/>
		public XYChart(BasicProject project, double stoptime) : base(project, stoptime) {
			DoubleBuffered = true;
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
		}

		///<inheritdoc/>
		public override object Clone() {
			// The source chart's MaxX is passed where the constructor expects a stop time.
			var ret = new XYChart(_project, _chart.MaxX);
			_chart.CloneTo(ret.Chart);
			// Timelines are cleared after CloneTo so the loop below is the only source of the
			// copy's lines.
			ret._chart.TimeLines.Clear();
			ret.SumoNameXAxle = SumoNameXAxle;

			//Simulated series are recreated from their reference, measured series are cloned.
			foreach (TimeLine tl in _chart.TimeLines) {
				// A measured line has a null Reference, so it is cloned with its points.
				if (tl.Reference != null) {
					ret.AddSimulatedParameter(tl.Reference, tl.ArrayIndex);
				} else {
					ret.AddMeasuredLine(tl.Clone(ret._chart));
				}
			}
			return ret;
		}

		///<inheritdoc/>
		protected override void InitCharts(double stoptime, string mode) {
			_chart.YAxle = "Value";
			_chart.AutoXMin = _chart.AutoXMax = AutoMode.Growing;
			_chart.AutoYMax = _chart.AutoYMin = true;
			// This msec conversion with factor 1.0 is only a starting value. UpdateFromEngine
			// replaces it once the X variable resolves to a unit.
			_chart.XAxleConversion = new UnitConverter.Conversion {
				Factor = 1.0,
				NativeUnit = "msec",
				UnitName = "msec"
			};
			Scale(stoptime, mode);
			// The chart starts with the X variable "Sumo__Time", so it behaves like a plot against
			// time until another X variable is set.
			SumoNameXAxle = VariableItem.Create(_project.Engine, _project.Plant, "Sumo__Time");
		}

		///<inheritdoc/>
		public override void UpdateFromEngine(ProtoEngine engine) {
			base.UpdateFromEngine(engine);
			_sumonamexaxle.UpdateFromEngine(engine);
			if (_sumonamexaxle.ReferredVariable != null) {
				// First asks for a conversion from the variable's unit to the unit name already in
				// use. If none exists, the second call falls back to "!!SystemDefault!!".
				_chart.XAxleConversion = UnitConverter.MasterInstance.GetConversion(_sumonamexaxle.ReferredVariable.Unit, _chart.XAxleConversion.UnitName);
				if (_chart.XAxleConversion == null) {
					_chart.XAxleConversion = UnitConverter.MasterInstance.GetConversion(_sumonamexaxle.ReferredVariable.Unit, "!!SystemDefault!!");
				}
				_chart.XAxle = SumoNameXAxle.ComputeFormattedName(-1);
				_chart.Fast = false;
				// With autoscale on, each minimum is set to +infinity and each maximum to
				// -infinity. Any real point then replaces both, so the first plotted point (3, 7)
				// gives the range [3,3] by [7,7], which later points grow.
				if (_chart.AutoScale) {
					_chart.MinY = double.PositiveInfinity;
					_chart.MinX = double.PositiveInfinity;
					_chart.MaxY = double.NegativeInfinity;
					_chart.MaxX = double.NegativeInfinity;
				}
			}
		}

		///<inheritdoc/>
		public override void Scale(double stopTime, string mode) {
			// The chart is locked only for a non-positive stop time in "dynamic" mode. For
			// example, 0 with "dynamic" locks it, while 10 with "dynamic" or 0 with any other mode
			// does not.
			_chart.Locked = stopTime <= 0 && mode == "dynamic";
			_chart.AutoScale = true;
			_chart.HackFixXMaxAuto = 0;
		}

		///<inheritdoc/>
		protected override void MasterInstance_CurrentUnitSystemChanged(object sender, EventArgs e) {
			// Only the X bounds are inverted here, before the base handler runs, so X values
			// arriving after the unit change set the range afresh.
			if (Chart.AutoScale) {
				_chart.MinX = double.PositiveInfinity;
				_chart.MaxX = double.NegativeInfinity;
			}
			base.MasterInstance_CurrentUnitSystemChanged(sender, e);
		}

		///<inheritdoc/>
		protected override IVariablesListener GetNewVariableListener(TimeLine tl) {
			// Each line gets its own XYListener, tied to this chart and the project's engine.
			return new XYListener(this, tl, _project.Engine);
		}

		///<inheritdoc/>
		public override void ObjectXML(IStringBuilder sbuilder, string tab, string datPath) {
			// The data file is named from Identifier, for example "xy4.dat", and only the name,
			// not the path, is stored in the XML as datasrc.
			string datafile = string.Format("xy{0}.dat", Identifier);
			// saveAllX is true, so every line writes its own X block followed by its Y block, in
			// TimeLines order. FromXML relies on the XML series elements below being in the same
			// order.
			new SimpleBinaryTimeChartSerializer().Save(_chart, _project, Path.Combine(datPath, datafile), true);
			sbuilder.Append(tab + "<xychart");
			ProjectXmlHelper.AddXmlParam(sbuilder, "title", Title);
			ProjectXmlHelper.AddXmlParam(sbuilder, "xaxle", SumoNameXAxle.FullName);
			ProjectXmlHelper.AddXmlParam(sbuilder, "autoscale", _chart.AutoScale.ToString());
			// Window mode stores False in both autoxmax and autoxmin, and True in windowmode.
			// FromXML applies windowmode last so it overrides them.
			ProjectXmlHelper.AddXmlParam(sbuilder, "autoxmax", (_chart.AutoXMax==AutoMode.Growing).ToString());
			ProjectXmlHelper.AddXmlParam(sbuilder, "autoymax", _chart.AutoYMax.ToString());
			ProjectXmlHelper.AddXmlParam(sbuilder, "autoxmin", (_chart.AutoXMin == AutoMode.Growing).ToString());
			ProjectXmlHelper.AddXmlParam(sbuilder, "autoymin", _chart.AutoYMin.ToString());
			ProjectXmlHelper.AddXmlParam(sbuilder, "windowsize", SumoConverter.ToString(_chart.AutoXWindow));
			ProjectXmlHelper.AddXmlParam(sbuilder, "windowmode", (_chart.AutoXMax == AutoMode.Window).ToString());
			ProjectXmlHelper.AddXmlParam(sbuilder, "maxx", SumoConverter.ToString(_chart.MaxX));
			ProjectXmlHelper.AddXmlParam(sbuilder, "maxy", SumoConverter.ToString(_chart.MaxY));
			ProjectXmlHelper.AddXmlParam(sbuilder, "minx", SumoConverter.ToString(_chart.MinX));
			ProjectXmlHelper.AddXmlParam(sbuilder, "miny", SumoConverter.ToString(_chart.MinY));
			ProjectXmlHelper.AddXmlParam(sbuilder, "splitx", _chart.SplitX.ToString());
			ProjectXmlHelper.AddXmlParam(sbuilder, "splity", _chart.SplitY.ToString());
			ProjectXmlHelper.AddXmlParam(sbuilder, "decx", _chart.XFormat.Decimals.ToString());
			ProjectXmlHelper.AddXmlParam(sbuilder, "decy", _chart.YFormat.Decimals.ToString());
			ProjectXmlHelper.AddXmlParam(sbuilder, "xunit", _chart.XAxleConversion.UnitName);
			ProjectXmlHelper.AddXmlParam(sbuilder, "datasrc", datafile);
			ProjectXmlHelper.AddXmlParam(sbuilder, "yalter", ((int)_chart.AlterFunction).ToString());
			sbuilder.Append(">\n");
			foreach (TimeLine tl in _chart.TimeLines) {
				string tagName = null;
				// A null Reference marks a measured series, which is written without a sumopath.
				if (tl.Reference != null) {
					tagName = "simulated_serie";
				} else {
					tagName = "measured_serie";
				}

				sbuilder.Append(tab + "  <" + tagName);
				ProjectXmlHelper.AddXmlParam(sbuilder, "name", tl.Name);
				//x split is not needed!! we already have x parameter
				ProjectXmlHelper.AddXmlParam(sbuilder, "arrayindex", tl.ArrayIndex.ToString());
				ProjectXmlHelper.AddXmlParam(sbuilder, "color", tl.Color.Name);
				ProjectXmlHelper.AddXmlParam(sbuilder, "colorR", tl.Color.R.ToString());
				ProjectXmlHelper.AddXmlParam(sbuilder, "colorG", tl.Color.G.ToString());
				ProjectXmlHelper.AddXmlParam(sbuilder, "colorB", tl.Color.B.ToString());
				ProjectXmlHelper.AddXmlParam(sbuilder, "colorA", tl.Color.A.ToString());
				ProjectXmlHelper.AddXmlParam(sbuilder, "enabled", tl.Visible.ToString());
				if (tl.Reference != null) {
					ProjectXmlHelper.AddXmlParam(sbuilder, "sumopath", tl.Reference.FullName);
				}
				sbuilder.Append("/>\n");
			}

			sbuilder.Append(tab + "</xychart>\n");
		}

		///<inheritdoc/>
		public override void FromXML(XmlNode node) {
			// Both title and xaxle must be present: a missing attribute makes the indexer return
			// null, and reading Value then throws.
			Title = node.Attributes["title"].Value;
			string xaxle = node.Attributes["xaxle"].Value;

			_chart.AutoScale = ProjectXmlHelper.ReadParamBool(node, "autoscale", _chart.AutoScale);
			// True maps to Growing and False to None. Window is restored only by the windowmode
			// check below.
			_chart.AutoXMax = ProjectXmlHelper.ReadParamBool(node, "autoxmax", _chart.AutoXMax == AutoMode.Growing) ? AutoMode.Growing : AutoMode.None;
			_chart.AutoYMax = ProjectXmlHelper.ReadParamBool(node, "autoymax", _chart.AutoYMax);
			_chart.AutoXMin = ProjectXmlHelper.ReadParamBool(node, "autoxmin", _chart.AutoXMin == AutoMode.Growing) ? AutoMode.Growing : AutoMode.None;
			_chart.AutoYMin = ProjectXmlHelper.ReadParamBool(node, "autoymin", _chart.AutoYMin);
			bool windowmode = ProjectXmlHelper.ReadParamBool(node, "windowmode", false);
			_chart.AutoXWindow = (float)ProjectXmlHelper.ReadParamDouble(node, "windowsize", 1.0);
			if (windowmode) {
				_chart.AutoXMax = _chart.AutoXMin = AutoMode.Window;
			}
			_chart.MaxX = ProjectXmlHelper.ReadParamDouble(node, "maxx", _chart.MaxX);
			_chart.MaxY = ProjectXmlHelper.ReadParamDouble(node, "maxy", _chart.MaxY);
			_chart.MinX = ProjectXmlHelper.ReadParamDouble(node, "minx", _chart.MinX);
			_chart.MinY = ProjectXmlHelper.ReadParamDouble(node, "miny", _chart.MinY);
			_chart.SplitX = ProjectXmlHelper.ReadParamInt(node, "splitx", _chart.SplitX);
			_chart.SplitY = ProjectXmlHelper.ReadParamInt(node, "splity", _chart.SplitY);
			_chart.XFormat.Decimals = ProjectXmlHelper.ReadParamInt(node, "decx", _chart.XFormat.Decimals);
			_chart.YFormat.Decimals = ProjectXmlHelper.ReadParamInt(node, "decy", _chart.YFormat.Decimals);
			string xunit = ProjectXmlHelper.ReadParamString(node, "xunit", "!!SystemDefault!!");
			string datafile = ProjectXmlHelper.ReadParamString(node, "datasrc", "");
			// The lines in their saved order, null for a series that is not recreated, so the
			// data file's blocks are matched to their own lines.
			System.Collections.Generic.List<TimeLine> savedLines = new System.Collections.Generic.List<TimeLine>();
			int yalter = ProjectXmlHelper.ReadParamInt(node, "yalter", 0);
			// Only 0 and 1 are accepted. Any other stored value leaves AlterFunction unchanged.
			if (yalter >= 0 && yalter < 2) { _chart.AlterFunction = (AlterFunction)yalter; }
			VariableItem t = VariableItem.Create(null, _project.Plant, xaxle);
			if (t.Type != VariableType.Undefined) {
				SumoNameXAxle = t;
				_chart.XAxleConversion = UnitConverter.MasterInstance.GetConversion("?", xunit);
				_chart.XAxle = SumoNameXAxle.ComputeFormattedName(-1);
			} else {
				// When the X variable cannot be resolved, only a warning is recorded, and
				// SumoNameXAxle keeps its current value.
				_project.ErrorManager.AddError(Logic.Projects.BasicErrorTypes.Warning, LanguageSupport.Instance().Translate("@PROJECTISSUES_XAXLEMISSING", node.ParentNode.Attributes["name"]==null ? "(null)" : node.ParentNode.Attributes["name"].Value, node.Attributes["xaxle"].Value), LanguageSupport.Instance().Translate("@PROJECTISSUES_XAXLEMISSING_SUGGESTION"), 0);
			}

			foreach (XmlNode child in node.ChildNodes) {
				string name = null;
				int arrayindex = -1;
				TimeLine t2 = null;
				switch (child.Name) {
					case "simulated_serie":
						name = ProjectXmlHelper.ReadParamString(child, "name", string.Empty);
						ProjectXmlHelper.ReadParamString(child, "sumopath", name);
						string fullname = name;
						arrayindex = ProjectXmlHelper.ReadParamInt(child, "arrayindex", -1);
						// A name such as "Speed(2)" is cut to "Speed" before lookup, while
						// arrayindex is read separately.
						int pos = name.IndexOf('(');
						if (pos >= 0) {
							fullname = name.Substring(0, pos);
						}
						t = VariableItem.Create(null, _project.Plant, fullname);
						if (t.Type == VariableType.Undefined) {
							_project.ErrorManager.AddError(Logic.Projects.BasicErrorTypes.Warning, LanguageSupport.Instance().Translate("@PROJECTISSUES_TIMELINEMISSING", node.ParentNode.Attributes["name"]==null ? "(null)" : node.ParentNode.Attributes["name"].Value,child.Attributes["name"].Value), LanguageSupport.Instance().Translate("@PROJECTISSUES_TIMELINEMISSING_SUGGESTION"), 0);
							// No line is created for a missing variable; its data block is
							// skipped by position.
							t = null;
						} else {
							t2 = AddSimulatedParameter(t, arrayindex);
							t2.Visible = ProjectXmlHelper.ReadParamBool(child, "enabled", true);
						}
						break;
					case "measured_serie":
						name = ProjectXmlHelper.ReadParamString(child, "name", string.Empty);
						t2 = AddMeasuredParameter(name);
						break;
				}
				// name is set only for a saved series.
				if (name != null) {
					// Null entries are kept on purpose. If the children are a missing simulated
					// series A followed by measured series B, savedLines is [null, B], so Load
					// skips the first Y block and fills B from the second.
					savedLines.Add(t2);
				}

				if (t2 != null) {//if the node is a simulated_serie or a measured_serie and we have a valid t2
					int r, g, b, a;
					r = ProjectXmlHelper.ReadParamInt(child, "colorR", -1);
					g = ProjectXmlHelper.ReadParamInt(child, "colorG", -1);
					b = ProjectXmlHelper.ReadParamInt(child, "colorB", -1);
					a = ProjectXmlHelper.ReadParamInt(child, "colorA", 255);
					// If any of R, G or B is missing, the color comes from its stored name,
					// defaulting to Black. Alpha defaults to 255.
					if (r < 0 || g < 0 || b < 0) {
						t2.Color = System.Drawing.Color.FromName(ProjectXmlHelper.ReadParamString(child, "color", "Black"));
					} else {
						t2.Color = System.Drawing.Color.FromArgb(a, r, g, b);
					}
					// Points are keyed by x, so a repeated x keeps only its last y. With x=1,y=2
					// and then x=1,y=5, the result holds 1→5.
					System.Collections.Generic.Dictionary<double, double> d = new System.Collections.Generic.Dictionary<double, double>();
					foreach (XmlNode chld2 in child.ChildNodes) {
						double x = SumoConverter.ToDouble(chld2.Attributes["x"].Value);
						if (d.ContainsKey(x)) { d.Remove(x); }
						d.Add(x, SumoConverter.ToDouble(chld2.Attributes["y"].Value));
					}
					// These inline points can be replaced later: for each line it matches, Load
					// clears the points and refills them from the binary file.
					SetParameterData(name, d);
				}
			}

			// The file is read from ProjectDataPath. A damaged or missing file is handled inside
			// Load, which records a warning instead of throwing.
			if (!string.IsNullOrEmpty(datafile)) {
				new SimpleBinaryTimeChartSerializer().Load(_chart, _project, Path.Combine(_project.ProjectDataPath, datafile), savedLines);
			}
		}
	}
}
