/*
 * Exposes main-window operations to plugins. It builds a wrapper over the main menu on first use,
 * switches and reads the active main tab, and translates text through the shared LanguageSupport
 * instance. Switching goes through the form's own tab-selected handler rather than setting an
 * index directly. Reading inspects each panel's PanelSelected flag.
 */
using System;
using Sumo.Support.Conversion;

namespace Sumo.SumoExport
{
    public class General
    {
        private SumoAPI _api;

        internal General(SumoAPI api)
        {
            this._api = api;
        }

        private SumoMenu _mainmenu;
        public SumoMenu MainMenu
        {
            get
            {
                if (_mainmenu == null)
                {
                    _mainmenu = new SumoMenu(_api, _api.Environment.MainForm.menu.Items);
                }
                return _mainmenu;
            }
        }

        /// <summary>
        /// Maps the enum to a tab index and passes the current index along as the old one. A value
        /// the switch does not list, such as Welcome, is passed on as index -1.
        /// </summary>
        public void SelectMainTab(MainTabs tab)
        {
            int old = _api.Environment.MainForm.tc.SelectedTabIndex;
            int tabtochange = -1;
            bool direct = true;
            switch (tab)
            {
                case MainTabs.Configure:
                    tabtochange = 0;
                    break;
                case MainTabs.ModelSetup:
                    tabtochange = 1;
                    break;
                case MainTabs.PlantWide:
                    tabtochange = 2;
                    break;
                case MainTabs.InputConstants:
                    tabtochange = 3;
                    break;
                // InputDynamics shares tab index 3 with InputConstants and differs only in passing
                // direct as false.
                case MainTabs.InputDynamics:
                    tabtochange = 3;
                    direct = false;
                    break;
                case MainTabs.OutputSetup:
                    tabtochange = 4;
                    break;
                case MainTabs.Simulate:
                    tabtochange = 5;
                    break;
            }
            _api.Environment.MainForm.tc_TabPageSelected(this, new GUI.Basic.Panels.DyTabPageSelectedEventArgs(new System.Drawing.Point(0,0), tabtochange, old, direct));
        }

        /// <summary>
        /// Checks the panels in a fixed order and returns the first selected one, so if several
        /// report PanelSelected the earlier check wins. PlantSetup maps to Configure, and Welcome
        /// is returned when no panel is selected.
        /// </summary>
        public MainTabs GetMainTab()
        {
            if (_api.Environment.InputSetup.PanelSelected)
                return MainTabs.InputDynamics;
            if (_api.Environment.InputConstants.PanelSelected)
                return MainTabs.InputConstants;
            if (_api.Environment.ModelSetup.PanelSelected)
                return MainTabs.ModelSetup;
            if (_api.Environment.OutputSetup.PanelSelected)
                return MainTabs.OutputSetup;
            if (_api.Environment.PlantSetup.PanelSelected)
                return MainTabs.Configure;
            if (_api.Environment.PlantWide.PanelSelected)
                return MainTabs.PlantWide;
            if (_api.Environment.Simulate.PanelSelected)
                return MainTabs.Simulate;
            return MainTabs.Welcome;
        }

        public string TranslateToCurrentLanguage(string str, params string[] args)
        {
            return LanguageSupport.Instance().Translate(str, args);
        }
    }
}
