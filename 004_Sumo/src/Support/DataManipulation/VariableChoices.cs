using System;
using System.Collections.Generic;
using System.Xml;

using ProcessCodeReader;

using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.Support.DataManipulation
{
    /// <summary>
    /// Contains choices (from prepared options), used by runtime-variables
    /// </summary>
    internal class VariableChoices
    {
        // Sometimes one action can't be used to assign a value
        private Action<string> _action;

        /// <summary>
        /// Marks wether the user can assign value himself
        /// </summary>
        public bool AllowCustom { get; set; }

        /// <summary>
        /// Last user choice, if there was one (coupled with AllowCustom)
        /// </summary>
        public string CustomChoice { get; set; }

        /// <summary>
        /// List of choices that will be available on user interface
        /// </summary>
        public List<VariableChoice> Choices { get; private set; }

        /// <summary>
        /// Index of selected choice from Choices collection (or Choices.Count,
        /// when it's custom input)
        /// </summary>
        public int SelectedIndex { get; set; }

        /// <summary>
        /// Name of the choice, that may be presented to the user
        /// </summary>
        public string Name { get; set; }

        public Sumo.Logic.Projects.V1.BasicProject Project { get; set; }

        public System.Action Fill { get; set; }

        public bool Visible { get; set; }

        /// <summary>
        /// Last string with which the Action(string) was called
        /// </summary> 
        public string LastAction { get; private set; }

        public string TranslatedName
        {
            get
            {
                return LanguageSupport.Instance().
                       TranslateEntryWithDefault(Name, Name);
            }
        }

        /// <summary>
        /// Fill, Project and the choice list must be set before UpdateToModel runs, because the
        /// constructor calls it at once.
        /// </summary>
        public VariableChoices(string name, bool allowcustom, Action<string> action, BasicProject project, System.Action fill = null)
        {
            Fill = fill;
            Project = project;

            Name = name;
            AllowCustom = allowcustom;
            this._action = action;

            Choices = new List<VariableChoice>();
            Visible = true;

            UpdateToModel();
        }

        /// <summary>
        /// Performs strings giwen action and stores this action in the LastAction member variable
        /// </summary>
        /// <param name="str">String with which the action will be called</param>
        public void Action(string str)
        {
            // Null or empty input is ignored, so LastAction keeps its earlier value.
            if (string.IsNullOrEmpty(str)) { return; }
            LastAction = str;
            _action(str);
        }

        /// <summary>
        /// Updates choices from model
        /// </summary>
        public void UpdateToModel()
        {
            // A custom Fill replaces the model lookup completely and does not clear Choices first;
            // it must manage Choices itself.
            if (Fill != null)
            {
                Fill();
                return;
            }

            IEnumerable<SumoCode> toadd = Project.Environment.UnitExpander.GetCodesFromSystemcode(Project.Plant, "Plantwide setup");

            Choices.Clear();
            // Codes are grouped by "$name" only when equal names come one after another; a
            // repeated name that is not adjacent makes a second group.
            VariableChoice lastvc = new VariableChoice("", "");
            foreach (var code in toadd)
            {
                string name = code.GetProperty("$name");
                if (name != lastvc.Name)
                {
                    lastvc = new VariableChoice(name, name);
                    Choices.Add(lastvc);
                }

                VariableChoice sm = new VariableChoice(code.GetProperty("Symbol"), code.GetProperty("Name"));
                lastvc.SecondaryChoices.Add(sm);
            }
        }

        /// <summary>
        /// Writes one self-closing tag. index1 holds the primary symbol, or "!!custom!!" when
        /// SelectedIndex equals Choices.Count; FromXml reads it back by symbol, not by position.
        /// </summary>
        public void ObjectXml(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab);
            sbuilder.StartXmlTag("variablechoices");
            sbuilder.AddXmlParam("name", Name);

            sbuilder.AddXmlParam("custom", CustomChoice);
            if (SelectedIndex < Choices.Count)
            {
                sbuilder.AddXmlParam("index1", Choices[SelectedIndex].CppSumoSymbol);
                if (Choices[SelectedIndex].SecondaryChoices.Count > 0)
                {
                    // SecondaryIndex must be within that choice's SecondaryChoices when the list
                    // is not empty.
                    sbuilder.AddXmlParam("index2", Choices[SelectedIndex].SecondaryChoices[Choices[SelectedIndex].SecondaryIndex].CppSumoSymbol);
                }
            }
            else
            {
                sbuilder.AddXmlParam("index1", "!!custom!!");
            }

            sbuilder.Append("/>\n");
        }

        /// <summary>
        /// Choices must already be filled, because the saved symbols are matched against the
        /// current list.
        /// </summary>
        public void FromXml(XmlNode node)
        {
            CustomChoice = ProjectXmlHelper.ReadParamString(node, "custom", "");
            string secondarychoice = ProjectXmlHelper.ReadParamString(node, "index1", "!!custom!!");
            string tertiarychoice = ProjectXmlHelper.ReadParamString(node, "index2", "");

            // A missing index1 also reads as "!!custom!!", so old nodes without it fall back to
            // custom input.
            if (secondarychoice == "!!custom!!")
            {
                SelectedIndex = Choices.Count;
                return;
            }

            bool found = false;

            for (int i = 0; i < Choices.Count; i++)
            {
                if (Choices[i].CppSumoSymbol == secondarychoice)
                {
                    SelectedIndex = i;
                    found = true;
                    if (!string.IsNullOrEmpty(tertiarychoice))
                    {
                        // With an index2 present, the primary match only counts if the secondary
                        // symbol is found as well.
                        found = false;

                        for (int sc = 0; sc < Choices[i].SecondaryChoices.Count; sc++)
                        {
                            if (Choices[i].SecondaryChoices[sc].CppSumoSymbol == tertiarychoice)
                            {
                                found = true;
                                Choices[i].SecondaryIndex = sc;
                                break;
                            }
                        }

                        if (found)
                        {
                            break;
                        }
                    }
                }
            }

            // Unknown symbols are kept as custom text so the saved selection is not lost. The
            // secondary symbol wins when it was given.
            if (!found)
            {
                SelectedIndex = Choices.Count;
                CustomChoice = string.IsNullOrEmpty(tertiarychoice) ? secondarychoice : tertiarychoice;
            }
        }
    }

    /// <summary>
    /// Simple structure for secondary and tertiary choices
    /// </summary>
    internal class VariableChoice
    {
        /// <summary>
        /// Name, that may be presented to the user
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Symbol, that may be used by Cpp-SumoConverter
        /// </summary>
        public string CppSumoSymbol { get; set; }

        /// <summary>
        /// Secondary (or tertiary) choices, if exist
        /// </summary>
        public List<VariableChoice> SecondaryChoices { get; set; }

        /// <summary>
        /// Index of selected secondary choices
        /// </summary>
        public int SecondaryIndex { get; set; }

        public string TranslatedName
        {
            get
            {
                return LanguageSupport.Instance().
                       TranslateEntryWithDefault(Name, Name);
            }
        }

        public VariableChoice(string cppSumoSymbol, string name)
        {
            Name = name;
            CppSumoSymbol = cppSumoSymbol;
            SecondaryChoices = new List<VariableChoice>();
        }

        public override string ToString()
        {
            return TranslatedName;
        }

    }
}
