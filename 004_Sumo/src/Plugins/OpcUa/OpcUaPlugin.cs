/*
 * Connects a simulation engine to an OPC UA server and exchanges mapped variable values between
 * them in step with simulated time. Connect opens and browses the server, LoadMappings and
 * SaveMappings move the input and output mapping lists to and from a comma-separated file in the
 * project data folder, and Disconnect clears all of it again. Init hooks cbDataComm onto the
 * engine's CallbackStarted. There a connected call reads control tags and works out a clock. It
 * then waits in 100 ms polls until the OPC time reaches the next exchange time, and then pushes
 * OPC inputs into the engine and engine outputs to OPC. GUILoaded must run before Connect or any
 * HasMappingError change, since both use the main form, and Init must run before the mapping and
 * callback code, which use the project.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using SMT;
using SumoOpc;

namespace Sumo.Plugins.OpcUa
{
    /// <summary>
    /// Plugin object whose only change notification is for HasMappingError. The OpcInfo buffers,
    /// mapping lists and _simTime below are shared between the UI-facing members and the engine
    /// callback.
    /// </summary>
    internal class OpcUaPlugin : Interfaces.ISumoPlugin, IOpc, IOpcDatabinding, INotifyPropertyChanged
    {
        /// <summary>
        /// Display names here are the exact text of the CSV IOType column, both for parsing in
        /// FindIOType and for writing in SaveMappings. Parameter rows are exchanged once when
        /// engine time is zero and Dynamic rows at every exchange step; Invalid rows are kept in
        /// the lists but never exchanged.
        /// </summary>
        private readonly List<ComboItem> _IOTypes = new List<ComboItem>
        {
            new ComboItem() { Value = (int)IOTypeCode.Invalid, DisplayName = "<Invalid>" },
            new ComboItem() { Value = (int)IOTypeCode.Parameter, DisplayName = "Parameter" },
            new ComboItem() { Value = (int)IOTypeCode.Dynamic, DisplayName = "Dynamic" },
        };
        /// <summary>
        /// Engine-side type of a mapping; it selects how engine text is parsed before writing to
        /// OPC in to_object and to_array. The DisplayName is the CSV SumoType text.
        /// </summary>
        private readonly List<ComboItem> _sumoTypes = new List<ComboItem>
        {
            new ComboItem() { Value = (int)SumoTypeCode.Invalid, DisplayName = "<Invalid>" },
            new ComboItem() { Value = (int)SumoTypeCode.Real, DisplayName = "REAL" },
            new ComboItem() { Value = (int)SumoTypeCode.Int, DisplayName = "INT" },
            new ComboItem() { Value = (int)SumoTypeCode.Bool, DisplayName = "BOOL" },
            new ComboItem() { Value = (int)SumoTypeCode.String, DisplayName = "STRING" },
        };
        /// <summary>
        /// CSV OpcType text mapped to the wire type code. convert_to_type turns that code into the
        /// CLR type sent to the server, for example BYTE into sbyte, UBYTE into byte, LONG into a
        /// 32-bit int and LONGLONG into a 64-bit long.
        /// </summary>
        private List<ComboItem> _opcTypes = new List<ComboItem>
        {
            new ComboItem() { Value = (int)DataType.Invalid, DisplayName = "<Invalid>" },
            new ComboItem() { Value = (int)DataType.DOUBLE, DisplayName = "DOUBLE" },
            new ComboItem() { Value = (int)DataType.FLOAT, DisplayName = "FLOAT" },
            new ComboItem() { Value = (int)DataType.BYTE, DisplayName = "BYTE" },
            new ComboItem() { Value = (int)DataType.UBYTE, DisplayName = "UBYTE" },
            new ComboItem() { Value = (int)DataType.SHORT, DisplayName = "SHORT" },
            new ComboItem() { Value = (int)DataType.USHORT, DisplayName = "USHORT" },
            new ComboItem() { Value = (int)DataType.LONG, DisplayName = "LONG" },
            new ComboItem() { Value = (int)DataType.ULONG, DisplayName = "ULONG" },
            new ComboItem() { Value = (int)DataType.LONGLONG, DisplayName = "LONGLONG" },
            new ComboItem() { Value = (int)DataType.ULONGLONG, DisplayName = "ULONGLONG" },
            new ComboItem() { Value = (int)DataType.BOOL, DisplayName = "BOOL" },
            new ComboItem() { Value = (int)DataType.STRING, DisplayName = "STRING" },
        };

        /// <summary>
        /// INI key under which SetDefaultINI registers the default server URL.
        /// </summary>
        internal const string ServerIniKey = "OPC_UA_Url";
        /// <summary>
        /// Tag prefix of the control device that holds the fast-mode multiplier, the master flag
        /// and the continue flag.
        /// </summary>
        internal const string ControlDevice = "SumoControl";

        /// <summary>
        /// The Identifiers, Values and StatusCodes arrays of these buffers are allocated once in
        /// the constructor and reused on every read or write; a read fills Values[i] and
        /// StatusCodes[i] for Identifiers[i]. This one holds the multiplier, read as double, at
        /// index 0 and the master flag, read as bool, at index 1.
        /// </summary>
        private SumoOpc.OpcInfo _fastModeInfo;
        /// <summary>
        /// Holds only the master flag, so cbDataComm can write that one tag without also writing
        /// the multiplier.
        /// </summary>
        private SumoOpc.OpcInfo _masterSumoInfo;
        /// <summary>
        /// Single boolean tag polled in the wait loop; a good-status true ends the wait and skips
        /// that step's Dynamic exchange.
        /// </summary>
        private SumoOpc.OpcInfo _continueInfo;
        /// <summary>
        /// Six time fields in the fixed order second, minute, hour, day, month, year;
        /// time_from_Opc, the master-mode write and SyncDeviceDependentOpcInfo all rely on these
        /// index positions. Each value is unboxed as ushort.
        /// </summary>
        private SumoOpc.OpcInfo _timeInfo;

        private Logic.Projects.V1.BasicProject _project;

        /// <summary>
        /// Null means disconnected; IsConnected, IsDisconnected and the early exits of cbDataComm
        /// and Disconnect all key off this field.
        /// </summary>
        private WrapperInstance _opcClient;
        /// <summary>
        /// Mappings from engine variables to OPC tags written to the server; filled by LoadMappings
        /// and cleared by Disconnect. The properties below hand out these same list instances.
        /// </summary>
        private readonly List<VariableMapping> _outputMappings = new List<VariableMapping>();
        /// <summary>
        /// Mappings from OPC tags read from the server into engine variables through set commands.
        /// </summary>
        private readonly List<VariableMapping> _inputMappings = new List<VariableMapping>();
        private GUI.Main.MainForm _mainform;
        private GUI.Main.OpcDashboard _opcDialog;
        private ToolStripMenuItem _miOpc;

        /// <summary>
        /// Backing field for HasMappingError; changing it only through the property keeps
        /// notifications in step.
        /// </summary>
        private bool _hasMappingError;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Simulated wall-clock time on the OPC side. It is seeded when engine time is zero and
        /// advanced in master mode during the wait. After each Dynamic exchange it is set to that
        /// step's pause time, so consecutive steps line up exactly.
        /// </summary>
        private DateTime _simTime = DateTime.MinValue;

        /// <summary>
        /// MinValue means no external start time was given; the OPC clock then seeds _simTime at
        /// engine time zero.
        /// </summary>
        public DateTime StartTime { get; private set; } = DateTime.MinValue;

        /// <summary>
        /// Device prefix for the six time tags; the constructor builds the initial identifiers from
        /// it.
        /// </summary>
        private string _timeDeviceName = "SumoMapping";

        /// <summary>
        /// Dereferences the project, so it is valid only after Init.
        /// </summary>
        public string ProjectDirectory => _project.ProjectDataPath;

        /// <summary>
        /// Mapping file name relative to the project data path, used by LoadMappings and
        /// SaveMappings; Disconnect resets it to empty.
        /// </summary>
        public string OldFileName { get; set; }

        /// <summary>
        /// Tag list from the browse done in Connect; replaced by an empty BrowseInfo on Disconnect.
        /// </summary>
        public BrowseInfo BrowseInfo { get; private set; }

        public bool IsConnected => _opcClient != null;

        public bool IsDisconnected => _opcClient == null;

        /// <summary>
        /// Set at the end of every io_communication run to whether any input read, output
        /// conversion or output write failed in that run. The change event is raised only when the
        /// value flips.
        /// </summary>
        public bool HasMappingError
        {
            get => _hasMappingError;
            private set
            {
                if (_hasMappingError != value)
                {
                    _hasMappingError = value;
                    NotifyPropertyChanged("HasMappingError");
                }
            }
        }

        /// <summary>
        /// Setting a non-empty name rewrites the six time tag identifiers in place; null or empty
        /// is stored but leaves the previous identifiers in use.
        /// </summary>
        public string TimeDeviceName
        {
            get => _timeDeviceName;
            set
            {
                _timeDeviceName = value;
                if (!string.IsNullOrEmpty(value))
                {
                    SyncDeviceDependentOpcInfo();
                }
            }
        }

        public IReadOnlyList<ComboItem> IOTypes => _IOTypes;

        public IReadOnlyList<ComboItem> SumoTypes => _sumoTypes;

        public IReadOnlyList<ComboItem> OpcTypes => _opcTypes;

        /// <summary>
        /// Returns the live list, so callers that add or edit entries change what the next exchange
        /// and SaveMappings use.
        /// </summary>
        public List<VariableMapping> OutputMappings => _outputMappings;

        public List<VariableMapping> InputMappings => _inputMappings;

        /// <summary>
        /// Builds the control and time tag identifiers and sizes each Values and StatusCodes array
        /// to its identifier count, which the index-based reads in cbDataComm depend on. MasterSumo
        /// appears both in _fastModeInfo, where it is read, and in _masterSumoInfo, where it is
        /// written.
        /// </summary>
        public OpcUaPlugin()
        {
            _fastModeInfo.Identifiers = new string[] { $"{ControlDevice}.FastModeMultiplier", $"{ControlDevice}.MasterSumo" };
            _fastModeInfo.Values = new object[_fastModeInfo.Identifiers.Length];
            _fastModeInfo.StatusCodes = new uint[_fastModeInfo.Identifiers.Length];
            _continueInfo.Identifiers = new string[] { $"{ControlDevice}.SumoContinue" };
            _continueInfo.Values = new object[_continueInfo.Identifiers.Length];
            _continueInfo.StatusCodes = new uint[_continueInfo.Identifiers.Length];
            _masterSumoInfo.Identifiers = new string[] { $"{ControlDevice}.MasterSumo" };
            _masterSumoInfo.Values = new object[_masterSumoInfo.Identifiers.Length];
            _masterSumoInfo.StatusCodes = new uint[_masterSumoInfo.Identifiers.Length];
            _timeInfo.Identifiers = new string[] { $"{TimeDeviceName}.Second", $"{TimeDeviceName}.Minute",
                $"{TimeDeviceName}.Hour", $"{TimeDeviceName}.Day",
                $"{TimeDeviceName}.Month", $"{TimeDeviceName}.Year" };
            _timeInfo.Values = new object[_timeInfo.Identifiers.Length];
            _timeInfo.StatusCodes = new uint[_timeInfo.Identifiers.Length];
        }

        /// <summary>
        /// Registers the server URL key with a default value and a comment in the INI manager.
        /// </summary>
        public void SetDefaultINI(Support.Initialization.INIManager inimanager)
        {
            inimanager.AddCommentedValue(ServerIniKey,
              "opc.tcp://localhost:52210/DeviceXPlorer5/UA",
              "OPC server Url");
        }

        /// <summary>
        /// Adds the dashboard menu entry disabled; AfterModelInitialized enables it only after a
        /// model loads successfully.
        /// </summary>
        public void GUILoaded(GUI.Main.MainForm mainform)
        {
            _mainform = mainform;
            _miOpc = new ToolStripMenuItem("OPC Dashboard...") { Enabled = false };
            mainform.mi_advanced.DropDownItems.Add(_miOpc);
            _miOpc.Click += miOpcDashboard_Click;
        }

        /// <summary>
        /// Creates the dashboard on first use and reuses it afterwards; ClearDialog drops the
        /// reference so the next click builds a new one. Initialising it reads the project's engine
        /// core, so Init must have run.
        /// </summary>
        private void miOpcDashboard_Click(object sender, EventArgs e)
        {
            if (_opcDialog == null)
            {
                _opcDialog = new GUI.Main.OpcDashboard(this);
                _opcDialog.Init(_project.Engine.Core);
            }
            _opcDialog.Show();
            _opcDialog.Activate();
        }

        /// <summary>
        /// Registers cbDataComm with the engine's CallbackStarted and AfterModelInitialized for the
        /// menu state. The menu entry is disabled again through the form's Invoke, which runs the
        /// change on the thread that owns the form; the null check lets Init run before GUILoaded.
        /// </summary>
        public void Init(Logic.Projects.V1.BasicProject project)
        {
            _project = project;
            project.Engine.CallbackStarted.RegisterProject(cbDataComm);
            project.Engine.AfterModelInitialized.RegisterProject(AfterModelInitialized);
            _mainform?.Invoke((MethodInvoker)(() => _miOpc.Enabled = false));
        }

        /// <summary>
        /// Closing a project drops the OPC connection and, through Disconnect, the mappings and
        /// start time.
        /// </summary>
        public void Close(Logic.Projects.V1.BasicProject project)
        {
            Disconnect();
        }

        public void Save(string directory)
        {
        }

        public void Load(string directory)
        {
        }

        /// <summary>
        /// Refuses to connect when already connected or when the URL is empty, returning the same
        /// message in both cases. The configuration file path comes from the working directory in
        /// the main form's settings, so GUILoaded must have run. The client is stored only after
        /// both the connect and the browse succeed, so IsConnected stays false on any failure.
        /// Returns null on success.
        /// </summary>
        public IError Connect(string serverUrl, DateTime startTime)
        {
            if (_opcClient != null || string.IsNullOrEmpty(serverUrl))
            {
                return new OpcError("Please specify a server Url");
            }

            IError error;
            WrapperInstance client;
            (error, client) = OpcUaWrapper.Connect(Path.Combine(_mainform._settings.WorkingDirectory, "Sumo.Config.xml"), serverUrl);
            if (error != null)
            {
                Support.Logging.SumoLogger.XLSXLibLogger.LogInfo("OPC UA", error.Error());
                return error;
            }

            Support.Logging.SumoLogger.XLSXLibLogger.LogInfo("OPC UA", $"Trying to connect to {serverUrl}");
            Support.Logging.SumoLogger.XLSXLibLogger.LogInfo("OPC UA", "Browsing devices...");
            (error, BrowseInfo) = OpcUaWrapper.Browse(client, "");
            // BrowseInfo already holds the browse result here, even when an error was returned.
            if (error != null)
            {
                Support.Logging.SumoLogger.XLSXLibLogger.LogInfo("OPC UA", error.Error());
                return error;
            }

            _opcClient = client;
            // Logs each browsed tag identifier.
            for (int i = 0; i < BrowseInfo.Identifiers.Length; i++)
                Support.Logging.SumoLogger.XLSXLibLogger.LogInfo("OPC UA", $"OPC tag added: {BrowseInfo.Identifiers[i]}");

            // A MinValue start time leaves the OPC clock in charge at engine time zero.
            StartTime = startTime;
            return null;
        }

        /// <summary>
        /// Does nothing when not connected. Otherwise it closes the client and resets BrowseInfo,
        /// StartTime, OldFileName and both mapping lists. After reconnecting, the file name must be
        /// set and LoadMappings called again.
        /// </summary>
        public void Disconnect()
        {
            if (_opcClient == null)
                return;

            OpcUaWrapper.Close(_opcClient);
            _opcClient = null;
            BrowseInfo = new BrowseInfo();
            StartTime = DateTime.MinValue;
            OldFileName = "";
            _inputMappings.Clear();
            _outputMappings.Clear();
        }

        /// <summary>
        /// Called when the dashboard goes away, so miOpcDashboard_Click creates a fresh one.
        /// </summary>
        public void ClearDialog()
        {
            _opcDialog = null;
        }

        /// <summary>
        /// Checks the time, fast-mode and continue tags in that order and returns the first
        /// problem. That is either a transport error from a read or the first tag with a bad
        /// status, named with its status text. The master flag is covered because it is part of
        /// _fastModeInfo. Returns null when every tag reads with good status.
        /// </summary>
        public IError CheckMandatoryTags()
        {
            // Reads all tags of one buffer in a single call, filling its Values and StatusCodes,
            // then scans the statuses in identifier order.
            IError check_status(OpcInfo opcInfo)
            {
                IError readError = OpcUaWrapper.Read(_opcClient, opcInfo);
                if (readError != null)
                {
                    return readError;
                }

                for (int i = 0; i < opcInfo.Identifiers.Length; i++)
                {
                    if (OpcUaWrapper.IsBadStatus(opcInfo.StatusCodes[i]))
                    {
                        return new OpcError($"Cannot read {opcInfo.Identifiers[i]} status: {OpcUaWrapper.StatusText(opcInfo.StatusCodes[i])}");
                    }
                }
                return null;
            }
            if (_opcClient == null)
            {
                return new OpcError("Not connected to OPC server.");
            }
            IError error;

            error = check_status(_timeInfo);
            if (error != null) return error;

            error = check_status(_fastModeInfo);
            if (error != null) return error;

            error = check_status(_continueInfo);
            if (error != null) return error;

            return null;
        }

        /// <summary>
        /// Reads the mapping CSV from the project data path into both lists, replacing their
        /// contents. Preconditions: engine core variables exist, OldFileName is set and the file
        /// exists; each failed check returns an OpcError and leaves the lists untouched.
        /// </summary>
        public IError LoadMappings()
        {
            // Unknown OpcType text yields DataType.Invalid rather than failing.
            int find_Opc_type(string displayValue)
            {
                return (_opcTypes.FirstOrDefault(ot => ot.DisplayName == displayValue))?.Value ?? (int)DataType.Invalid;
            }

            if (_project.Engine.Core.Variables == null)
                return new OpcError("No core variables available yet.");

            if (string.IsNullOrEmpty(OldFileName))
                return new OpcError("No file name is specified.");

            var filename = Path.Combine(_project.ProjectDataPath, OldFileName);
            if (!File.Exists(filename))
                return new OpcError($"File not found: {filename}");

            using (var fs = new FileStream(filename, FileMode.Open))
            {
                using (var sr = new StreamReader(fs))
                {
                    // Column positions come from the trimmed header names. Columns may appear in
                    // any order, and a missing column gets index -1 and a default value below.
                    List<string> header_text = sr.ReadLine().Split(new[] { ',' }).Select(p => p.Trim()).ToList();
                    int io_index = header_text.FindIndex(h => h == "IO");
                    int iotype_index = header_text.FindIndex(h => h == "IOType");
                    int sumo_var_index = header_text.FindIndex(h => h == "SumoName");
                    int sumotyp_index = header_text.FindIndex(h => h == "SumoType");
                    int sumounit_index = header_text.FindIndex(h => h == "SumoUnit");
                    int opc_tag_index = header_text.FindIndex(h => h == "OpcTag");
                    int opc_type_index = header_text.FindIndex(h => h == "OpcType");
                    int opc_unit_index = header_text.FindIndex(h => h == "OpcUnit");
                    int isarray_index = header_text.FindIndex(h => h == "IsArray");
                    int scaling_index = header_text.FindIndex(h => h == "Scaling");
                    int offset_index = header_text.FindIndex(h => h == "Offset");
                    int comment_index = header_text.FindIndex(h => h == "Comment");

                    // The lists are cleared only after the header has been read, so a failure
                    // before this point keeps the previous mappings.
                    _outputMappings.Clear();
                    _inputMappings.Clear();

                    while (!sr.EndOfStream)
                    {
                        // Fields are split on every comma with no quoting, which is why
                        // SaveMappings strips commas from comments.
                        string[] line_text = sr.ReadLine().Split(new[] { ',' });
                        // A row whose field count differs from the header stops reading, such as a
                        // blank line in a multi-column file; rows after it are not loaded.
                        if (line_text.Length != header_text.Count)
                            break;

                        // Missing columns fall back to "?" for names, units and comment, an empty
                        // tag, and Invalid for the type codes; unknown type text also maps to
                        // Invalid through the Find helpers.
                        var m = new VariableMapping()
                        {
                            IOType = iotype_index > -1 ? FindIOType(line_text[iotype_index].Trim()) : (int)IOTypeCode.Invalid,
                            SumoName = sumo_var_index > -1 ? line_text[sumo_var_index].Trim() : "?",
                            SumoType = sumotyp_index > -1 ? FindSumoType(line_text[sumotyp_index].Trim()) : (int)SumoTypeCode.Invalid,
                            SumoUnit = sumounit_index > -1 ? line_text[sumounit_index].Trim() : "?",
                            OpcTag = opc_tag_index > -1 ? line_text[opc_tag_index].Trim() : "",
                            OpcType = opc_type_index > -1 ? find_Opc_type(line_text[opc_type_index].Trim()) : (int)DataType.Invalid,
                            OpcUnit = opc_unit_index > -1 ? line_text[opc_unit_index].Trim() : "?",
                            Comment = comment_index > -1 ? line_text[comment_index].Trim() : "?"
                        };
                        // IsArray accepts "True" or "False" in any letter case, as SaveMappings
                        // writes them; anything else leaves the mapping's default.
                        if (isarray_index > -1 && bool.TryParse(line_text[isarray_index].Trim(), out var b))
                        {
                            m.IsArray = b;
                        }
                        // Scaling and Offset parse with invariant culture, so the decimal point is
                        // always '.', and default to 1 and 0 when missing or unparsable. For
                        // example, a Scaling field "0.01" gives 0.01 and an empty field gives 1.
                        if (!double.TryParse(scaling_index > -1 ? line_text[scaling_index] : "", NumberStyles.Float, CultureInfo.InvariantCulture, out var scaling))
                        {
                            scaling = 1;
                        }
                        if (!double.TryParse(offset_index > -1 ? line_text[offset_index] : "", NumberStyles.Float, CultureInfo.InvariantCulture, out var offset))
                        {
                            offset = 0;
                        }
                        m.Scaling = scaling;
                        m.Offset = offset;
                        // The IO field is compared untrimmed: exactly "O" goes to outputs and "I"
                        // to inputs, and any other value, including " O", drops the row.
                        switch (io_index > -1 ? line_text[io_index] : "?")
                        {
                            case "O":
                                _outputMappings.Add(m);
                                break;
                            case "I":
                                _inputMappings.Add(m);
                                break;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Writes both lists to the mapping file below a header from
        /// VariableMapping.CsvColumnHeader, outputs first and then inputs. LoadMappings finds
        /// columns by header name, so the fields of each line must follow the header's column
        /// order. The preconditions match LoadMappings, except that the file need not exist.
        /// </summary>
        public IError SaveMappings()
        {
            if (_project.Engine.Core.Variables == null)
                return new OpcError("No core variables available yet.");

            if (string.IsNullOrEmpty(OldFileName))
                return new OpcError("No file name is specified.");

            var filename = Path.Combine(_project.ProjectDataPath, OldFileName);
            // An existing file is deleted first because the stream below opens with CreateNew,
            // which fails when the file exists. A failed delete is logged and returned as an
            // error.
            if (File.Exists(filename))
            {
                try
                {
                    File.Delete(filename);
                }
                catch (Exception e)
                {
                    var err = new OpcError($"Cannot overwrite {filename}");
                    Support.Logging.SumoLogger.XLSXLibLogger.LogInfo("OPC UA", err.Error());
                    Support.Logging.SumoLogger.XLSXLibLogger.LogInfo("OPC UA", e.Message);
                    return err;
                }
            }

            // With both lists empty, the old file is already deleted and no new file is written,
            // so the mapping file disappears.
            if (_outputMappings.Count == 0 && _inputMappings.Count == 0)
                return null;

            // One buffer is reused for every line; mapping_to_line clears it and fills it for the
            // current mapping.
            StringBuilder line = new StringBuilder(1000);

            // Fields are written in the order IO, IOType, SumoName, SumoType, SumoUnit, OpcTag,
            // OpcType, OpcUnit, IsArray, Scaling, Offset, Comment. Type codes are turned back into
            // display names with First, which throws if a code has no entry in its list.
            void mapping_to_line(VariableMapping vm, string io)
            {
                line.Clear();
                line.Append(io);
                line.Append(",");
                line.Append(_IOTypes.First(st => st.Value == vm.IOType).DisplayName);
                line.Append(",");
                line.Append(vm.SumoName);
                line.Append(",");
                line.Append(_sumoTypes.First(st => st.Value == vm.SumoType).DisplayName);
                line.Append(",");
                line.Append(vm.SumoUnit);
                line.Append(",");
                line.Append(vm.OpcTag);
                line.Append(",");
                line.Append(_opcTypes.First(ot => ot.Value == vm.OpcType).DisplayName);
                line.Append(",");
                line.Append(vm.OpcUnit);
                line.Append(",");
                line.Append(vm.IsArray);
                line.Append(",");
                // Invariant culture keeps a '.' decimal separator, since a ',' would split the
                // number into two fields.
                line.Append(vm.Scaling.ToString(CultureInfo.InvariantCulture));
                line.Append(",");
                line.Append(vm.Offset.ToString(CultureInfo.InvariantCulture));
                line.Append(",");
                // Commas are removed from the mapping's own Comment, not only from the output
                // line, so the in-memory mapping changes too; the row keeps the header's field
                // count.
                vm.Comment = vm.Comment?.Replace(",", "");
                line.Append(vm.Comment);
            }

            // The file is created only after all checks have passed, and the writer is flushed
            // before it is disposed.
            using (var fs = new FileStream(filename, FileMode.CreateNew))
            {
                using (var sw = new StreamWriter(fs))
                {
                    sw.WriteLine(VariableMapping.CsvColumnHeader());
                    foreach (var m in _outputMappings)
                    {
                        mapping_to_line(m, "O");
                        sw.WriteLine(line.ToString());
                    }
                    foreach (var m in _inputMappings)
                    {
                        mapping_to_line(m, "I");
                        sw.WriteLine(line.ToString());
                    }
                    sw.Flush();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the IOTypeCode value for the given display text, or Invalid for text not in the
        /// list.
        /// </summary>
        public int FindIOType(string displayValue)
        {
            return (_IOTypes.FirstOrDefault(st => st.DisplayName == displayValue))?.Value ?? (int)IOTypeCode.Invalid;
        }

        /// <summary>
        /// Same lookup for engine types; unknown text yields Invalid.
        /// </summary>
        public int FindSumoType(string displayValue)
        {
            return (_sumoTypes.FirstOrDefault(st => st.DisplayName == displayValue))?.Value ?? (int)SumoTypeCode.Invalid;
        }

        /// <summary>
        /// Returns the code unchanged when it is listed and Invalid otherwise, so unlisted DataType
        /// values collapse to Invalid.
        /// </summary>
        public int FindOpcType(SumoOpc.DataType dataType)
        {
            return (_opcTypes.FirstOrDefault(ot => ot.Value == (int)dataType))?.Value ?? (int)DataType.Invalid;
        }

        /// <summary>
        /// Enables the dashboard menu only when the model loaded successfully, running the change
        /// on the form's thread through Invoke.
        /// </summary>
        private void AfterModelInitialized(object sender, Support.EventArguments.ModelLoadedArgs e)
        {
            _mainform.Invoke((MethodInvoker)(() => _miOpc.Enabled = e.Success));
        }

        /// <summary>
        /// Runs the OPC exchange for one engine callback and blocks the calling thread until it
        /// finishes. It reads the control tags, may claim master mode, and reads the exchange
        /// interval Sumo__DataComm and the engine time Sumo__Time. It then decodes the OPC time and
        /// exchanges Parameter mappings once at engine time zero. Every 100 ms it polls until the
        /// OPC time reaches _simTime plus the interval, then exchanges Dynamic mappings and moves
        /// _simTime to that pause time.
        /// </summary>
        private void cbDataComm(object sender, EventArgs e)
        {
            // Turns one engine value text into the object written to OPC. Empty text and
            // unparsable numbers give null. Numbers become (value + Offset) * Scaling and are then
            // converted to the OpcType; for example, Real "20" with Offset -5 and Scaling 2
            // becomes 30.
            object to_object(string valueText, VariableMapping vm)
            {
                if (string.IsNullOrEmpty(valueText))
                {
                    return null;
                }
                switch ((SumoTypeCode)vm.SumoType)
                {
                    case SumoTypeCode.String:
                        return valueText;
                    case SumoTypeCode.Int:
                        // For Int, Scaling and Offset are first rounded to int by Convert.ToInt32,
                        // which rounds halves to even. With Offset 1.6 and Scaling 3, the text "7"
                        // gives (7 + 2) * 3 = 27.
                        if (int.TryParse(valueText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var iv))
                        {
                            var factor = Convert.ToInt32(vm.Scaling);
                            var offset = Convert.ToInt32(vm.Offset);
                            return convert_to_type<int>((iv + offset) * factor, vm);
                        }
                        else return null;
                    case SumoTypeCode.Real:
                        if (double.TryParse(valueText, NumberStyles.Float, CultureInfo.InvariantCulture, out var rv))
                        {
                            return convert_to_type<double>((rv + vm.Offset) * vm.Scaling, vm);
                        }
                        else return null;
                    // Bool accepts "true" or "false" in any letter case, then any integer or
                    // double, treating non-zero as true; the result is returned as bool without
                    // applying the OpcType.
                    case SumoTypeCode.Bool:
                        if (bool.TryParse(valueText, out var b))
                            return b;
                        if (int.TryParse(valueText, out var ib))
                            return ib != 0;
                        if (double.TryParse(valueText, out var rb))
                            return rb != 0;
                        return null;
                }
                // Invalid or other unmatched engine types produce null.
                return null;
            }

            // Builds an array value from the engine text already split on ';'. Unparsable elements
            // become 0. Only Real and Int are handled; other engine types give null.
            object to_array(string[] valueTexts, VariableMapping vm)
            {
                switch ((SumoTypeCode)vm.SumoType)
                {
                    case SumoTypeCode.Real:
                        double[] dv = new double[valueTexts.Length];
                        for (int i = 0; i < valueTexts.Length; i++)
                        {
                            if (double.TryParse(valueTexts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                                dv[i] = (value + vm.Offset) * vm.Scaling;
                            else
                                dv[i] = 0;
                        }
                        return convert_to_type<double>(dv, vm);

                    case SumoTypeCode.Int:
                        int[] iv = new int[valueTexts.Length];
                        for (int i = 0; i < valueTexts.Length; i++)
                        {
                            // Int elements are scaled in double and truncated toward zero by the
                            // cast, while the scalar Int path rounds Scaling and Offset first. For
                            // example, element 3 with Offset 0.5 and Scaling 1 gives 3.
                            if (int.TryParse(valueTexts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                                iv[i] = (int)((value + vm.Offset) * vm.Scaling);
                            else
                                iv[i] = 0;
                        }
                        return convert_to_type<int>(iv, vm);

                    default:
                        return null;
                }
            }

            // Turns a value read from OPC into engine text by reversing the output transform:
            // value / Scaling - Offset, formatted with invariant culture. With Scaling 2 and
            // Offset -5, a read value of 30 gives "20". Null gives an empty string.
            string from_object(object val, VariableMapping vm)
            {
                if (val == null)
                {
                    return "";
                }

                // Shared accumulator for the array helpers; only one helper runs per call, so it
                // always starts empty. Each element is followed by a space, so two elements give
                // text such as "1.5 2 " with a trailing space.
                string arrayText = "";

                string double_array_to_string()
                {
                    double[] valarray = (double[])val;
                    for (int i = 0; i < valarray.Length; i++)
                    {
                        arrayText += (valarray[i] / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture) + " ";
                    }
                    return arrayText;
                }

                string float_array_to_string()
                {
                    float[] valarray = (float[])val;
                    for (int i = 0; i < valarray.Length; i++)
                    {
                        arrayText += (valarray[i] / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture) + " ";
                    }
                    return arrayText;
                }

                string sbyte_array_to_string()
                {
                    sbyte[] valarray = (sbyte[])val;
                    for (int i = 0; i < valarray.Length; i++)
                    {
                        arrayText += (valarray[i] / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture) + " ";
                    }
                    return arrayText;
                }

                string byte_array_to_string()
                {
                    byte[] valarray = (byte[])val;
                    for (int i = 0; i < valarray.Length; i++)
                    {
                        arrayText += (valarray[i] / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture) + " ";
                    }
                    return arrayText;
                }

                string short_array_to_string()
                {
                    short[] valarray = (short[])val;
                    for (int i = 0; i < valarray.Length; i++)
                    {
                        arrayText += (valarray[i] / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture) + " ";
                    }
                    return arrayText;
                }

                string ushort_array_to_string()
                {
                    ushort[] valarray = (ushort[])val;
                    for (int i = 0; i < valarray.Length; i++)
                    {
                        arrayText += (valarray[i] / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture) + " ";
                    }
                    return arrayText;
                }

                string int_array_to_string()
                {
                    int[] valarray = (int[])val;
                    for (int i = 0; i < valarray.Length; i++)
                    {
                        arrayText += (valarray[i] / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture) + " ";
                    }
                    return arrayText;
                }

                string uint_array_to_string()
                {
                    uint[] valarray = (uint[])val;
                    for (int i = 0; i < valarray.Length; i++)
                    {
                        arrayText += (valarray[i] / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture) + " ";
                    }
                    return arrayText;
                }

                string long_array_to_string()
                {
                    long[] valarray = (long[])val;
                    for (int i = 0; i < valarray.Length; i++)
                    {
                        arrayText += (valarray[i] / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture) + " ";
                    }
                    return arrayText;
                }

                string ulong_array_to_string()
                {
                    ulong[] valarray = (ulong[])val;
                    for (int i = 0; i < valarray.Length; i++)
                    {
                        arrayText += (valarray[i] / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture) + " ";
                    }
                    return arrayText;
                }

                // Dispatch is on the lower-cased runtime type name, so CLR names such as Single
                // and Int16, not C# aliases, select the case. Booleans become "1" or "0", and
                // string arrays are joined with spaces.
                string valueText = val.GetType().Name.ToLower();
                switch (valueText)
                {
                    case "double[]": return double_array_to_string();
                    case "double": return ((double)val / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture);
                    case "single[]": return float_array_to_string();
                    case "single": return ((float)val / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture);
                    case "sbyte[]": return sbyte_array_to_string();
                    case "sbyte": return ((sbyte)val / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture);
                    case "byte[]": return byte_array_to_string();
                    case "byte": return ((byte)val / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture);
                    case "int16[]": return short_array_to_string();
                    case "int16": return ((short)val / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture);
                    case "uint16[]": return ushort_array_to_string();
                    case "uint16": return ((ushort)val / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture);
                    case "int32[]": return int_array_to_string();
                    case "int32": return ((int)val / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture);
                    case "uint32[]": return uint_array_to_string();
                    case "uint32": return ((uint)val / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture);
                    case "int64[]": return long_array_to_string();
                    case "int64": return ((long)val / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture);
                    case "uint64[]": return ulong_array_to_string();
                    case "uint64": return ((ulong)val / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture);
                    case "boolean[]": return string.Join(" ", ((bool[])val).Select(tb => tb ? "1" : "0"));
                    case "boolean": return (bool)val ? "1" : "0";
                    case "string[]": return string.Join(" ", (string[])val);

                    case "string":
                    default:
                        // Strings and any type not listed pass through ToString without scaling.
                        return val.ToString();
                }
            }

            // Returns without any OPC traffic when disconnected, or when the engine is running and
            // Sumo__StopTime reads "0".
            if (_opcClient == null || (_project.Engine.IsRunning && _project.Engine.Core.CSumo_Var_Get("Sumo__StopTime") == "0"))
                return;

            //read fastmode, masterMode
            IError err = OpcUaWrapper.Read(_opcClient, _fastModeInfo);

            // Exchanges every mapping whose IOType equals the given code. Inputs are read first
            // and sent to the engine; then output values are taken from the engine and written.
            // Every mapping's Error in both lists is cleared as its list is scanned, including
            // mappings of the other IO type. The run ends by setting HasMappingError from the
            // three failure flags.
            void io_communication(int commIoTypeCode)
            {
                int inpListCount = 0;
                int outListCount = 0;
                for (int i = 0; i < _inputMappings.Count; i++)
                {
                    if (_inputMappings[i].IOType == commIoTypeCode)
                        inpListCount++;
                }
                for (int i = 0; i < _outputMappings.Count; i++)
                {
                    if (_outputMappings[i].IOType == commIoTypeCode)
                        outListCount++;
                }
                // Compact buffers hold only the matching mappings, and inpIndexes and outpIndexes
                // record each entry's position in the full list so results can be matched back.
                // For example, inputs Dynamic A, Parameter B, Dynamic C with code Dynamic give
                // indexes [0, 2] and identifiers [A, C].
                OpcInfo inpOpcInfo = new OpcInfo
                {
                    Identifiers = new string[inpListCount],
                    Values = new object[inpListCount],
                    StatusCodes = new uint[inpListCount]
                };
                OpcInfo outpOpcInfo = new OpcInfo
                {
                    Identifiers = new string[outListCount],
                    Values = new object[outListCount],
                    StatusCodes = new uint[outListCount]
                };
                List<int> inpIndexes = new List<int>(inpListCount);
                List<int> outpIndexes = new List<int>(outListCount);
                for (int i = 0; i < _inputMappings.Count; i++)
                {
                    var m = _inputMappings[i];
                    m.Error = null;
                    if (m.IOType == commIoTypeCode)
                    {
                        inpIndexes.Add(i);
                        inpOpcInfo.Identifiers[inpIndexes.Count - 1] = m.OpcTag;
                    }
                }

                bool inputReadError = opc_read(inpIndexes, inpOpcInfo);

                bool outputWriteError = false;

                for (int i = 0; i < _outputMappings.Count; i++)
                {
                    var m = _outputMappings[i];
                    m.Error = null;
                    if (m.IOType == commIoTypeCode)
                    {
                        outpIndexes.Add(i);
                        int n = outpIndexes.Count - 1;
                        outpOpcInfo.Identifiers[n] = m.OpcTag;

                        string valueText = _project.Engine.Core.CSumo_Var_Get(m.SumoName);
                        try
                        {
                            if (m.IsArray)
                            {
                                // Array values come from the engine as one ';'-separated text.
                                string[] arValueTexts = valueText.Split(';');
                                outpOpcInfo.Values[n] = to_array(arValueTexts, m);
                            }
                            else
                                outpOpcInfo.Values[n] = to_object(valueText, m);
                        }
                        catch (Exception ce)
                        {
                            // A conversion failure, such as an OverflowException for a value
                            // outside the OpcType range, leaves this slot null, and the slot is
                            // still sent with the write below.
                            m.Error = $"Write error when converting original value: {valueText} to type {(DataType)m.OpcType}";
                            outputWriteError = true;
                            Support.Logging.SumoLogger.XLSXLibLogger.LogInfo("OPC UA", $"{m.Error}");
                            Support.Logging.SumoLogger.XLSXLibLogger.LogInfo("OPC UA", $"{ce.Message}");
                        }
                    }
                }

                // All matching outputs go in one write call, and a status comes back for each tag.
                bool opcWriteError = opc_write(outpIndexes, outpOpcInfo);

                HasMappingError = inputReadError || opcWriteError || outputWriteError;
            }

            // Reads all matching input tags in one call and overwrites the shared err, which is
            // not checked here; each tag's status decides instead. A bad status records the error
            // and skips the tag. Otherwise the converted text is sent to the engine as "set
            // <SumoName> <value>". Returns whether any input failed.
            bool opc_read(List<int> inpIndexes, OpcInfo inpOpcInfo)
            {
                bool inputReadError = false;
                err = OpcUaWrapper.Read(_opcClient, inpOpcInfo);

                for (int i = 0; i < inpOpcInfo.Identifiers.Length; i++)
                {
                    var m = _inputMappings[inpIndexes[i]];
                    if (OpcUaWrapper.IsBadStatus(inpOpcInfo.StatusCodes[i]))
                    {
                        m.Error = $"Input error {inpOpcInfo.Identifiers[i]} = {inpOpcInfo.Values[i]}, status: {OpcUaWrapper.StatusText(inpOpcInfo.StatusCodes[i])}.";
                        Support.Logging.SumoLogger.XLSXLibLogger.LogInfo("OPC UA", $"{m.Error}");
                        inputReadError = true;
                        continue;
                    }
                    else
                    {
                        try
                        {
                            string valueText = from_object(inpOpcInfo.Values[i], m);
                            _project.Engine.Core.CSumo_Command_Send("set " + m.SumoName + " " + valueText);
                        }
                        catch (Exception ce)
                        {
                            inputReadError = true;
                            // Names the configured OpcType in the message; Single expects exactly
                            // one list entry with that code.
                            string valueText = (from ComboItem ot in _opcTypes
                                                where ot.Value == m.OpcType
                                                select ot).Single().DisplayName;
                            m.Error = "Read error when converting original value: " + (inpOpcInfo.Values[i].ToString()) + " to type " + valueText;
                            Support.Logging.SumoLogger.XLSXLibLogger.LogInfo("OPC UA", $"{m.Error}");
                            Support.Logging.SumoLogger.XLSXLibLogger.LogInfo("OPC UA", $"{ce.Message}");
                        }
                    }
                }

                return inputReadError;
            }

            // Writes the prepared values and logs the status of every tag. A bad status marks the
            // mapping only when no conversion error was recorded earlier, so the first cause is
            // kept and not counted twice.
            bool opc_write(List<int> outpIndexes, OpcInfo outpOpcInfo)
            {
                bool outputWriteError = false;
                err = OpcUaWrapper.Write(_opcClient, outpOpcInfo);

                for (int i = 0; i < outpOpcInfo.Identifiers.Length; i++)
                {
                    string statusMsg = $"Output {outpOpcInfo.Identifiers[i]} = {outpOpcInfo.Values[i]}, status: {OpcUaWrapper.StatusText(outpOpcInfo.StatusCodes[i])}.";

                    if (OpcUaWrapper.IsBadStatus(outpOpcInfo.StatusCodes[i]))
                    {
                        var m = _outputMappings[outpIndexes[i]];
                        if (string.IsNullOrEmpty(m.Error))
                        {
                            outputWriteError = true;
                            m.Error = statusMsg;
                        }
                    }

                    Support.Logging.SumoLogger.XLSXLibLogger.LogInfo("OPC UA", statusMsg);
                }

                return outputWriteError;
            }

            // Decodes _timeInfo.Values as last filled by a read or by the master-mode loop. Each
            // value must be a boxed ushort. Any other type, null, or an impossible date such as
            // month 0 throws and is logged, and MinValue is returned as the failure marker that
            // the callers check.
            DateTime time_from_Opc()
            {
                try
                {
                    ushort tsec, tmin, th, td, tmo, ty;
                    tsec = (ushort)_timeInfo.Values[0];
                    tmin = (ushort)_timeInfo.Values[1];
                    th = (ushort)_timeInfo.Values[2];
                    td = (ushort)_timeInfo.Values[3];
                    tmo = (ushort)_timeInfo.Values[4];
                    ty = (ushort)_timeInfo.Values[5];
                    return new DateTime((int)ty, (int)tmo, (int)td, (int)th, (int)tmin, (int)tsec);
                }
                catch (Exception e)
                {
                    Support.Logging.SumoLogger.XLSXLibLogger.LogInfo("OPC UA", $"DateTime conversion error: {e.Message}");
                    return DateTime.MinValue;
                }
            }

            // process fastmode, masterMode
            double fastMode = 0;
            bool masterMode = false;

            // When the control read fails, fast mode stays 0 and master mode stays false.
            if (err != null)
            {
                Support.Logging.SumoLogger.XLSXLibLogger.LogInfo("OPC UA", $"Error reading tag(s): {string.Join(", ", _fastModeInfo.Identifiers)}");
                Support.Logging.SumoLogger.XLSXLibLogger.LogInfo("OPC UA", $"{err.Error()}");
            }
            else
            {
                // Each control value is used only when its own status is good.
                if (!OpcUaWrapper.IsBadStatus(_fastModeInfo.StatusCodes[0]))
                    fastMode = (double)_fastModeInfo.Values[0];
                if (!OpcUaWrapper.IsBadStatus(_fastModeInfo.StatusCodes[1]))
                    masterMode = (bool)_fastModeInfo.Values[1];
            }
            //set masterMode
            if (fastMode > 0 && !masterMode)
            {
                masterMode = true;
                _masterSumoInfo.Values[0] = masterMode;
                err = OpcUaWrapper.Write(_opcClient, _masterSumoInfo);
                if (err != null)
                {
                    Support.Logging.SumoLogger.XLSXLibLogger.LogInfo("OPC UA", $"Error writing tag(s): {string.Join(", ", _masterSumoInfo.Identifiers)}");
                    Support.Logging.SumoLogger.XLSXLibLogger.LogInfo("OPC UA", $"{err.Error()}");
                }
            }
            // read Sumo data communication trigger
            string posttext = _project.Engine.Core.CSumo_Var_Get("Sumo__DataComm");
            // Without an interval from the engine, no exchange happens in this callback.
            if (string.IsNullOrEmpty(posttext))
                return;
            // Interval in milliseconds, added to _simTime below; int.Parse throws on non-numeric
            // text.
            int posttime = int.Parse(posttext);

            string endodot_text = _project.Engine.Core.CSumo_Var_Get("Sumo__Time");
            if (string.IsNullOrEmpty(endodot_text))
                return;
            // Engine time; zero marks the start of a run, where the clock is seeded and Parameter
            // mappings are sent.
            int endodot_time = int.Parse(endodot_text);

            // read Sumo timetag
            err = OpcUaWrapper.Read(_opcClient, _timeInfo);

            // A failed time read is only logged, and the check below then decides from whatever
            // Values already hold.
            if (err != null)
            {
                Support.Logging.SumoLogger.XLSXLibLogger.LogInfo("OPC UA", $"Error reading tag(s): {string.Join(", ", _timeInfo.Identifiers)}");
                Support.Logging.SumoLogger.XLSXLibLogger.LogInfo("OPC UA", $"{err.Error()}");
            }

            // Without a decodable OPC time the whole step is skipped, including the Parameter
            // exchange.
            if (time_from_Opc() == DateTime.MinValue)
                return;

            DateTime optime;
            // With an external StartTime, _simTime starts there; in master mode the wait also
            // measures from it, otherwise from the current OPC time. Without one, both take the
            // OPC time.
            if (endodot_time == 0)
            {
                if (StartTime != DateTime.MinValue) // user provides a start time from outside
                {
                    _simTime = StartTime;
                    optime = masterMode ? StartTime : time_from_Opc();
                }
                else
                {
                    optime = time_from_Opc(); // OPC is master
                    _simTime = optime;
                }
                Support.Logging.SumoLogger.XLSXLibLogger.LogInfo("OPC UA", $"Simulation expected to start at {_simTime.ToString(CultureInfo.InvariantCulture)}");
                io_communication((int)IOTypeCode.Parameter);
            }
            else
            {
                // Later steps measure from the current OPC time against the _simTime left by the
                // previous step.
                optime = time_from_Opc();
            }

            if (optime == DateTime.MinValue)
                return;

            // The step ends at _simTime plus the interval; for _simTime 10:00:00 and
            // Sumo__DataComm 5000, the wait lasts until the OPC time reaches 10:00:05.
            DateTime pause_dateTimeTag = _simTime.AddMilliseconds(posttime);
            // Each pass sleeps 100 ms. A good-status true on the continue tag then returns at
            // once, without the Dynamic exchange and without moving _simTime.
            while (optime < pause_dateTimeTag)
            {
                System.Threading.Thread.Sleep(100);
                try
                {
                    err = OpcUaWrapper.Read(_opcClient, _continueInfo);
                    if (!OpcUaWrapper.IsBadStatus(_continueInfo.StatusCodes[0]) && (bool)_continueInfo.Values[0])
                        return;
                    // In master mode this plugin drives the server clock. _simTime advances by the
                    // multiplier in seconds, or by 1 s when the multiplier is not positive, and
                    // the clamped time is written to the six time tags. With multiplier 2 from
                    // 10:00:00 toward 10:00:05, the writes are :02, :04 and :05 (from :06,
                    // clamped), ending the loop after three passes.
                    if (masterMode)
                    {
                        if (fastMode > 0)
                            _simTime = _simTime.AddSeconds(fastMode);
                        else // fastMode 0 or negative
                            _simTime = _simTime.AddSeconds(1);
                        optime = _simTime > pause_dateTimeTag ? pause_dateTimeTag : _simTime;
                        _timeInfo.Values[0] = (ushort)optime.Second;
                        _timeInfo.Values[1] = (ushort)optime.Minute;
                        _timeInfo.Values[2] = (ushort)optime.Hour;
                        _timeInfo.Values[3] = (ushort)optime.Day;
                        _timeInfo.Values[4] = (ushort)optime.Month;
                        _timeInfo.Values[5] = (ushort)optime.Year;
                        err = OpcUaWrapper.Write(_opcClient, _timeInfo);
                    }
                    else //! masterMode
                    {
                        // Otherwise the server clock is followed by reading it again. An
                        // undecodable time breaks out of the loop, and the Dynamic exchange below
                        // still runs.
                        err = OpcUaWrapper.Read(_opcClient, _timeInfo);
                        if (err != null)
                        {
                            Support.Logging.SumoLogger.XLSXLibLogger.LogInfo("OPC UA", $"Error reading tag(s): {string.Join(", ", _timeInfo.Identifiers)}");
                            Support.Logging.SumoLogger.XLSXLibLogger.LogInfo("OPC UA", $"{err.Error()}");
                        }
                        optime = time_from_Opc();
                        if (optime == DateTime.MinValue)
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the wait disconnects and ends the callback; this includes a
                    // continue value that is not a boxed bool.
                    Support.Logging.SumoLogger.XLSXLibLogger.LogInfo("OPC UA", ex.Message); // including Sumo is stopped or aborted
                    Disconnect();
                    return;
                }
            }

            // Times only the Dynamic exchange, for the log line below.
            var st = new Stopwatch();
            st.Start();
            io_communication((int)IOTypeCode.Dynamic);
            st.Stop();

            // Set to the pause time rather than the last advanced value, so an overshoot such as
            // :06 in master mode does not shift the next step.
            _simTime = pause_dateTimeTag;
            Support.Logging.SumoLogger.XLSXLibLogger.LogInfo("OPC UA", $"IO communication ended in {st.ElapsedMilliseconds}ms at {_simTime.ToString(CultureInfo.InvariantCulture)} for Sumo__Time: {endodot_time / 1000}");
        }

        /// <summary>
        /// Rewrites the identifiers in place in the index order the constructor used, so the decode
        /// and write code keeps matching positions.
        /// </summary>
        private void SyncDeviceDependentOpcInfo()
        {
            _timeInfo.Identifiers[0] = $"{TimeDeviceName}.Second";
            _timeInfo.Identifiers[1] = $"{TimeDeviceName}.Minute";
            _timeInfo.Identifiers[2] = $"{TimeDeviceName}.Hour";
            _timeInfo.Identifiers[3] = $"{TimeDeviceName}.Day";
            _timeInfo.Identifiers[4] = $"{TimeDeviceName}.Month";
            _timeInfo.Identifiers[5] = $"{TimeDeviceName}.Year";
        }

        /// <summary>
        /// HasMappingError may be set off the UI thread, so in that case the handlers run through
        /// the form's Invoke, which waits for them to finish. Requires GUILoaded to have set
        /// _mainform.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (_mainform.InvokeRequired)
            {
                _mainform.Invoke((MethodInvoker)(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName))));
            }
            else
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Converts one scaled value to the CLR type of the mapping's OpcType. Convert rounds
        /// doubles to integers half to even (2.5 to 2, 3.5 to 4) and throws OverflowException
        /// outside the target range, for example 300 to UBYTE. BOOL is true for any non-zero value.
        /// STRING and unknown codes use ToString, whose double formatting follows the current
        /// culture.
        /// </summary>
        private static object convert_to_type<T>(T value, VariableMapping vm)
        {
            switch ((DataType)vm.OpcType)
            {
                case DataType.DOUBLE:
                    return Convert.ToDouble(value);
                case DataType.FLOAT:
                    return Convert.ToSingle(value);
                case DataType.BYTE:
                    return Convert.ToSByte(value);
                case DataType.UBYTE:
                    return Convert.ToByte(value);
                case DataType.SHORT:
                    return Convert.ToInt16(value);
                case DataType.USHORT:
                    return Convert.ToUInt16(value);
                case DataType.LONG:
                    return Convert.ToInt32(value);
                case DataType.ULONG:
                    return Convert.ToUInt32(value);
                case DataType.LONGLONG:
                    return Convert.ToInt64(value);
                case DataType.ULONGLONG:
                    return Convert.ToUInt64(value);
                case DataType.BOOL:
                    return Convert.ToBoolean(value);
                case DataType.STRING:
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// Element-wise counterpart for arrays, with the same rounding and overflow rules per
        /// element. DOUBLE converts each element to double.
        /// </summary>
        private static object convert_to_type<T>(T[] tvalues, VariableMapping vm)
        {
            // The result array has the same length as the input, so an empty input gives an empty
            // array of the target type.
            switch ((DataType)vm.OpcType)
            {
                case DataType.DOUBLE:
                    {
                        double[] arr = new double[tvalues.Length];
                        for (int i = 0; i < arr.Length; i++)
                        {
                            arr[i] = Convert.ToDouble(tvalues[i]);
                        }
                        return arr;
                    }
                case DataType.FLOAT:
                    {
                        float[] arr = new float[tvalues.Length];
                        for (int i = 0; i < arr.Length; i++)
                        {
                            arr[i] = Convert.ToSingle(tvalues[i]);
                        }
                        return arr;
                    }
                case DataType.BYTE:
                    {
                        sbyte[] arr = new sbyte[tvalues.Length];
                        for (int i = 0; i < arr.Length; i++)
                        {
                            arr[i] = Convert.ToSByte(tvalues[i]);
                        }
                        return arr;
                    }
                case DataType.UBYTE:
                    {
                        byte[] arr = new byte[tvalues.Length];
                        for (int i = 0; i < arr.Length; i++)
                        {
                            arr[i] = Convert.ToByte(tvalues[i]);
                        }
                        return arr;
                    }
                case DataType.SHORT:
                    {
                        short[] arr = new short[tvalues.Length];
                        for (int i = 0; i < arr.Length; i++)
                        {
                            arr[i] = Convert.ToInt16(tvalues[i]);
                        }
                        return arr;
                    }
                case DataType.USHORT:
                    {
                        ushort[] arr = new ushort[tvalues.Length];
                        for (int i = 0; i < arr.Length; i++)
                        {
                            arr[i] = Convert.ToUInt16(tvalues[i]);
                        }
                        return arr;
                    }
                case DataType.LONG:
                    {
                        int[] arr = new int[tvalues.Length];
                        for (int i = 0; i < arr.Length; i++)
                        {
                            arr[i] = Convert.ToInt32(tvalues[i]);
                        }
                        return arr;
                    }
                case DataType.ULONG:
                    {
                        uint[] arr = new uint[tvalues.Length];
                        for (int i = 0; i < arr.Length; i++)
                        {
                            arr[i] = Convert.ToUInt32(tvalues[i]);
                        }
                        return arr;
                    }
                case DataType.LONGLONG:
                    {
                        long[] arr = new long[tvalues.Length];
                        for (int i = 0; i < arr.Length; i++)
                        {
                            arr[i] = Convert.ToInt64(tvalues[i]);
                        }
                        return arr;
                    }
                case DataType.ULONGLONG:
                    {
                        ulong[] arr = new ulong[tvalues.Length];
                        for (int i = 0; i < arr.Length; i++)
                        {
                            arr[i] = Convert.ToUInt64(tvalues[i]);
                        }
                        return arr;
                    }
                case DataType.BOOL:
                    {
                        bool[] arr = new bool[tvalues.Length];
                        for (int i = 0; i < arr.Length; i++)
                        {
                            arr[i] = Convert.ToBoolean(tvalues[i]);
                        }
                        return arr;
                    }
                // STRING and unknown codes format each element with ToString and return a string
                // array.
                case DataType.STRING:
                default:
                    {
                        string[] arr = new string[tvalues.Length];
                        for (int i = 0; i < arr.Length; i++)
                        {
                            arr[i] = tvalues[i].ToString();
                        }
                        return arr;
                    }
            }
        }

        /// <summary>
        /// Stored as int in VariableMapping.IOType; -1 marks rows whose IOType text was missing or
        /// not recognised.
        /// </summary>
        private enum IOTypeCode
        {
            Invalid = -1,
            Parameter = 0,
            Dynamic = 1
        }

        /// <summary>
        /// Selects the engine-side parsing in to_object and to_array; Invalid makes both return
        /// null.
        /// </summary>
        private enum SumoTypeCode
        {
            Invalid = -1,
            Real = 0,
            Int = 1,
            Bool = 2,
            String = 3,
        }

        /// <summary>
        /// Minimal IError returned by the plugin's own checks; Error() returns the message given to
        /// the constructor.
        /// </summary>
        class OpcError : IError
        {
            private readonly string msg = null;

            public OpcError(string message)
            {
                msg = message;
            }

            public string Error()
            {
                return msg;
            }
        }
    }
}
