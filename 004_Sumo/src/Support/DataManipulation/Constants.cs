/*
 * Shared string keys, compiled regular expressions, numeric limits and a few mutable GUI
 * measurements, grouped in nested static classes. Most members are constants or static readonly
 * values; the mutable ones are Versioning.PlantwideTemplateMD5, the DPI fields,
 * Popup.SpaceForNumbers, three TableChart values and the SVExtension cache. DPI and Popup measure
 * text in their static constructors on first use, and DPI.DPICheck later re-measures with a
 * Graphics and replaces the bold fonts, so callers should read these fields again each time
 * instead of keeping copies.
 */
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Sumo.Support.DataManipulation
{
    //---------------------------------------------------------------
    static class Constants
    {
        //---------------------------------------------------------------
        public static class Versioning
        {
            public const string VersionNumber = "21.0.2";
            public const string MainVersion = "21";
            public const string AppType = "Sumo";
            /// <summary>
            /// Concatenated constants stay compile-time constants; both resolve to "Sumo21".
            /// </summary>
            public const string RegistryVersion = AppType + MainVersion;
            public const string AppDataVersion = AppType + MainVersion;
            public const string ProjectVersion = "1";
            public const string PlantVersion = "4.3";
            /// <summary>
            /// Neither const nor readonly, so it can be assigned at run time.
            /// </summary>
            public static string PlantwideTemplateMD5 = "";
        }
        public static class Core
        {
            public const string NamespaceDelimiter = "__";
            /// <summary>
            /// Resolves to "Sumo__Plant__": the app type, then "Plant", each followed by the
            /// double-underscore delimiter.
            /// </summary>
            public const string PlantNamespace = Versioning.AppType + Core.NamespaceDelimiter + "Plant" + Core.NamespaceDelimiter;
            /// <summary>
            /// Not anchored, so it can match inside longer text; the six groups capture digit runs
            /// in order, three separated by hyphens and three by colons after the "T".
            /// </summary>
            public static readonly Regex CoreDateTime = new Regex("([0-9]+)-([0-9]+)-([0-9]+)T([0-9]+):([0-9]+):([0-9]+)", RegexOptions.Compiled);
        }
        public static class DPI
        {
            /// <summary>
            /// The starting value 10 lasts only until the static constructor replaces it with a
            /// measured text height.
            /// </summary>
            public static float DefaultFontHeight = 10.0f;
            /// <summary>
            /// Nothing in this class changes the scale; SumoSettings.GUISettings.ScaleToDPI
            /// multiplies pen widths by it.
            /// </summary>
            public static float DPIScale = 1.0f;
            public static Font BoldFont = null;
            public static Font BoldMenuFont = null;

            /// <summary>
            /// The static constructor runs before the first access to any DPI member, so both bold
            /// fonts exist before a caller can read them.
            /// </summary>
            static DPI()
            {
                DefaultFontHeight = TextRenderer.MeasureText("10000.0", SystemFonts.DefaultFont).Height;
                BoldFont = new Font(SystemFonts.DefaultFont, FontStyle.Bold);
                BoldMenuFont = new Font(SystemFonts.MenuFont, FontStyle.Bold);
            }
            /// <summary>
            /// Re-measures with the given Graphics instead of TextRenderer, using the same sample
            /// text as Popup's constructor, so both writers of SpaceForNumbers measure the same
            /// string.
            /// </summary>
            public static void DPICheck(Graphics gr)
            {
                SizeF bounds = gr.MeasureString("1.2345E-10", SystemFonts.DefaultFont);
                // Touching Popup here first runs Popup's static constructor if it has not run yet,
                // so this measurement overwrites the TextRenderer one rather than being
                // overwritten by it.
                Popup.SpaceForNumbers = (int)bounds.Width;
                DefaultFontHeight = bounds.Height;
                // The old fonts are disposed before being replaced, so any reference kept from an
                // earlier read becomes unusable; read BoldFont and BoldMenuFont again after each
                // call.
                BoldFont.Dispose();
                BoldFont = new Font(SystemFonts.DefaultFont, FontStyle.Bold);
                BoldMenuFont.Dispose();
                BoldMenuFont = new Font(SystemFonts.MenuFont, FontStyle.Bold);
            }
        }
        //-----
        public static class ParameterTables
        {
            public const string Symbol = "symbol";
            public const string Value = "value";
            public const string Handling = "handling";
            public const string Name = "name";
            public const string StateVariable = "statevariable";
            public const string Data = "data";
            /// <summary>
            /// Greedy: for "a[1][2]" it captures "1][2", everything between the first "[" and the
            /// last "]".
            /// </summary>
            public static readonly Regex ArrayRegex = new Regex("\\[(.*)\\]", RegexOptions.Compiled);
            /// <summary>
            /// Anchored at the end and excluding "]": for "a[1][2]" it captures only "2"; "a[]"
            /// does not match because the content needs at least one character.
            /// </summary>
            public static readonly Regex ArrayElementRegex = new Regex("\\[([^\\]]+)\\]$", RegexOptions.Compiled);
            /// <summary>
            /// Whole-string match for any key that starts with "value" or "default", such as
            /// "value2" or "defaultX"; "myvalue" fails.
            /// </summary>
            public static readonly Regex ParamValue = new Regex("^((value.*)|(default.*))$", RegexOptions.Compiled);
            /// <summary>
            /// Anchored on both ends, so this matches exactly "symbol" and nothing longer.
            /// </summary>
            public static readonly Regex SymbolKey = new Regex("^symbol$", RegexOptions.Compiled);
            /// <summary>
            /// Keyword, whitespace, then a rest with no "(": "default abc" gives groups "default"
            /// and "abc"; a header with a parenthesized interval fails here.
            /// </summary>
            public static readonly Regex ArrayHeaderElementRegex = new Regex("^(default|expression)\\s+([^(]+)$", RegexOptions.Compiled);
            /// <summary>
            /// The interval start must be digits: "expression x (1 to 5)" gives "expression", "1"
            /// and "5". Group 3 is greedy up to ")", so "(1 to 5 )" yields "5 " including the
            /// space.
            /// </summary>
            public static readonly Regex ArrayHeaderIntervalRegex = new Regex("^(default|expression)\\s+[^\\s]+\\s*\\(([0-9]+)\\s+to\\s+([^)]+)\\s*\\)$", RegexOptions.Compiled);
            /// <summary>
            /// The start is text without "-" or ")", then "-" and digits: "default x (n-2 to n)"
            /// gives "n-2" and "n", while a digit-only start such as "(1 to 5)" fails here.
            /// </summary>
            public static readonly Regex ArrayHeaderTailIntervalRegex = new Regex("^(default|expression)\\s+[^\\s]+\\s*\\(([^\\-\\)]+\\-[0-9]+)\\s+to\\s+([^)]+)\\s*\\)$", RegexOptions.Compiled);
        }
        public static class ProcUnit
        {
            //Main
            public const string Name = "name";
            public const string CompName = "class";
            public const string Left = "left";
            public const string Top = "top";
            public const string Rotates = "rotates";
            public const string HMirror = "horizontalmirror";
            public const string VMirror = "verticalmirror";
            public const string ShowName = "showname";

            public const string ModelParameter = "modelparameter";
            public const string CustomModelParameter = "custommodelparameter";
            public const string Attribute = "attribute";
            public const string InputDataTable = "inputdata";

            //data
            public const string Label = "label";
            public const string LabelVisible = "labelvisible";
            public const string CenterX = "centerx";
            public const string CenterY = "centery";

            /// <summary>
            /// The whole string must be one or more ASCII letters, digits or underscores: "unit_1"
            /// passes, while "unit 1", "unit-1" and the empty string fail.
            /// </summary>
            public static readonly Regex ValidCharsInPlantV4Name = new Regex("^[a-zA-Z0-9_]+$", RegexOptions.Compiled);
        }
        public static class Loading
        {
            /// <summary>
            /// Progress positions on a scale that ends at LoadingFinished 100; the Start/Length
            /// pairs reserve bands, data extraction from 2 to 42 (2 + 40), just below SetDataPath
            /// 43.
            /// </summary>
            public const int CreateProjectDirectory = 1;
            public const int ExtractDataStart = 2;
            public const int ExtractDataLength = 40;
            public const int SetDataPath = 43;
            public const int InitializeProject = 44;
            public const int LoadingPlant = 45;
            public const int LoadingLayout = 46;
            public const int LoadingModelOptions = 47;
            public const int LoadingCharts = 48;
            public const int SetTabs = 49;
            public const int SetCharts = 50;
            public const int LoadModelDLLStart = 51;
            /// <summary>
            /// 51 + 46 ends the band at 97, one below PopulateErrorBoard 98; a length of 47 or more
            /// would reach 98.
            /// </summary>
            public const int LoadModelDLLLength = 46;
            public const int PopulateErrorBoard = 98;
            public const int ApplyProjectSettings = 99;

            public const int LoadingFinished = 100;

            /// <summary>
            /// Matches a final dot followed only by digits and underscores: "plant.12_3" yields
            /// ".12_3", "a.1.2" yields ".2", and "plant.12a" has no match.
            /// </summary>
            public static readonly Regex AutosaveSuffix = new Regex("\\.[0-9_]+$", RegexOptions.Compiled);
            public static readonly Color TextColor = Color.FromArgb(0x24, 0x38, 0x96);
        }
        public static class Popup
        {
            /// <summary>
            /// Starts at 50, but the static constructor replaces it on first use and DPI.DPICheck
            /// writes it again from a Graphics measurement.
            /// </summary>
            public static float SpaceForNumbers = 50;
            public const float CloseButtonSize = 16;
            public const float Margin = 5;
            public const float ShadowDist = 4;
            public const float ShadowClose = 4;

            static Popup()
            {
                // TextRenderer and Graphics.MeasureString measure text differently, so the value
                // can change after DPICheck even on the same screen.
                SpaceForNumbers = TextRenderer.MeasureText("1.2345E-10", SystemFonts.DefaultFont).Width;
            }
        }
        public static class TableChart
        {
            public const int ColumnLineSelectRadius = 5;
            public const int MinColumnWidth = 20;
            public static int MoveSpeed = 20;
            public static int MoveMargin = 20;
            public static double NegligibleLimit = 1e-30;
        }
        public static class SVExtension
        {
            //--------------------------------------------------------------------
            public static Regex RegexFor(string str)
            {
                if (!_matches.ContainsKey(str)) {
                    _matches[str] = new Regex(Regex.Escape(str) + "([\\[\\s\\._,].*|$)");
                }
                return _matches[str];
            }
            /// <summary>
            /// Entries are added and never removed, so the cache grows by one for each distinct
            /// string passed in.
            /// </summary>
            private static System.Collections.Generic.Dictionary<string, Regex> _matches = new System.Collections.Generic.Dictionary<string, Regex>();
        }
        public static class UnitConversion
        {
            public const string SystemDefault = "!!SystemDefault!!";

            public const string Unknown = "?";
            /// <summary>
            /// Only the exact "?" marker becomes an empty string; every other value, null included,
            /// is returned unchanged.
            /// </summary>
            public static string RemoveUnknown(string unit)
            {
                if (unit == Unknown)
                    return "";
                return unit;
            }
            //--
            public const string MVUnit = "MVunit";
            public const string CVUnit = "CVunit";
            /// <summary>
            /// 86,400,000 and 3,600,000 fit in int, but int arithmetic with DAY_TO_MS overflows
            /// past 24 days: 25 × 86,400,000 exceeds 2,147,483,647 unless widened to long first.
            /// </summary>
            public static readonly int DAY_TO_MS = 24 * 60 * 60 * 1000;
            public static readonly int HOURS_TO_MS = 60 * 60 * 1000;

            /// <summary>
            /// Group 1 is lazy, so group 2 takes the longest trailing optional minus and digits:
            /// "m3" gives "m" and "3", "s-1" gives "s" and "-1", "kg" gives "kg" and "", and "m-"
            /// gives "m" and "-". Group 1 needs one character, so "3" gives "3" and "".
            /// </summary>
            public static readonly Regex UnitExpRegex = new Regex("^(.+?)(-?[0-9]*)$", RegexOptions.Compiled);
        }
        public static class SMT
        {
            public const string DefaultHandlingGUI = "default";
            /// <summary>
            /// Differs from Core.NamespaceDelimiter, which is "__".
            /// </summary>
            public const string NamespaceDelimiter = "..";
            //-----------------------------------------------------------
            public static readonly Regex LanguageReplacer = new Regex("MODEL\\.[^\\.]*\\.Name(\\[\\])?", RegexOptions.Compiled);
            //--------------------------------------------------------------------
        }
        public static class UndoManager
        {
            /// <summary>
            /// Each is a separate new object with no data, so these tokens can only be told apart
            /// by reference.
            /// </summary>
            public static readonly object ModelModifyingCommand = new object();
            public static readonly object PlantModifyingCommand = new object();
            public static readonly object ProjectModifyingCommand = new object();
            public static readonly object ControlModifyingCommand = new object();
            public static readonly object LayoutModifyCommand = new object();
        }
        public static class ImageConditions
        {
            /// <summary>
            /// Both match the word anywhere in the text and are case-sensitive, so "NotSimulating"
            /// also matches.
            /// </summary>
            public static readonly Regex Simulating = new Regex("Simulating", RegexOptions.Compiled);
            public static readonly Regex Modelling = new Regex("Modelling", RegexOptions.Compiled);
            /// <summary>
            /// Captures the text inside the parentheses up to the first ")": "Running(fast)" gives
            /// "fast". Unlike the two checks below, no space is allowed before "(".
            /// </summary>
            public static readonly Regex RunningInMode = new Regex("Running\\(([^\\)]+)\\)", RegexOptions.Compiled);
            public static readonly Regex ParameterCheck = new Regex("Parameter\\s*\\(([^\\)]+)\\)", RegexOptions.Compiled);
            public static readonly Regex VariableCheck = new Regex("Variable\\s*\\(([^\\)]+)\\)", RegexOptions.Compiled);
            /// <summary>
            /// For "a &lt;= 5", group 1 is "a " with its trailing space and group 3 is "5". The
            /// repeated group 2 keeps only its last character, "=", so "&lt;=" and "=" give the
            /// same group 2.
            /// </summary>
            public static readonly Regex ValueCheck = new Regex("([^\\<\\=\\>]+)\\s*([\\<\\=\\>])+\\s*([^\\<\\=\\>]+)", RegexOptions.Compiled);
        }
        public static class Equations
        {
            public static readonly string NoVariable = "not_a_variable";
        }
        public static class IssuePriorities
        {
            /// <summary>
            /// Plain integers: ModelOptions and SystemCode share 110, Model (105) falls between
            /// ProcUnit (100) and them, and InputData (5) sits between Chart (0) and PlantWide
            /// (10).
            /// </summary>
            public const int Chart = 0;
            public const int PlantWide = 10;
            public const int Pipe = 90;
            public const int ProcUnit = 100;
            public const int ModelOptions = 110;
            public const int Model = 105;
            public const int SystemCode = 110;
            public const int InputData = 5;
        }
        public static class Keys
        {
            /// <summary>
            /// 0x1B is the ASCII escape character.
            /// </summary>
            public const char Esc = (char)0x1B;
        }
        public static class Logging
        {
            /// <summary>
            /// Produces 8 digits, an underscore and 9 digits; prefixed with ".", that text matches
            /// Loading.AutosaveSuffix.
            /// </summary>
            public const string CloseDateFormat = "yyyyMMdd_HHmmssfff";
            /// <summary>
            /// Fixed-width fields from year down to milliseconds with a 24-hour clock, so
            /// timestamps in this form sort by text in time order.
            /// </summary>
            public const string LogTimeStampFormat = "yyyy-MM-dd HH:mm:ss.fff";
        }
        public static class Logic
        {
            public const string Model = "model";
            public const string ProcUnit = "procunit";
        }
        public static class Sheets
        {
            public const string Components = "Components";
            public const string Parameters = "Parameters";
            public const string Species = "Species";
            public const string CalculatedVariables = "Calculated variables";
            public const string Ph = "pH";
        }
        public static class WorkingTable
        {
            //Operting ranges
            public const float MinZoom = 0.05f;
            /// <summary>
            /// The zoom factor ranges from 0.05 to 8.0, a ratio of 160 between the extremes.
            /// </summary>
            public const float MaxZoom = 8.0f;
        }

        public static class XML
        {
            /// <summary>
            /// Fragments for hand-built XML: StartOpeningTag + Id + EndTag gives "&lt;id&gt;"
            /// followed by a newline, and EndTagSingle closes an element that has no content.
            /// </summary>
            public const string StartOpeningTag = "<";
            public const string StartClosingTag = "</";
            public const string EndTag = ">\n";
            public const string EndTagSingle = "/>\n";

            public const string Id = "id";
            public const string Key = "key";
            public const string Value = "value";
            public const string MD5Check = "md5check";
        }
    }
}
