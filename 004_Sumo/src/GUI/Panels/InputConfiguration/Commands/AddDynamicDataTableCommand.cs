/*
 * Adds an input data table to a process unit's input data list as an undoable command. Execute
 * gives the table the first free "TableN" name, snapshots the list before and after adding it, and
 * pushes the table to the engine. Redo and Undo do not add or remove a single item: they replace
 * the whole list with the after or before snapshot. When a model is loaded, Undo also unloads the
 * table from the core, deletes its data files and clears both file names.
 */
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using System;
using System.Collections.Generic;

namespace Sumo.GUI.Panels.InputConfiguration.Commands
{
    class AddDynamicDataTableCommand : ProjectModifyingCommand
    {
        /// <summary>
        /// The table being added; the same instance is reused on every Redo.
        /// </summary>
        private InputDataTable _table;
        private ProcUnit _pu;
        /// <summary>
        /// Copies of the unit's input data list taken in Execute, before and after the add, so Undo
        /// and Redo can restore the list order exactly.
        /// </summary>
        private List<InputDataTable> _old;
        private List<InputDataTable> _new;

        public AddDynamicDataTableCommand(InputDataTable table, ProcUnit pu, Logic.Projects.V1.BasicProject project)
            : base(project)
        {
            this._table = table;
            _old = new List<InputDataTable>();
            _new = new List<InputDataTable>();

            // A null unit falls back to the plant-wide unit, so the table always gets an owner
            // list.
            _pu = pu != null ? pu : project.Plant.Plantwide;
        }

        /// <summary>
        /// Counts up from 1 until "Table" plus the counter matches no existing name. For example,
        /// with Table1 and Table3 present, it tries Table1 (taken) and then returns Table2; an
        /// empty list gives Table1.
        /// </summary>
        private string SelectTablename(List<InputDataTable> lst)
        {
            int cnt = 0;
            bool found = false;
            string result = "";

            while (!found)
            {
                cnt++;
                found = true;
                result = "Table" + cnt;

                foreach (InputDataTable item in lst)
                {
                    if (item.Name == result)
                    {
                        found = false;
                        break;
                    }
                };
            };

            return result;
        }

        public override void Execute()
        {
            // The name is picked before the table joins the list, so the table's own old name
            // cannot block a candidate.
            _table.Name = SelectTablename(_pu.InputData);

            _old.AddRange(_pu.InputData);
            _table.Owner = _pu;
            _pu.InputData.Add(_table);
            _new.AddRange(_pu.InputData);
            // Execute passes true here, while Redo passes false.
            _table.UpdateEngine(_project, _project.Engine, true);
        }

        /// <summary>
        /// Keeps the name chosen by Execute and restores the post-add snapshot instead of appending
        /// again, so repeated Redo calls cannot duplicate the entry.
        /// </summary>
        public override void Redo()
        {
            _table.UpdateEngine(_project, _project.Engine, false);
            _pu.InputData.Clear();
            _pu.InputData.AddRange(_new);
        }

        public override void Undo()
        {
            // Only with a loaded model is the table unloaded and are its files removed; otherwise
            // Undo only restores the list and leaves the file names set.
            if (_project.Engine.IsModelLoaded)
            {
                _project.Engine.Core.CSumo_Command_Send(_table.GetCoreUnloadCommand());

                if (!string.IsNullOrEmpty(_table.SaveFilename))
                {
                    try
                    {
                        // Deletion errors are swallowed so that Undo still goes on to restore the
                        // list.
                        Sumo.Support.Logging.SumoFileHandler.Delete(_table.SaveFilename);
                    }
                    catch (Exception) { }
                }

                if (!string.IsNullOrEmpty(_table.Filename))
                {
                    try
                    {
                        Sumo.Support.Logging.SumoFileHandler.Delete(_table.Filename);
                    }
                    catch (Exception) { }
                }

                _table.Filename = string.Empty;
                _table.SaveFilename = string.Empty;
            }

            _pu.InputData.Clear();
            _pu.InputData.AddRange(_old);
        }

        public override string Message()
        {
            return Sumo.Support.Conversion.LanguageSupport.Instance().Translate("@TR_DATAINPUT_UNDO_ADDTABLE", _table.Name);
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
