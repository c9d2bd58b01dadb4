using System;
using System.Drawing;
using System.IO;
using System.Xml;
using Sumo.Engine;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Translation;
using Xunit;

namespace Program.Tests.Charts
{
    /// <summary>
    /// A project the way the main window sets one up (environment, engine on a core that is not
    /// loaded, working table), without the main window.
    /// </summary>
    internal sealed class ChartProject : IDisposable
    {
        public ProtoEngine Engine { get; }
        public BasicProject Project { get; }
        public WorkingTable Plant => Project.Plant;
        public string DataPath { get; }

        public ChartProject()
        {
            // The main window sets the DPI handler up before any panel or chart exists.
            if (SumoSettings.GUISettings.DPIHandler == null)
                SumoSettings.GUISettings.DPIHandler = new DPIHandler(new System.Windows.Forms.Form());
            new Sumo.Support.Initialization.MixedSettingsMgr().IniDefaults();
            // As the main window does without language files: an empty English dictionary.
            if (!LanguageSupport.Instance().Dict.ContainsKey("English"))
            {
                LanguageSupport.Instance().Dict["English"] = new System.Collections.Generic.Dictionary<string, string>();
                LanguageSupport.Instance().ChangeLanguage("English");
            }
            DataPath = Path.Combine(Path.GetTempPath(), "g004a_charts_" + Guid.NewGuid().ToString("N"));
            Engine = new ProtoEngine(null, new SumoCore());
            var env = new BasicEnvironment();
            env.Engine = Engine;
            env.WorkingTable = new WorkingTable(Engine);
            env.UnitExpander = new UnitExpander();
            Project = new BasicProject(env);
            Project.Create("charts", DataPath, new BasicProjectErrorManager());
        }

        /// <summary>
        /// Loads Data/Charts/plant.model into the stand-in core, as the engine does when a model
        /// is built, so the core has its variable table.
        /// </summary>
        public void LoadModel()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            Assert.True(Engine.Core.LoadCore("sumocore.dll"), Engine.Core.LastError);
            Assert.Equal(InitModelReturnVal.OK, Engine.Core.InitModel(Path.Combine(dir, "Data", "Charts", "plant.model"), true));
            Engine.IsModelLoaded = true;
        }

        public VariableItem Variable(string fullname)
        {
            return VariableItem.Create(Engine, Plant, fullname);
        }

        /// <summary>The tab's project XML as a document.</summary>
        public static XmlNode ToXml(Action<Sumo.Support.DataManipulation.IStringBuilder> write)
        {
            var sb = new StringBuilderWrap();
            write(sb);
            var doc = new XmlDocument();
            doc.LoadXml(sb.ToString());
            return doc.DocumentElement;
        }

        /// <summary>Paints onto a white 640x400 bitmap and counts the pixels that are not white.</summary>
        public static int Paint(Action<Graphics> paint)
        {
            using (var bmp = new Bitmap(640, 400))
            {
                using (var g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                    paint(g);
                }
                return Inked(bmp);
            }
        }

        /// <summary>Number of pixels that differ from the top-left pixel.</summary>
        public static int Inked(Bitmap bmp)
        {
            Color bg = bmp.GetPixel(0, 0);
            int n = 0;
            for (int x = 0; x < bmp.Width; x++)
                for (int y = 0; y < bmp.Height; y++)
                    if (bmp.GetPixel(x, y) != bg) n++;
            return n;
        }

        public void Dispose()
        {
            // Ends the core's session thread, as closing the program does.
            if (Engine.Core.CoreLoaded)
            {
                Engine.Core.Stop();
                Engine.Core.CSumo_Destroy();
                Engine.Core.FreeCore();
            }
            Sumo.Support.Undomanager.UndoManager.Instance.Core = null;
            try { Directory.Delete(DataPath, true); } catch (Exception) { }
        }
    }
}
