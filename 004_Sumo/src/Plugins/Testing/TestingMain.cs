/*
 * Runs a batch of model tests. A menu click or Execute collects test files from the steady or
 * dynamic input directory, then a worker thread loads each one into the main form. The worker
 * polls the shared _state field, which engine and builder event handlers advance from model loaded
 * through cold start and simulation finished to result TSV written. FinishedThisRun sets
 * _testcaseFinished, after which the worker waits for the engine to stop and saves the project if
 * loading allowed it. After the last test it writes an HTML results table and a count summary,
 * then closes the main form.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using Sumo.Plugins.Interfaces;
using Sumo.Logic.Projects.V1;
using Sumo.GUI.Main;
using Sumo.Support.Logging;
using Sumo.Logic.Projects;
using Sumo.Support.EventArguments;
using Sumo.Support.Initialization;
using System.Diagnostics;
using System.Threading;
using System.Globalization;
using System.Drawing;
using Sumo.GUI.Basic.Panels;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;

namespace Sumo.Plugins.Testing
{
	class TestingMain : ISumoPlugin
	{
		/// <summary>
		/// Added under the debug menu in GUILoaded; clicking it starts a test batch.
		/// </summary>
		ToolStripMenuItem mi_main = new ToolStripMenuItem("Test");
		
		private MainForm _mainform;
		private BasicProject _project;

		/// <summary>
		/// True only while the worker thread runs; Init and the builder and model-load handlers do
		/// nothing outside a run.
		/// </summary>
		private bool _running;
		private Stopwatch _sw = new Stopwatch();
		private List<TestEntry> _testentries = new List<TestEntry>();
		/// <summary>
		/// Written by both the worker thread and the event handlers. The worker acts on
		/// WaitForColdStart, WaitForReadableTSV and Error, and the handlers set the other states.
		/// </summary>
		private TestState _state = TestState.None;

		private List<SumoTestFileEntry> _sumofiles = new List<SumoTestFileEntry>();

		private TestEntry _currentEntry;
		private TestRunEntry _currentRun;
		private SumoTestFileEntry _currentTest;

		/// <summary>
		/// Set only by FinishedThisRun and polled by the worker to move on to the next test file.
		/// </summary>
		private bool _testcaseFinished;
		/// <summary>
		/// Makes sure the engine handlers are registered only on the first Init of a run.
		/// </summary>
		private bool _describedToEngine;
		private Thread _overThread;

		/// <summary>
		/// Set by the SaveFinished handler while the worker polls it.
		/// </summary>
		private bool _saved;

		private string _outputpath = "";
		private string _inputpath = "";
		/// <summary>
		/// Together with _goodTestValues, the counts written to tldr.txt.
		/// </summary>
		private int _successfulTests = 0;
		private int _goodTestValues = 0;

		/// <summary>
		/// Core messages gathered during a run and appended to the failure texts.
		/// </summary>
		private string _coreErrors = "";
		/// <summary>
		/// When non-empty, the path of the only test file to run instead of scanning the input
		/// directory.
		/// </summary>
		private string _single;
		private bool _hassteady;
		/// <summary>
		/// Set by the engine response registered just before the final writetsv; the worker waits
		/// up to 5 seconds for it before reading the result TSV.
		/// </summary>
		private bool _tsvdisabled;

		public void SetDefaultINI(INIManager inimanager)
		{
			inimanager.AddCommentedValue("Testing_InputDirectory", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zenlania", "Sumo21", "TestInput"), "The directory for test cases");
			inimanager.AddCommentedValue("Testing_OutputDirectory", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zenlania", "Sumo21", "TestOutput"), "The directory for test outputs");
		}

		/// <summary>
		/// Registers the builder handlers and the core message handler; the latter attaches to
		/// whichever project's engine is current at this moment.
		/// </summary>
		public void GUILoaded(MainForm mainform)
		{
			_mainform = mainform;
			_mainform.mi_debug.DropDownItems.Add(mi_main);

			mainform.Builder.BuildFinished.RegisterPermanent(Builder_BuildFinished);
			mainform.Builder.BuildStarted.RegisterPermanent(Builder_BuildStarted);
			mainform.Builder.BuildError.RegisterPermanent(Builder_BuildError);
			MainForm.CurrentProject.Engine.CoreMessageArrived.RegisterPermanent(Engine_ModelLoaded);
			mi_main.Click += mi_main_Click;

			SumoLogger.XLSXLibLogger.LogInfo("TESTING", "GUILoaded()");
		}

		private void Engine_ModelLoaded(object sender, CoreMessageEventArgs e)
		{
			// Only codes starting with '2' are kept. The length check runs before the append, so
			// the text can exceed 100 characters by one message, after which collection stops.
			if (e.Code.StartsWith("2") && _coreErrors.Length < 100)
			{
				_coreErrors += string.Format("<br/>{0} {1}", e.Code, e.Message);
			}
		}

		private void Builder_BuildStarted(object sender, EventArgs e)
		{
			SumoLogger.XLSXLibLogger.LogInfo("TESTING", "EV: build started");
			// Once a test batch has been started, every build deletes the project's last-run
			// snapshot files.
			if (_overThread != null)
			{
				SumoFileHandler.DeleteIfExists(Path.Combine(_project.ProjectDataPath, "lastrun.ss"));
				SumoFileHandler.DeleteIfExists(Path.Combine(_project.ProjectDataPath, "lastdynamicrun.ss"));
				SumoFileHandler.DeleteIfExists(Path.Combine(_project.ProjectDataPath, "laststeadyrun.ss"));
			}
		}

		/// <summary>
		/// Entry point for scripted runs. A plain menu click reuses whatever _single and _hassteady
		/// were last set, so with no earlier Execute it scans the Dynamic directory.
		/// </summary>
		public void Execute(string single, bool hassteady)
		{
			_single = single;
			_hassteady = hassteady;
			mi_main_Click(this, EventArgs.Empty);
		}

		void mi_main_Click(object sender, EventArgs e)
		{
			_overThread = new Thread(thread_overThread);
			// Invariant culture, so numbers the worker formats or parses do not depend on the
			// user's locale.
			_overThread.CurrentCulture = _overThread.CurrentUICulture = CultureInfo.InvariantCulture;
			_sumofiles.Clear();
			_inputpath = INIManager.Instance.Value("Testing_InputDirectory");
			_outputpath = INIManager.Instance.Value("Testing_OutputDirectory");
			// Steady and dynamic tests use separate subtrees; for example, TestInput becomes
			// TestInput\Steady.
			if (_hassteady)
			{
				_outputpath = Path.Combine(_outputpath, "Steady");
				_inputpath = Path.Combine(_inputpath, "Steady");
			}
			else
			{
				_outputpath = Path.Combine(_outputpath, "Dynamic");
				_inputpath = Path.Combine(_inputpath, "Dynamic");
			}
			
			if (!Directory.Exists(_inputpath))
			{
				SumoFileHandler.CreateLocalDirectory(_inputpath, false);
			}
			if (!Directory.Exists(_outputpath))
			{
				SumoFileHandler.CreateLocalDirectory(_outputpath, false);
			}

			if (string.IsNullOrEmpty(_single))
			{
				var di = new DirectoryInfo(_inputpath);
				int directorycount = 0;
				// Each immediate subdirectory is one test case, and its name is mirrored under the
				// output path. The pattern also matches names ending in msumo, and files directly
				// in the input directory or deeper down are not picked up.
				foreach (var dir in di.GetDirectories())
				{
					directorycount++;
					foreach (var f in dir.GetFiles("*sumo"))
					{
						_sumofiles.Add(new SumoTestFileEntry(f.FullName, dir.Name));
					}
				}
				SumoLogger.XLSXLibLogger.LogInfo("TESTING", string.Format("Input directory: {0} {1} files in {2} directories", _inputpath, _sumofiles.Count, directorycount));
			}
			else
			{
				// The parent directory's name serves as the relative directory; for example,
				// ...\Case1\a.sumo gives Case1.
				string dirname = new DirectoryInfo(Path.GetDirectoryName(_single)).Name;
				_sumofiles.Add(new SumoTestFileEntry(_single, dirname));
				SumoLogger.XLSXLibLogger.LogInfo("TESTING", string.Format("Single Test: {0} {1} files in {2} directories", dirname , _sumofiles.Count, 1));
			}
			
			SumoLogger.XLSXLibLogger.LogInfo("TESTING", "MI: starting overThread");
			_overThread.Start();
		}

		/// <summary>
		/// Runs on the worker thread: for each file it loads the project, polls the state machine
		/// until the test finishes, then saves or discards the project, and finally writes the
		/// reports.
		/// </summary>
		private void thread_overThread()
		{
			_running = true;
			SumoLogger.XLSXLibLogger.LogInfo("TESTING", "OT: overThread started");
			foreach (var v in _sumofiles)
			{
				_currentTest = v;
				string tmp = v.FullPath;

				// Forces the project to load into the current window for the duration of the
				// Invoke call, then restores the user's setting.
				string op = INIManager.Instance["OpenProjectInNewWindow"];

				INIManager.Instance["OpenProjectInNewWindow"] = "false";

				SumoSettings.GUISettings.PullExamples = true;
				SumoLogger.XLSXLibLogger.LogInfo("TESTING", "OT: loading " + tmp);
				// Invoke blocks until the UI thread has run LoadNewProject; Init and the loading
				// event then set up _currentEntry.
				_mainform.Invoke((MethodInvoker)(() => { _mainform.LoadNewProject(this, new StringEventArgs(tmp)); }));
				INIManager.Instance["OpenProjectInNewWindow"] = op;
				SumoLogger.XLSXLibLogger.LogInfo("TESTING", "OT: wait for " + tmp + " to be tested.");

				_testcaseFinished = false;

				// The output test directory must exist before the engine writes result.tsv into
				// it.
				SumoFileHandler.CreateLocalDirectory(Path.Combine(_outputpath, v.RelativeDirectory), false);
				// Collects failures from the cold start and TSV steps; the UI lambda writes to it
				// as well.
				bool ok = true;
				while (!_testcaseFinished)
				{
					Thread.Sleep(100);

					// Waits until the cold start button is enabled, then another 2 seconds, and
					// restarts the stopwatch so that it times the run.
					if(_state == TestState.WaitForColdStart && _project.Environment.Simulate.bt_coldstart.Enabled)
					{
						Thread.Sleep(2000);
						SumoLogger.XLSXLibLogger.LogInfo("TESTING", "OT: pressing cold start");
						SumoLogger.XLSXLibLogger.LogInfo("TESTING", "SWRESET - cold start");
						_sw.Restart();
						_mainform.Invoke((MethodInvoker)(() =>
						{
							// writetsv is sent only when both reference files exist, but the
							// simulation is started either way.
							if (!SumoFileHandler.Exists(_currentRun.ReferenceHeaders))
							{
								_currentRun.Passed = "reference headers not found";
								_currentRun.PassedColor = "red";
								ok = false;
							}
							else if (!SumoFileHandler.Exists(_currentRun.ReferenceTSV))
							{
								_currentRun.Passed = "reference data not found";
								_currentRun.PassedColor = "red";
								ok = false;
							}
							else
							{
								_project.Engine.SendCommand(string.Format("writetsv \"{0}\" \"{1}\"", _currentRun.ResultTSV, _currentRun.ReferenceHeaders));
							}
							
							_project.Engine.SendCommand("set Sumo__Debug 1; set Sumo__SilentSolvers 0");
							// Cleared so that only core messages from this run reach the failure
							// texts.
							_coreErrors = "";
							if (_hassteady)
							{
								_project.Environment.Simulate.bt_steadystatestart_Click(this, EventArgs.Empty);
							}
							else
							{
								_project.Environment.Simulate.bt_hotstart_Click(this, EventArgs.Empty);
							}
							
						}));
						SumoLogger.XLSXLibLogger.LogInfo("TESTING", "OT: waiting for the simulation to finish");
						// Set after Invoke returns; Engine_SimulationFinished advances the state
						// from here.
						_state = _hassteady ? TestState.WaitForSteady : TestState.WaitForSimulationOver;
					}
					else if (_state == TestState.WaitForReadableTSV)
					{
						int t = 0;

						// Waits at most 50 × 100 ms = 5 seconds for the engine to confirm the TSV
						// write.
						for (; t < 50 && !_tsvdisabled; t++)
						{
							Thread.Sleep(100);
						}
						if (!_tsvdisabled)
						{
							_currentRun.Notes += "TSV release timeout (5 sec)";
							ok = false;
						}

						if(!SumoFileHandler.Exists(_currentRun.ResultTSV))
						{
							_currentRun.Passed = "result data not found";
							_currentRun.PassedColor = "red";
							ok = false;
						}
						// checkok starts from ok, so an earlier failure also fails the values, yet
						// CheckTSVValues still runs and fills in the Passed text.
						bool checkok = ok;
						checkok &= CheckTSVValues();
						_state = TestState.None;
						FinishedThisRun(ok, checkok);
					}
					else if (_state == TestState.Error)
					{
						_state = TestState.None;
						FinishedThisRun(false, false);
					}
				}
				SumoLogger.XLSXLibLogger.LogInfo("TESTING", "OT: wait for engine shutdown");
				// The engine must stop before the project is saved or the next one is loaded.
				while (_project.Engine.IsRunning)
				{
					Thread.Sleep(100);
				}
				SumoLogger.XLSXLibLogger.LogInfo("TESTING", "OT: check save");
				// Save is true unless loading reported an error. The file goes into the output
				// test directory, with the extension chosen by the SaveMSumo command-line flag.
				if (_currentEntry.Save)
				{
					Thread.Sleep(1000);
					SumoLogger.XLSXLibLogger.LogInfo("TESTING", "OT: saving");
					if (GlobalSumo.CommandLineArguments.SaveMSumo)
					{
						_project.SumoFilePath = Path.Combine(_outputpath, _currentTest.RelativeDirectory, _project.Name + ".msumo");
					}
					else 
					{
						_project.SumoFilePath = Path.Combine(_outputpath, _currentTest.RelativeDirectory, _project.Name + ".sumo");
					}
					_saved = false;
					// The handler is registered before the save is triggered, so its completion
					// cannot be missed; _saved is set whether or not the save succeeded.
					_project.SaveFinished.RegisterProject(_project_SaveFinished);
					_mainform.Invoke((MethodInvoker)(() => { _mainform.mi_save_Click(this, EventArgs.Empty); }));
					while (!_saved)
					{
						Thread.Sleep(100);
					}
					SumoLogger.XLSXLibLogger.LogInfo("TESTING", "OT: saved.");
				}
				else
				{
					SumoLogger.XLSXLibLogger.LogInfo("TESTING", "OT: no save for you!");
					// Marks the project unmodified before the next file replaces it.
					_project.IsProjectModified = _project.IsPlantModified = false;
				}
				Thread.Sleep(1000);
			}

			SumoLogger.XLSXLibLogger.LogInfo("TESTING", "OT: writing html");
			using (StreamWriter sw = new StreamWriter(Path.Combine(_outputpath, "testresults.html")))
			{
				sw.WriteLine("<html><head><meta charset=\"UTF-8\"></html>");
				sw.WriteLine("<body><table border=\"1\">");
				// The column headers match the cells built by TestEntry and TestRunEntry.
				sw.WriteLine("<tr><td>Name</td><td>Loading</td><td></td>");
				sw.WriteLine("<td>Building</td><td>Run time</td><td>Results</td><td>Notes</td></tr>");
				foreach (var line in _testentries)
				{
					sw.WriteLine(line.GetTestResultRow());
				}
				sw.WriteLine("</table></body></html>");
			}

			using (var sw = new StreamWriter(Path.Combine(_outputpath, "tldr.txt")))
			{
				// Format is good/successful/total; for example, 3/4/5 means 5 tests, 4 ran through
				// without failure and 3 of those had values within tolerance.
				sw.WriteLine("{0}/{1}/{2}", _goodTestValues, _successfulTests, _testentries.Count);
			}
			SumoSettings.GUISettings.PullExamples = false;
			_running = false;
			SumoLogger.XLSXLibLogger.LogInfo("TESTING", "OT: overThread finished");
			_mainform.Invoke((MethodInvoker)(() => { _mainform.Close(); }));
		}

		/// <summary>
		/// Called for each project. During a run it starts a new result row, registers the loading
		/// handler for that project and restarts the stopwatch to time the load.
		/// </summary>
		public void Init(BasicProject project)
		{
			_project = project;
			if (_running)
			{
				SumoLogger.XLSXLibLogger.LogInfo("TESTING", "EV: init called");
				if (!_describedToEngine)
				{
					SumoLogger.XLSXLibLogger.LogInfo("TESTING", "EV: describe to engine");
					_describedToEngine = true;
					// The ModelLoadedArgs overload of Engine_ModelLoaded, picked by the event's
					// handler type.
					_project.Engine.ModelLoaded.RegisterPermanent(Engine_ModelLoaded);
					_project.Engine.SimulationFinished.RegisterPermanent(Engine_SimulationFinished);
				}

				_project.LoadingEvent.RegisterProject(_project_LoadingEvent);
				_currentEntry = new TestEntry(_project.SumoFilePath);
				_currentRun = _currentEntry.Entry;
				_testentries.Add(_currentEntry);
				SumoLogger.XLSXLibLogger.LogInfo("TESTING", "SWRESET - INIT");
				_sw.Restart();
			}
		}

		/// <summary>
		/// Only logs the outcome; the worker continues either way.
		/// </summary>
		private void _project_SaveFinished(object sender, SaveEventArgs e)
		{
			SumoLogger.LogDebug(LogCategory.SAVE, "_project_SaveFinished: {0} {1}", e.Succeed, e.Retry);
			_saved = true;
		}

		/// <summary>
		/// Reads the header names listed in tsvheaders, one per line and trimmed, and maps column
		/// names to their indexes using the first line of each TSV. Every listed header must appear
		/// in both files, and then only the last non-blank row of each file is compared. Any
		/// exception, such as a missing file or a row with too few fields, reports Exception and
		/// returns false.
		/// </summary>
		private bool CheckTSVValues()
		{
			try
			{
				var referenceheaders = new StreamReader(_currentRun.ReferenceHeaders);
				var resulttsv = new StreamReader(_currentRun.ResultTSV);
				var referencetsv = new StreamReader(_currentRun.ReferenceTSV);
				var headers = new List<string>();
				var referenceheader = new Dictionary<string, int>();
				var resultheader = new Dictionary<string, int>();
				string line;
				while ((line = referenceheaders.ReadLine()) != null)
				{
					headers.Add(line.Trim());
				}
				referenceheaders.Close();
				line = referencetsv.ReadLine();
				var headerparts = line.Split('\t');
				for (int i = 0; i < headerparts.Length; i++)
				{
					// If a column name appears twice, the later index wins.
					referenceheader[headerparts[i]] = i;
				}
				line = resulttsv.ReadLine();
				headerparts = line.Split('\t');
				for (int i = 0; i < headerparts.Length; i++)
				{
					resultheader[headerparts[i]] = i;
				}

				bool mismatched = false;
				foreach (var h in headers)
				{
					if (!referenceheader.ContainsKey(h))
					{
						_currentRun.PassedColor = "red";
						_currentRun.Passed = h + " is missing from reference tsv";
						mismatched = true;
						break;
					}
					if (!resultheader.ContainsKey(h))
					{
						_currentRun.PassedColor = "red";
						_currentRun.Passed = h + " is missing from result tsv";
						mismatched = true;
						break;
					}
				}

				if (mismatched)
				{
					referencetsv.Close();
					resulttsv.Close();
					return false;
				}


				// With no data rows the placeholder stays; it has a single field, so looking up
				// any column past 0 throws and is reported through the catch.
				string laststate = "a";
				string lastreference = "a";
				while ((line = resulttsv.ReadLine()) != null)
				{
					if (!string.IsNullOrWhiteSpace(line))
					{
						laststate = line;
					}
				}
				while ((line = referencetsv.ReadLine()) != null)
				{
					if (!string.IsNullOrWhiteSpace(line))
					{
						lastreference = line;
					}
				}
				referencetsv.Close();
				resulttsv.Close();

				// oldparts holds the result row and curparts the reference row; column 0 is
				// treated as the stop time.
				var oldparts = laststate.Split('\t');
				var curparts = lastreference.Split('\t');
				if (curparts[0] != oldparts[0])
				{
					// A stop time mismatch is only noted and does not fail the test.
					_currentRun.Notes += "Stop Time mismatch";
				}
				
				List<ErrorousData> errorousValues = new List<ErrorousData>();

				foreach (var header in headers)
				{
					bool ok = true;
					double referenceval = SumoConverter.ToDouble(curparts[referenceheader[header]]);
					double curval = SumoConverter.ToDouble(oldparts[resultheader[header]]);
					// The first NaN on either side fails the whole check at once.
					if (double.IsNaN(referenceval))
					{
						_currentRun.Passed = "Reference " + header + " is NaN";
						_currentRun.PassedColor = "red";
						return false;
					}
					if (double.IsNaN(curval))
					{
						_currentRun.Passed = "Result " + header + " is NaN";
						_currentRun.PassedColor = "red";
						return false;
					}
					// pH uses only the absolute tolerance: 7.00 against 7.08 passes, while 7.00
					// against 7.10 fails.
					if (header.EndsWith("__pH") || header.Contains("__pH("))
					{
						if (Math.Abs(referenceval - curval) >= 0.1)
						{
							errorousValues.Add(new ErrorousData(header, referenceval, curval));
							ok = false;
						}
					}
					else
					{
						// Relative check first: a value fails only if one side is at least 1.1
						// times the other, or their signs differ, and they also differ by 0.1 or
						// more, e.g. ref 0.05 and result 0.1 differ twofold but pass on the
						// absolute test.
						if ((referenceval / curval >= 1.1) || (curval / referenceval >= 1.1) || (Math.Sign(referenceval) != Math.Sign(curval)))
						{
							if (Math.Abs(referenceval - curval) >= 0.1)
							{
								errorousValues.Add(new ErrorousData(header, referenceval, curval));
								ok = false;
							}
						}
					}

					SumoLogger.XLSXLibLogger.LogInfo("TESTING", string.Format("{0} result: {1} ref: {2} ok: {3}", header, curval, referenceval, ok));
				}
				// Every value within tolerance marks the test OK in green.
				if (errorousValues.Count == 0)
				{
					_currentRun.Passed = "OK";
					_currentRun.PassedColor = "green";
					return true;
				}
				// Sorted by ErrorousData's ratio, largest first, and rendered as a nested table in
				// the Passed cell.
				errorousValues.Sort();
				_currentRun.Passed = string.Format("<table border=\"0\"><tr><th>Symbol</th><th>Test Result</th><th>Reference</th></tr>{0}</table>", string.Join("", errorousValues));
				_currentRun.PassedColor = "red";
				return false;
			}
			catch (Exception ex)
			{
				// The exception message is appended to Notes.
				_currentRun.Passed = "Exception";
				_currentRun.PassedColor = "red";
				_currentRun.Notes += ex.Message;
				return false;
			}
		}
		
		private void Engine_SimulationFinished(object sender, EventArgs e)
		{
			// In steady mode the first finish ends the steady-state phase. If that phase had no
			// errors the state moves on, and the test continues on a later finish.
			if (_state == TestState.WaitForSteady)
			{
				SumoLogger.XLSXLibLogger.LogInfo("TESTING", "EV: steady state over");
				if (!_project.Engine.ErrorousRun)
				{
					_state = TestState.WaitForSimulationOver;
					if (_project.Engine.WarningousRun)
					{
						_currentRun.RunningColor = "yellow";
					}
				}
				else
				{
					SumoLogger.XLSXLibLogger.LogInfo("TESTING", "EV: steady state is errorous");
					_currentRun.Passed = "Steady state raised errors." + _coreErrors;
					_currentRun.PassedColor = "red";
					_currentRun.RunningColor = "red";
					_project.Engine.SendCommand("writetsv");
					_state = TestState.Error;
				}
				return;
			}
			// A finish in any other state is ignored.
			if (_state != TestState.WaitForSimulationOver)
			{
				SumoLogger.XLSXLibLogger.LogInfo("TESTING", "EV: unplanned simulation finish");
				return;
			}
			SumoLogger.XLSXLibLogger.LogInfo("TESTING", "EV: simulation finished");
			SumoLogger.XLSXLibLogger.LogInfo("TESTING", "SWSTOP - SIMFINISHED");
			// The flag is reset before the response is registered. When Passed already holds a
			// failure, no writetsv is sent, so the worker's wait runs out and adds the timeout
			// note.
			_tsvdisabled = false;
			_state = TestState.WaitForReadableTSV;
			// Stops the timing that began at cold start and records the run time.
			_sw.Stop();
			_currentRun.Running = _sw.Elapsed.ToString();
			if (_currentRun.Passed == "N/A")
			{
				_project.Engine.AddResponse("530047", () => 
				{
					_tsvdisabled = true;
				});
				_project.Engine.SendCommand("writetsv");
			}
			// Red when the run had errors, with the core messages appended. A yellow set during
			// the steady phase is kept; otherwise the cell turns yellow on warnings and green when
			// there were none.
			if (_project.Engine.ErrorousRun)
			{
				_currentRun.RunningColor = "red";
				_currentRun.Running += _coreErrors;
			}
			else if (_currentRun.RunningColor == "white")
			{
				if (_project.Engine.WarningousRun)
				{
					_currentRun.RunningColor = "yellow";
				}
				else
				{
					_currentRun.RunningColor = "green";
				}
			}
		}

		/// <summary>
		/// Updates the counters, overwrites lasttest.txt with the current row, and sets the
		/// finished flag last so the worker moves on only after the file is written.
		/// </summary>
		private void FinishedThisRun(bool successful, bool valuesok)
		{
			if (successful)
			{
				_successfulTests++;
				if (valuesok)
				{
					_goodTestValues++;
				}
			}
			SumoLogger.XLSXLibLogger.LogInfo("TESTING", "FTR: successful: " + successful);
			SumoLogger.XLSXLibLogger.LogInfo("TESTING", "FTR: testcase finished");
			using (var sw = new StreamWriter(Path.Combine(_outputpath, "lasttest.txt")))
			{
				sw.WriteLine(_currentEntry.GetTestResultRow());
			}
			_testcaseFinished = true;
		}
		
		/// <summary>
		/// Handles only the LoadingFinished progress value. It unregisters itself because Init
		/// registers it again for each project.
		/// </summary>
		public void _project_LoadingEvent(object sender, ProgressEventArgs e)
		{
			//100 DONE
			if (e.Progress == Constants.Loading.LoadingFinished)
			{
				bool ok = true;
				SumoLogger.XLSXLibLogger.LogInfo("TESTING", "EV: project loaded");
				_project.LoadingEvent.Unregister(_project_LoadingEvent);
				_currentEntry.Name = _project.SumoFilePath;
				SumoLogger.XLSXLibLogger.LogInfo("TESTING", "SWSTOP - PROJECTLOADED");
				_sw.Stop();
				_currentEntry.Loading = _sw.Elapsed.ToString();
				_currentEntry.LoadingColor = "green";
				_currentEntry.Save = true;
				// The first error marks loading red, moves its suggestion into Notes, disables
				// saving and ends the scan. A warning turns the cell yellow but keeps the save.
				foreach (BasicError item in _project.ErrorManager.ErrorsList)
				{
					if (item.ErrorType == BasicErrorTypes.Error)
					{
						_currentEntry.LoadingColor = "red";
						_currentEntry.Loading = item.ErrorMessage;
						_currentEntry.Entry.Notes = item.SuggestionMessage;
						_currentEntry.Save = false;
						ok = false;
						break;
					}
					else if (item.ErrorType == BasicErrorTypes.Warning)
					{
						_currentEntry.LoadingColor = "yellow";
						_currentEntry.Save = true;
					}
				}
				
				_project.IsPlantModified = true;
				SumoLogger.XLSXLibLogger.LogInfo("TESTING", "SWRESET - EV-PL");
				// From here the stopwatch times the build, which ends in Engine_ModelLoaded or
				// Builder_BuildError.
				_sw.Restart();
				SumoLogger.XLSXLibLogger.LogInfo("TESTING", "EV-PL: build project");

				// The global model name followed by the selected symbol of each option from index
				// 1 onward, joined by '/'; for example, M/A/B.
				_currentEntry.ModelOptions = _project.Plant.GlobalModel.Name;
				for (int i = 1; i < _project.Environment.ModelSetup.ModelOptions.List.Count; i++)
				{
					var me = _project.Environment.ModelSetup.ModelOptions.List[i];
					_currentEntry.ModelOptions += "/" + me.Selected.Symbol;
				}

				if (ok)
				{
					// Selects tab index 5 on the main form, the step logged as building the
					// project.
					_mainform.Invoke((MethodInvoker)(() => { _mainform.tc_TabPageSelected(this, new DyTabPageSelectedEventArgs(new Point(0, 0), 5, 0, false)); }));
				}
				else
				{
					// A failed load ends the test immediately, without a build or a run.
					FinishedThisRun(false, false);
				}
				return;
			}
		}

		/// <summary>
		/// Records the build state and error, then ends the current test.
		/// </summary>
		private void Builder_BuildError(object sender, BuildErrorArgs e)
		{
			if (!_running || _currentEntry == null) return;
			SumoLogger.XLSXLibLogger.LogInfo("TESTING", "SWRESET - BUILDERROR");
			_sw.Stop();
			SumoLogger.XLSXLibLogger.LogInfo("TESTING", "EV: build error");
			_currentRun.BuildingColor = "red";
			_currentRun.Building = e.BuildState.ToString();
			_currentRun.Passed = e.Error;
			_currentRun.PassedColor = "red";
			FinishedThisRun(false, false);

		}

		private void Builder_BuildFinished(object sender, BuildFinishedArgs e)
		{
			if (!_running || _currentEntry == null) return;
			SumoLogger.XLSXLibLogger.LogInfo("TESTING", "EV: build finished");
		}

		/// <summary>
		/// On success it records the build time and points the reference files at the input test
		/// directory and the result at the output test directory. It then hands over to the worker
		/// through WaitForColdStart; a failure ends the test.
		/// </summary>
		private void Engine_ModelLoaded(object sender, ModelLoadedArgs e)
		{
			if (!_running || _currentEntry == null) return;
			SumoLogger.XLSXLibLogger.LogInfo("TESTING", "SWRESET - MODELLOADED");
			_sw.Stop();
			if (e.Success)
			{
				SumoLogger.XLSXLibLogger.LogInfo("TESTING", "EV: model loaded");
				_currentRun.BuildingColor = "green";
				_currentRun.Building = _sw.Elapsed.ToString();
				_currentRun.ReferenceTSV = Path.Combine(_inputpath, _currentTest.RelativeDirectory, "reference.tsv");
				_currentRun.ResultTSV = Path.Combine(_outputpath, _currentTest.RelativeDirectory, "result.tsv");
				_currentRun.ReferenceHeaders = Path.Combine(_inputpath, _currentTest.RelativeDirectory, "tsvheaders.tsv");
				_state = TestState.WaitForColdStart;


			}
			else
			{
				SumoLogger.XLSXLibLogger.LogInfo("TESTING", "EV: model failed to load");
				_currentRun.BuildingColor = "red";
				_currentRun.Building = "ModelLoad";
				FinishedThisRun(false, false);
			}
		}

		public void Save(string directory)
		{

		}

		public void Load(string directory)
		{

		}
	}
	
	
}
