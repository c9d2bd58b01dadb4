namespace Sumo.Plugins.PRITAVIK {
    using System.Collections.Generic;
 
    /// <summary>
    /// A DynamicInputEntry describes a column in a sumo data table, and returns the values
    /// associated with that particular column.
    /// </summary>
    class DynamicInputEntry {
        /// <summary>
        /// The table to which this column belongs.
        /// </summary>
        public DynamicTableEntry Owner { get; set; }

        /// <summary>
        /// The column number in the table; 0-based and equal to the index in Owner.Columns + 1
        /// </summary>
        public int ColumnIndex { get; set; }

        /// <summary>
        /// The sumo core operator or parameter that is modified by this entry.
        /// </summary>
        public Support.DataManipulation.Parameter Parameter { get; set; }

        /// <summary>
        /// The Sumo Parameter name (e.g. M[2])
        /// </summary>
        public string FullName { get; set; }

        /// <summary>
        /// Returns the values associated with the column
        /// </summary>
        public List<double> Values { get; private set; }

        /// <summary>
        /// Initalizes an empty entry
        /// </summary>
        public DynamicInputEntry() {
            Values = new List<double>();
        }
    }
    
    /// <summary>
    /// A DynamicTableEntry holds the modifications for a sumo datatable.
    /// </summary>
    class DynamicTableEntry {
          
        /// <summary>
        /// The sumo DataTable that will hold the values.
        /// </summary>
        public Logic.Plants.InputDataTable DataTable { get; set; }

        /// <summary>
        /// The non-time columns of the data table
        /// </summary>
        public List<DynamicInputEntry> Columns { get; private set; }

        /// <summary>
        /// The time series of the datatable
        /// </summary>
        public List<double> Times { get; private set; }

        /// <summary>
        /// Initializes a new datatable
        /// </summary>
        /// <param name="title">The (unique) title of the table</param>
        /// <param name="project"></param>
        public DynamicTableEntry(string title, Logic.Projects.V1.BasicProject project) {
            Columns = new List<DynamicInputEntry>();
            Times = new List<double>();
            DataTable = new Logic.Plants.InputDataTable(project);
            DataTable.Project = project;
            DataTable.Name = title;
        }

        /// <summary>
        /// Fully initializes the datatable
        /// </summary>
        public void InitializeDataTable() {
            // The time column is added first so it sits at index 0; data columns then take indices
            // 1..n, matching ColumnIndex set below.
            Logic.Plants.InputDataColumn timeColumn = new Logic.Plants.InputDataTimeColumn();

            // Times are in days and stored unconverted, so the conversion is day to day with no
            // scaling.
            timeColumn.UnitConversion = Support.Conversion.UnitConverter.MasterInstance.GetConversion("d", "d");
            DataTable.Columns.Add(timeColumn);

            for (int i = 0; i < Times.Count; i++) {
                timeColumn.Data.Add(Times[i]);
            }


            // ColumnIndex is assigned here, not by the caller, so it always matches the position
            // this column gets in DataTable.Columns.
            for (int i = 0; i < Columns.Count; i++) {
                // Column Index in Sumo is 1-based (column 0 = time).
                Columns[i].ColumnIndex = i + 1;
                var col = new Logic.Plants.InputDataColumn();
                DataTable.Columns.Add(col);
                col.ParseTSVHeader(DataTable.Project.Plant, null, Columns[i].FullName);
                // Data columns carry no unit and a factor of 1.0, so Values are written into the
                // table as given.
                col.UnitConversion = new Support.Conversion.UnitConverter.Conversion("", "", "", 1.0);
                
                // Each column must hold at least Times.Count values; a shorter Values list throws
                // here, and extra values beyond the time series are ignored.
                for (int j = 0; j < Times.Count; j++ ) {
                    col.Data.Add(Columns[i].Values[j]);
                }                
            }
        }


    }

    /// <summary>
    /// One output series read back for a core name; ArrayIndex picks the element when the core
    /// value is an array.
    /// </summary>
    class DynamicOutputEntry {
        /// <summary>
        /// Each pair holds a time as Key and the value at that time as Value.
        /// </summary>
        public List<KeyValuePair<double, double>> TimedValues { get; private set; }
        public string CoreName { get; set; }
        public int ArrayIndex { get; set; }

        public DynamicOutputEntry() {
            TimedValues = new List<KeyValuePair<double, double>>();
        }
    }
    
    /// <summary>
    /// Records one static parameter change on a process unit or a model, with the value before and
    /// after, so it can be saved to and restored from project XML.
    /// </summary>
    class StaticInputModificationEntry {

        public Logic.Plants.ProcUnit ProcessUnit { get; set; }
        public Logic.Models.Model Model { get; set; }
        public Support.DataManipulation.Parameter Parameter { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
        public int ArrayIndex { get; set; }
        public string Key { get; set; }

        /// <summary>
        /// Writes a single self-closing element; a missing unit or model is written as "(none)",
        /// which FromXml reads back as null.
        /// </summary>
        public void ObjectXML(Support.DataManipulation.IStringBuilder sb, string tab) {
            sb.Append(tab);
            Support.Conversion.ProjectXmlHelper.StartXmlTag(sb, "StaticInputModificationEntry");
                Support.Conversion.ProjectXmlHelper.AddXmlParam(sb, "ProcessUnit", ProcessUnit == null ? "(none)" : ProcessUnit.Identifier.ToString());
                Support.Conversion.ProjectXmlHelper.AddXmlParam(sb, "Model", Model == null ? "(none)" : Model.Name);
                // Parameter must be set before saving, since its Symbol is read without a null
                // check.
                Support.Conversion.ProjectXmlHelper.AddXmlParam(sb, "Parameter", Parameter.Symbol);
                Support.Conversion.ProjectXmlHelper.AddXmlParam(sb, "NewValue", NewValue);
                Support.Conversion.ProjectXmlHelper.AddXmlParam(sb, "OldValue", OldValue);
                Support.Conversion.ProjectXmlHelper.AddXmlParam(sb, "ArrayIndex", ArrayIndex.ToString());
                Support.Conversion.ProjectXmlHelper.AddXmlParam(sb, "Key", Key);
            sb.Append("/>\n");
        }

        /// <summary>
        /// Restores an entry written by ObjectXML; the process unit is stored by its Identifier and
        /// used here as an index into table.Units.
        /// </summary>
        public void FromXml(System.Xml.XmlNode node, Logic.Plants.WorkingTable table, PRITAVIKMain parent) {
            int i = Support.Conversion.ProjectXmlHelper.ReadParamInt(node, "ProcessUnit", -1);
            if (i >= 0) {
                ProcessUnit = table.Units[i];
            } else {
                ProcessUnit = null;
            }

            string m = Support.Conversion.ProjectXmlHelper.ReadParamString(node, "Model", "(none)");
            if (m != "(none)") {
                Model = Logic.Models.ModelPalette.Instance().GetModel(m);
            } else {
                Model = null;
            }
            
            // At least one of model or process unit is needed to resolve the parameter, so an
            // entry with neither is rejected.
            if (Model == null && ProcessUnit == null) {
                throw new System.Exception("No model and no process unit");
            }

            NewValue = Support.Conversion.ProjectXmlHelper.ReadParamString(node, "NewValue", "");
            OldValue = Support.Conversion.ProjectXmlHelper.ReadParamString(node, "OldValue", "");
            // A missing ArrayIndex reads back as -1.
            ArrayIndex = Support.Conversion.ProjectXmlHelper.ReadParamInt(node, "ArrayIndex", -1);
            Key = Support.Conversion.ProjectXmlHelper.ReadParamString(node, "Key", "");

            // Parameter is resolved by the parent from the stored symbol after the unit, model and
            // index are set, so those fields may be used in the lookup.
            parent.SetParameterForEntry(this, Support.Conversion.ProjectXmlHelper.ReadParamString(node, "Parameter", ""));
            if (Parameter == null) {
                throw new System.Exception("Parameter not found");
            }
        }
    }

    class StaticOutputEntry {
        public string CoreName { get; set; }
        public string Value { get; set; }
        public int ArrayIndex { get; set; }
    }

}
