/*
 * Deletes the input data table selected in a list box from a process unit, as an undoable command.
 * Execute finds the table by the selected item's text. It removes the table from the unit and the
 * list box, deletes its data and save files, unloads it from the loaded model, clears its file
 * names and empties the form. Undo adds the table back, shows it and calls UpdateEngine with true,
 * and Redo repeats the removal on the table kept from Execute.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Sumo.Logic.Projects;
using Sumo.Logic.Plants;
using Sumo.Support.Logging;

namespace Sumo.GUI.Panels.InputConfiguration.Commands
{
    class CommandDeleteInputTable : ProjectModifyingCommand
    {
        private ProcUnit _unit;
        private ListBox _list;
        private DataInputForm _form;
        private InputDataTable _deletedTable;
        private Sumo.Engine.ProtoEngine _engine;

        public CommandDeleteInputTable(Logic.Projects.V1.BasicProject project, ProcUnit unit, ListBox list, DataInputForm form, Sumo.Engine.ProtoEngine engine)
            : base(project)
        {
            // A null unit falls back to the plant-wide unit.
            _unit = unit != null ? unit : _project.Plant.Plantwide;
            _list = list;
            _form = form;
            // This stays null until Execute finds a table, and Undo and Redo do nothing while it
            // is null.
            _deletedTable = null;
            _engine = engine;
        }

        public override void Execute()
        {
            // The table name comes from the list box's selected item, so a selection must exist
            // when Execute runs.
            string tableName = _list.SelectedItem.ToString();

            if (!string.IsNullOrEmpty(tableName))
            {
                // The first table whose name matches exactly is deleted; if none matches, the
                // command changes nothing.
                _deletedTable = _unit.InputData.Find(x => x.Name == tableName);

                if (_deletedTable != null)
                {
                    _unit.InputData.Remove(_deletedTable);
                    _list.Items.Remove(_list.SelectedItem);

                    if (!string.IsNullOrEmpty(_deletedTable.Filename))
                    {
                        try
                        {
                            // File deletion errors are ignored so that removal continues.
                            SumoFileHandler.Delete(_deletedTable.Filename);
                        }
                        catch (Exception) { }
                    }

                    if (!string.IsNullOrEmpty(_deletedTable.SaveFilename))
                    {
                        try
                        {
                            SumoFileHandler.Delete(_deletedTable.SaveFilename);
                        }
                        catch (Exception) { }
                    }

                    // The unload is sent after the files are deleted but before Filename is
                    // cleared, because that check needs the file name still set.
                    if (_engine.IsModelLoaded && !string.IsNullOrEmpty(_deletedTable.Filename))
                    {
                        _engine.SendCommand(_deletedTable.GetCoreUnloadCommand());
                    }

                    // Both file names are cleared last, so later steps no longer point at the
                    // deleted files.
                    _deletedTable.Filename = string.Empty;
                    _deletedTable.SaveFilename = string.Empty;

                    _form.ClearTable();
                }
            }
        }

        public override void Undo()
        {
            if (_deletedTable != null)
            {
                // The restored table goes to the end of both the unit's list and the list box, not
                // back to its old position.
                _unit.InputData.Add(_deletedTable);
                _list.Items.Add(_deletedTable.Name);

                _form.ShowTable(_deletedTable, _unit.Parent);

                // The form shows the table, then UpdateEngine with true hands it to the engine
                // again.
                _deletedTable.UpdateEngine(_project, _engine, true);
            }
        }

        public override void Redo()
        {
            if (_deletedTable != null)
            {
                _unit.InputData.Remove(_deletedTable);
                // Redo removes the list box entry by the table's name, because the selection may
                // have changed since Execute.
                _list.Items.Remove(_deletedTable.Name);

                if (!string.IsNullOrEmpty(_deletedTable.Filename))
                {
                    try
                    {
                        SumoFileHandler.Delete(_deletedTable.Filename);
                    }
                    catch (Exception) { }
                }

                if (!string.IsNullOrEmpty(_deletedTable.SaveFilename))
                {
                    try
                    {
                        SumoFileHandler.Delete(_deletedTable.SaveFilename);
                    }
                    catch (Exception) { }
                }

                if (_engine.IsModelLoaded && !string.IsNullOrEmpty(_deletedTable.Filename))
                {
                    // As in Execute, the unload is sent while the file name is still set.
                    _engine.SendCommand(_deletedTable.GetCoreUnloadCommand());
                }

                _deletedTable.Filename = string.Empty;
                _deletedTable.SaveFilename = string.Empty;

                _form.ClearTable();
            }
        }

        public override string Message()
        {
            return Sumo.Support.Conversion.LanguageSupport.Instance().Translate("@TR_INPUTSETUP_LABEL_COMMAND_DELETE_TABLE");
        }
    }
}
