/*
 * Represents one leaf of an equation: a process unit, stored by its integer identifier, optionally
 * narrowed to one connector by its original name, plus a parameter name. The unit is looked up
 * through the plant table on every call, so a removed unit gives empty code, an 80 by 80 size and
 * no painting. CheckUnit validates the variable by looking it up in unit parameters, then unit
 * code, then plant-wide equation pages. It sets the tooltip and the array flags as it goes.
 * GetElementCode reads those array flags, so its Sum(...) wrapping reflects the most recent
 * IsWorking, GetMeasurementUnit or HasParameter call. Attached marks are painted over the unit and
 * saved as child XML elements.
 */
using System.Xml;
using Sumo.GUI.Basic.EquationDefinitions.Commands;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    class EqUnitOrPort : IEqElement
    {
        IEqElement _parent;
        /// <summary>
        /// Plant identifier resolved through _table.GetUnitByID. It is -1 when loaded XML has no
        /// unit attribute.
        /// </summary>
        int _unit;
        /// <summary>
        /// Connector original name. Empty means the element refers to the whole unit.
        /// </summary>
        string _connector = "";
        /// <summary>
        /// Parameter as converted by HumanToAsciiConversion. It may end in an index such as "[2]".
        /// </summary>
        string _param = "";
        WorkingTable _table;
        /// <summary>
        /// Bounds from the last Paint, used for hit testing.
        /// </summary>
        RectangleF _rect = new RectangleF(0,0,0,0);
        GeneralEquation _tab;
        /// <summary>
        /// Message from the last failed check, cleared when a check passes.
        /// </summary>
        string _tooltip = "";

        /// <summary>
        /// Whether the last checked variable is an array. Set only by CheckUnit.
        /// </summary>
        bool _array;
        /// <summary>
        /// Whether the last checked name carried an index. Set only by CheckUnit.
        /// </summary>
        bool _isArrayElement;


        public IEqElement Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                _parent = value;
            }
        }

        public string Connector
        {
            get
            {
                return _connector;
            }
        }

        /// <summary>
        /// Null when the identifier is not in the plant.
        /// </summary>
        public ProcUnit Unit
        {
            get
            {
                return _table.GetUnitByID(_unit);
            }
        }

        public List<IEqMark> Marks { get; private set; }

        public bool MarkableWithSomething { get; set; }

        /// <summary>
        /// Unit visible name, followed by the translated connector name when the connector
        /// resolves. Returns "" if the unit is gone.
        /// </summary>
        public string Name
        {
            get
            {
                ProcUnit pu = _table.GetUnitByID(_unit);
                if (pu == null)
                    return "";
                Connector conn = pu.GetConnector(_connector);
                if (conn == null)
                    return pu.VisibleName;
                return string.Format("{0} {1}", pu.VisibleName, conn.TranslatedName);
            }
        }

        public GeneralEquation Tab
        {
            get
            {
                return _tab;
            }
        }

        /// <summary>
        /// Creates an element with no reference yet. EqSum.FromXml calls FromXml right after to
        /// fill the unit, port and parameter.
        /// </summary>
        public EqUnitOrPort(BasicProject project, IEqElement parent, GeneralEquation tab)
        {
            _table = project.Plant;
            Marks = new List<IEqMark>();
            MarkableWithSomething = false;
            _tab = tab;
        }

        public EqUnitOrPort(ProcUnit pu, IEqElement parent, GeneralEquation tab)
        {
            _parent = parent;
            _unit = pu.Identifier;
            _table = pu.Parent;
            Marks = new List<IEqMark>();
            MarkableWithSomething = false;
            _tab = tab;
        }

        public EqUnitOrPort(Connector con, IEqElement parent, GeneralEquation tab)
        {
            _parent = parent;
            _unit = con.Owner.Identifier;
            _connector = con.OriginalName;
            _table = con.Owner.Parent;
            Marks = new List<IEqMark>();
            _tab = tab;
        }

        /// <summary>
        /// Returns null when no port name is set or the unit no longer exists.
        /// </summary>
        public Connector GetConnector()
        {
            if (String.IsNullOrEmpty(_connector))
                return null;
            ProcUnit pu = _table.GetUnitByID(_unit);
            if (pu == null)
                return null;
            return pu.GetConnector(_connector);
        }

        /// <summary>
        /// Returns "" when any attached mark is named in ignoreMarks, or when the unit is missing,
        /// and EqSum then skips the element. The index suffix is split off at the last '['. For
        /// example, "x[2]" becomes the name for "x" followed by "[2]". An array variable used
        /// without an index is wrapped as Sum(...).
        /// </summary>
        public string GetElementCode(List<string> ignoreMarks, bool paramns)
        {
            foreach (IEqMark mark in Marks)
            {
                if (ignoreMarks.Contains(mark.Name))
                    return "";
            }
            ProcUnit pu = _table.GetUnitByID(_unit);
            if (pu == null)
                return "";
            string indexing;
            int i  = _param.LastIndexOf('[');
            string param;
            if (i >= 0)
            {
                indexing = _param.Substring(i);
                param = _param.Substring(0, i);
            }
            else
            {
                indexing = "";
                param = _param;
            }
            string s;
            if (String.IsNullOrEmpty(_connector))
            {
                s = HumanToAsciiConversion.SumoName(pu, param, paramns) + indexing;
            }
            else
            {
                s = HumanToAsciiConversion.SumoName(pu.GetConnector(_connector), param, paramns) + indexing;
            }
            if (_array && !_isArrayElement)
                return $"Sum({s})";
            return s;
        }

        /// <summary>
        /// Falls back to 80 by 80, the same as EqSum's minimum height, when the unit is missing.
        /// </summary>
        public SizeF GetElementSize()
        {
            ProcUnit pu = _table.GetUnitByID(_unit);
            if (pu == null)
                return new SizeF(80, 80);
            return new SizeF(pu.Width, pu.Height);
        }

        /// <summary>
        /// Runs the full check, which also refreshes the tooltip and the array flags.
        /// </summary>
        public string GetMeasurementUnit()
        {
            string u;
            GetWorkingUnit(out u);
            return u;
        }

        public int GetParameterCount()
        {
            return 1;
        }

        public bool IsWorking()
        {
            string u;
            return GetWorkingUnit(out u);
        }

        /// <summary>
        /// False when the unit is missing. Otherwise it depends on the unit type being Energy.
        /// </summary>
        public bool RequiresEnergy()
        {
            ProcUnit pu = _table.GetUnitByID(_unit);
            if (pu == null)
                return false;
            return pu.Shared.MultiPU.ProcUnitType == ProcUnitType.Energy;
        }

        public void ObjectDropped(object o, List<SumoExport.ICommand> lst)
        {
        }

        public void DropReset()
        {
            
        }

        /// <summary>
        /// Draws the unit centered at left plus half its width, with its name and no environment.
        /// It is flagged as erroneous if either the unit or this reference fails its check. Marks
        /// are drawn over the same rectangle, and _rect is refreshed for hit tests.
        /// </summary>
        public void Paint(Graphics gr, float left, float cy)
        {
            ProcUnit pu = _table.GetUnitByID(_unit);
            if (pu == null)
                return;
            float cx = left + pu.Size.Width * 0.5f;
            ProcUnit.PUPaintOptions opt = ProcUnit.PUPaintOptions.ShowName | ProcUnit.PUPaintOptions.Envless;
            if (!(pu.IsWorking() && IsWorking()))
                opt = opt | ProcUnit.PUPaintOptions.Errorous;
            pu.PaintRec(gr, cx, cy, pu.Width, pu.Height, 1, opt);
            RectangleF rect = new RectangleF(left, cy - pu.Height * 0.5f, pu.Width, pu.Height);
            foreach (IEqMark mark in Marks)
            {
                mark.Paint(gr, rect);
            }
            _rect = new RectangleF(left, cy - pu.Height * 0.5f, pu.Width, pu.Height);
            if (!String.IsNullOrEmpty(_connector) && pu.GetConnector(_connector) != null)
            {
                // The circle around the referenced connector has a radius of 10 scaled by DPI. Its
                // pen shows whether a mark could be applied.
                float r = 10f * Constants.DPI.DPIScale;
                PointF p = pu.GetConnector(_connector).GetAbsolutePosition(cx, cy, pu.Size.Width, pu.Size.Height, pu.Rotates, pu.HorizontalMirror, pu.VerticalMirror);
                gr.DrawEllipse(MarkableWithSomething ? SumoSettings.EquationColors.Pen_ConnectorMarkable : SumoSettings.EquationColors.Pen_Connector, p.X - r, p.Y - r, 2 * r, 2 * r);
            }
        }

        public void RegisterDropAreas(GeneralEquation equation)
        {
        }

        /// <summary>
        /// Queues one RemoveMarkCommand per attached mark. Taking the element out of the list is
        /// done by the parent EqSum.
        /// </summary>
        public void RemoveDependents(object o, List<SumoExport.ICommand> lst)
        {
            if (IsDependent(o))
            {
                foreach (IEqMark uop in Marks)
                {
                    lst.Add(new RemoveMarkCommand(_table.Project, this, uop.Prototype, _tab));
                }
            }
        }

        /// <summary>
        /// A missing unit counts as dependent, so removals clear it. Otherwise the element depends
        /// on its connector, its unit, or itself.
        /// </summary>
        public bool IsDependent(object o)
        {
            ProcUnit pu = _table.GetUnitByID(_unit);
            if (pu == null)
                return true;
            if (!String.IsNullOrEmpty(_connector) && pu.GetConnector(_connector) == o)
                return true;
            return pu == o || o == this;
        }

        /// <summary>
        /// Only args[0] is used. Any array index in it is kept through the conversion.
        /// </summary>
        public void SetParameters(params string[] args)
        {
            _param = HumanToAsciiConversion.TranslateWithPotentialArray(args[0], "_");
        }

        public string GetParameter(int index)
        {
            return _param;
        }

        public bool WillAcceptDrop(object o)
        {
            return false;
        }

        public IEqElement GetLeafElementAtPosition(int x, int y)
        {
            if (_rect.Contains(x, y))
                return this;
            return null;
        }

        public string GetTooltip()
        {
            return _tooltip;
        }

        /// <summary>
        /// Checks unit parameters only, not code, and rejects static parameters. Like any check, it
        /// overwrites the tooltip and the array flags.
        /// </summary>
        public bool HasParameter(string param, out string unit)
        {
            ProcUnit pu = _table.GetUnitByID(_unit);
            unit = "";
            if (pu == null)
                return false;
            return CheckUnit(pu, param, out unit, true, false, false);
        }

        /// <summary>
        /// For a port, the looked-up name is connector name + "__" + parameter. For example, "in"
        /// and "Q" give "in__Q". If that fails on this unit, the same pattern is tried on the
        /// connector at the far end of the first pipe, on that connector's owner.
        /// </summary>
        bool GetWorkingUnit(out string unit)
        {
            ProcUnit pu = _table.GetUnitByID(_unit);
            unit = "";
            _tooltip = "";
            if (pu == null)
                return false;
            if (!String.IsNullOrEmpty(_connector))
            {
                if (!CheckUnit(pu, string.Format("{0}{1}{2}", _connector, "__", _param), out unit, true, true, true))
                {
                    Connector c = pu.GetConnector(_connector);
                    if (c != null && c.Pipes.Count > 0)
                    {
                        Connector c2 = c.Pipes[0].OtherConnector(c);
                        return CheckUnit(c2.Owner, string.Format("{0}{1}{2}", c2.OriginalName, "__", _param), out unit, true, true, true);
                    }
                    return false;
                }
                return true;
            }
            return CheckUnit(pu, _param, out unit, true, true, true);
        }

        /// <summary>
        /// Fails with a translated "static parameter" message when static values are not allowed
        /// and the parameter has a static rule. Otherwise it clears the tooltip.
        /// </summary>
        private bool EvalCheck(string forVar, bool allowStatic, string ruleStatic)
        {
            if(!allowStatic && !String.IsNullOrEmpty(ruleStatic))
            {
                _tooltip = forVar + ": " + LanguageSupport.Instance().Translate("@ERROR_DATAINPUT_PARAMETERSTATIC_" + ruleStatic);
                return false;
            }
            _tooltip = "";
            return true;
        }

        /// <summary>
        /// The name is cut at its first '[' and the index is noted. For example, "x[2]" is looked
        /// up as "x" with _isArrayElement true. The NoVariable constant always passes with no unit.
        /// The lookup order is: parameters (refreshed first), code by Sumo C++ symbol, code by
        /// symbol, then plant-wide equation pages when the unit is plant-wide. A found variable
        /// fails if its array shape does not match the use of an index.
        /// </summary>
        bool CheckUnit(ProcUnit pu, string forVar, out string unit, bool checkParams = true, bool checkCode = true, bool allowStatic = true)
        {
            try
            {
                int bn = forVar.IndexOf("[");
                _isArrayElement = bn >= 0;
                if (_isArrayElement)
                    forVar = forVar.Substring(0, bn);
                if (forVar == Constants.Equations.NoVariable)
                {
                    unit = "";
                    _tooltip = "";
                    return true;
                }
                if (checkParams)
                {
                    _table.Project.Environment.UnitExpander.UpdateUnitParameters(_table, pu);
                    if (pu.Parameters.ParameterByCppSymbol.ContainsKey(forVar))
                    {
                        unit = pu.Parameters.ParameterByCppSymbol[forVar].Unit;
                        _array = pu.Parameters.ParameterByCppSymbol[forVar].Rule_Array.Count > 0;
                        if (_array != _isArrayElement)
                        {
                            _tooltip = "array-scalar mismatch";
                            return false;
                        }
                        return EvalCheck(forVar, allowStatic, pu.Parameters.ParameterByCppSymbol[forVar].Rule_Static);
                    }
                }
                if (checkCode)
                {
                    _table.Project.Environment.UnitExpander.UpdateUnitCode(_table, pu);
                    if (pu.Code.CodeByCppSumoSymbol.ContainsKey(forVar))
                    {
                        unit = pu.Code.CodeByCppSumoSymbol[forVar].Unit;
                        _array = pu.Code.CodeByCppSumoSymbol[forVar].IsArray;
                        if (_array != _isArrayElement)
                        {
                            _tooltip = "array-scalar mismatch";
                            return false;
                        }
                        return EvalCheck(forVar, true, "");
                    }
                    if (pu.Code.CodeBySymbol.ContainsKey(forVar))
                    {
                        unit = pu.Code.CodeBySymbol[forVar].Unit;
                        _array = pu.Code.CodeBySymbol[forVar].IsArray;
                        if (_array != _isArrayElement)
                        {
                            _tooltip = "array-scalar mismatch";
                            return false;
                        }
                        return EvalCheck(forVar, true, "");
                    }
                    // The first plant-wide equation page that knows the variable supplies its unit
                    // and ends the search.
                    if (_table.IsPlantwide(pu))
                    {
                        foreach (GeneralEquationTab gt in _table.Project.Environment.PlantWide.GetEquationPages())
                        {
                            if (gt.CheckCodeForVariable(forVar, out unit))
                                return true;
                        }
                    }
                }
                unit = "";
                _tooltip = forVar + ": " + LanguageSupport.Instance().Translate("@ERROR_PLANTWIDE_GENERALEQUATION_VARIABLENOTFOUND");
                return false;
            }
            catch (Utl.GUIFriendlyException guie)
            {
                SumoLogger.LogException(guie);
                unit = "";
                _tooltip = "Exception: " + guie.Message + "\n" + guie.DataToString();
                return false;
            }
            catch (Exception exc)
            {
                SumoLogger.LogException(exc);
                unit = "";
                _tooltip = "Exception: " + exc.Message;
                return false;
            }
        }

        /// <summary>
        /// Writes a self-closing "equnitorport" element with param, unit and port attributes. When
        /// marks are attached, it writes an open element with one "mark" child per mark, each
        /// carrying only the mark's name.
        /// </summary>
        public void ObjectXml(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab);
            ProjectXmlHelper.StartXmlTag(sbuilder, "equnitorport");
            ProjectXmlHelper.AddXmlParam(sbuilder, "param", _param);
            ProjectXmlHelper.AddXmlParam(sbuilder, "unit", _unit.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "port", DConv.ToSafeString(_connector, ""));
            if (Marks.Any())
            {
                sbuilder.Append(">\n");
                foreach (IEqMark m in Marks)
                {
                    sbuilder.Append(tab + "  ");
                    ProjectXmlHelper.StartXmlTag(sbuilder, "mark");
                    ProjectXmlHelper.AddXmlParam(sbuilder, "name", m.Name);
                    sbuilder.Append("/>\n");
                }
                ProjectXmlHelper.CloseXmlTag(sbuilder, "equnitorport");
            }
            else
            {
                sbuilder.Append("/>\n");
            }
        }

        /// <summary>
        /// Missing attributes fall back to empty strings and unit -1. A saved mark is re-attached
        /// only if its prototype is known, no mark is attached yet, and the prototype reports this
        /// element as markable. Its clone is then registered under that prototype in the tab's mark
        /// table.
        /// </summary>
        public void FromXml(System.Xml.XmlNode node, GeneralEquation tab)
        {
            _param = ProjectXmlHelper.ReadParamString(node, "param", "");
            _unit = ProjectXmlHelper.ReadParamInt(node, "unit", -1);
            _connector = ProjectXmlHelper.ReadParamString(node, "port", "");
            foreach (XmlNode c in node.ChildNodes)
            {
                switch (c.Name)
                {
                    case "mark":
                        IEqMark m = tab.GetMarkPrototype(ProjectXmlHelper.ReadParamString(c, "name", ""));
                        if (m != null && Marks.Count == 0 && m.Markable(this) == Markable_e.Enabled)
                        {
                            tab.Marks[m].Add(m.CloneToAttached(this));
                        }
                        break;
                }
            }
        }
    }
}
