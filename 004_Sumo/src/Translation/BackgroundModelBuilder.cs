using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Sumo.Engine;
using Sumo.GUI.Basic.EquationDefinitions;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Plugins;
using Sumo.Plugins.Interfaces;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Initialization;
using Sumo.Support.Logging;
using Sumo.Translation.Interfaces;
using Utl;

namespace Sumo.Translation
{
	/// <summary>
	/// This class provides the interface to build simulator files in the
	/// Sumo program.
	/// </summary>
	internal class BackgroundModelBuilder
	{
		/// <summary>
		/// Current project that builds models.
		/// </summary>
		private BasicProject _project;

		/// <summary>
		/// Number of concurrent builds.
		/// </summary>
		private int _buildings;

		/// <summary>
		/// Lock for building state modification.
		/// </summary>
		private Lock _bipLock = new Lock();

		/// <summary>
		/// Lock for aborting building.
		/// </summary>
		private Lock _abortLock = new Lock();

		/// <summary>
		/// Lock for building protection.
		/// </summary>
		private Lock _buildLock = new Lock();

		/// <summary>
		/// Gets or sets the path where the input (plant DLLs) is located.
		/// </summary>
		public string InputFile { get; set; }

		/// <summary>
		/// Gets or sets the path where the output XML will be stored
		/// to.
		/// </summary>
		public string OutputFile { get; set; }

		///<summary>
		/// Gets a value indicating whether a model is currently built.
		/// </summary>
		public bool BuildingInProgress
		{
			get
			{
				return this._bipLock.Protect(() =>
				{
					return this._buildings > 0;
				});
			}
		}

		/// <summary>
		/// Sets a value indicating whether a model is currently built.
		/// </summary>
		/// <param name="value">Whether a model is in built or not.</param>
		private void SetBuildingInProgress(bool value)
		{
			// This is a counter, not a flag, so overlapping builds keep BuildingInProgress true
			// until the last one ends; each true must be matched by one false.
			this._bipLock.Protect(() =>
			{
				if (value)
				{
					this._buildings++;
				}
				else
				{
					this._buildings--;
				}
			});
		}

        /// <summary>
		/// Build Started Event
		/// </summary>
		public Event BuildStarted = new Event(true);

		/// <summary>
		/// Build Finished Event
		/// </summary>
		public Event<BuildFinishedArgs> BuildFinished = new Event<BuildFinishedArgs>(true);

		/// <summary>
		/// Build Aborted Event
		/// </summary>
		public Event BuildAborted = new Event(true);

		/// <summary>
		/// Build Failed Event
		/// </summary>
		public Event<BuildErrorArgs> BuildError = new Event<BuildErrorArgs>(true);

		/// <summary>
		/// Initializes a new instance of the <see cref="BackgroundModelBuilder" /> class.
		/// </summary>
		/// <param name="settings">SettingsMgr settings</param>
		/// <param name="translator">Translator to be used in model building</param>
		/// <param name="slcompiler">SLCompiler to be used in model building</param>
		/// <param name="engine">ProtoEngine to be used in model building</param>
		public BackgroundModelBuilder(MixedSettingsMgr settings, TranslatorWrapper translator, SLCompilerAbstractWrapper slcompiler, ProtoEngine engine)
		{
			// The constructor throws if the line split is negative or the build folder does not
			// exist.
			_settings = settings;
			_translator = translator;
            _slcompiler = slcompiler;
            _engine = engine;

			this._slcompiler.SetLinesSplit(INIManager.Instance.GetInteger("SLCompiler_LineSplit"));
			this._slcompiler.SetBuildPath(_settings.GetBuildFolderPath());
		}
		private MixedSettingsMgr _settings;

		/// <summary>
		/// Sets the current project.
		/// </summary>
		/// <param name="project">Project to set to</param>
		public void SetProject(BasicProject project)
		{
			_project = project;
			// The plant of the project becomes the table here, while Start takes the table as its
			// own argument.
			_table = project.Plant;

			// This throws ArgumentException if the project data folder is missing.
			_slcompiler.SetSourcePath(project.ProjectDataPath);
		}

		///<summary>
		/// Starts the translation process for the plant on the table.
		///</summary>
		/// <param name="project">Project to build</param>
		/// <param name="table">The Table object containing the data of the plant</param>
		public void Start(BasicProject project, WorkingTable table)
		{
			_slcompiler.SetSourcePath(project.ProjectDataPath);

			// Spawn the translation in a thread
			_buildThread = new Thread(new ThreadStart(() => this.Build(project, table)));
			// With the invariant culture, number and text formatting in the build does not depend
			// on the user's locale.
			_buildThread.CurrentCulture = _buildThread.CurrentUICulture = CultureInfo.InvariantCulture;
			_buildThread.Name = "Build Thread";
            // As a background thread, the build does not keep the process alive at exit.
            _buildThread.IsBackground = true;
			_buildThread.Start();
		}

		/// <summary>
		/// Aborts the build process.
		/// </summary>
		public void Abort()
		{
			// The abort flag is always set and the compiler is always told to abort; XML
			// generation is cancelled only on the branch below.
			this._abortLock.Protect(() =>
			{
				this._aborting = true;

				// ThreadState is a set of flags, so this equality holds only while the background
				// thread runs and is not also sleeping, waiting or stopped.
				if (this._buildThread != null && this._buildThread.ThreadState == ThreadState.Background)
				{
					if (this._translator != null && this._translator.Translator != null)
					{
						this._translator.Translator.IsXmlGenerationCanceled = true;
					}

					this._buildThread = null;
				}

				// terminate l.exe
				this._slcompiler.Abort();
			});
		}

		/// <summary>
		/// Triggered when the plant is modified.
		/// Invalidates the current project's plant if
		/// it is currently being built.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Arguments.</param>
		public void OnPlantModified(object sender, EventArgs e)
		{
			// This only acts during a build: the project is marked modified and the running build
			// is aborted.
			if (this.BuildingInProgress)
			{
				this._project.IsPlantModified = true;
				this.Abort();
			}
		}

		/// <summary>
		/// Builds the simulator file with the current building state.
		/// </summary>
		public void Build()
		{
			this.Build(null, null);
		}

		/// <summary>
		/// Builds the simulator file for the given project and table, or with the current
		/// building state when no project is given.
		/// </summary>
		/// <param name="project">Project to build, or null</param>
		/// <param name="table">The Table object containing the data of the plant</param>
		private void Build(BasicProject project, WorkingTable table)
		{
			BasicProject registered = project ?? this._project;
			if (registered != null)
			{
				registered.PlantModified.RegisterPermanent(OnPlantModified);
			}

			// The lock serialises builds, so a second Start waits until the running build
			// finishes.
			this._buildLock.Protect(() =>
			{
				if (project != null)
				{
					this._project = project;
					this._slcompiler.SetSourcePath(project.ProjectDataPath);
					this._table = table;
				}

				this.SetBuildingInProgress(true);

				// Any earlier abort is cleared, so each build starts uncancelled.
				this._abortLock.Protect(() =>
				{
					this._aborting = false;
				});

				try
				{
					this._engine.UnloadModel();

                    PluginList.RecycleChecker.Explore();
					this.doBuild();
				}
				finally
				{
					this.SetBuildingInProgress(false);
				}

				if (this._project != null)
				{
					this._project.PlantModified.Unregister(OnPlantModified);
				}
			});
		}

		/// <summary>
		/// Internal method that builds the simulator with the current building
		/// state.
		/// </summary>
		private void doBuild()
		{
			// curState records the stage that is reported with BuildError.
			BuildState curState = BuildState.Starting;
			try
			{
				this.BuildStarted.Invoke(this, EventArgs.Empty);

				bool backupExisted = false;

				if (string.IsNullOrEmpty(this.InputFile))
				{
					throw new IOException("Input file not specified");
				}

				if (string.IsNullOrEmpty(this.OutputFile))
				{
					throw new IOException("Output file not specified");
				}

				// A stale backup has to go before the current input can be moved onto its name.
				if (SumoFileHandler.Exists(this.InputFile + "_old"))
				{
					try
					{
						SumoFileHandler.Delete(this.InputFile + "_old");
					}
					catch (Exception)
					{
						SumoLogger.LogInfo(LogCategory.PROJECT, "Deleting build files failed, retry in 1 second");
						// The whole build restarts after one second, which raises BuildStarted
						// again.
						Thread.Sleep(1000);
						this.doBuild();
						return;
					}
				}

				if (SumoFileHandler.Exists(this.InputFile))
				{
					try
					{
						// The previous translator output is kept as a backup so the new output can
						// be compared with it.
						SumoFileHandler.Move(this.InputFile, this.InputFile + "_old");
						backupExisted = true;
					}
					catch (Exception ex)
					{
						SumoLogger.LogException(ex);
						// If the move fails, the old input is deleted and backupExisted stays
						// false, so the comparison shortcut is skipped.
						try
						{
							SumoFileHandler.Delete(this.InputFile);
						}
						catch (Exception ex2)
						{
							SumoLogger.LogException(ex2);
							SumoLogger.LogInfo(LogCategory.PROJECT, "Deleting build files failed, retry in 1 second");
							Thread.Sleep(1000);
							this.doBuild();
							return;
						}
					}
				}

				// Without an existing output library there is nothing to reuse, so the backup is
				// not used for comparison.
				if (!SumoFileHandler.Exists(OutputFile))
				{
					backupExisted = false;
				}

				//now let's take care of the plantwide code input fields
				PlantwideInfo infoPlantWide = new PlantwideInfo();
				foreach (GeneralEquationTab page in _project.Environment.PlantWide.GetPages())
				{
					page.CreatePlantWideCode(infoPlantWide);
				}

				this._translator.SetOutputFilePath(this.InputFile);
				this._translator.SetPlantWideCodeFilePath(this._project.GetPlantWideCodeFilePathInvariant());

				curState = BuildState.Translation;
				// A failed translation, a missing output file or a pending abort raises
				// BuildAborted, not BuildError.
				if (!this._translator.Translate(this._table, infoPlantWide) || !SumoFileHandler.Exists(this.InputFile) || this._aborting)
				{
					this.BuildAborted.Invoke(this, EventArgs.Empty);
					return;
				}

				curState = BuildState.Intermediate;
				// When the new translation text equals the backup, the existing library is
				// reported as finished and compilation is skipped; this is not done when
				// PullExamples is set.
				if (backupExisted && !SumoSettings.GUISettings.PullExamples)
				{
					try
					{
						StreamReader tranout = new StreamReader(this.InputFile);
						string newXml = tranout.ReadToEnd();
						tranout.Close();

						StreamReader oldout = new StreamReader(this.InputFile + "_old");
						string oldXml = oldout.ReadToEnd();
						oldout.Close();

						if (newXml == oldXml)
						{
							this.BuildFinished.Invoke(this, new BuildFinishedArgs(this.OutputFile, this._table));
							TextBroadcaster.Broadcast(this, null, BroadCastType.Status, LanguageSupport.Instance().Translate("@TR_MODELBUILDER_OLDDLLGOOD"));
							return;
						}
					}
					catch (Exception ex)
					{
						SumoLogger.LogException(ex);
					}
				}

				// A "-" in TranslationOptions stops the build after translation, and no finished
				// event is raised.
				if (INIManager.Instance.Value("TranslationOptions").Contains("-"))
				{
					TextBroadcaster.Broadcast(this, this, BroadCastType.Status, "XML ready");
					return;
				}

				// The old library is deleted first, so that its existence after compiling signals
				// success.
				if (SumoFileHandler.Exists(this.OutputFile))
				{
					try
					{
						SumoFileHandler.Delete(this.OutputFile);
					}
					catch (IOException ioex)
					{
						SumoLogger.LogException(ioex);
						// Turning the error into a GUIFriendlyException sends it to the localized
						// handler below instead of the generic one.
						throw new GUIFriendlyException("Unable to delete output file", "@ERROR_MODELBUILDER_UNABLETODELETEDLL", ExceptionSource.GUI) { Data = { [ExDataKey.FilePath_Output] = this.OutputFile } };
					}
				}

				GC.Collect();

				this._slcompiler.SetInputFile(this.InputFile);
				this._slcompiler.SetOutputFile(this.OutputFile);

				curState = BuildState.Compilation;

				CompilationErrorToHuman.TidyDirectory(_project.ProjectDataPath);

				CompilationResult result = this._slcompiler.SLCompile();

				curState = BuildState.Finishing;
				// An aborted compile without an abort request ends silently, with no event raised.
				if (result == CompilationResult.Aborted && !this._aborting)
				{
					return;
				}
				if (this._aborting)
				{
					this.BuildAborted.Invoke(this, EventArgs.Empty);
				}
				else
				{
					// Success is judged only by whether the output file exists.
					if (SumoFileHandler.Exists(this.OutputFile))
					{
						this.BuildFinished.Invoke(this, new BuildFinishedArgs(this.OutputFile, this._table));
					}
					else
					{
						TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding, LanguageSupport.Instance().Translate("@ERROR_MODELBUILDER_SLCOMPILERFAILED", this._slcompiler.LastError), "", BasicErrorTypes.Error));

						try
						{
							List<CompilationError> errors = CompilationErrorToHuman.CheckDirectory(_project.ProjectDataPath);
							// Only the first three errors are detailed, followed by the total
							// count; with 5 errors, 3 are shown and the count says 5.
							int i = 0;
							foreach (CompilationError error in errors)
							{
								StringBuilder sb = new StringBuilder();
								sb.Append("FILE:    ");
								sb.Append(error.FileName);
								sb.Append("\nLINE:    ");
								sb.Append(error.Line);
								sb.Append("\nMESSAGE: ");
								sb.Append(error.Message);
								sb.Append("\nCPPEQ:   ");
								sb.Append(error.CPPEquation);
								sb.Append("\nXMLEQ:   ");
								sb.Append(error.Equation);
								sb.Append("\nVARIABLES:");
								foreach (KeyValuePair<string, string> entry in error.VariableTypes)
								{
									sb.Append("\n  ");
									sb.Append(entry.Key);
									sb.Append(": ");
									sb.Append(entry.Value);
								}
								TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding, error.Equation, "", BasicErrorTypes.Error));
								TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding, sb.ToString(), "", BasicErrorTypes.Info));
								i++;
								if (i >= 3)
								{
									TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding, LanguageSupport.Instance().Translate("@ERROR_MODELBUILDER_COMPILATIONERRORCOUNT", errors.Count.ToString()), "", BasicErrorTypes.Error));
									break; //Avoid too many errors.
								}
							}
						}
						catch (Exception e)
						{
							// A failure while reading error details is only logged, and BuildError
							// is still raised.
							SumoLogger.LogException(e);
						}
						this.BuildError.Invoke(this, new BuildErrorArgs(LanguageSupport.Instance().Translate("@ERROR_MODELBUILDER_SLCOMPILERFAILED", this._slcompiler.LastError), BuildState.Compilation));
					}
				}
			}
			catch (GUIFriendlyException ex)
			{
				SumoLogger.LogException(ex);
				SumoLogger.LogError(LogCategory.EXCEPTION, ex.DataToString());

				TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding, LanguageSupport.Instance().Translate(ex.LangEntry, ex.GetLangParams()), "", BasicErrorTypes.Error));
				this.BuildError.Invoke(this, new BuildErrorArgs(LanguageSupport.Instance().Translate(ex.LangEntry, ex.GetLangParams()), curState));
			}
			catch (Exception ex)
			{
				// Exceptions raised while aborting are reported as an abort, not as an error.
				if (this._aborting)
				{
					this.BuildAborted.Invoke(this, EventArgs.Empty);
				}
				else
				{
					SumoLogger.LogException(ex);
					TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding, LanguageSupport.Instance().Translate("@ERROR_MODELBUILDER_EXCEPTION", ex.Message + ex.StackTrace), "", BasicErrorTypes.Error));
					this.BuildError.Invoke(this, new BuildErrorArgs("Inner Exception: " + ex.Message + "\n" + ex.StackTrace, curState));
				}
			}
		}

		/// <summary>
		/// Plant representation
		/// </summary>
		private WorkingTable _table;

		/// <summary>
		/// Building thread
		/// </summary>
		private Thread _buildThread = null;

		/// <summary>
		/// The Translator Handle.
		/// </summary>
		private TranslatorWrapper _translator;

		/// <summary>
		/// SLCompiler
		/// </summary>
		private SLCompilerAbstractWrapper _slcompiler;

		/// <summary>
		/// Indicates whether the translation has been aborted.
		/// </summary>
		private bool _aborting;

		/// <summary>
		/// ProtoEngine instance
		/// </summary>
		private ProtoEngine _engine;
	}
}
