/*
 * Stores the old and new stop-time text and unit index for a text box and combo box so the edit
 * can be undone and redone. Execute does nothing, so only Undo and Redo write to the controls.
 */
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using System.Windows.Forms;

namespace Sumo.GUI.Panels.Simulation.Commands
{
    internal class CommandChangeStopTime : ProjectModifyingCommand
    {
        private string _oldvalue;
        private int _oldunit;
        private string _newvalue;
        private int _newunit;
        private TextBox tb_parent;
        private ComboBox cb_parent;
        private string _msg;

        public CommandChangeStopTime(BasicProject project, string oldvalue, int oldunit, string newvalue, int newunit, TextBox tb, ComboBox cb, string msg)
            : base(project)
        {
            _newvalue = newvalue;
            _newunit = newunit;
            _oldvalue = oldvalue;
            _oldunit = oldunit;
            tb_parent = tb;
            cb_parent = cb;
            _msg = msg;
        }

        public override void Execute()
        {

        }

        public override void Undo()
        {
            // Restores the pair captured at construction, and Redo writes the new pair the same
            // way.
            cb_parent.SelectedIndex = _oldunit;
            tb_parent.Text = _oldvalue;
        }

        public override void Redo()
        {
            cb_parent.SelectedIndex = _newunit;
            tb_parent.Text = _newvalue;
        }

        public override string Message()
        {
            // The key is the msg passed to the constructor, translated on each call.
            return LanguageSupport.Instance().Translate(_msg);
        }
    }
}
