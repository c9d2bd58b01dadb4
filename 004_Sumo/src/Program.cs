/*
 * Starts the desktop application: it installs crash handlers, points the working directory at the
 * executable's folder, reads arguments and settings, loads plugins, and builds the translator,
 * compiler wrapper, native core, engine and background model builder that the main form receives.
 * Plugins must register their INI defaults before GlobalSumo.ReloadINI runs. A failure before the
 * main form exists shows a message and returns from Main. Later crashes go through
 * ShowExceptionDetails, which hands the exception to an initialized main form so it can save.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using Sumo.Engine;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Plugins;
using Sumo.Plugins.Interfaces;
using Sumo.Support.DataManipulation;
using Sumo.Support.Initialization;
using Sumo.Support.Logging;
using Sumo.Translation;

namespace Sumo
{
	static class Program
	{
        private static GUI.Main.MainForm _mainform = null;

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
        [STAThread]
		static void Main(String[] args)
		{
            // Both handlers are attached before any other startup work, so exceptions thrown
            // during configuration or plugin loading are also logged and shown.
            Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
			
            Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			// CodeBase is a URI; LocalPath turns it into a file path, so relative paths used later
			// resolve against the executable's folder rather than the folder it was launched from.
			Uri curDir = new Uri(Assembly.GetExecutingAssembly().CodeBase);
			Environment.CurrentDirectory = Path.GetDirectoryName(curDir.LocalPath);

			try
			{
				GlobalSumo.CommandLineArguments.ParseArguments(args);
				GlobalSumo.SetGlobalSettings();
			}
			catch (Exception ex)
			{
				// Only the exception message is shown, and startup stops before plugins or the
				// core are loaded.
				SumoMessageBox.Show(ex.Message, "Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}


			//load & run plugins
			PluginList.LoadPlugins();
			//give the plugins a chance to load their INI keys so we can save them later
			foreach (ISumoPlugin plugin in PluginList.Plugins)
			{
				// Each plugin adds its keys to the shared INIManager now, so the reload below and
				// any later save include them.
				plugin.SetDefaultINI(INIManager.Instance);
			}
			//load the CFGs for all applications
			GlobalSumo.ReloadINI();

            //do some housekeeping
            TmpCleaner.Execute();


			TranslatorWrapper trans = new TranslatorWrapper();
			SLCompilerAbstractWrapper slc = new SLCompilerExeWrapper();
			slc.Init();
			

			SumoCore core = new SumoCore(); // Sumo's Core
			// The engine is built on this core, so a failed load ends startup instead of
			// continuing without one.
			if (!core.LoadCore("sumocore.dll")) //init the core
			{
				SumoMessageBox.Show("Could not load sumocore.dll", "Initialization Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			ProtoEngine engine = new ProtoEngine(GlobalSumo.Settings.ProgramSettings, core);
			BackgroundModelBuilder modelBuilder = new BackgroundModelBuilder(GlobalSumo.Settings.ProgramSettings, trans, slc, engine);

            try
            {
			    // If the constructor throws, _mainform stays null, so ShowExceptionDetails takes
			    // its generic startup-error branch.
			    _mainform = new GUI.Main.MainForm(GlobalSumo.Settings.ProgramSettings, modelBuilder, engine);
            }
            catch (Exception e)
            {
                ShowExceptionDetails(e);
                SumoLogger.Close();
                return;
            }
			// The form may already be disposed after construction, and Application.Run would fail
			// on a disposed form.
			if (!_mainform.IsDisposed)
			{
				_mainform.Visible = false;
				Application.Run(_mainform);
			}

			SumoLogger.Close();
		}

		/// <summary>
		/// Gets called when an unhandled exception occurs
		/// </summary>
		private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
            ShowExceptionDetails(e.Exception);
            SumoLogger.Close();
		}

		/// <summary>
		/// Gets called when an unhandled exception occurs
		/// </summary>
		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// ExceptionObject is not always an Exception; in that case "as" yields null.
			ShowExceptionDetails(e.ExceptionObject as Exception);
			SumoLogger.Close();
		}

		/// <summary>
		/// Generic exception handler.
		/// </summary>
		/// <param name="ex">The exception to handle.</param>
		private static void ShowExceptionDetails(Exception ex)
		{
			SumoLogger.LogException(ex);
			// This message check runs before the main-form check, so this startup message is
			// chosen even after the form has initialized.
			if (ex.Message.Contains("b77a5c561934e089"))
			{
				SumoLogger.LogFatal(LogCategory.SETUP, "Microsoft .NET Framework 4.7.2 is missing or Windows Security Settings prevented Sumo from running!");
				SumoMessageBox.Show("Sumo failed to start either because it couldn't find Microsoft .NET Framework 4.7.2 or Windows Security Settings prevented Sumo from running. Please contact the IT Department of your company,");
			}
			else if (_mainform != null && _mainform.Initialized)
			{
                // Out of memory only changes the log text; both cases end in ForceSaveAndCrash.
                if (ex is OutOfMemoryException)
                {
                    SumoLogger.LogFatal(LogCategory.EXCEPTION, "Out of memory crash");
                }
                else
                {
                    SumoLogger.LogFatal(LogCategory.EXCEPTION, "Unknown GUI crash");
                }
                _mainform.ForceSaveAndCrash(ex);
			}
			else
			{
				SumoMessageBox.Show("Sumo encountered an unknown error upon starting. Please contact support@vendor.example");
			}
		}
	}
}
