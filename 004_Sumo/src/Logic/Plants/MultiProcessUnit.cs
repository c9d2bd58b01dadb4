/*
 * Gathers several interchangeable process units under one category and name and exposes them as a
 * single interface whose member is chosen later. LoadMultiProcessUnit reads the group info file
 * for sorting priority, default unit and name visibility. SetCommon registers a member unit and
 * copies shared settings onto it. SetupMultiPU then needs DefaultUnit and ProcessUnits to be
 * filled: it picks a default prototype, drops members whose ports or GUI groups do not match it,
 * merges GUI attribute groups into the shared ModelBasedProcUnit, and builds a placeholder
 * "blackSheep" unit. The UnitPalette singleton is used to load units, and entries are removed from
 * it and added to it along the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.DataManipulation.BinaryLogic;
using Sumo.Support.Initialization;
using Sumo.Support.Logging;
namespace Sumo.Logic.Plants
{
	/// <summary>
	/// A multi process unit is a process unit that has multiple possible implementations, e.g. the ideal gas gas mixer.
	/// When created in SUMO the GUI asks the user which implementation it should belong to and then ProcUnitPalette returns a process unit block with the correct ProcUnit attached to it.
	/// </summary>
	internal class MultiProcessUnit
	{
		#region "Members"
		private static readonly System.Text.RegularExpressions.Regex _emptyunitport = new System.Text.RegularExpressions.Regex(@"DisplayPort\(([^\)]+)\)", System.Text.RegularExpressions.RegexOptions.Compiled);
		public string CompName { get; set; }
		public ProcUnit DefaultPrototype { get; set; }
		public List<ProcUnit> ProcessUnits { get; set; }
		public bool DefaultShow { get; set; }
	    public string Directory { get; set; }
	    public string Category { get; set; }
        public int Priority { get; set; }
	    /// <summary>
	    /// Single object shared by every member that passes InterfaceCheck and by the black sheep
	    /// unit; it holds the merged GUI groups and their order.
	    /// </summary>
	    public ModelBasedProcUnit ModelBased { get; private set; }

		public ProcUnitType ProcUnitType { get; set; }


	    public string GroupInfo { get; set; } = "";
	    #endregion

		#region "Methods"
	    /// <summary>
	    /// Set from the "DefaultUnit" row of the group info file; SetDefault looks it up lowercased
	    /// in the palette, and an empty value makes it fall back to the first member that loads.
	    /// </summary>
	    public string DefaultUnit = string.Empty;

	    /// <summary>
	    /// Initialises all members with their default values
	    /// </summary>
	    public MultiProcessUnit()
	    {
	        ProcessUnits = new List<ProcUnit>();
	        DefaultShow = true;
	        // Created with a back reference to this interface, so the shared state exists before
	        // any member is registered.
	        ModelBased = new ModelBasedProcUnit(this);
	    }


	    /// <summary>
	    /// Priority, Category and DefaultShow are read at call time, so values loaded by
	    /// LoadMultiProcessUnit reach only units registered after that load.
	    /// </summary>
	    public void SetCommon(ProcUnit unit)
		{
			unit.Shared.MultiPU = this;
			unit.Shared.Category = this.Category;
			unit.ShowName = this.DefaultShow;
			ProcessUnits.Add(unit);
            unit.Priority = Priority;
		}


	    /// <summary>
	    /// Chooses DefaultPrototype in three steps: the configured DefaultUnit if the palette has
	    /// it and it loads; otherwise the first member whose EnsureLoad succeeds, with a warning;
	    /// otherwise an info message and false. Example: DefaultUnit "Mixer A" is looked up as
	    /// "mixer a", and if that unit fails to load the member loop decides instead.
	    /// </summary>
	    bool SetDefault()
	    {
	        if (!string.IsNullOrEmpty(DefaultUnit) && UnitPalette.Instance().Units.ContainsKey(DefaultUnit.ToLowerInvariant()))
	        {
	            DefaultPrototype = (ProcUnit) UnitPalette.Instance().Units[DefaultUnit.ToLowerInvariant()];
	            if (!UnitPalette.Instance().EnsureLoad(DefaultPrototype))
	                DefaultPrototype = null;
            }

	        if (DefaultPrototype == null)
	        {
                ProcUnit first = null;
                foreach (ProcUnit pu in ProcessUnits)
                    if (UnitPalette.Instance().EnsureLoad(pu))
                    {
                        first = pu;
                        break;
                    }
                if (first != null)
                {
                    string vs = "No default model set for " + Category + "/" + this.CompName + ". SUMO choose " + first.Shared.CompName + ".";
                    SumoLogger.LogError(LogCategory.SETUP, vs);
                    TextBroadcaster.Broadcast(this,
                        new Sumo.Support.DataManipulation.SumoMessage(SumoMessageCategory.Initialization,
                            LanguageSupport.Instance().Translate("@WARNING_MULTIPU_NODEFAULT", Category, CompName,
                                first.Shared.CompName),
                            LanguageSupport.Instance().Translate("@WARNING_MULTIPU_NODEFAULT_SUGGESTION"),
                            Projects.BasicErrorTypes.Warning
                        )
                    );
                    DefaultPrototype = first;
                }
            }
	        // Still null when no member loads, which includes an empty ProcessUnits list.
	        if (DefaultPrototype == null)
	        {
                string vs = "Empty multi-pu interface: " + Category + "/" + this.CompName;
                SumoLogger.LogError(LogCategory.SETUP, vs);
                TextBroadcaster.Broadcast(this,
                    new Sumo.Support.DataManipulation.SumoMessage(SumoMessageCategory.Initialization,
                        LanguageSupport.Instance().Translate("@INFO_MULTIPU_EMPTY", Category, CompName),
                        LanguageSupport.Instance().Translate("@INFO_MULTIPU_EMPTY_SUGGESTION"),
                        Projects.BasicErrorTypes.Info
                    )
                );
                // Returning false makes SetupMultiPU stop before InterfaceCheck, which would
                // otherwise dereference a null DefaultPrototype.
                return false; //this interface stays empty
	        }
	        return true;
	    }


	    /// <summary>
	    /// Builds ModelBased.GUIGroups from the default prototype first, so its groups set
	    /// OrderedGroupKeys and the selected entry, then adds the entries that other members have
	    /// but the default lacks. Entries are cloned and marked Used, and the first copy seen for a
	    /// symbol is kept.
	    /// </summary>
	    void CreateModelbasedStuff()
	    {
	        foreach (KeyValuePair<string, AttributeGroup> kp in DefaultPrototype.Attributes.AttributeGroups)
		    {
                if (kp.Value.Rule_GUIGroup)
		        {
		            //if the models contains a GUI Group
                    if (!ModelBased.GUIGroups.ContainsKey(kp.Key))
                    {
                        ModelBased.GUIGroups[kp.Key] = new AttributeGroup(kp.Key);
                        ModelBased.OrderedGroupKeys.Add(kp.Key);
                        ModelBased.GUIGroups[kp.Key].Rule_GUIGroup = true;
                    }
                    AttributeGroup dummygroup = ModelBased.GUIGroups[kp.Key];
                    
                    foreach (KeyValuePair<string,AttributeGroupEntry> kp2 in kp.Value.Values)
                    {
                        //if the model contains a new attribute value
                        if (!dummygroup.Values.ContainsKey(kp2.Key))
                        {
                            dummygroup.Values[kp2.Key] = kp2.Value.Clone();
                            dummygroup.Values[kp2.Key].Used = true;
                        }
                    }
                    // Selection points at the cloned entry whose symbol matches the prototype's
                    // selection, not at the prototype's own entry object.
                    dummygroup.Selected = dummygroup.Values[kp.Value.Selected.Symbol];
		        }
		    }
            //Additional attributes are also placed in the GUI - see SUM-383
            foreach (ProcUnit pu in ProcessUnits)
            {
                foreach (KeyValuePair<string, AttributeGroup> kp in pu.Attributes.AttributeGroups)
                {
                    if (kp.Value.Rule_GUIGroup)
                    {
                        // The indexer needs the group to exist already; that holds because
                        // InterfaceCheck has removed any member with a GUI group the default
                        // prototype does not flag as one.
                        AttributeGroup dummygroup = ModelBased.GUIGroups[kp.Key];
                        foreach (KeyValuePair<string, AttributeGroupEntry> kp2 in kp.Value.Values)
                        {
                            //if the model contains a new attribute value
                            if (!dummygroup.Values.ContainsKey(kp2.Key))
                            {
                                dummygroup.Values[kp2.Key] = kp2.Value.Clone();
                                dummygroup.Values[kp2.Key].Used = true;
                            }
                        }
                    }
                }
            }
        }


	    /// <summary>
	    /// Keeps only members that load and match the default prototype: same connector count,
	    /// every connector found by OriginalName with equal AType and CType, and GUI groups that
	    /// are also GUI groups in the default, with either none or the same count. Example: if the
	    /// default has 2 GUI groups, a member with 1 is rejected and a member with 0 is kept.
	    /// Rejected members are removed from the palette by CompName.
	    /// </summary>
	    void InterfaceCheck()
	    {
	        List<ProcUnit> newList = new List<ProcUnit>();
	        int numGroups = 0;
	        foreach (AttributeGroup gr in DefaultPrototype.Attributes.AttributeGroups.Values)
	        {
	            if (gr.Rule_GUIGroup)
	                numGroups++;
	        }
	        foreach (ProcUnit pu in ProcessUnits)
		    {
		        // Assigned before any check, so rejected members also point at the shared
		        // ModelBased.
		        pu.ModelBased = ModelBased;

                int numthisgroup = 0;
		        bool add = true;
                // A unit that fails to load skips all later checks and counts as rejected.
                if (!UnitPalette.Instance().EnsureLoad(pu))
                {
                    TextBroadcaster.Broadcast(this,
                        new Sumo.Support.DataManipulation.SumoMessage(SumoMessageCategory.Initialization,
                            LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_INTERFACE_FAILEDTOLOAD", CompName,
                                pu.Shared.CompName),
                            LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_INTERFACE_FAILEDTOLOAD_SUGGESTION"),
                            Projects.BasicErrorTypes.Error
                        )
                    );
                    add = false;
                }

		        if (add)
		        {
                    //do we have the same connectors?
                    if (pu.Connectors.Count != DefaultPrototype.Connectors.Count)
                    {
                        TextBroadcaster.Broadcast(this,
                            new Sumo.Support.DataManipulation.SumoMessage(SumoMessageCategory.Initialization,
                                LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_INTERFACE_PORT", CompName,
                                    pu.Shared.CompName),
                                LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_INTERFACE_PORT_SUGGESTION"),
                                Projects.BasicErrorTypes.Error
                            )
                        );
                        add = false;
                    }
                    else foreach (Connector c1 in pu.Connectors)
		            {
		                Connector c2 = DefaultPrototype.GetConnector(c1.OriginalName);
                        if ((c2 == null) || (c2.AType != c1.AType) || (c2.CType != c1.CType))
                        {
                            TextBroadcaster.Broadcast(this,
                                new Sumo.Support.DataManipulation.SumoMessage(SumoMessageCategory.Initialization,
                                    LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_INTERFACE_PORT", CompName,
                                        pu.Shared.CompName),
                                    LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_INTERFACE_PORT_SUGGESTION"),
                                    Projects.BasicErrorTypes.Error
                                )
                            );
                            add = false;
                            break;
                        }	            
		            }

	                //is the GUIgroup set correctly?
	                foreach (KeyValuePair<string, AttributeGroup> kp in pu.Attributes.AttributeGroups)
	                {
	                    if (kp.Value.Rule_GUIGroup)
	                    {
	                        numthisgroup++;
	                        if (!DefaultPrototype.Attributes.AttributeGroups.ContainsKey(kp.Key) || !DefaultPrototype.Attributes.AttributeGroups[kp.Key].Rule_GUIGroup)
	                        {
	                            TextBroadcaster.Broadcast(this,
	                                new Sumo.Support.DataManipulation.SumoMessage(SumoMessageCategory.Initialization,
	                                    LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_INTERFACE_GUIGROUPS", CompName,
	                                        pu.Shared.CompName),
	                                    LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_INTERFACE_GUIGROUPS_SUGGESTION"),
	                                    Projects.BasicErrorTypes.Error
	                                )
	                            );
	                            add = false;
	                            break;
	                        }
	                    }
	                }
	                //Inconsistent model
	                if ((numthisgroup != numGroups) && (numthisgroup != 0))
	                {
	                    TextBroadcaster.Broadcast(this,
	                        new Sumo.Support.DataManipulation.SumoMessage(SumoMessageCategory.Initialization,
	                            LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_INTERFACE_GUIGROUPS", CompName,
	                                pu.Shared.CompName),
	                            LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_INTERFACE_GUIGROUPS_SUGGESTION"),
	                            Projects.BasicErrorTypes.Error
	                        )
	                    );
	                    add = false;
	                }

                }
			    if (add)
			    {
			        newList.Add(pu);
			    }
                else
			    {
			        //Remove from unit palette
					UnitPalette.Instance().Units.Remove(pu.Shared.CompName);
			    }
			}//foreach pu
		    // The filtered list replaces the original one, so later steps only see accepted
		    // members.
		    ProcessUnits = newList;
		}


	    /// <summary>
	    /// Builds a placeholder unit that is not valid for the model, with the default prototype's
	    /// size and the connectors copied from it (name, types, position, image and energy mode).
	    /// It is registered in the palette as "&lt;CompName&gt; blackSheep" and stored in
	    /// ModelBased.BlackSheep.
	    /// </summary>
	    void CreateBlackSheepUnit()
	    {
	        ProcUnit blacksheep = new ProcUnit();
			blacksheep.Shared.CompName = CompName + " blackSheep";
            // Reuses the last image file of the default prototype, or null when it has none, under
            // a condition that is always true.
            blacksheep.Shared.Images.Add(new PUImageEntry("inherited", "Sumo had no valid choice", DefaultPrototype.Shared.Images.Count > 0 ?DefaultPrototype.Shared.Images[DefaultPrototype.Shared.Images.Count - 1].ImageFile : null, new LogicTrue()));
			blacksheep.IsValidForModel = false;
			blacksheep.Size = DefaultPrototype.Size;
			blacksheep.Shared.ValidModels.Add("blackSheep");
			blacksheep.Shared.MD5Check = "";
			blacksheep.ModelBased = ModelBased;
			blacksheep.Shared.MultiPU = this;
			blacksheep.Shared.ValidModels.Add("!-none-!");
			blacksheep.Parameters = new ParameterCollection(blacksheep, "Parameters");
			foreach (Connector con in DefaultPrototype.Connectors)
			{
                Connector newc = new Connector(blacksheep, con.OriginalName, con.AType, con.CType, (System.Drawing.PointF) con.GUIPos, con.ImageEntry, con.ImageSize);
                newc.Rule_EnergyMode = con.Rule_EnergyMode;
				blacksheep.Connectors.Add(newc);
			}
			UnitPalette.Instance().Units[blacksheep.Shared.CompName] = blacksheep;
			ModelBased.BlackSheep = blacksheep;
            foreach(KeyValuePair<string, AttributeGroup> kp in ModelBased.GUIGroups)
            {
                // The same AttributeGroup objects as ModelBased.GUIGroups are added, so changes to
                // these groups are seen through both; this needs CreateModelbasedStuff to have run
                // first.
                blacksheep.Attributes.AttributeGroups.Add(kp.Key, kp.Value);
            }
        }
        #endregion

	    /// <summary>
	    /// Order matters: InterfaceCheck filters members before their groups are merged, and the
	    /// black sheep copies the merged groups.
	    /// </summary>
	    public bool SetupMultiPU()
	    {
	        if (!SetDefault())
	            return false;
	        InterfaceCheck();
	        CreateModelbasedStuff();
	        CreateBlackSheepUnit();
	        return true;
	    }


	    /// <summary>
	    /// Sets CompName, Category and Directory (path/category/name), then looks for "&lt;name&gt;
	    /// group info" with .xlsx first and .epc second. If neither exists it returns false, with
	    /// those three values already set. Only the rows SortingPriority, DefaultUnit and HideName
	    /// in the "Unit" code are used; other symbols and rows without a symbol are ignored.
	    /// </summary>
	    public bool LoadMultiProcessUnit(string path, string category, string name)
	    {
	        CompName = name;
	        Category = category;
	        string directory = System.IO.Path.Combine(path, category, name);
	        Directory = directory;
	        string filename = System.IO.Path.Combine(directory, name + " group info");
	        if (SumoFileHandler.Exists(filename + ".xlsx"))
	            filename += ".xlsx";
            else if (SumoFileHandler.Exists(filename + ".epc"))
	            filename += ".epc";
	        else
	            return false;
	        GroupInfo = filename;

	        foreach (ProcessCodeReader.SumoCode epc in GlobalSumo.Settings.ProcessCode.GetSourceCode(filename).GetCode("Unit"))
	        {
	            string symbol = epc.GetProperty("Symbol");
	            string val = epc.GetProperty("Value");
	            if (symbol != null)
	                switch (symbol)
	                {
	                    case "SortingPriority":
	                        // 0 is the fallback value passed to the converter for the priority.
	                        Priority = SumoConverter.ToInt(val, 0);
	                        break;
	                    case "DefaultUnit":
	                        DefaultUnit = val;
	                        break;
	                    case "HideName":
	                        // The value is inverted: a HideName read as true turns name display
	                        // off for units registered afterwards.
	                        DefaultShow = !SumoConverter.ToBool(val);
	                        break;
	                }
	        }
	        return true;
	    }
	}

}
