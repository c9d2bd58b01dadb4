/*
 * Changes a parameter's comment text as an undoable command. The old comment is saved at
 * construction, Execute and Redo set the new text and Undo the old one. Nothing is sent to the
 * engine and no view is refreshed.
 */
using Sumo.Support.DataManipulation;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.GUI.Basic.TableViews;
using Sumo.Support.Logging;
using Sumo.Logic.Projects.V1;

namespace Sumo.GUI.Panels.InputConfiguration.Commands
{
    class ChangeParameterCommentCommand : ProjectModifyingCommand
    {
        private Parameter _param;
        private string _oldval;
        private string _newval;
        private object _parent;

        public ChangeParameterCommentCommand(BasicProject project, Parameter param, string value, object parent)
            : base(project)
        {
            _param = param;
            // Saves the comment as it stands when the command is built.
            _oldval = param.Comment;
            _newval = value;
            _parent = parent;
            _param = param;
        }

        public override void Execute()
        {
            _param.Comment = _newval;
        }

        public override void Redo()
        {
            // Redo is the same as Execute: it assigns the new comment again.
            Execute();
        }

        public override void Undo()
        {
            _param.Comment = _oldval;
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_PARAMETERCOMMENTCHANGE", _param.Name);
        }
    }
}
