using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Sumo.Engine;
using Sumo.GUI.Main;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Plugins;
using Sumo.Plugins.VariableFilter;
using Sumo.Plugins.XmlDebugger;
using Sumo.Support.DataManipulation;
using Sumo.Support.Initialization;
using Sumo.Support.Undomanager;
using SumoXMLDebugger;
using Xunit;

namespace Program.Tests.Plugins
{
    /// <summary>
    /// The plug-ins that work without a loaded project in the main window: each joined as the program
    /// joins it (GUILoaded with the main form, Init with the project), then its own entry point.
    /// </summary>
    [Collection("Plugins")]
    public class ToolPluginTests : IDisposable
    {
        /// <summary>
        /// The plug-in forms keep their controls and handlers private; these flags reach them.
        /// </summary>
        private static readonly BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        public void Dispose()
        {
            ClosedWindows.DropHandlers();
            UndoManager.Instance.Core = null;
            GlobalSumo.CommandLineArguments.IniOverride = null;
        }

        /// <summary>
        /// Throws if the field is absent, since GetField then returns null.
        /// </summary>
        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, Private).GetValue(owner);
        }

        [Fact]
        public void PUConverter_maps_old_symbols_from_compatibility_xlsx()
        {
            string dir = PluginHost.NewDir("puconv");
            var settings = PluginHost.Start(dir, "WorkingDirectory=" + dir,
                "PCConverter_CompatbilityFile=" + Path.Combine(PluginHost.Data, "compatibility.xlsx"));
            var mainform = new MainForm(settings, null, new ProtoEngine(settings, new SumoCore()));
            try
            {
                // Only GUILoaded is needed here; the plug-in loads the compatibility file from the
                // INI key above.
                PluginList.PUConverter.GUILoaded(mainform);

                var parameters = new Dictionary<string, Parameter> { ["KNH"] = new Parameter { Symbol = "KNH", Value = "1" } };
                var errors = new BasicProjectErrorManager();
                // Multiply: the value in the old symbol lands on the new one, times the factor
                Assert.True(PluginList.PUConverter.SetParameter(parameters, "KNH_old", "0.5", errors, "Tank1", "from 2019", null));
                // Parsed invariantly so the check holds under any culture.
                Assert.Equal(500, double.Parse(parameters["KNH"].Value, System.Globalization.CultureInfo.InvariantCulture));
                Assert.Equal("from 2019", parameters["KNH"].Comment);
                // GetSymbol returns the same entry object the plug-in loaded, the first in its
                // list.
                Assert.Same(Field<System.Collections.IList>(PluginList.PUConverter, "_symbols")[0], PluginList.PUConverter.GetSymbol("KNH_old", parameters));
                // NotifyUser: nothing to set, the user is warned
                Assert.True(PluginList.PUConverter.SetParameter(parameters, "YH_old", "0.6", errors, "Tank1", null, null));
                Assert.Single(errors.ErrorsList);
                Assert.Equal(BasicErrorTypes.Warning, errors.ErrorsList[0].ErrorType);
                Assert.Equal("@PUCONV_YH_REMOVED", errors.ErrorsList[0].ErrorMessage);
                // A symbol not in the file is not handled and has no symbol entry.
                Assert.False(PluginList.PUConverter.SetParameter(parameters, "unknown", "1", errors, "Tank1", null, null));
                Assert.Null(PluginList.PUConverter.GetSymbol("unknown", parameters));
            }
            finally
            {
                mainform.Dispose();
            }
        }

        [Fact]
        public void XmlDebugger_shows_namespaces_blocks_and_equations_of_the_translated_model()
        {
            string dir = PluginHost.NewDir("xmldebug");
            var settings = PluginHost.Start(dir, "WorkingDirectory=" + dir);
            var engine = new ProtoEngine(settings, new SumoCore());
            var mainform = new MainForm(settings, null, engine);
            var project = new BasicProject(new BasicEnvironment { Engine = engine }) { ProjectDataPath = dir };
            // The debugger's "load current" reads the model from ModelXmlPath.
            File.Copy(Path.Combine(PluginHost.Data, "opcmodel.xml"), project.ModelXmlPath);
            var plugin = PluginHost.Plugin<XmlDebuggerMain>();
            try
            {
                plugin.GUILoaded(mainform);
                plugin.Init(project);
                Assert.Contains(mainform.mi_advanced.DropDownItems.Cast<ToolStripItem>(), i => i.Text == "XML Debugger");
                // what the menu entry does but Show: a window shown here stays with this thread and stalls later tests' windows
                var form = Field<XmlDebuggerForm>(plugin, "_form");
                form.Init(project);
                Field<ToolStripMenuItem>(form, "mi_loadcurrent").PerformClick();

                var ns = Field<TreeView>(form, "tv_ns").Nodes;
                Assert.Equal("Sumo", ns[0].Text);
                Assert.Equal("Plant", ns[0].Nodes[0].Text);
                var blocks = Field<TreeView>(form, "tv_blocks").Nodes;
                Assert.Equal("LoadBlock", blocks[0].Text);
                var section = (SumoSection)blocks[0].Nodes[0].Tag;
                Assert.Equal("setvalues", section.Name);
                // The setvalues section of the test model holds three equations.
                Assert.Equal(3, section.Equations.Count);
            }
            finally
            {
                plugin.Dispose();
                mainform.Dispose();
            }
        }

        [Fact]
        public void VariableFilter_builds_symbol_filters_that_select_core_variables()
        {
            string dir = PluginHost.NewDir("varfilter");
            var settings = PluginHost.Start(dir, "WorkingDirectory=" + dir);
            // Raised before LoadCore so the built model DLL is accepted.
            INIManager.Instance["ModelDll_MaxSize"] = "600000000";
            var core = new SumoCore();
            Assert.True(core.LoadCore("sumocore.dll"), core.LastError);
            var engine = new ProtoEngine(settings, core);
            var mainform = new MainForm(settings, null, engine);
            var plugin = PluginHost.Plugin<VariableFilterMain>();
            try
            {
                Assert.Equal(InitModelReturnVal.OK, core.InitModel(PluginHost.BuildModel(Path.Combine(PluginHost.Data, "opcmodel.xml"), dir), true));
                plugin.GUILoaded(mainform);
                plugin.Init(new BasicProject(new BasicEnvironment { Engine = engine }));
                Assert.Contains(mainform.mi_debug.DropDownItems.Cast<ToolStripItem>(), i => i.Text == "Open Variable Filter");
                // what showing the form runs first (its Load handler), without a window: see the XML debugger test
                var form = Field<VariableFilterForm>(plugin, "vff");
                // The Load handler takes the core from the engine; Core is checked right after.
                typeof(VariableFilterForm).GetMethod("VariableFilterForm_Load", Private).Invoke(form, new object[] { form, EventArgs.Empty });
                Assert.Same(core, form.Core);
                Field<ComboBox>(form, "cb_operator").SelectedItem = "Starts with";
                Field<TextBox>(form, "tb_value").Text = "Sumo__Plant__";
                typeof(VariableFilterForm).GetMethod("bt_add_Click", Private).Invoke(form, new object[] { form, EventArgs.Empty });
                Field<ComboBox>(form, "cb_operator").SelectedItem = "Ends with";
                Field<TextBox>(form, "tb_value").Text = "sp";
                // Index 1 turns the next filter into a removal, shown as "Remove where".
                Field<ComboBox>(form, "cb_include").SelectedIndex = 1;
                typeof(VariableFilterForm).GetMethod("bt_add_Click", Private).Invoke(form, new object[] { form, EventArgs.Empty });

                var filters = Field<ListBox>(form, "lb_filters").Items.Cast<IFilter>().ToList();
                Assert.Equal(new[] { "Require that Symbol starts with 'Sumo__Plant__'", "Remove where Symbol ends with 'sp'" }, filters.Select(f => f.ToString()));
                // Filters run in list order, each on the output of the one before: keep the
                // Sumo__Plant__ variables, then drop those ending in sp, leaving mode and q.
                var left = filters.Aggregate(core.Variables, (vars, f) => f.Execute(vars));
                Assert.Equal(new[] { "Sumo__Plant__mode", "Sumo__Plant__q" }, left.Keys.OrderBy(k => k));
            }
            finally
            {
                plugin.Dispose();
                mainform.Dispose();
                // Stop and destroy the core before freeing its library.
                core.Stop();
                core.CSumo_Destroy();
                core.FreeCore();
            }
        }
    }
}
