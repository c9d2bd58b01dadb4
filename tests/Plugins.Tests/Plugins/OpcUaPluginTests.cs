using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Opc.Ua;
using Sumo.Engine;
using Sumo.GUI.Main;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Plugins.OpcUa;
using Sumo.Support.Initialization;
using Sumo.Support.Undomanager;
using SumoOpc;
using Xunit;

namespace Program.Tests.Plugins
{
    /// <summary>
    /// The OPC UA plug-in as the program joins it: the URL from the INI, Sumo.Config.xml in the working
    /// folder, the mapping CSV in the project folder, and the exchange on each engine callback of a run
    /// of the stand-in core, against the stand-in server on loopback.
    /// </summary>
    [Collection("Plugins")]
    public class OpcUaPluginTests : IDisposable
    {
        /// <summary>
        /// Resets static state shared through the "Plugins" collection so the next test starts
        /// clean.
        /// </summary>
        public void Dispose()
        {
            ClosedWindows.DropHandlers();
            UndoManager.Instance.Core = null;
            GlobalSumo.CommandLineArguments.IniOverride = null;
        }

        [Fact]
        public void Plugin_exchanges_mapped_values_with_the_server_each_engine_callback()
        {
            // The SumoControl and SumoMapping tags are created because CheckMandatoryTags must
            // find them; the Plant tags are the mapped ones.
            var server = new StandInServer("opc.tcp://localhost:52311/SumoPluginTest");
            server.AddFolder("SumoControl");
            server.AddVariable("SumoControl.FastModeMultiplier", 3600.0, "SumoControl");
            server.AddVariable("SumoControl.MasterSumo", false, "SumoControl");
            server.AddVariable("SumoControl.SumoContinue", false, "SumoControl");
            server.AddFolder("SumoMapping");
            // Clock tags are ushort; the plug-in writes the run's time into them, read back below
            // as Hour.
            foreach (var t in new[] { ("Second", 0), ("Minute", 0), ("Hour", 0), ("Day", 1), ("Month", 1), ("Year", 2026) })
                server.AddVariable("SumoMapping." + t.Item1, (ushort)t.Item2, "SumoMapping");
            server.AddVariable("Plant.Flow", 0f);
            server.AddVariable("Plant.Setpoint", 3.5);
            server.AddVariable("Plant.Mode", 2);
            server.Start();

            string work = PluginHost.NewDir("opcwork");
            string project = PluginHost.NewDir("opcproject");
            File.Copy(Path.Combine(PluginHost.Out, "Data", "Opc", "Sumo.Config.xml"), Path.Combine(work, "Sumo.Config.xml"));
            File.Copy(Path.Combine(PluginHost.Data, "opcmapping.csv"), Path.Combine(project, "mapping.csv"));
            var settings = PluginHost.Start(work, "WorkingDirectory=" + work, "OPC_UA_Url=" + server.EndpointUrl);
            var plugin = PluginHost.Plugin<OpcUaPlugin>();

            // Raised before LoadCore so the model DLL built for this test is accepted.
            INIManager.Instance["ModelDll_MaxSize"] = "600000000";
            var core = new SumoCore();
            Assert.True(core.LoadCore("sumocore.dll"), core.LastError);
            var engine = new ProtoEngine(settings, core);
            var mainform = new MainForm(settings, null, engine);
            Assert.NotEqual(IntPtr.Zero, mainform.Handle); // the plug-in reaches the form through Invoke
            var env = new BasicEnvironment { Engine = engine };
            var proj = new BasicProject(env) { ProjectDataPath = project };
            try
            {
                plugin.GUILoaded(mainform);
                plugin.Init(proj);
                Assert.Equal(InitModelReturnVal.OK, core.InitModel(PluginHost.BuildModel(Path.Combine(PluginHost.Data, "opcmodel.xml"), project), true));

                // Each of these calls returns null on success and an error text otherwise.
                Assert.Null(plugin.Connect(INIManager.Instance.Value(OpcUaPlugin.ServerIniKey), DateTime.MinValue));
                Assert.Null(plugin.CheckMandatoryTags());
                // Resolved against ProjectDataPath, where mapping.csv was copied.
                plugin.OldFileName = "mapping.csv";
                Assert.Null(plugin.LoadMappings());
                Assert.Equal(2, plugin.OutputMappings.Count);
                Assert.Equal(2, plugin.InputMappings.Count);

                var changed = new ConcurrentQueue<string>();
                // Counts only notifications raised on the form's thread, so the check below proves
                // the change was marshalled there.
                plugin.PropertyChanged += (s, e) => { if (!mainform.InvokeRequired) changed.Enqueue(e.PropertyName); };
                var messages = new ConcurrentQueue<string>();
                // A core message can hold several codes joined by '#'.
                core.CoreMessages.RegisterPermanent((s, e) => { foreach (var m in e.Message.Split('#')) messages.Enqueue(m); });
                // StopTime is twice DataComm, in the same unit, so the run spans two exchange
                // intervals.
                core.CSumo_Command_Send("set Sumo__StopTime 7200000; set Sumo__DataComm 3600000; start");
                // Pumps the message loop, which the plug-in's Invoke on the form needs, until the
                // run message has come and the input has reached the model.
                PluginHost.Pump(() => messages.Any(m => m.StartsWith("530004")) && core.CSumo_Var_Get("Sumo__Plant__sp") == "3.5");
                Assert.Contains(messages, m => m.StartsWith("530004"));

                // inputs reached the model, the output went to its tag scaled, and the plug-in drove the clock
                Assert.Equal("3.5", core.CSumo_Var_Get("Sumo__Plant__sp"));
                Assert.Equal("2", core.CSumo_Var_Get("Sumo__Plant__mode"));
                // A separate client reads back what the plug-in wrote to the server.
                var (err, client) = OpcUaWrapper.Connect(Path.Combine(work, "Sumo.Config.xml"), server.EndpointUrl);
                Assert.Null(err);
                var read = new OpcInfo { Identifiers = new[] { "Plant.Flow", "SumoControl.MasterSumo", "SumoMapping.Hour" }, Values = new object[3], StatusCodes = new uint[3] };
                Assert.Null(OpcUaWrapper.Read(client, read));
                Assert.Equal(new object[] { 750f, true, (ushort)3 }, read.Values);
                OpcUaWrapper.Close(client);
                // a tag the server lacks marks its own mapping only, and the form hears of it on its thread
                Assert.Null(plugin.OutputMappings[0].Error);
                Assert.Contains("Plant.Missing", plugin.OutputMappings[1].Error);
                Assert.True(plugin.HasMappingError);
                Assert.Equal(new[] { "HasMappingError" }, changed);
            }
            finally
            {
                // Disconnect the plug-in before stopping and freeing the core, and stop the server
                // only after its clients.
                plugin.Disconnect();
                core.Stop();
                core.CSumo_Destroy();
                core.FreeCore();
                server.Stop();
                mainform.Dispose();
            }
        }
    }
}
