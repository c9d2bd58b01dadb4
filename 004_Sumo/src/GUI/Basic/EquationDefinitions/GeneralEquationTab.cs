/*
 * Hosts one GeneralEquation chart as a tab page and exposes it to the tab container through
 * ITCPage: the control itself, a colour that signals whether the chart works, and an icon. Most
 * work is passed on, either straight to the chart or to the scheme that SchemeStore resolves from
 * the chart's Scheme value at each call. Setting Title or loading from XML re-runs
 * SetupParameters. When the scheme reports that setup changed something, plantwide parameters are
 * refreshed through the project's unit expander. The chart is built in the constructor with this
 * tab passed to it, and it fills the whole control.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Sumo.Engine;
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.GUI.Basic.Panels;
using Sumo.Logic.Models;
using Sumo.Logic.Projects.V1;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using Sumo.Translation;

namespace Sumo.GUI.Basic.EquationDefinitions
{
    class GeneralEquationTab : UserControl, ITCPage
    {
        #region ITabControlPage
        public Control ITCPage_Control
        {
            get { return this; }
        }

        public System.Drawing.Color ITCPage_Color
        {
            get
            {
                // The colour is computed on every read: the normal background while the chart's
                // root element reports working, and the error colour otherwise.
                return (Chart.RootElement.IsWorking() ? SumoSettings.CommonColors.Col_Back : SumoSettings.CommonColors.Col_Error);
            }
            // Assigned values are discarded, so the colour always follows the chart's state.
            set { }
        }

        public System.Drawing.Image ITCPage_Icon
        {
            get {
                // The scheme is looked up on every read, so changing Chart.Scheme changes the icon
                // the next time it is requested.
                return SchemeStore.GetScheme(Chart.Scheme).GetIcon(Chart);
            }
        }

        protected BasicProject _project;
        public BasicProject Project
        {
            get { return _project; }
        }
        #endregion

        public GeneralEquation Chart { get; private set; }

        public string Title 
        { 
            get 
            { 
                return Text; 
            } 
            set
            {
                // Calls from another thread are marshalled synchronously onto the control's
                // thread. Both branches then do the same two steps: rename, then redo parameter
                // setup.
                if(this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate()
                    {
                        this.Text = value;
                        this.SetupParameters();
                    });
                }
                else
                {
                    this.Text = value;
                    this.SetupParameters();
                }
            } 
        }

        #region CODE_GEN_IMPLEMENTATION
        public List<Sumo.Support.DataManipulation.VariableChoices> VariableChoices { get { return this.Chart.VariableChoices; } }
        #endregion CODE_GEN_IMPLEMENTATION

        /// <summary>
        /// The constructor starts this at the tab title, but setting it later does not change Text.
        /// </summary>
        public string SumoName { get { return this.Chart.SumoName; } set { this.Chart.SumoName = value; } }

        public GeneralEquationTab(BasicProject project, string title)
        {
            this.DoubleBuffered = true;
            this._project = project;
            // Text is set directly rather than through Title, because SetupParameters needs Chart,
            // which does not exist yet at this point.
            Text = title;

            Chart = new GeneralEquation(project, this);
            Chart.SumoName = title;
            this.Controls.Add(Chart);
            Chart.Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Win32 message id that turns a window's redrawing off (wParam 0) or on (wParam 1).
        /// </summary>
        const int WM_SETREDRAW = 0x000B;
        /// <summary>
        /// Sends WM_SETREDRAW with wParam 0 straight to the default window procedure, so the
        /// control stops painting. A matching StopUpdate call is required; without it the tab stays
        /// frozen.
        /// </summary>
        public virtual void StartUpdate()
        {
            Message msgSuspendUpdate = Message.Create(this.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
            NativeWindow window = NativeWindow.FromHandle(this.Handle);
            window.DefWndProc(ref msgSuspendUpdate);
        }

        public virtual void StopUpdate()
        {
            IntPtr wparam = new IntPtr(1);
            Message msgResumeUpdate = Message.Create(this.Handle, WM_SETREDRAW, wparam, IntPtr.Zero);
            NativeWindow window = NativeWindow.FromHandle(this.Handle);
            window.DefWndProc(ref msgResumeUpdate);
            // Changes made while redraw was off were never painted, so a full repaint is
            // requested.
            this.Invalidate();
        }

        public void AddToTree(DisplayParameterTree dpt)
        {
            Chart.AddToTree(dpt);
        }

        public void Init()
        {
            Chart.InitChoices();
        }

        public void SetupParameters()
        {
            // Plantwide parameters are recomputed only when the scheme's setup returns true.
            if(SchemeStore.GetScheme(Chart.Scheme).SetupParameters(Chart))
            {
                _project.Environment.UnitExpander.UpdatePlantwideParameters(_project.Plant);
            }
        }

        public bool CheckCodeForVariable(string var, out string unit)
        {
            return SchemeStore.GetScheme(Chart.Scheme).CheckCodeForVariable(Chart, var, out unit);
        }

        public void FromXML(XmlNode node)
        {
            // The project's plant is passed in so the chart can resolve what it loads. Parameters
            // are then set up again to match the loaded content.
            Chart.FromXml(node, this._project.Plant);
            this.SetupParameters();
        }

        public void ObjectXML(IStringBuilder sbuilder, string tab)
        {
            Chart.ObjectXML(sbuilder, tab);
        }

        public void CreatePlantWideCode(PlantwideInfo pinfo)
        {
            Chart.CreatePlantWideCode(pinfo);
        }

        public void OnSuccessfulModelLoad(ProtoEngine engine)
        {
            Chart.OnSuccessfulModelLoad(engine);
        }
    }
}
