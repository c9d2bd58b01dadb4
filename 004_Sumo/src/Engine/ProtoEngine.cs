/*
 * Drives the simulation core: it loads and unloads models, starts, pauses and resumes runs, saves
 * and loads system states, and reads variable values back. The core reports through three
 * permanently registered handlers. Data-communication callbacks push the current time into
 * RunTimeVariablesPool. Text messages are split into six-character codes that update the running,
 * error and initialization state and fire the engine's events. LoadModel must succeed before the
 * Get* accessors return core values, and a 530004 message received while the model is Loaded is
 * what moves it to Initialized. A blocking SaveSystemState holds back CoreMessageArrived
 * notifications until the core reports that the save succeeded or failed.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using Sumo.Support.DataManipulation;
using Sumo.Support.Initialization;
using Sumo.Support.Logging;
using Sumo.Support.Conversion;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Support.EventArguments;
using Utl;

namespace Sumo.Engine
{
    /// <summary>
    /// Sumo's main engine
    /// </summary>
    internal class ProtoEngine
    {
        public SumoCore Core { get; private set; }
        private RunTimeVariablesPool _pool;

        /// <summary>
        /// Array position of Sumo__StopTime, cached in LoadModel so that GetStopTimeInDays can read
        /// the value by index instead of by name.
        /// </summary>
        private int StopTimeIndex;

        public Event IsRunningChanged = new Event(true);

        /// <summary>Returns ture if a simulation is running</summary>
        public bool IsRunning
        {
            get { return _isRunning; }
            // IsRunningChanged is raised only on an actual change, so repeated running or stopped
            // messages do not fire it again.
            private set
            {
                if (value != _isRunning)
                {
                    _isRunning = value;
                    IsRunningChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>Returns true if the simulation is entirely algebraic</summary>
        public bool AlgebraicModel { get; private set; }

        /// <summary>Returns true if the simulation is (at least partly) integrated (dynamic)</summary>
        public bool DynamicModel { get; private set; }

        /// <summary>The Running mode returned by core</summary>
        public string RunningMode { get; private set; } = "dynamic";

        /// <summary>
        /// File name from the last LoadSystemState call, passed with SystemStateLoaded when the
        /// core reports code 530041.
        /// </summary>
        private string _systemstatexml;
        private bool _isRunning = false;

        /// <summary>Returns true if an error is signalled during the run</summary>
        public bool ErrorousRun { get; private set; }

        /// <summary>Returns true if a warning is signalled during the run</summary>
        public bool WarningousRun { get; private set; }

        /// <summary>
        /// Maps a six-character message code to one-shot actions; Core_CoreMessages runs them on
        /// the first matching message and then drops the entry.
        /// </summary>
        private Dictionary<string, IList<Action>> _responses = new Dictionary<string, IList<Action>>(); // Note that multithreading might affect this

        /// <summary>Triggers after a system state is loaded</summary>
        public Event<StringEventArgs> SystemStateLoaded = new Event<StringEventArgs>(true);

        /// <summary>Triggers after the model is loaded</summary>
        public Event<ModelLoadedArgs> ModelLoaded = new Event<ModelLoadedArgs>(true);

        /// <summary>Triggers before the model is loaded</summary>
        public Event<ModelLoadedArgs> BeforeModelLoaded = new Event<ModelLoadedArgs>(true);

        /// <summary>Triggers after the model is unloaded</summary>
        public Event ModelUnloaded = new Event(true);

        /// <summary>Triggers after the initialize commands are executed (eg. after initialization is started)</summary>
        public Event<ModelLoadedArgs> ModelInitialized = new Event<ModelLoadedArgs>(true);

        /// <summary>Triggers after ModelInitialized</summary>
        public Event<ModelLoadedArgs> AfterModelInitialized = new Event<ModelLoadedArgs>(true);

        /// <summary>Core has sent a callback</summary>
        public Event CallbackStarted = new Event(true);

        /// <summary>Triggered after the callback has finished</summary>
        public Event<CallbackEndedEventArgs> CallbackEnded = new Event<CallbackEndedEventArgs>(true);

        /// <summary>Triggered after the simulation has finished</summary>
        public Event SimulationFinished = new Event(true);

        /// <summary>
        /// File paths of blocking saves that are still waiting for the core's saved or failed
        /// message; while any remain, core messages are queued in _delayedMessages instead of being
        /// raised.
        /// </summary>
        private List<string> _blockedForSave = new List<string>();
        private readonly Lock _saveBlockLock = new Lock();

        /// <summary>
        /// Messages held back while a save is pending; they are raised in arrival order once
        /// _blockedForSave is empty.
        /// </summary>
        private List<CoreMessageEventArgs> _delayedMessages = new List<CoreMessageEventArgs>();

        public Event<CoreMessageEventArgs> CoreMessageArrived = new Event<CoreMessageEventArgs>(true);
        public Event CoreMessagesStopped = new Event(true);

        /// <summary>
        /// Handlers are registered permanently before any model is loaded; setting IsRunning to
        /// false raises nothing here because _isRunning already starts false.
        /// </summary>
        public ProtoEngine(MixedSettingsMgr settings, SumoCore core)
        {
            Core = core;
            _pool = RunTimeVariablesPool.Instance;
            Core.DataComm.RegisterPermanent(coreDataComm);
            Core.CoreMessages.RegisterPermanent(Core_CoreMessages);
            Core.SimFinished.RegisterPermanent(Core_SimFinished);

            Enabled = true;
            IsModelLoaded = false;

            Core.ModelLoaded = ModelLoadedStatus.NotLoaded;
            IsRunning = false;
        }

        public bool Enabled { get; set; }
        public bool Initialized { get; private set; }
        public bool IsModelLoaded { get; set; }

        /// <summary>
        /// Each response runs only once: when Core_CoreMessages next sees the code, it invokes
        /// every queued action for it and then removes them. Duplicate actions for one code are all
        /// kept, and each one runs.
        /// </summary>
        public void AddResponse(string message, Action action)
        {
            if (!_responses.ContainsKey(message)) // Create new collection of responses
            {
                _responses[message] = new List<Action>();
            }

            _responses[message].Add(action);
        }

        private void Core_SimFinished(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Returns true if message contains any blocked path, matching by substring, so a message
        /// whose text includes the file path finds its block. With clean set, every matching entry
        /// is removed, and i-- stops the loop from skipping the element that shifts into the
        /// removed slot.
        /// </summary>
        private bool CheckBlock(string message, bool clean)
        {
            bool check = false;
            _saveBlockLock.Protect(() =>
            {
                for (int i = 0; i < _blockedForSave.Count; i++)
                {
                    if (message.Contains(_blockedForSave[i]))
                    {
                        check = true;
                        if (clean)
                        {
                            _blockedForSave.RemoveAt(i);
                            i--;
                        }
                    }
                }
            });
            return check;
        }

        private void AddBlock(string path)
        {
            _saveBlockLock.Protect(() =>
            {
                _blockedForSave.Add(path);
            });
        }

        /// <summary>
        /// Handles a batch of core messages separated by '#', with empty pieces dropped. Each
        /// message is read as a six-character code, one separator character, then text; for example
        /// "530020 Running mode: dynamic" gives code "530020" and text "Running mode: dynamic".
        /// </summary>
        private void Core_CoreMessages(object sender, StringEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Message))
            {
                return;
            }
            var messages = e.Message.Split("#".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (string message in messages)
            {
                SumoLogger.LogDebug(LogCategory.ENGINE, message);
                // Anything shorter than seven characters cannot hold a code plus a separator, so
                // it is broadcast as an unformatted warning and skipped.
                if (message.Length < 7)
                {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.CoreMessages, LanguageSupport.Instance().Translate("@WARNING_CORE_MESSAGE_UNFORMATTED", message), "", BasicErrorTypes.Info));
                    continue;
                }

                string code = message.Substring(0, 6);
                // One-shot responses run before the error flags and the switch below.
                if (_responses.ContainsKey(code))
                {
                    foreach (Action action in _responses[code])
                    {
                        action();
                    }
                    _responses[code].Clear();
                    _responses.Remove(code);
                }

                // Codes beginning with 2 mark the run as erroneous, and codes beginning with 4
                // mark it as having warnings; only Start clears these flags.
                if (code.StartsWith("2"))
                {
                    ErrorousRun = true;
                }
                else if (code.StartsWith("4"))
                {
                    WarningousRun = true;
                }
                switch (code)
                {
                    // If the model is still only Loaded, this finish promotes it to Initialized
                    // and fires both initialization events before the pool and SimulationFinished
                    // learn that the run ended.
                    case "530004": // Simulation finished
                        if (Core.ModelLoaded == ModelLoadedStatus.Loaded)
                        {
                            Core.ModelLoaded = ModelLoadedStatus.Initialized;
                            ModelInitialized.Invoke(this, new ModelLoadedArgs(Core, true));
                            AfterModelInitialized.Invoke(this, new ModelLoadedArgs(Core, true));
                        }
                        IsRunning = false;
                        _pool.SimulationFinished(this, GetCurrentSimTimeInDays());
                        SimulationFinished.Invoke(this, EventArgs.Empty);
                        // Raised here with an empty string, unlike the 530041 case, which passes
                        // the loaded file name.
                        SystemStateLoaded.Invoke(this, new StringEventArgs(""));
                        Initialized = true;
                        break;

                    case "530041": // System state loaded
                        SystemStateLoaded.Invoke(this, new StringEventArgs(_systemstatexml));
                        SumoLogger.LogDebug(LogCategory.ENGINE, "System state loaded");
                        break;

                    case "530045": // System state saved
                        SumoLogger.LogDebug(LogCategory.ENGINE, "System state saved");
                        // Removes the block of the save this message names, which lets a waiting
                        // SaveSystemState return.
                        CheckBlock(message, true);
                        SumoLogger.LogDebug(LogCategory.ENGINE, "System state block cleaned");
                        break;

                    case "430030": // System state failed
                        SumoLogger.LogDebug(LogCategory.ENGINE, "System state failed");
                        CheckBlock(message, true);
                        SumoLogger.LogDebug(LogCategory.ENGINE, "System state block cleaned");
                        break;

                    case "530020": // Running mode
                        // Keeps only the text after the first colon, trimmed; for example "Running
                        // mode: dynamic" becomes "dynamic". Without a colon, the whole text is
                        // used.
                        string extractedMessage = message.Substring(7);
                        int index = extractedMessage.IndexOf(":");
                        if (index >= 0)
                            extractedMessage = extractedMessage.Substring(index + 1).Trim();
                        RunningMode = extractedMessage;
                        break;

                    case "530003": // Core stopped
                        IsRunning = false;
                        break;

                    case "530008": // Core running
                        IsRunning = true;
                        break;

                    case "530002": // Entering state which indicates core has started (this happens in loadmodel)
                        IsRunning = true;
                        break;
                }

                // Every formatted message is queued. The queue is flushed only when a message
                // arrives while no blocking save is pending, so subscribers still see messages in
                // order after the save completes.
                _delayedMessages.Add(new CoreMessageEventArgs(code, message.Substring(7)));
                if (_blockedForSave.Count == 0)
                {
                    foreach (CoreMessageEventArgs iargs in _delayedMessages)
                    {
                        CoreMessageArrived.Invoke(this, iargs);
                    }
                    _delayedMessages.Clear();
                }
            }

            // Raised once per batch, with null event arguments.
            CoreMessagesStopped.Invoke(this, null);
        }

        /// <summary>
        /// Returns false if Core.InitModel reports a nonzero result; in that case every load and
        /// initialize event still fires with a false flag, and nothing else is sent to the core.
        /// </summary>
        public bool LoadModel(string modelFilePath, WorkingTable plant)
        {
            GlobalSumo.Settings.ForceEnvironmentChanges();
            // Clears the state of any previous model before the new one is initialized.
            Initialized = false;
            _stopTime = 0.0;
            IsModelLoaded = false;
            Core.ModelLoaded = ModelLoadedStatus.NotLoaded;

            SumoLogger.LogDebug(LogCategory.ENGINE, string.Format("Loading model ... ({0})", modelFilePath));
            if (Core.InitModel(modelFilePath, true) != 0)
            {
                SumoLogger.LogDebug(LogCategory.ENGINE, "Model loading failed");
                BeforeModelLoaded.Invoke(this, new ModelLoadedArgs(Core, false));
                ModelLoaded.Invoke(this, new ModelLoadedArgs(Core, false));
                ModelInitialized.Invoke(this, new ModelLoadedArgs(Core, false));
                AfterModelInitialized.Invoke(this, new ModelLoadedArgs(Core, false));
                return false;
            }

            // Sets a stop time of 0 ms and a 1 ms data-communication step before the
            // initialization commands are sent.
            setStopTimeDataComm(0, 1.0);

            SumoLogger.LogDebug(LogCategory.ENGINE, "Model loaded, sending commands");
            var commands = plant.GetInputCommandsForCore(Core, SCSType.Initialize, true);
            foreach (string command in commands)
            {
                Core.CSumo_Command_Send(command);
            }

            // The user script is written to userscript.txt in the project data folder and executed
            // by the core after the plant's initialize commands.
            plant.Project.Environment.ScriptForm.SaveNote(plant.Project, "userscript.txt", false);
            Core.CSumo_Command_Send("execute \"" + System.IO.Path.Combine(plant.Project.ProjectDataPath, "userscript.txt") + "\"");

            // An existing system states file is loaded in only-if-better mode through
            // LoadSystemState.
            string systemstates = plant.Project.GetSystemStatesPathInvariant("any");
            if (SumoFileHandler.Exists(systemstates))
            {
                LoadSystemState(systemstates, true);
            }

            SumoLogger.LogDebug(LogCategory.ENGINE, "Commands sent");

            // Starts a dynamic run to stop time 0; a 530004 message arriving while the model is
            // Loaded is what marks it Initialized.
            Core.CSumo_Command_Send("mode dynamic; set Sumo__StopTime 0; start");
            // The stop-time index and the two model-kind flags are read after the start command; a
            // flag counts as set only when the core returns the string "1".
            StopTimeIndex = Core.Variables["Sumo__StopTime"].ArrayIndex;
            AlgebraicModel = Core.CSumo_Var_Get("Sumo__AlgebraicModel") == "1";
            DynamicModel = Core.CSumo_Var_Get("Sumo__IntegratedModel") == "1";
            IsModelLoaded = true;
            BeforeModelLoaded.Invoke(this, new ModelLoadedArgs(Core, true));
            ModelLoaded.Invoke(this, new ModelLoadedArgs(Core, true));
            Core.ProcessMessages();
            return true;
        }

        /// <summary>
        /// The engine's own flags are cleared before the pool and the core are torn down, and
        /// ModelUnloaded is raised last.
        /// </summary>
        public void UnloadModel()
        {
            IsModelLoaded = false;
            IsRunning = false;
            Core.ModelLoaded = ModelLoadedStatus.NotLoaded;
            SumoLogger.LogDebug(LogCategory.ENGINE, "Unloading model ...");
            _pool.Reset(); // all variables should be reset and therefore unnotified, so this line might not be needed
            _pool.Clear();
            Core.UnloadModel();
            ModelUnloaded.Invoke(this, EventArgs.Empty);
            SumoLogger.LogDebug(LogCategory.ENGINE, "Model unloaded");
        }

        /// <summary>
        /// saves current systemstate
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="blocking">if blocking system will wait untill sumo core writes the file to disk</param>
        public void SaveSystemState(string fileName, bool blocking)
        {
            // With no initialized model, or while a run is in progress, there is no state to save,
            // so any existing file at fileName is deleted instead; a failed delete is only logged.
            if (!IsModelLoaded || Core.ModelLoaded < ModelLoadedStatus.Initialized || IsRunning)
            {
                SumoLogger.LogDebug(LogCategory.ENGINE, string.Format("No system state to save delete old one."));
                try
                {
                    if (SumoFileHandler.Exists(fileName))
                        SumoFileHandler.Delete(fileName);
                }
                catch (Exception)
                {
                    SumoLogger.LogDebug(LogCategory.ENGINE, string.Format("Failed to delete old systemstate"));
                }
                return;
            }
            SumoLogger.LogDebug(LogCategory.ENGINE, string.Format("Saving system state ... ({0})", fileName));
            if (blocking)
            {
                // Drops any stale block for the same path and adds a fresh one. It then polls
                // every 10 ms until Core_CoreMessages removes the block on code 530045 or 430030,
                // or until 10000 ms pass. While the block exists, CoreMessageArrived is held back.
                CheckBlock(fileName, true);
                AddBlock(fileName);
                Core.CSumo_Command_Send(string.Format("savestates \"{0}\"", fileName));
                var timer = new Stopwatch();
                timer.Start();
                while (CheckBlock(fileName, false) && timer.ElapsedMilliseconds < 10000)
                {
                    Thread.Sleep(10);
                }
                // On timeout the block is removed here so that queued messages can be raised
                // again, and the core is sent a message command reporting the timeout.
                if (CheckBlock(fileName, true))
                {
                    Core.CSumo_Command_Send(string.Format("message \"! savestates to {0} reached its timeout\"", fileName));
                    SumoLogger.LogError(LogCategory.ENGINE, "Could not save systemstate for 10 seconds.");
                }
            }
            else
            {
                // Non-blocking saves add no block, so messages are not held back and the method
                // returns at once.
                Core.CSumo_Command_Send(string.Format("savestates \"{0}\"", fileName));
            }
            SumoLogger.LogDebug(LogCategory.ENGINE, "Return from SaveSystemState");
        }

        /// <summary>
        /// Remembers fileName for the SystemStateLoaded event raised on code 530041. Both command
        /// forms pass -partial 1 -maptoic; onlybetter adds -if-better-by 10.
        /// </summary>
        public void LoadSystemState(string fileName, bool onlybetter)
        {
            SumoLogger.LogDebug(LogCategory.ENGINE, string.Format("Loading system state ... ({0})", fileName));
            _systemstatexml = fileName;
            string cmd;
            if (onlybetter)
                cmd = string.Format("loadstates \"{0}\" -if-better-by 10 -partial 1 -maptoic", fileName);
            else
                cmd = string.Format("loadstates \"{0}\" -partial 1 -maptoic", fileName);

            Core.CSumo_Command_Send(cmd);
        }

        /// <summary>
        /// Loads the newly built model, and any exception unloads it again. An error message is
        /// broadcast whenever loading did not return true, including after an exception.
        /// </summary>
        public void OnBuildFinished(object sender, BuildFinishedArgs e)
        {
            bool result = false;
            try
            {
                result = LoadModel(e.ModelFilePath, e.Plant);
            }
            catch (GUIFriendlyException ex)
            {
                SumoLogger.LogException(ex);
                SumoLogger.LogError(LogCategory.EXCEPTION, ex.DataToString());
                UnloadModel();
            }
            catch (Exception ex)
            {
                SumoLogger.LogException(ex);
                UnloadModel();
            }
            if (!result)
                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.CoreMessages, "Sumo can't load the built model file", "", BasicErrorTypes.Error));
        }

        /// <summary>
        /// Runs on each core data-communication callback while Enabled. CallbackEnded always fires
        /// from the finally block, with t still -1 if reading the time threw; exceptions are
        /// logged, not rethrown.
        /// </summary>
        private void coreDataComm(object sender, EventArgs e)
        {
            if (Enabled)
            {
                CallbackStarted.Invoke(this, EventArgs.Empty);
                double t = -1;
                try
                {
                    t = Core.CSumo_Var_Get_Time_Double();

                    _pool.NotifyVariables(this, t);
                }
                catch (Exception ex)
                {
                    SumoLogger.LogException(ex);
                }
                finally
                {
                    CallbackEnded.Invoke(this, new CallbackEndedEventArgs(t, _stopTime));
                }
            }
        }

        ///////////////////
        /// Access methods
        ///////////////////

        /// <summary>Returns the current (highest) value of the Sumo__Time variable.</summary>
        public double GetCurrentSimTimeInDays()
        {
            // Returns 0 when the engine is disabled, has no core, or has no loaded model.
            if (Enabled && Core != null && IsModelLoaded)
            {
                return Core.CSumo_Var_Get_Time_Double();
            }
            return 0;
        }

        /// <summary>Returns the StopTime value.</summary>
        public double GetStopTimeInDays()
        {
            if (Enabled && Core != null && IsModelLoaded)
            {
                // Sumo__StopTime is sent by setStopTimeDataComm in whole milliseconds, so dividing
                // by DAY_TO_MS gives days.
                return (double)Core.CSumo_Var_Get_Int_Pos(StopTimeIndex) / (double)Constants.UnitConversion.DAY_TO_MS;
            }
            return 0;
        }

        /// <summary>
        /// Returns -1 for an empty name, a name the core does not know, or a disabled engine.
        /// </summary>
        public double GetCurrentValue(string variable)
        {
            if (Enabled && !string.IsNullOrEmpty(variable) && Core != null && Core.Variables != null && Core.Variables.ContainsKey(variable))
                return Core.CSumo_Var_Get(variable).ToDouble();
            return -1;
        }

        /// <summary>Returns value of variable given by its name in double precision. Uses Core.CSumo_Var_Get().</summary>
        public double GetCurrentValue(ListenedVariable lv)
        {
            // A REAL with intType 0 is read directly by its array index; other REALs and all other
            // types are queried by AskString. A REALARRAY entry with a negative ArrayIndex gives
            // NaN without querying the core.
            switch (lv.Host.Type)
            {
                case CType_e.REAL:
                    if (lv.Host.intType == 0)
                        return Core.CSumo_Var_Get_PVT_Pos(lv.Host.ArrayIndex);
                    else
                        return Core.CSumo_Var_Get(lv.AskString).ToDouble();

                case CType_e.REALARRAY:
                    if (lv.ArrayIndex < 0) // for bad variable names ArrayIndex = -1
                        return double.NaN;
                    else
                        return Core.CSumo_Var_Get(lv.AskString).ToDouble();

                default:
                    return Core.CSumo_Var_Get(lv.AskString).ToDouble();
            }
        }

        /// <summary>
        /// Mirrors GetCurrentValue(ListenedVariable) but returns text, with "NaN" for a REALARRAY
        /// entry whose ArrayIndex is negative.
        /// </summary>
        public string GetCurrentStringValue(ListenedVariable lv)
        {
            switch (lv.Host.Type)
            {
                case CType_e.REAL:
                    if (lv.Host.intType == 0)
                        return SumoConverter.ToString(Core.CSumo_Var_Get_PVT_Pos(lv.Host.ArrayIndex));
                    else
                        return Core.CSumo_Var_Get(lv.AskString);

                case CType_e.REALARRAY:
                    if (lv.ArrayIndex < 0) // for bad variable names ArrayIndex = -1
                        return "NaN";
                    else
                        return Core.CSumo_Var_Get(lv.AskString);

                default:
                    return Core.CSumo_Var_Get(lv.AskString);
            }
        }

        /// <summary>
        /// Sends the current value of every listened variable to the pool through
        /// OnSystemStateLoad.
        /// </summary>
        public void PollListenerValues()
        {
            foreach (var listenedVariable in _pool.ListenedVariables)
            {
                _pool.OnSystemStateLoad(listenedVariable, GetCurrentValue(listenedVariable));
            }
        }

        private static double _stopTime = -1;

        /// <summary>
        /// Starts the curreat Initialization or Simulation task according to StopTime value.
        /// </summary>
        public void Start(double stopTime, double dataComm)
        {
            SumoLogger.LogDebug(LogCategory.ENGINE, "Starting simulation");
            setStopTimeDataComm(stopTime, dataComm);
            // The error and warning flags are cleared only here, so Continue keeps any that were
            // raised before a pause.
            ErrorousRun = false;
            WarningousRun = false;
            Core.CSumo_Command_Send("start");
        }

        public void Pause()
        {
            SumoLogger.LogDebug(LogCategory.ENGINE, "Pausing simulation");
            Core.CSumo_Command_Send("pause");
        }

        public void Continue(double stopTime, double dataComm)
        {
            SumoLogger.LogDebug(LogCategory.ENGINE, "Continuing simulation");
            setStopTimeDataComm(stopTime, dataComm);
            Core.CSumo_Command_Send("resume");
        }

        public void MapToIC()
        {
            SumoLogger.LogDebug(LogCategory.ENGINE, "Mapping simulation to IC");
            Core.CSumo_Command_Send("maptoic");
        }

        /// <summary>
        /// Stores the stop time in days for CallbackEnded and sends both values to the core in
        /// whole milliseconds. Convert.ToInt64 rounds to nearest with ties to even, and the
        /// data-communication step is at least 1. For example, dataCommMs 0.4 becomes 0 and then 1,
        /// and stopTimeMs 2.5 is sent as 2.
        /// </summary>
        private void setStopTimeDataComm(double stopTimeMs, double dataCommMs)
        {
            _stopTime = stopTimeMs / Constants.UnitConversion.DAY_TO_MS;
            long nDataCommMs = Convert.ToInt64(dataCommMs);
            if (nDataCommMs < 1)
            {
                nDataCommMs = 1;
            }
            string stopTime = Convert.ToInt64(stopTimeMs).ToString();
            string dataComm = nDataCommMs.ToString();

            SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Setting stoptime to " + stopTime);
            Core.CSumo_Command_Send("set Sumo__StopTime " + stopTime);
            SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Setting datacomm to " + dataComm);
            Core.CSumo_Command_Send("set Sumo__DataComm " + dataComm);
            SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "STDC set");
        }

        public Dictionary<string, Variable> Variables
        {
            get { return Core.Variables; }
        }

        /// <summary>
        /// Sends the command text to the core unchanged.
        /// </summary>
        public void SendCommand(string command)
        {
            Core.CSumo_Command_Send(command);
        }
    }
}
