/*
 * Renames an input data table as an undoable command. Execute, Redo and Undo each first delete the
 * table's data and save files, then set the name (new or old), then call UpdateEngine with true.
 * This order means the files for the previous name are gone before the table is handed to the
 * engine under its current name.
 */
using System;

using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Support.Logging;

namespace Sumo.GUI.Panels.InputConfiguration.Commands
{
    class ChangeDynamicDataNameCommand : ProjectModifyingCommand
    {
        private InputDataTable _table;
        private string _old;
        private string _new;
        private Sumo.Engine.ProtoEngine _engine;

        public ChangeDynamicDataNameCommand(InputDataTable table, string value, Sumo.Engine.ProtoEngine engine, Logic.Projects.V1.BasicProject project)
            : base(project)
        {
            this._table = table;
            _new = value;
            _old = table.Name;
            _engine = engine;
        }

        /// <summary>
        /// Deletes the table's data file and save file when their names are non-empty, ignoring any
        /// failure. The file name properties themselves are left unchanged.
        /// </summary>
        private void DeleteTable()
        {
            if (!string.IsNullOrEmpty(_table.Filename))
            {
                try
                {
                    SumoFileHandler.Delete(_table.Filename);
                }
                catch (Exception) { }
            }

            if (!string.IsNullOrEmpty(_table.SaveFilename))
            {
                try
                {
                    SumoFileHandler.Delete(_table.SaveFilename);
                }
                catch (Exception) { }
            }
        }

        public override void Execute()
        {
            // Files are removed while the table still has its old name, before the rename.
            DeleteTable();
            _table.Name = _new;
            _table.UpdateEngine(_project, _project.Engine, true);
        }

        public override void Redo()
        {
            DeleteTable();
            _table.Name = _new;
            _table.UpdateEngine(_project, _project.Engine, true);
        }

        public override void Undo()
        {
            DeleteTable();
            // Undo follows the same path as Execute: it removes the current files, restores the
            // old name and calls UpdateEngine with true.
            _table.Name = _old;
            _table.UpdateEngine(_project, _project.Engine, true);
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_DATAINPUT_UNDO_NAMECHANGE", _table.Name);
        }

        /// <summary>
        /// The command also counts as in context for the input setup environment; any other context
        /// is decided by the base class.
        /// </summary>
        public override bool InContext(object context)
        {
            if (context == _project.Environment.InputSetup)
                return true;
            return base.InContext(context);
        }
    }
}
