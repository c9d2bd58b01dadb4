/*
 * A modal dialog that hosts a data input form so the user can load measured data against a working
 * table. ImportTable turns off header validation, hands the table to the form, disables OK, clears
 * the form and shows the dialog. OK becomes clickable only after the form raises NewInputData.
 * Confirming returns the form's InputData, and any other close returns null.
 */
#region Using directives

using System;
using System.Drawing;
using System.Windows.Forms;
using Sumo.Engine;
using Sumo.Logic.Plants;
using Sumo.Support;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;

#endregion

namespace Sumo.GUI.Charts.Timecharts
{
    internal partial class ImportDataWindow : Form
    {
        public ImportDataWindow()
        {
            InitializeComponent();

            // This subscription is the only path that re-enables OK after ImportTable disables it.
            dif_import.NewInputData.RegisterPermanent(new EventHandler<EventArgs>(dif_import_NewInputData));

            this.Icon = ImageCache.Icon;
        }

        private void ImportDataWindow_Load(object sender, EventArgs e)
        {
            dif_import.HideExtra(true);
            LanguageSupport.Instance().AddControl(bt_ok, LanguageSupport.ControlText, "@TR_GUI_GENERALBUTTON_OK");
        }

        private void dif_import_NewInputData(object sender, EventArgs e)
        {
            bt_ok.Enabled = true;
        }

        private void bt_ok_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        public InputDataTable ImportTable(WorkingTable table)
        {
            dif_import.ValidateHeaders = false;
            dif_import.WorkingTable = table;
            bt_ok.Enabled = false;
            dif_import.ClearTable();

            // bt_ok_Click sets DialogResult to OK, which closes the modal dialog; closing the
            // window any other way gives a different result.
            if (DialogResult.OK == ShowDialog())
            {
                return dif_import.InputData;
            }
            return null;
        }

        public void DPIChanged(object sender, Support.Conversion.DPIChangedEventArgs e)
        {
            dif_import.DPIChanged(sender, e);
        }
    }
}
