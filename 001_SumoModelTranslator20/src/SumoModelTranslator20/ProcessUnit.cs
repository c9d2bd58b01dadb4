using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SumoModelTranslator20.Interfaces;
using Utl;
using XLSXLib;

namespace SumoModelTranslator20
{
	[ComVisible(false)]
	public class ProcessUnit : ModelBase, IModelCodeProvider, INamespaceProvider, IProvideStateVariables
	{
		/// <summary>
		/// Represents the Process Unit's model name
		/// </summary>
		public string Class { get; set; }

		/// <summary>
		/// Represents the Process Unit's ports as defined in tab _PORT
		/// </summary>
		public IList<Port> Ports { get; set; }

		/// <summary>
		/// Returns true if process unit has a port defined with given name
		/// </summary>
		/// <param name="name">Name of port to be searched for</param>
		/// <returns>True if port found, false otherwise</returns>
		internal bool PortsContains(string name)
		{
			// Compares with ==, so the match is exact and case-sensitive; an empty port list
			// returns false.
			for (int i = 0; i < Ports.Count; i++)
				if (Ports[i].InternalName == name)
					return true;
			return false;
		}

		/// <summary>
		/// Returns the port which is defined at <code>index</code>th position
		/// of ports list of given direction
		/// </summary>
		/// <param name="index">Conceptual index of port according to direction given</param>
		/// <param name="direction">Direction of the port</param>
		/// <returns>Name of port</returns>
		internal string GetConnectionPortAt(int index, ConnectionDirection direction)
		{
			// found counts only ports of the requested direction, so index is a position among
			// those ports alone. With ports In, Out, In, index 1 for In returns the third port.
			int found = 0;
			foreach (Port p in Ports)
				if (p.Direction == direction)
				{
					if (found == index)
						return p.InternalName;
					found++;
				}
			// Reached when fewer ports of that direction exist than index + 1, including when none
			// exist.
			throw new Exception("Inconsistent port definition");
		}

		/// <summary>
		/// If a process unit is external then this property 
		/// represents the ports defined in tab _INPUTEXCHANGEMAPPING 
		/// and tab _OUTPUTEXCHANGEMAPPING
		/// </summary>
		public IList<ExternalConnectionMapping> ExternalConnectionMappings { get; set; }

		/// <summary>
		/// A dictionary where the key is the attribute name
		/// and either true or false represents if attribute for
		/// given name is active or not
		/// </summary>
		public IDictionary<string, bool> PUSpecificAttributes
		{
			get { return _puSpecificAttributes; }
			set { _puSpecificAttributes = value; }
		}
		/// <summary>
		/// A dictionary where the key is the model name 
		/// and value is another dictionary where the key
		/// is an attribute name and either true or false 
		/// represents if attribute for given name is active or not
		/// </summary>
		public IDictionary<string, IDictionary<string, bool>> ModelSpecificAttributes { get; set; }

		/// <summary>
		/// A dictionary where the key is the model name
		/// and value is another dictionary where the key
		/// is an optional parameter name and the value
		/// is the value given for that parameter
		/// </summary>
		public IDictionary<string, IDictionary<string, string>> ModelSpecificExtensions { get; set; }

		/// <summary>
		/// A list of model ids
		/// </summary>
		public IList<string> ModelIds { get; set; }

		private IDictionary<string, bool> _puSpecificAttributes = new Dictionary<string, bool>();

		private List<string> modelNames = new List<string>();

		/// <summary>
		/// A list of model names which this process unit is using
		/// </summary>
		public IList<string> ModelNames { get { return modelNames as IList<string>; } }

		/// <summary>
		/// Sets a given list of model names to the process unit
		/// </summary>
		/// <param name="modelNames">Model names
		/// e.g. IMMUNE stands for Immune Model
		/// </param>
		public void SetModels(IList<string> modelNames)
		{
			// Keeps a copy of the names, then appends a Model per name to Models without clearing
			// it, so a second call adds models after the first set while ModelNames holds only the
			// new names.
			this.modelNames = modelNames.ToList();
			foreach (string s in modelNames)
			{
				Model model = ExcelParser.CreateModel(s);
				model.ParentProcessUnit = this;
				Models.Add(model);
			}
		}

		/// <summary>
		/// Returns the corresponding model by model id
		/// </summary>
		/// <param name="modelId">Model Id e.g. MODEL_1</param>
		/// <returns>Model with given id</returns>
		public Model GetModelById(string modelId)
		{
			// An unknown id gives IndexOf -1, which Math.Max turns into 0, so the first model is
			// returned instead of an error. An empty Models still throws.
			return Models[Math.Max(ModelIds.IndexOf(modelId), 0)];
		}

		/// <summary>
		/// Returns a tuple which consists of corresponding
		/// model id and model, for the given model name
		/// </summary>
		/// <param name="modelName">A model name to be queried</param>
		/// <returns>A tuple where first element returns the model id
		/// and second element returns the corresponding model</returns>
		public Tuple<string, Model> GetModelByName(string modelName)
		{
			for (int i = 0; i < modelNames.Count; i++)
			{
				// The stored name is converted with StringToCPP before comparing, so callers pass
				// the C++ form of the name. ModelIds and Models are indexed in parallel with
				// modelNames and must be kept the same length.
				if (Common.StringToCPP(modelNames[i]) == modelName)
					return Tuple.Create(ModelIds[i], Models[i]);
			}
			// Model and process unit names go into Data so the GUI can show which lookup failed.
			var ex = new GUIFriendlyException("Cannot find model in process unit",
				"@ERROR_SMT_CANNOTFINDMODELINPU", ExceptionSource.ProcessCode);
			ex.Data[ExDataKey.Model] = modelName;
			ex.Data[ExDataKey.ProcessUnit] = Name;
			throw ex;
		}

		/// <summary>
		/// Process unit models as defined in tab process unit structure
		/// </summary>
		public IList<Model> Models { get; private set; }

		/// <summary>
		/// Returns first model
		/// </summary>
		public Model Model { get { return Models[0]; } }

		public ParentedList<StateVariable> StateVariables { get; set; }

		private bool _definesRateArraysChecked = false;

		private SimpleAssignment _codeDefinition = null;

		/// <summary>
		/// Constructs a process unit instance
		/// </summary>
		public ProcessUnit()
		{
			// Collections start empty so later loops and lookups never see null.
			ProcessUnits = new List<ProcessUnit>();
			ModelIds = new List<string>();
			Models = new List<Model>();
			ModelSpecificAttributes = new Dictionary<string, IDictionary<string, bool>>();
			ModelSpecificExtensions = new Dictionary<string, IDictionary<string, string>>();
			ExternalConnectionMappings = new List<ExternalConnectionMapping>();
			Ports = new List<Port>();
			// The default connection list needs its parent set here; the Connections setter only
			// does this for lists assigned later.
			_Connections.Parent = this;
		}

		/// <summary>
		/// Sets process units as child processs units
		/// </summary>
		public IEnumerable<ProcessUnit> ProcessUnits { get; set; }

		private ConnectionList _Connections = new ConnectionList();

		/// <summary>
		/// A list of connections as defined in tab _CONNECTIONS
		/// which includes both external (in) and external (out) connections
		/// </summary>
		public ConnectionList Connections          
		{ 
			get { return _Connections; } 
			set 
			{ 
				_Connections = value;
				// Every replacement list gets this unit as parent, which it needs to resolve its
				// namespace.
				_Connections.Parent = this;
			} 
		}

		private Parameters _parameters = new Parameters();

		/// <summary>
		/// A list of parameters as defined in tab _PARAMETERS
		/// </summary>
		public Parameters Parameters
		{ 
			get { return _parameters; }
			set 
			{ 
				_parameters = value;
				_parameters.Parent = this;
			} 
		}

		/// <summary>
		/// A list of functions which are defined in ParameterFunctions.xlsx
		/// </summary>
		public UniqueDictionary<int, FunctionDefinition> FunctionDefinitions
		{
			get
			{
				// Built fresh on each read; the first model's entries come first, then each child
				// unit's, recursively. A key repeated across them goes to UniqueDictionary.Add.
				var definitionList = new UniqueDictionary<int, FunctionDefinition>();

				if (Model != null)
					foreach (var tuple in Model.FunctionDefinitions)
						definitionList.Add(tuple.Key, tuple.Value);
				
				foreach (var pu in ProcessUnits)
					foreach (var tuple in pu.FunctionDefinitions)
						definitionList.Add(tuple.Key, tuple.Value);
				
				return definitionList;
			}
		}

		private CodeContainer _processUnitCode = new CodeContainer();

		/// <summary>
		/// Contains general process unit code as defined in tab _PUCODE
		/// </summary>
		public CodeContainer ProcessUnitCode
		{ 
			get { return _processUnitCode; }
			set 
			{ 
				_processUnitCode = value;
				_processUnitCode.Parent = this;
			} 
		}

		/// <summary>
		/// Returns true if process unit's attribute Reactive is defined 
		/// and its value is true
		/// </summary>
		internal bool Reactive()
		{
			// A missing key counts as not reactive instead of throwing.
			if (ContainsPUSpecificAttribute("Reactive") && _puSpecificAttributes["Reactive"])
				return true;
			return false;
		}

		/// <summary>
		/// Returns true if process unit specific attributes contains active and false otherwise
		/// </summary>
		/// <param name="attribute">Attribute to be checked</param>
		/// <returns>True if attribute name exists, false otherwise</returns>
		public bool ContainsPUSpecificAttribute(string attribute)
		{
			return _puSpecificAttributes.ContainsKey(attribute);
		}

		/// <summary>
		/// Fills the integrated model code for given process unit
		/// </summary>
		public void FillIntegratedModelCode(ref ModelCodeContainer codeContainer)
		{
			// Array rules must be applied to state variables, the Gujer matrix and measured
			// variables before any code is written from them.
			SetUpArrayDimensions();

			// Only checks that the key exists, so a Reactive attribute set to false still emits
			// state variable code here, unlike Reactive().
			if (ContainsPUSpecificAttribute("Reactive"))
				foreach (StateVariable stateVariable in StateVariables)
					stateVariable.FillIntegratedModelCode(ref codeContainer);

			ProcessUnitCode.FillIntegratedModelCode(ref codeContainer);
			foreach (ProcessUnit pu in ProcessUnits)
				pu.FillIntegratedModelCode(ref codeContainer);
			Parameters.FillIntegratedModelCode(ref codeContainer);
			Connections.FillIntegratedModelCode(ref codeContainer);
			// The first model writes its own code only when the unit has no child units.
			if (Model != null && !ProcessUnits.Any())
				Model.FillIntegratedModelCode(ref codeContainer);
			foreach (string modelName in ModelNames)
			{
				// A fresh model per name is created for inheritance output, wired to this unit,
				// and takes its state variable handling from it.
				Model inheritedModel = ExcelParser.CreateModel(modelName);
				inheritedModel.ParentProcessUnit = this;
				inheritedModel.Parent = this;
				inheritedModel.OverrideSVHandlingFrom(this);
				inheritedModel.FillIntegratedModelCodeForInheritance(ref codeContainer);
			}
		}

		/// <summary>
		/// Util function to return code definition which is expected to contain 
		/// rate arrays definition in Integrated section
		/// </summary>
		private SimpleAssignment GetRateArraysDefinition()
		{
			// The result is cached after the first full search, including a null result. Calls
			// made before the Reactive attribute exists are not cached.
			if (_definesRateArraysChecked)
				return _codeDefinition;

			if (!ContainsPUSpecificAttribute("Reactive"))
				return _codeDefinition;

			foreach (AssignmentBlock codeEntry in _processUnitCode.AssignmentBlocks
				.Where(ce => ce.CodeLocation.Block.Equals("Integrated")).ToList())
			{
				foreach (SimpleAssignment assignment in codeEntry.Assignments)
					if (assignment.Symbol.Contains("rate") && Common.GetArrayRules(assignment.Rules).Count > 0)
					{
						_definesRateArraysChecked = true;

						_codeDefinition = assignment;
						return _codeDefinition;
					}
			}
			_definesRateArraysChecked = true;
			return _codeDefinition;
		}

		private bool _dimensionsSetUp = false;

		private void SetUpArrayDimensions()
		{
			// Runs once per instance, so rules are not applied twice when code is filled more than
			// once.
			if (_dimensionsSetUp)
				return;

			var rateArraysDefinition = GetRateArraysDefinition();
			if (rateArraysDefinition != null)
			{
				// Every state variable of the first model takes the rate array rules.
				foreach (var sv in Model.StateVariables)
					sv.Rules = rateArraysDefinition.Rules;

				Model.GujerMatrix.SetUpArrayDimensions(rateArraysDefinition);

				// The "Reactive" entry is dropped before the rules are passed to measured
				// variables.
				var rules = Model.GujerMatrix.Rules.Where(rule => rule != "Reactive").ToList();
				Model.MeasuredVariables.ApplyRules(rules);
			}
			_dimensionsSetUp = true;
		}

		/// <summary>
		/// Corresponding parent will be given namespace, could be either another process unit or integrated model
		/// </summary>
		public INamespaceProvider Parent { get; set; }

		/// <summary>
		/// Returns namespace for current process unit
		/// </summary>
		public string GetNamespace()
		{
			// An empty namespace marks the top of the tree; each level appends its C++ name plus
			// "..", giving "PU1..PU2.." for a unit PU2 inside PU1.
			if (Parent == null)
				return "";
			return Parent.GetNamespace() + CPPName + "..";
		}

		/// <summary>
		/// Returns integrated model
		/// </summary>
		public IntegratedModel GetContainerIntegratedModel()
		{
			// Needs a Parent; a unit without one throws here.
			return Parent.GetContainerIntegratedModel();
		}

		/// <summary>
		/// Returns self
		/// </summary>
		public ProcessUnit GetContainerProcessUnit()
		{
			return this;
		}

		/// <summary>
		/// Applies the internal connections between process units which
		/// are called connected components
		/// </summary>
		internal void ApplyInternalConnections()
		{
			foreach (Port port in Ports)
			{
				// A port with no rename gets the unit name prefixed, so port IN in unit PU1
				// becomes PU1IN.
				if (string.IsNullOrEmpty(port.RenamedTo))
					port.SetRenamedTo(Name + port.InternalName);

				// Every parameter, assignment, array table row and if-block that mentions the port
				// name has it replaced, so all references follow the rename.
				foreach (var paramList in Parameters.ParameterEntries)
					foreach (Parameter parameter in paramList)
						if (parameter.Symbol.Contains(port.InternalName))
							parameter.Symbol = Common.PortReplacement(parameter.Symbol, port);

				foreach (AssignmentBlock assignmentBlock in ProcessUnitCode.AssignmentBlocks)
					foreach (SimpleAssignment assignment in assignmentBlock.Assignments)
					{
						if (assignment.Symbol.Contains(port.InternalName))
							assignment.Symbol = Common.PortReplacement(assignment.Symbol, port);
						if (assignment.Expression.Contains(port.InternalName))
							assignment.Expression = Common.PortReplacement(assignment.Expression, port);
					}

				foreach (CodeArrayTable table in ProcessUnitCode.ArrayTables)
					foreach (CodeArrayRow row in table.CodeArrayRows)
					{
						if (table.Symbol.Contains(port.InternalName))
							table.Symbol = Common.PortReplacement(table.Symbol, port);
						for (int i = 0; i < row.Expressions.Count; i++)
						{
							if (row.Expressions[i].Contains(port.InternalName))
								row.Expressions[i] = Common.PortReplacement(row.Expressions[i], port);
						}
					}
				foreach (IfBlock ifBlock in ProcessUnitCode.IfBlocks)
				{
					foreach (IfBlockEntry ifBlockEntry in ifBlock.IfBlockEntries)
					{
						// Conditions are replaced without the Contains check that the other fields
						// use.
						ifBlockEntry.Condition = Common.PortReplacement(ifBlockEntry.Condition, port);

						foreach (SimpleAssignment assignment in ifBlockEntry.ConditionalCodes)
						{
							if (assignment.Symbol.Contains(port.InternalName))
								assignment.Symbol = Common.PortReplacement(assignment.Symbol, port);
							if (assignment.Expression.Contains(port.InternalName))
								assignment.Expression = Common.PortReplacement(assignment.Expression, port);
						}

						foreach (CodeArrayRow row in ifBlockEntry.ConditionalArrayCodes)
						{
							for (int i = 0; i < row.Expressions.Count; i++)
							{
								if (row.Expressions[i].Contains(port.InternalName))
									row.Expressions[i] = Common.PortReplacement(row.Expressions[i], port);
							}
						}
					}
				}
			}
			// Children are handled after this unit's own ports.
			foreach (ProcessUnit pu in ProcessUnits)
				pu.ApplyInternalConnections();
		}

		/// <summary>
		/// Returns index of model in process unit's model list
		/// </summary>
		public int ModelIndexFrom(string modelId)
		{
			// Without ModelIds the number is read from the id, so "MODEL_3" gives index 2. A
			// non-numeric id leaves 0, which becomes -1 and throws.
			int index = -1;
			if (ModelIds.Any())
				index = ModelIds.IndexOf(modelId);
			else
			{
				// TrimStart removes any leading characters found in "MODEL_", not the prefix as a
				// whole string.
				Int32.TryParse(modelId.TrimStart("MODEL_".ToCharArray()), out index);
				index--;
			}

			if (index < 0)
			{
				// The message names this class and the parent class, or "-" when there is no
				// parent unit.
				var componentPU = Parent as ProcessUnit;
				throw new Exception(string.Format(SmtMessages.ModelNumberMismatch,	Class,
					(componentPU == null ? "-" : componentPU.Class)));
			}
			return index;
		}

		/// <summary>
		/// Map external connections to its corresponding external process unit
		/// </summary>
		internal void MapExternalConnections()
		{
			foreach (var extConMapping in ExternalConnectionMappings)
			{
				var port = Common.GetPort(Ports, extConMapping.ExternalPortName);
				var otherPort = Common.GetPort(extConMapping.InternalProcessUnit.Ports,
					ExcelParser.GetConnectionPlaceholderName(extConMapping.InternalPUAndPortName));
				// A mapped port whose external port has an empty rename keeps its own name.
				if (port != null && otherPort != null && !port.RenamedTo.Equals(string.Empty))
					otherPort.SetRenamedTo(port.RenamedTo);
			}
			foreach (ProcessUnit pu in ProcessUnits)
				pu.MapExternalConnections();
		}

		/// <summary>
		/// Sets model's structure which are defined in tab generalinfo
		/// </summary>
		/// <param name="structureRows">tab generalinfo represented as a dictionary,
		/// first key is row index from 0..N. The second dictionary represents
		/// one row in tab generalinfo where the second key is the column name in _PUSTRC</param>
		internal void SetModelInfo(List<IDictionary<string, CustomCell>> structureRows)
		{
			// Only component units nested inside another process unit take their models from the
			// structure rows.
			if (Parent == null)
				return;
			var componentPU = Parent as ProcessUnit;
			if (componentPU == null)
				return;

			var cnt = 1;
			
			// Add all constituent models for this processunit
			var models = structureRows.Select(r => r.GetContent("MODELS"));
			var modelNameList = new List<string>();
			foreach (var model in models)
			{
				// Rows marked NO_MODEL get no id, so the numbering stays consecutive: MODEL_1,
				// MODEL_2, and so on.
				if (model == "NO_MODEL")
					continue;

				ModelIds.Add(string.Format("{0}{1}", "MODEL_", cnt++));

				// Add corresponding model from parent process unit
				var parentModelIndex = componentPU.ModelIds.IndexOf(model);
				// Each row's model must name an id of the parent unit, or the whole setup fails.
				if (parentModelIndex == -1)
					throw new Exception(string.Format(SmtMessages.ModelNumberMismatch, 
						Class, componentPU.Class));

				modelNameList.Add(componentPU.ModelNames[parentModelIndex]);
			}
			SetModels(modelNameList);
		}

		/// <summary>
		/// Overrides process unit specific attributes for given structure row
		/// user can either set these in tab generalinfo or _PUSTRC
		/// </summary>
		/// <param name="structureRow">Represents the row in tab generalinfo as a dictionary
		/// where the key is the column name in _PUSTRC and value is the corresponding value</param>
		internal void OverridePuSpecificAttributes(IDictionary<string, CustomCell> structureRow)
		{
			// Only keys that already exist are overridden; new columns in the row are ignored. A
			// cell that does not convert keeps the current value.
			PUSpecificAttributes = PUSpecificAttributes.ToDictionary(attr => attr.Key,
				attr => structureRow.ContainsKey(attr.Key) ? 
				structureRow[attr.Key].UnformattedValue.ToBool(attr.Value) : attr.Value);
		}

		/// <summary>
		/// Overrides model specific attributes for given structure rows
		/// user can either set these in tab generalinfo or _MODELSTRC
		/// </summary>
		/// <param name="structureRows">Represents the rows in tab generalinfo as dictionaries
		/// where the key is the column name and value is the corresponding value</param>
		internal void OverrideModelSpecificAttributes(List<IDictionary<string, CustomCell>> structureRows)
		{
			// A unit with no model ids has nothing to override.
			if (!ModelIds.Any())
				return;
			
			int modelIdx = 0;
			foreach (var structureRow in structureRows)
			{
				var modelNameCell = structureRow.GetCell("MODELS");
				// Rows map to ModelNames by position, so the rows must be in model order, with no
				// more rows than names.
				var modelName = ModelNames[modelIdx++];
				var modelColumIndex = modelNameCell.GetColumnNumber();

				// Only cells to the right of the MODELS column are read as model settings.
				structureRow.Where(
					cellInfo => cellInfo.Value.GetColumnNumber() > modelColumIndex)
						.ToList().ForEach(
					cellInfo =>
					{
						if (StringConstants.InheritParams.Contains(cellInfo.Key))
							ModelSpecificAttributes[modelName][cellInfo.Key] = cellInfo.Value.UnformattedValue.ToBool(false);
						else
							ModelSpecificExtensions[modelName][cellInfo.Key] = cellInfo.Value.UnformattedValue;
					});
			}
		}

		/// <summary>
		/// Sets connections and prepares external process unit mappings
		/// </summary>
		/// <param name="internalConnections">All internal connections</param>
		/// <param name="externalConnections">All external connections</param>
		internal void SetConnections(List<Connection> internalConnections,
			List<Connection> externalConnections)
		{
			Connections = new ConnectionList();
			// Union drops duplicates, so a connection in both lists is kept once.
			Connections.ConnectionEntries = internalConnections.Union(externalConnections).ToList();
			Connections.Parent = this;

			ExternalConnectionMappings = externalConnections.Select(
				xc => new ExternalConnectionMapping()
				{
					InternalProcessUnit = xc.Name == xc.FromPort ? xc.ToPU : xc.FromPU,
					ExternalPortName = xc.Name,
					InternalPUAndPortName = xc.Name == xc.FromPort ? xc.ToPort : xc.FromPort

				}).ToList();
		}

		/// <summary>
		/// Return process unit for given connection name
		/// </summary>
		/// <param name="connectionName">Name of connection</param>
		/// <returns>Process unit</returns>
		internal ProcessUnit ComponentFromConnection(string connectionName)
		{
			string componentName = NameFromConnection(connectionName);
			// Returns this unit when no child has the prefix name, including names without "..".
			var pu = ProcessUnits.FirstOrDefault(p => p.Name == componentName);
			if (pu != null)
				return pu;
			return this;
		}

		/// <summary>
		/// Returns name of process unit from given connection name
		/// the naming convention for connections is PU1..PORT1
		/// </summary>
		/// <param name="connectionName">Connection name</param>
		/// <returns>Process unit name from given connection</returns>
		public string NameFromConnection(string connectionName)
		{
			// Takes the text before the first "..", so "PU1..PORT1" gives "PU1".
			return connectionName.Split(new[] { ".." }, StringSplitOptions.None)[0];
		}

		/// <summary>
		/// Gets model name from model id
		/// </summary>
		public string ModelNameFrom(string modelId)
		{
			// NO_MODEL gives an empty name instead of a lookup.
			if (modelId != "NO_MODEL")
				return ModelNames[ModelIndexFrom(modelId)];
			return "";
		}
	}
}
