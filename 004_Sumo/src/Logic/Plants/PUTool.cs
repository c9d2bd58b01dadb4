/*
 * Describes a tool file that is attached to a process unit type, together with an attribute rule
 * that decides whether it applies to a given unit. The constructor parses the rule, and Init
 * stores the folders to search and reports whether the tool file exists in one of them.
 * GetPUSpecificTool copies the tool into the project data folder once per unit and returns that
 * copy from then on. IsToolActiveForPU checks the unit's attributes against the parsed rule.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;

namespace Sumo.Logic.Plants
{
    internal class PUTool
    {
        List<string> _paths = new List<string>();

        public string Symbol { get; set; }
        public string Name { get; set; }
        public string FileName { get; set; }

        /// <summary>
        /// Maps an attribute name to whether it must be present (true) or absent (false).
        /// </summary>
        public Dictionary<string, bool> AttributeRequirements = new Dictionary<string, bool>();

        public PUTool(string symbol, string name, string filename, string rule)
        {
            Symbol = symbol;
            Name = name;
            FileName = filename;
            if (!string.IsNullOrWhiteSpace(rule))
            {
                // Every entry must hold for the tool to be active. Example: "Aeration;
                // Non-Heating" gives {Aeration: true, Heating: false}, and a repeated attribute
                // keeps its last setting.
                string[] ors = rule.Split(';');
                foreach (string s in ors)
                {
                    string att = s.Trim();
                    bool negated = false;
                    if (att.StartsWith("Non-"))
                    {
                        att = att.Substring(4);
                        negated = true;
                    }

                    AttributeRequirements[att] = !negated;
                }
            }
        }

        public bool Init(List<string> paths)
        {
            _paths.Clear();
            _paths.AddRange(paths);
            // Succeeds only if the file exists in a "Tools" folder, because the language-specific
            // folder is not searched here.
            return (getPath(false) != null);
        }

        /// <summary>
        /// Searches the paths in order, trying Tools/&lt;culture&gt;/FileName first when lspec is
        /// set and then Tools/FileName. The first existing file wins, and null is returned when
        /// none is found.
        /// </summary>
        string getPath(bool lspec)
        {
            string culture = LanguageSupport.Instance().Translate("@CULTUREINFO");
            foreach (string path in _paths)
            {
                string file;
                if (lspec)
                {
                    file = Path.Combine(path, "Tools", culture, FileName);
                    if (SumoFileHandler.Exists(file))
                        return file;
                }
                file = Path.Combine(path, "Tools", FileName);
                if (SumoFileHandler.Exists(file))
                    return file;

            }
            return null;
        }


        public bool IsToolPresentForPU(ProcUnit pu)
        {
            // Example: unit 3 of type "Mixer" with symbol "manual" and FileName "x.xlsx" gives
            // "Unit3_Mixer_manual.xlsx" in the project data folder.
            string ident = string.Format("Unit{0}_{1}_{2}", pu.Identifier, pu.Shared.CompName, Symbol);
            string file = Path.Combine(pu.Parent.Project.ProjectDataPath, ident) +
                          System.IO.Path.GetExtension(FileName);
            return SumoFileHandler.Exists(file);
        }

        public string GetPUSpecificTool(ProcUnit pu)
        {
            string ident = string.Format("Unit{0}_{1}_{2}", pu.Identifier, pu.Shared.CompName, Symbol);
            string file = Path.Combine(pu.Parent.Project.ProjectDataPath, ident) +
                          System.IO.Path.GetExtension(FileName);
            if (SumoFileHandler.Exists(file))
                return file;
            // The copy is made only on first request, taking the language-specific file when one
            // exists, so later edits to the unit's copy are kept.
            SumoFileHandler.Copy(getPath(true), file, true);
            return file;
        }


        public bool IsToolActiveForPU(ProcUnit pu)
        {
            foreach (string key in AttributeRequirements.Keys)
            {
                // The tool is inactive as soon as one attribute's presence differs from what is
                // required, and an empty rule is always active.
                if ((pu.Attributes.GetAttributeValue(key) == AttributePresent.True) != AttributeRequirements[key])
                    return false;
            }
            
            return true;
        }
    }//PUTool
}
