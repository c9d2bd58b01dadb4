/*
 * Base panel for tabs that turns changes of PanelSelected into calls to the overridable
 * OnTabPanelEntered and OnTabPanelLeft hooks.
 */
namespace Sumo.GUI.Basic.Panels
{
    using System.Windows.Forms;

    internal class SumoTabPanel : UserControl
    {
        private bool panelSelected;

        public bool PanelSelected
        {
            get
            {
                return this.panelSelected;
            }

            set
            {
                // The hooks run only on a real change; setting the current value again does
                // nothing, so each hook fires once per transition.
                if (value && !this.panelSelected)
                {
                    this.panelSelected = true;
                    this.OnTabPanelEntered();
                }
                else if (!value && this.panelSelected)
                {
                    this.panelSelected = false;
                    this.OnTabPanelLeft();
                }
            }
        }

        public int MyTabIndex { get; set; }

        protected virtual void OnTabPanelEntered()
        {
        }

        protected virtual void OnTabPanelLeft()
        {
        }
    }
}
