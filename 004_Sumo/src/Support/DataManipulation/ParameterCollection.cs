using System;
using System.Collections.Generic;
using System.Xml;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Plugins;
using Sumo.Support.Conversion;

namespace Sumo.Support.DataManipulation
{
    /// <summary>
    /// A collection of parameters, that can be read from a tree node, saved to the XML object node, etc.
    /// It keeps parameters in two ways - ordered by unique string 'symbol', which can occur more times. The one which
    /// has entered into collection as last is considered 'active'. Second, the collection is stored
    /// by unique key.
    /// 
    /// Incorporated parameters with same symbol can be replaced by their clones using Replace function from different collection.
    /// </summary>
    class ParameterCollection
    {

        public List<ParameterTable> Tables { get; private set; }

        /// <summary>
        /// Mapping of unique symbols to parameters. Should be always one-to-one.
        /// </summary>
        public Dictionary<string, Parameter> ParameterBySymbol { get; private set; }

        /// <summary>
        /// Mapping of all parameters to its unique keys. Should be always one-to-one.
        /// </summary>
        public Dictionary<string, Parameter> ParameterByKey { get; private set; }
        public Dictionary<string, Parameter> ParameterByCppSymbol { get; private set; }

        /// <summary>
        /// A name of the collection, usually owner.symbol.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// A processing unit that owns this collection. Might be null if the collection 
        /// belongs to a global model.
        /// </summary>
        public ProcUnit OwnerUnit { get; set; }

        /// <summary>
        /// Adds a parameter to collection. If active flag is false, only the key-mapping will occur,
        /// which is the case when replacing active parameters.
        /// </summary>
        /// <param name="p">The parameter to be added.</param>
        /// <param name="active">Whether the parameter is active or only inactive.</param>
        public void Add(Parameter p, bool active = true)
        {            
            // Keys always overwrite, so adding a parameter with an existing key replaces the
            // earlier entry.
            ParameterByKey[p.Key] = p;
            if (active)
            {                              
                // The last active parameter with a given symbol wins the symbol and core-symbol
                // lookups.
                ParameterBySymbol[p.Symbol] = p;
                // Symbols are also indexed by their ASCII form with "_" as the replacement, so two
                // symbols that translate alike overwrite each other here.
                ParameterByCppSymbol[HumanToAsciiConversion.Translate(p.Symbol, "_")] = p;
                // A table gets each symbol only once; later parameters with the same symbol do not
                // replace the existing row.
                if (p.Table != null && !p.Table.Table.ContainsKey(p.Symbol))
                {
                    p.Table.Rows.Add(p);
                    p.Table.Table.Add(p.Symbol, p);
                }
            }
        }

        /// <summary>
        /// Gets a collection of parameters belonging to parameter table of specified name.
        /// </summary>
        /// <param name="name">The name of required parameter table.</param>
        /// <param name="createIfNeeded">Forces the collection to be created if it does not exist.</param>
        /// <returns>The collection of parameters belonging to requested table, or null if does not exist and createIfneeded == false.</returns>
        public ParameterTable GetParameterTable(string name, bool createIfNeeded = true)
        {
            // The first table with a matching name is used, and names are compared
            // case-sensitively.
            ParameterTable pt = Tables.Find(pt2 => pt2.Name == name);
            if (pt != null) return pt;
            else if (createIfNeeded)
            {
                pt = new ParameterTable(this);
                pt.Name = name;
                Tables.Add(pt);
                return pt;
            }
            return null;
        }

        /// <summary>
        /// Constructs an empty instance of parameter collection.
        /// </summary>
        /// <param name="owner">The owner unit - may be null if belonging to global model.</param>
        /// <param name="name">The name of the collection - usually owner.symbol, used for displaying comments in project XML file.</param>
        public ParameterCollection(ProcUnit owner, string name)
        {
            Tables = new List<ParameterTable>();
            ParameterBySymbol = new Dictionary<string, Parameter>();
            ParameterByKey = new Dictionary<string, Parameter>();
            ParameterByCppSymbol = new Dictionary<string, Parameter>();
            Name = name;
            OwnerUnit = owner;
        }

        /// <summary>
        /// Updates parameters of the collection from the XML node stored in project file. Based
        /// on Symbol finds the parameter, fills its value, unit and various comments. Convention
        /// on using this file enforces that all parameters should be present in the collection.
        /// </summary>
        /// <param name="node">The XML node containing the parameters.</param>
        /// <param name="errors">The structure where the errors should be stored in case of an error in the project file.</param>
        /// <param name="blamename">The name of the object to which errors should be attributed.</param>
        public void UpdateParametersFromXMLNode(XmlNode node, BasicProjectErrorManager errors, string blamename)
        {
            // Only active parameters can be updated from the file; entries found only by key are
            // not reachable.
            Dictionary<string, Parameter> dict = ParameterBySymbol; 
            foreach (XmlNode cnode in node.ChildNodes)
            {
                if (cnode.Name == "parameter")
                {
                    string key = ProjectXmlHelper.ReadParamString(cnode, "key", "");
                    string value = ProjectXmlHelper.ReadParamString(cnode, "value", "");
                    string comment = ProjectXmlHelper.ReadParamString(cnode, "comment", null);
                    // The placeholder unit fails the conversion check below unless the converter
                    // accepts it, leaving the current unit unchanged.
                    string unit = ProjectXmlHelper.ReadParamString(cnode, "unit", "!!SystemDefault!!");
                    // A value of -1 means the decimals attribute was absent, and existing decimals
                    // are then kept.
                    int dec = ProjectXmlHelper.ReadParamInt(cnode, "decimals", -1);

                    // A parameter with no value attribute but with child nodes is read as a list
                    // of rows, each addressed by its own key.
                    if (string.IsNullOrEmpty(value) && cnode.ChildNodes.Count > 0)
                    {
                        foreach (XmlNode rownode in cnode.ChildNodes)
                        {
                            string rowkey = ProjectXmlHelper.ReadParamString(rownode, "key", "");
                            string rowvalue = ProjectXmlHelper.ReadParamString(rownode, "value", "");
                            if (!dict.ContainsKey(rowkey)) errors.AddError(BasicErrorTypes.Warning,
                                 LanguageSupport.Instance().Translate("@PROJECTISSUE_PARAMETER_SUMOSYMBOLMISSING", rowkey, blamename, rowvalue),
                                 LanguageSupport.Instance().Translate("@PROJECTISSUE_PARAMETER_SUMOSYMBOLMISSING_SUGGESTION"), 5);
                            else
                            {
                                dict[rowkey].Value = rowvalue;
                            }
                        }

                        continue;
                    }


                    // Unknown keys are first offered to the unit converter plugin, which may map
                    // older symbols; a warning is raised only if it declines.
                    if (!dict.ContainsKey(key))
                    {
                        if (!PluginList.PUConverter.SetParameter(dict, key, value, errors, blamename, comment, unit))
                        {
                            errors.AddError(BasicErrorTypes.Warning,
                                LanguageSupport.Instance().Translate("@PROJECTISSUE_PARAMETER_SUMOSYMBOLMISSING", key, blamename, value),
                                LanguageSupport.Instance().Translate("@PROJECTISSUE_PARAMETER_SUMOSYMBOLMISSING_SUGGESTION"), 5);
                        }
                    }
                    else
                    {
                        // A blank value keeps the parameter's current value, while unit, decimals
                        // and comment are still applied.
                        if (!String.IsNullOrWhiteSpace(value))
                            dict[key].Value = value;
                        if (UnitConverter.MasterInstance.CanConvert(dict[key].Unit, unit))
                            dict[key].CurrentUnit = unit;
                        if (dec >= 0) dict[key].Decimals = dec;
                        if (comment != null) dict[key].Comment = comment;
                    }
                }
            }

            // Array values are rebuilt for every active parameter after loading, including
            // parameters the file did not mention.
            foreach (KeyValuePair<string, Parameter> kvp in ParameterBySymbol)
                kvp.Value.CreateArrayValues(true);
        }

        /// <summary>
        /// Save the collection including non-default values of its parameters into its XML
        /// representation
        /// </summary>
        /// <param name="sbuilder">Stream to which the file should be written</param>
        /// <param name="tab">Pads the output from the left</param>
        public void ObjectXml(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab);
            ProjectXmlHelper.StartXmlTag(sbuilder, "parameterset");
            ProjectXmlHelper.AddXmlParam(sbuilder, "name", Name);
            sbuilder.Append(">\n");
            foreach (KeyValuePair<string, Parameter> kvp in ParameterBySymbol)
            {
                // Disabled parameters, those dropped on expansion and fully default ones are left
                // out, so loading restores them from their defaults.
                if (kvp.Value.Disabled || kvp.Value.DropOnExpand || kvp.Value.IsDefault(true)) continue;
                sbuilder.Append(tab + "  ");
                ProjectXmlHelper.StartXmlTag(sbuilder, "parameter");
                ProjectXmlHelper.AddXmlParam(sbuilder, "key", kvp.Key);
                // The value attribute is written only when the value differs from the default, and
                // loading with no value keeps the default.
                if (!kvp.Value.IsDefault(false)) ProjectXmlHelper.AddXmlParam(sbuilder, "value", kvp.Value.Value);
                ProjectXmlHelper.AddXmlParam(sbuilder, "unit", kvp.Value.CurrentUnit);
                ProjectXmlHelper.AddXmlParam(sbuilder, "decimals", kvp.Value.Decimals.ToString());
                // A comment is saved only when it differs from the default, and loading treats a
                // missing comment as "keep current".
                if (kvp.Value.Comment != kvp.Value.DefaultComment)
                    ProjectXmlHelper.AddXmlParam(sbuilder, "comment", kvp.Value.Comment);
                sbuilder.Append("/>\n");
            }
            sbuilder.Append(tab);
            ProjectXmlHelper.CloseXmlTag(sbuilder, "parameterset");
        }
    }
}
