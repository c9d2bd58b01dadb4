/*
 * Keeps one shared registry that maps engine variables to the listeners that want their values,
 * keyed by the string each listener asked for. Each NotifyVariables call pushes current engine
 * values to those listeners. After a full push it opens a RefreshTime window that a background
 * thread closes. Calls inside that window feed only listeners whose GetAlways is true and withhold
 * DrawAllowedNow. SimulationFinished sends one last full push when the final call fell inside a
 * window. Registration needs the core variables from OnModelLoaded, and notification needs an
 * engine first passed in through NotifyVariables or SimulationFinished.
 */
using System;
using System.Collections.Generic;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using Sumo.Support.EventArguments;
using System.Threading;
using Sumo.Engine.Interfaces;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace Sumo.Engine
{
    //----------------------------------------
    // This class lets listeners register themselves to variables
    // and get notified at regular time steps
    //----------------------------------------

    internal class RunTimeVariablesPool
    {
        /// <summary>
        /// Length in milliseconds of the window after a full notification during which only
        /// always-listeners are fed; the timer thread sleeps this long before full notification
        /// resumes.
        /// </summary>
        public static int RefreshTime = 200;
        /// <summary>
        /// Returned by LookForVar when no registered key has the asked string; all its fields are
        /// default, so UnlistenToVariable compares against it to detect a miss.
        /// </summary>
        public static ListenedVariable _novar = new ListenedVariable();
        public static ListenedVariable _novar2 = new ListenedVariable();
        private static RunTimeVariablesPool _instance = new RunTimeVariablesPool();
        private readonly Lock _delayLock = new Lock();

        /// <summary>
        /// Keys compare by value over AskString, Host and ArrayIndex, since ListenedVariable is a
        /// struct without its own Equals, so two requests with the same string and variable share
        /// one entry.
        /// </summary>
        Dictionary<ListenedVariable,ListenerData> _listeners = new Dictionary<ListenedVariable, ListenerData>();
        ProtoEngine _engine;
        double _lasttime = -1;
        /// <summary>
        /// True when the latest NotifyVariables call ended with a window still open, meaning
        /// listeners that are not always-listeners missed its values; SimulationFinished uses it to
        /// send them the final values.
        /// </summary>
        bool _lastdatacomdelayed;

        Dictionary<string,Variable> coreVariables;

        private RunTimeVariablesPool() {}

        Thread _thread = null;
        /// <summary>
        /// True from a full notification until timer_Tick wakes RefreshTime ms later, or until
        /// Reset or SimulationFinished clears it.
        /// </summary>
        bool _delaying = false;

        /// <summary>
        /// Body of the window thread: after the sleep it only clears _delaying, so the next
        /// NotifyVariables call is a full one.
        /// </summary>
        private void timer_Tick() {
            Thread.Sleep(RefreshTime);
            _delaying = false;
        }

        public static RunTimeVariablesPool Instance
        {
            get { return _instance; }
        }

        //---------------
        // loading and unloading of variables
        //---------------
        public void OnModelLoaded(object sender, ModelLoadedArgs e)
        {
            SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "CoreVariablesLoaded");
            // A failed load returns early and leaves any earlier variables table in place.
            if (!e.Success)
                return;
            this.coreVariables = e.Core.Variables;
        }

        public void OnModelUnloaded(object sender, EventArgs e) {
            this.coreVariables = null;
        }

        public void SimulationFinished(ProtoEngine engine, double time) {
            _engine = engine;
			// Without this push, listeners that are not always-listeners would stay on the values
			// of the last full notification, up to RefreshTime ms older than the end of the run.
			if (_lastdatacomdelayed) {
                _delaying = false;
                _lastdatacomdelayed = false;
				foreach (ListenedVariable lv in ListenedVariables) {
					NotifyVariable(lv, time, false);
				}
			}
        }

        //---------------
        // registering of variables
        //---------------
        public void ListenToVariable(string sumoName, IVariablesListener listener)
        {
            // Before a successful OnModelLoaded, or after OnModelUnloaded, requests are logged
            // with the stack trace and dropped.
            if (coreVariables == null) {
                SumoLogger.LogError(LogCategory.GUI_OPERATION, "Call to ListenToVariable when core variables are not loaded\n" + Environment.StackTrace);
                return;
            }

            // A name such as "X(3)" splits into core name "X" and index 3; the text after '(' with
            // every ')' removed must parse as an integer or Convert.ToInt32 throws, and plain
            // names keep index -1.
            int arrayindex = -1;
            string newname;
            int indstart = sumoName.IndexOf('(');
            if (indstart >= 0) {
                newname = sumoName.Substring(0, indstart);
                arrayindex = Convert.ToInt32(sumoName.Substring(indstart + 1).Replace(")", ""));
            }
			else
				newname = sumoName;

            // Unknown names are ignored, and an index is accepted only on a REALARRAY variable, so
            // "X(3)" on a scalar X registers nothing.
            if (coreVariables.ContainsKey(newname))
			{
                if (indstart < 0 || coreVariables[newname].Type == CType_e.REALARRAY) {
                    ListenedVariable lv = new ListenedVariable(sumoName, coreVariables[newname], arrayindex);
                    // The entry is keyed by the full asked string, so "X(1)" and "X(2)" become
                    // separate entries.
                    if (!_listeners.ContainsKey(lv)) {
						_listeners.Add(lv, new ListenerData(sumoName));
                    }
                    // A listener already on the entry is not added again, which also keeps
                    // AlwaysCounter from counting it twice; the counter matches only while
                    // GetAlways returns the same value at unregistering as here.
                    if (!_listeners[lv].Listeners.Contains(listener)) {
                        _listeners[lv].Listeners.Add(listener);
                        if (listener.GetAlways())
                            _listeners[lv].AlwaysCounter++;
                    }
                }
            }
        }

        //---------------
        // Searching for same variable calling string
        //---------------
        ListenedVariable LookForVar(string sumoName)
        {
            // Linear scan of the keys by asked string; the first match wins.
            foreach (ListenedVariable val in _listeners.Keys)
            {
                if (val.AskString == sumoName)
                    return val;
            }
            return _novar;
        }


        //---------------
        // Loosing listeners
        //---------------
        public void UnlistenToVariable(string sumoName, IVariablesListener listener)
        {
            ListenedVariable lv = LookForVar(sumoName);
            if (!lv.Equals(_novar) && _listeners[lv].Listeners.Contains(listener))
            {
                if (listener.GetAlways())
                    _listeners[lv].AlwaysCounter--;
                _listeners[lv].Listeners.Remove(listener);
                // The entry goes away with its last listener, so it drops out of ListenedVariables
                // and is no longer read from the engine.
                if (_listeners[lv].Listeners.Count == 0)
                    _listeners.Remove(lv);
            }
        }

        //---------------
        // Obtention of all variables
        //---------------
        public List<ListenedVariable> ListenedVariables
        {
			get {
				// Returns a copy of the keys so callers can iterate while listeners register or
				// leave; entries removed meanwhile stay in the copy, which is why NotifyVariables
				// checks ContainsKey again.
				return _listeners.Keys.ToList();
			}
        }
        
        /// <summary>
        /// Hands a value loaded from a saved system state to every listener of the entry; an
        /// unregistered entry is ignored.
        /// </summary>
        public void OnSystemStateLoad(ListenedVariable lv, double value)
        {
            if (_listeners.ContainsKey(lv))
            {
                foreach(IVariablesListener listener in _listeners[lv].Listeners) {
                    if (listener != null)
                        listener.LoadSystemStateValue(value);
                }
            }
        }

        public void NotifyVariables(ProtoEngine engine, double time)
        {
            // The window state is read once before the loop, so every variable in this call is
            // treated alike even if timer_Tick ends the window meanwhile.
            bool wasdelaying = _delaying;
            _engine = engine;

            foreach (ListenedVariable lv in ListenedVariables)
            {
                // Inside a window, only entries with at least one always-listener are read from
                // the engine.
                if (_listeners.ContainsKey(lv) && (!wasdelaying || (_listeners[lv].AlwaysCounter > 0)))
                    NotifyVariable(lv, time, wasdelaying);
            }
            // _lastdatacomdelayed takes _delaying as it stands after the loop; if no window is
            // open a new one starts, e.g. a call at time 10.0 makes the calls of the next 200 ms
            // partial until the thread clears _delaying.
            _delayLock.Protect(() => {
                _lastdatacomdelayed = _delaying;
                if (!_delaying) {
                    _delaying = true;
                    _lasttime = time;
                    _thread = new Thread(timer_Tick);
                    _thread.CurrentCulture = _thread.CurrentUICulture = CultureInfo.InvariantCulture;
                    _thread.Start();
                }
            });
        }


        /// <summary>
        /// Reads the variable once from _engine and hands that same value to each listener; _engine
        /// must already be set by NotifyVariables or SimulationFinished.
        /// </summary>
        public void NotifyVariable(ListenedVariable lv, double time, bool delaying)
        {
            if (_listeners.ContainsKey(lv))
            {
                string svalue = "";
                double dvalue = 0.0;

                // Host.Type chooses between the string read with its SetVariable overload and the
                // numeric read with its overload.
                if (lv.Host.Type == CType_e.STRING)
                {
                    svalue = _engine.GetCurrentStringValue(lv);
                    foreach (IVariablesListener entry in _listeners[lv].Listeners)
                    {
                        if (entry != null)
                        {
                            // With delaying true, only always-listeners get the value and none is
                            // allowed to draw; with false, every listener gets both.
                            if (entry.GetAlways() || !delaying)
                                entry.SetVariable(time, svalue);
                            if (!delaying)
                                entry.DrawAllowedNow();
                        }
                    }
                }
                else
                {
                    dvalue = _engine.GetCurrentValue(lv);
                    foreach (IVariablesListener entry in _listeners[lv].Listeners)
                    {
                        if (entry != null)
                        {
                            if (entry.GetAlways() || !delaying)
                                entry.SetVariable(time, dvalue);
                            if (!delaying)
                                entry.DrawAllowedNow();
                        }
                    }
                }
            }
        }

        public void Reset()
        {
            // Copies of the entries and of each listener list are iterated, so a listener's Empty
            // may register or unregister without breaking the loops.
            List<ListenerData> datas = new List<ListenerData>();
            Dictionary<string, long> dbg = new Dictionary<string, long>();
            Stopwatch cron = new Stopwatch();

			datas.AddRange(_listeners.Values);

            foreach (ListenerData data in datas) {
	            cron.Restart();

				List<IVariablesListener> ilist = new List<IVariablesListener>();
				ilist.AddRange(data.Listeners);

                foreach (IVariablesListener listener in ilist) {
	                if (listener != null)
		            {
						cron.Restart();
		                listener.Empty();
						cron.Stop();
						dbg[data.Name + " - " + listener.ToString()] = cron.ElapsedMilliseconds;
		            }
	            }
            }

            // Ending the window by aborting the timer thread makes the next NotifyVariables call a
            // full notification.
            _delayLock.Protect(() => {
                if (_delaying)
                {
                    _delaying = false;
                    _thread.Abort();
                }
            });

            _lasttime = -1;
        }

        /// <summary>
        /// Drops every registration without calling Empty on the listeners, unlike Reset.
        /// </summary>
        public void Clear()
        {
            _listeners.Clear();
        }
    }

	/// <summary>
	/// One registration: the asked string, the core variable behind it and the array index, which
	/// is -1 when the string had no index in parentheses.
	/// </summary>
	internal struct ListenedVariable
	{
		public string AskString;
		public Variable Host;
		public int ArrayIndex;

		public ListenedVariable(string askstring, Variable host, int arrayindex)
		{
			AskString = askstring;
			Host = host;
            ArrayIndex = arrayindex; 
		}
	}

    internal class ListenerData
    {
		public List<IVariablesListener> Listeners = new List<IVariablesListener>();
		public string Name { get; set; }
		/// <summary>
		/// Number of listeners in Listeners whose GetAlways was true when they registered;
		/// NotifyVariables reads it to decide whether to read the variable inside a window.
		/// </summary>
		public int AlwaysCounter;

		public ListenerData(string name)
		{
			Name = name;
		}
    }
}
