using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.ComponentModel;
using System.Xml;

using Sumo;
using Sumo.Support.EventArguments;
using Sumo.Support.DataManipulation;
using Sumo.Support.Undomanager;
using Sumo.Support.Conversion;
using Sumo.Support.Logging;
using Sumo.Support.Initialization;
using static Sumo.Support.Initialization.GlobalSumo;
using Sumo.Support;
using Sumo.SumoExport;
using Sumo.Logic.Plants.Commands;
using Sumo.Logic.Models;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.GUI;
using Sumo.GUI.Basic.EquationDefinitions;
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.GUI.Panels.PlantConfiguration.Commands;
using Sumo.Engine;

namespace Sumo.Logic.Plants
{
	/// <summary>
	/// This class contains the methods and properties related to the content of the
	/// plant file.
	/// In particular it holds multiple instances of <see cref="Connector"/> and
	/// <see cref="ProcUnit"/> for all the objects in the plant and the list of the model parameters.
	/// </summary>
	internal class WorkingTable
	{
		#region Public properties

		private BasicProject _project;
		/// <summary>Loaded project.</summary>
		public BasicProject Project { get { return _project; } }

		/// <summary>Is this plant definition the same as final? This flag tells that some models have been changed.</summary>
		public bool IncompatibleLoad { get; set; }

		/// <summary>Filename of the Save file.</summary>
		public string SaveFile { get; set; }

		private string _plantinstance = "Plant";

		/// <summary>The instance name of the main plant. Defaults to Plant. Must be a valid SuStructure identifier.</summary>
		public string PlantInstanceName
		{
			get { return _plantinstance; }
			private set { _plantinstance = value; }
		}

		private Dictionary<int, ProcUnit> _units = new Dictionary<int, ProcUnit>();
		/// <summary>Dictionary containing all ProcUnits in this plant.</summary>
		public Dictionary<int, ProcUnit> Units { get { return _units; } }

		private Dictionary<int, Pipe> _pipes = new Dictionary<int, Pipe>();
		/// <summary>Dictionary containing all Pipes in this plant.</summary>
		public Dictionary<int, Pipe> Pipes { get { return _pipes; } }

		/// <summary>List of ProcUnits and pipe units for GUI display.</summary>
		public UnitPalette UnitPalette { get; set; }

		/// <summary>List of available models.</summary>
		public ModelPalette ModelPalette { get; set; }

		private Model _globalmodel = null;
		/// <summary>The model used for all unit operations that don't specify their own model</summary>
		public Model GlobalModel
		{
			get { return _globalmodel; }
			set 
			{ 
				_globalmodel = value;
				// Invoked on every assignment, even when the same model is set again.
				GlobalModelChanged.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>Event triggered when the global model is changed</summary>
		public Event GlobalModelChanged = new Event(true);

		/// <summary>Event triggered when a unit is added or deleted</summary>
		public Event<ProcUnitArgs> UnitBeingAdded = new Event<ProcUnitArgs>(true);
		/// <summary>Event triggered when a unit is added or deleted</summary>
		public Event<ProcUnitArgs> UnitBeingDeleted = new Event<ProcUnitArgs>(true);

		/// <summary>Event triggered when a pipe is added or deleted</summary>
		public Event<PipeEventArgs> PipeBeingDeleted = new Event<PipeEventArgs>(true);

		private Dictionary<string, int> _nextuid = new Dictionary<string, int>();
		
		
		private int _nextwid = 1;
		private int _nextpid = 1;

		/// <summary>Next number for Process Unit.</summary>
		public int NextPID { get { return _nextpid++; } set { _nextpid = value; } }

		private string _gp = "";

		/// <summary>The name of the gas phase set with the geg -gp command. Default is "default": "gp".</summary>
		public string GasPhase
		{
			get { return _gp; }
			set { _gp = value; }
		}

		private LanguageSupport _lang = LanguageSupport.Instance();
		private UndoManager _undomanager = UndoManager.Instance;

		/// <summary>This dictionary stores optional model commands (using the set command).</summary>
		public Dictionary<string, string> CoreSet { get; private set; }

		// Special magic Process Units
		/// <summary>The Plantwide object which controls system options and plantwide inputs</summary>
		public ProcUnit Plantwide { get { return _units[-1]; } }

		/// <summary>The Energy Center object which controls all energy related options</summary>
		public ProcUnit EnergyCenter { get { return _units[-2]; } }

		/// <summary>The Cost Center object which allows you to control some cost options, and holds the cost set tag information</summary>
		public ProcUnit CostCenter { get { return _units[-3]; } }

		/// <summary>The object that controls the global SRT settings</summary>
		public ProcUnit SRTUnit { get { return _units[-4]; } }

		/// <summary>The object that controls the global FlowDep settings</summary>
		public ProcUnit FlowDepUnit { get { return _units[-5]; } }

		/// <summary>Global attributes are those which trigger the engine to ''pair up'' models (e.g. pH turned on loads pH models) </summary>
		public Dictionary<string, Attribute<bool>> GlobalAttributes { get; private set; }

		/// <summary>Count of real Process Units used in the simulation.</summary>
		/// <remarks>This returns the non-unused number of units in the system</remarks>
		public int RealUnitCount { get { return Units.Count - 5; /* hardcoded number of magic units */ } }

		#endregion

		#region Private properties

		#region Plant Navigation

		#region Private members

		private List<XmlNode> _delayedLoad = new List<XmlNode>();
		private Dictionary<int, string> _wannabeunits = new Dictionary<int, string>();

		#endregion

		#endregion

		#endregion

		#region Constructor

		/// <summary>
		/// Constructs a new plant. The new plant will have a plant-wide unit with all
		/// parameters and inputs being set to default values.
		/// </summary>
		public WorkingTable(ProtoEngine engine)
		{
			SaveFile = "";
			this.UnitPalette = UnitPalette.Instance();
			ModelPalette = ModelPalette.Instance();


			//Make sure decimal seperator is the same as the engine

			HumanToAsciiConversion.DecimalSeparator = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;

			this.PlantInstanceName = "Plant";

			CoreSet = new Dictionary<string, string>();

			engine.SystemStateLoaded.RegisterPermanent(OnSystemStateLoaded);

			//Init the attributes dictionary
			GlobalAttributes = new Dictionary<string, Attribute<bool>>();
		}

		public bool GetGlobalAttributeValue(string name)
		{
			if (!GlobalAttributes.ContainsKey(name))
				return false;
			return GlobalAttributes[name].Value;
		}


		#region Event handlers

		/// <summary>
		/// When we load a model from a file, it doesn't match what the engine currently expects.
		/// Belatedly reconcile the two. This should get called even if nothing changed though.
		/// </summary>
		public void OnSystemStateLoaded(object sender, StringEventArgs e)
		{
			// Assumes the sender is a ProtoEngine; any other sender makes core null and throws.
			SumoCore core = (sender as ProtoEngine).Core;
			
			//For each parameter that now has a variable attached
			foreach (Variable v in core.Variables.Values)
			{
				if (v.Parameter != null)
				{
					//take over the value which is in the core
					v.Parameter.LastSentValue = core.CSumo_Var_Get(v.FullName);
				}
			}
		}

		#endregion

		#endregion

		#region Public helper methods

		/// <summary>
		/// Determines whether the unit is the plantwide unit.
		/// </summary>
		/// <param name="pu">The ProcUnit to test</param>
		/// <returns>TRUE if the unit is the plantwide unit</returns>
		public bool IsPlantwide(ProcUnit pu)
		{
			return (pu != null) && (pu.Name == "");
		}

		/// <summary>
		/// Gets the unit with the specified identifier.
		/// </summary>
		/// <param name="id">ID of the searched unit</param>
		/// <returns>The ProcUnit with the specified identifier or NULL if it does not exist</returns>
		public ProcUnit GetUnitByID(int id) 
		{ 
			return _units.ContainsKey(id)? _units[id] : null;
		}

		/// <summary>
		/// Gets the pipe with the specified identifier.
		/// </summary>
		/// <param name="id">ID of the searched pipe</param>
		/// <returns>The Pipe with the specified identifier or NULL if it does not exist</returns>
		public Pipe GetPipeByID(int id)
		{
			return _pipes.ContainsKey(id) ? _pipes[id] : null;
		}

		/// <summary>TRUE if given ID is already used by a pipe or a unit.</summary>
		public bool IsIDused(int id)
		{
			return _units.ContainsKey(id) || _pipes.ContainsKey(id);
		}

		/// <summary>
		/// Gets the unit with the specified visible name.
		/// </summary>
		/// <param name="name">The visible name of the searched unit</param>
		/// <returns>The ProcUnit with the specified visible name or NULL if it does not exist</returns>
		public ProcUnit GetUnitByVisibleName(string name)
		{
			foreach (ProcUnit pu in Units.Values)
			{
				if (name == pu.VisibleName)
					return pu;
			}
			return null;
		}

		/// <summary>
		/// Gets the unit with the specified incode name.
		/// </summary>
		/// <param name="name">The visible name of the searched unit</param>
		/// <returns>The ProcUnit with the specified incode name or NULL if it does not exist</returns>
		public ProcUnit GetUnitByIncodeName(string name)
		{
			foreach (ProcUnit pu in Units.Values)
			{
				if (name == pu.Name)
					return pu;
			}
			return null;
		}
		
		/// <summary>
		/// Determines wheter there is a unit at that position.
		/// </summary>
		/// <param name="x">Horizontal coordinate</param>
		/// <param name="y">Vertical coordinate</param>
		/// <returns>The ProcUnit at the given coordinates or NULL if no unit has
		/// been found there.</returns>
		public ProcUnit IsUnit(float x, float y)
		{
			foreach (ProcUnit pu in _units.Values)
			{
				// The hit area reaches 12 units above Top, so that clicking on a unit's label also
				// selects the unit.
				if (x >= pu.Left && x < (pu.Left + pu.Width) &&
					y > (pu.Top - 12f) && y < (pu.Top + pu.Height))
					return pu;
			}
			return null;
		}

		/// <summary>
		/// Checks that the name is allowed for the unit or pipe with the given id
		/// </summary>
		/// <param name="label">The name to test</param>
		/// <param name="id">Unit or pipe id</param>
		/// <returns>The type of invalidity detected (NoNameGiven means allowed name)</returns>
		public AllowedNameResult AllowedLabel(string label, int id)
		{
			// Labels only need to be unique among units and pipes other than the one with this id,
			// and must not match a model name. Names are checked more strictly in AllowedName.
			if (string.IsNullOrWhiteSpace(label))
				return AllowedNameResult.NoNameGiven;

			foreach (ProcUnit pu in Units.Values)
			{
				if (id != pu.Identifier && label == pu.Label)
					return AllowedNameResult.ProcUnitName;
			}

			foreach (Pipe pu in Pipes.Values)
			{
				if (id != pu.Identifier && label == pu.Label)
					return AllowedNameResult.PipeName;
			}

			if (ModelPalette.Instance().GetModel(label) != null)
				return AllowedNameResult.ModelName;

			return AllowedNameResult.Valid;
		}

		/// <summary>
		/// Finds a suitable alternative for labelling a process unit
		/// </summary>
		/// <param name="label">Wanted label</param>
		/// <param name="id">Unit or pipe id for which we suggest alternatives</param>
		/// <returns>The first allowed label</returns>
		public string FirstAllowedLabel(string label, int id)
		{
			if (AllowedLabel(label, id) == AllowedNameResult.Valid)
				return label;

			// Suffixes start at 2, so a taken label "Tank" becomes "Tank2", then "Tank3", and so
			// on.
			int i = 2;
			string testname = label + i;
			while (AllowedLabel(testname, id) != AllowedNameResult.Valid)
			{
				i++;
				testname = label + i;
			}
			return testname;
		}

		/// <summary>
		/// Checks that the name is allowed for the unit
		/// </summary>
		/// <param name="name">The name to test</param>
		/// <param name="unit">Unit for which we check the name</param>
		/// <returns>The type of invalidity detected (NoNameGiven means allowed name)</returns>
		public AllowedNameResult AllowedName(string name, ProcUnit unit)
		{
			if (unit == null)
				return AllowedNameResult.NoNameGiven;
			if (String.IsNullOrEmpty(name))
				return AllowedNameResult.NoNameGiven;
			if (unit.Name == name)
				return AllowedNameResult.SameAsPrev;

			string trimmed = name;
			if (Constants.ProcUnit.ValidCharsInPlantV4Name.IsMatch(trimmed) == false)
				return AllowedNameResult.InvalidCharacter;
			if (trimmed.StartsWith("_") || trimmed.EndsWith("_"))
				return AllowedNameResult.StartsWithSpecial;
			if (trimmed.Contains("__"))
				return AllowedNameResult.InvalidCharacter;

			// Usability of the SRTDataObject
			if (trimmed == "param")
				return AllowedNameResult.Keyword;

			// check the model name - it might clash if it has a name
			// with the same name as a procesunit
			Model model = ModelPalette.Instance().GetModel(trimmed);
			if (model != null)
				return AllowedNameResult.ModelName;
			foreach (Pipe pipe in this._pipes.Values)
			{
				if (pipe.Name == name)
					return AllowedNameResult.PipeName;
			}
			foreach (ProcUnit pu2 in this._units.Values)
			{
				if (name == pu2.Name)
					return AllowedNameResult.ProcUnitName;
			}
			return AllowedNameResult.Valid;
		}

		/// <summary>
		/// Takes back the name number reserved for the unit's component type
		/// </summary>
		/// <param name="unit">The unit to cancel</param>
		public void CancelAddingUnit(ProcUnit unit)
		{
			// Undoes only the counter step for this component name. If AddUnit tried several
			// names, the counter is still ahead by the extra attempts.
			_nextuid[unit.Shared.MultiPU.CompName]--;
		}

		/// <summary>
		/// Adds unit to the working table.
		/// </summary>
		/// <param name="pu">The new unit to add.</param>
		public ProcUnit AddUnit(ProcUnit protoType, bool autochoose)
		{
			Dictionary<string, Attribute<string>> coreTagOverrides = new Dictionary<string,Attribute<string>>();
			if (autochoose)
			{
				protoType = protoType.Shared.MultiPU.ModelBased.ChoosePrototype(this, out coreTagOverrides);
			}
			else
			{
				//Sanity Check - should be OK for existing models
				protoType.Shared.MultiPU.ModelBased.IsValidModelForUnit(this, protoType, out coreTagOverrides);
			}

			ProcUnit pu = protoType.Clone(this);
			// SameUnit maps the prototype to its clone; NewPlantwide sets the same mapping for the
			// special units.
			pu.SameUnit[protoType] = pu;

			// The clone keeps the prototype's Identifier; -1 marks one that still needs an ID.
			// NextPID's getter returns the current value and then increments it.
			if (pu.Identifier == -1)
				pu.Identifier = NextPID;
			pu.ShowName = SumoSettings.WorkingTableSettings.ShowProcUnitNames && protoType.ShowName;
			pu.Parent = this;

			//
			//OLD NAME
			//

			AllowedNameResult allowed = AllowedNameResult.InvalidCharacter;
			string testname = "";
			pu.Name = "";


			// Each attempt uses one number from the counter for this component name. If a
			// candidate is taken, the next number is tried, so the counter keeps moving until a
			// free name is found.
			while (allowed != AllowedNameResult.Valid)
			{
				int unique = 0;

				// this ensures that unit names will be denoted as H1, H2, H3 and pipe
				// denoted P1, P2, P3 so each unit has a unique name
				if (_nextuid.ContainsKey(pu.Shared.MultiPU.CompName) && _nextuid[pu.Shared.MultiPU.CompName] > 1)
				{
					unique = _nextuid[pu.Shared.MultiPU.CompName];
					_nextuid[pu.Shared.MultiPU.CompName]++;
				}
				else
				{
					unique = 1;
					_nextuid[pu.Shared.MultiPU.CompName] = 2;
				}
				testname = HumanToAsciiConversion.Translate(pu.Shared.MultiPU.CompName + unique, "_");
				// Underscores are stripped after translation because AllowedName rejects leading,
				// trailing and double underscores.
				testname = testname.Replace("_","");

				allowed = AllowedName(testname, pu);
			}

			pu.Name = testname;

			//
			// OLD LABEL
			//

			string parametername = pu.Shared.MultiPU.CompName.Trim();
			pu.Label = FirstAllowedLabel(LanguageSupport.Instance().TranslateEntryWithDefault(parametername, parametername), pu.Identifier);

			// Grouping makes the add and the handlers of UnitBeingAdded a single undo step.
			GroupCommand _oldundocommands = _undomanager.BeginGroupCommandExecution(new GroupCommand());

			_undomanager.Execute(new AddUnitCommand(_project, this, pu));
			UnitBeingAdded.Invoke(this, new ProcUnitArgs(pu));

			_undomanager.FinishGroupCommandExecution();

			return pu;
		}

		/// <summary>
		/// Checks that the name is allowed for the pipe.
		/// </summary>
		/// <param name="name">The name to test</param>
		/// <param name="pipe">Pipe for which we check the name</param>
		/// <returns>The type of invalidity detected (NoNameGiven means allowed name)</returns>
		public AllowedNameResult AllowedName(string name, Pipe pipe)
		{
			if (pipe == null)
				return AllowedNameResult.NoNameGiven;
			if (String.IsNullOrEmpty(name))
				return AllowedNameResult.NoNameGiven;
			if (pipe.Name == name)
				return AllowedNameResult.SameAsPrev;

			string trimmed = name;
			if (Constants.ProcUnit.ValidCharsInPlantV4Name.IsMatch(trimmed) == false)
				return AllowedNameResult.InvalidCharacter;
			if (trimmed.StartsWith("_") || trimmed.EndsWith("_"))
				return AllowedNameResult.StartsWithSpecial;
			if (trimmed.Contains("__"))
				return AllowedNameResult.InvalidCharacter;

			// check the model name - it might clash if it has a name
			// with the same name as a procesunit
			Model model = ModelPalette.Instance().GetModel(trimmed);
			if (model != null)
				return AllowedNameResult.ModelName;
			foreach (Pipe pipe2 in this._pipes.Values)
			{
				if (pipe2.Name == name)
					return AllowedNameResult.PipeName;
			}
			foreach (ProcUnit pu2 in this._units.Values)
			{
				if (name == pu2.Name)
					return AllowedNameResult.ProcUnitName;
			}
			return AllowedNameResult.Valid;
		}

		/// <summary>
		/// Removes pipe from the graph, but still keeps as an object.
		/// </summary>
		/// <param name="pipe">The pipe to disconnect.</param>
		public void Disconnect(Pipe pipe)
		{
			GroupCommand _oldundocommands = _undomanager.BeginGroupCommandExecution(new GroupCommand());

			PipeBeingDeleted.Invoke(this, new PipeEventArgs(pipe));

			//When the entire plant unit is deleted, we already delete the pipe as well. No need to do this anymore.
			if(_units.ContainsKey(pipe.Identifier))
				EV_UnitBeingDeleted(_units[pipe.Identifier]);

			_undomanager.Execute(new PipeDisconnectCommand(_project, this, pipe));

			_undomanager.FinishGroupCommandExecution();
		}

		/// <summary>
		/// Connects two connectors with a pipe.
		/// </summary>
		/// <param name="A">First connector</param>
		/// <param name="B">Second connector</param>
		/// <param name="name">Custom name of the pipe. Pass NULL for automatic naming.</param>
		/// <returns>Newly created Pipe object. If Null is returned, connection was not successful.</returns>
		public Pipe Connect(Connector A, Connector B, string name = null)
		{
			// Take care of connectors sorting.
			Connector input;
			Connector output;
			// Sorts the ends into input and output. One input and one output is accepted in either
			// order; two of the same direction are rejected.
			if (A.CType == ConIO.Inp)
			{
				if (B.CType == ConIO.Inp)
				{
					return null; // 2 inputs
				}
				else
				{
					input = A;
					output = B;
				}
			}
			else
			{
				if (B.CType == ConIO.Outp && A.CType == ConIO.Outp)
				{
					return null; // 2 outputs
				}
				else
				{
					output = A;
					input = B;
				}
			}

			// Both connectors must carry the same medium type. A connector that already has a pipe
			// also rejects the connection, so each connector holds at most one pipe.
			if (A.AType != B.AType) { return null; }

			if (input.Pipes.Count > 0) { return null; }
			if (output.Pipes.Count > 0) { return null; }

			GroupCommand _oldundocommands = _undomanager.BeginGroupCommandExecution(new GroupCommand());

			// Create new unit for the pipe (after swap!).
			// Do not move this unit creation
			ProcUnit protoTypepu = this.UnitPalette.GetPipeUnit(A.AType);
			// The pipe unit must be created after the input/output swap; its identifier becomes
			// the pipe's identifier, so pipe and pipe unit share one ID.
			ProcUnit newUnit = AddUnit(protoTypepu, true);
			newUnit.ShowName = false;

			Pipe newPipe = new Pipe();
			newPipe.ShowName = SumoSettings.WorkingTableSettings.ShowPipeNames;
			newPipe.Input = input;
			newPipe.Output = output;
			newPipe.Identifier = newUnit.Identifier;
			newPipe.Parent = this;

			if (name == null || String.IsNullOrEmpty(name))
			{
				// If one of the endpoints is an external port we get the name from there.
				if (A.Owner.Shared.Category != "EXTERNALPORTS" &&
					B.Owner.Shared.Category != "EXTERNALPORTS")
				{
					string testname = "";
					bool unique = true;
					do
					{
						// _nextwid only grows, so deleted pipe names are not reused until
						// NewDocument resets the counter.
						testname = "Pipe" + _nextwid++;
						unique = true;

						foreach (Pipe p in this.Pipes.Values)
						{
							if (p.Name == testname)
							{
								unique = false;
								break;
							}
						}
					}
					while (!unique);
					newPipe.Name = testname;
				}
			}
			else
			{
				newPipe.Name = name;
			}

			if (A.AType == "L")
			{
				newPipe.PipeStyle = new LiquidPipeStyle("Water");
			}
			else if (A.AType == "G")
			{
				newPipe.PipeStyle = new GasPipeStyle("Gas");
			}
			else if (A.AType == "E")
			{
				newPipe.PipeStyle = new EnergyPipeStyle("Energy");
			}
			else
			{
				if (FilePipeStyle.RegisteredStyles.ContainsKey(A.AType))
				{
					newPipe.PipeStyle = FilePipeStyle.RegisteredStyles[A.AType].Clone(A.AType);
				}
				else
				{
					newPipe.PipeStyle = new SolidPipeStyle("Solid");
				}
			}
			newPipe.Label = FirstAllowedLabel(newPipe.Name, newPipe.Identifier);
			newUnit.Label = newPipe.Label;

			_undomanager.Execute(new PipeConnectCommand(_project, this, newPipe));
			_undomanager.FinishGroupCommandExecution();

			return newPipe;
		}

		/// <summary>
		/// Changes the pipe width.
		/// </summary>
		/// <param name="pipe">The pipe.</param>
		/// <param name="newwidth">The newwidth.</param>
		public void ChangePipeWidth(Pipe pipe, float newwidth)
		{
			_undomanager.Execute(new ChangePipeWidthCommand(_project, pipe, newwidth));
		}

		/// <summary>
		/// Changes the pipe input connector (as opposed to reconnecting existing connection).
		/// </summary>
		/// <param name="pipe">The pipe to change.</param>
		/// <param name="newconn">New connector.</param>
		public void ChangePipeInput(Pipe pipe, Connector newcon)
		{
			if (newcon.CType != ConIO.Inp) { return; }
			if (newcon.Pipes.Count > 0) { return; }
			_undomanager.Execute(new ChangePipeInputCommand(_project, pipe, newcon));
		}

		/// <summary>
		/// Changes the pipe output connector.
		/// </summary>
		/// <param name="pipe">The pipe to change.</param>
		/// <param name="newconn">New connector.</param>
		public void ChangePipeOutput(Pipe pipe, Connector newcon)
		{
			if (newcon.CType != ConIO.Outp) { return; }
			if (newcon.Pipes.Count > 0) { return; }
			_undomanager.Execute(new ChangePipeOutputCommand(_project, pipe, newcon));
		}



		/// <summary>
		/// Removes a Pipe from a specified Connector.
		/// </summary>
		/// <param name="c">The connector.</param>
		public void DisconnectAll(Connector c)
		{
			GroupCommand _oldundocommands = _undomanager.BeginGroupCommandExecution(new GroupCommand());
			// Disconnect is expected to remove the pipe from c.Pipes; otherwise this loop does not
			// end.
			while (c.Pipes.Count > 0)
			{
				this.Disconnect(c.Pipes[0]);
			}
			_undomanager.FinishGroupCommandExecution();
		}

		#endregion

		#region File operations

		/// <summary>
		/// Write the plant definition to file.
		/// </summary>
		/// <param name="filename">The name of save file. May not include path.</param>
		/// <param name="datapath">The data path of the project, into which the INP file is saved (not used yet).</param>
		public string SavePlantXML(string filename, string datapath)
		{
			this.SaveFile = filename;

			StringBuilder fullnames = new StringBuilder();
			FileBuilder fb = null;

			try
			{
				fb = new FileBuilder(filename);
			}
			catch (Exception)
			{
				throw new IOException(_lang.Translate("@ERROR_DRAWINGBOARD_IO_FILEWRITE", new string[] { filename }));
			}

			fb.Append("<plantdefinition");
			ProjectXmlHelper.AddXmlParam(fb, "name", this.PlantInstanceName);

			// because of how conversion factors are handled, we need to bump this
			ProjectXmlHelper.AddXmlParam(fb, "version", "4.3");
			ProjectXmlHelper.AddXmlParam(fb, "gasphase", this.GasPhase);

			if (null == GlobalModel)
				ProjectXmlHelper.AddXmlParam(fb, "globalmodel", "(null)");
			else
				ProjectXmlHelper.AddXmlParam(fb, "globalmodel", GlobalModel.Name);

			ProjectXmlHelper.AddXmlParam(fb, "nextpid", _nextpid.ToString());
			fb.Append(">\n");

			//Save global attributes
			ProjectXmlHelper.StartXmlTag("  ", fb, "attributes");
			fb.Append(">\n");
			foreach (KeyValuePair<string, Attribute<bool>> kvp in GlobalAttributes)
			{
				ProjectXmlHelper.StartXmlTag("    ", fb, "attribute");
					ProjectXmlHelper.AddXmlParam(fb, "key", kvp.Key);
					ProjectXmlHelper.AddXmlParam(fb, "value", kvp.Value.Value.ToString());
				fb.Append("/>\n");
			}
			ProjectXmlHelper.CloseXmlTag(fb, "attributes");

			foreach (ProcUnit pu in _units.Values)
			{
				pu.ObjectXML(fb, "  ", datapath);
				fullnames.Append(pu.Name);
			}

			foreach (Pipe pipe in _pipes.Values)
			{
				pipe.ObjectXML(fb, "  ");
			}

			// write the plantwide model
			if (GlobalModel != null)
			{
				GlobalModel.ObjectXML(fb, "  ");
			}

			fb.Append("</plantdefinition>\n");
			fb.Close();

			// The returned hash covers the unit names in dictionary order, so renaming or adding a
			// unit changes it.
			return DConv.MD5ofString(fullnames.ToString());
		}

		/// <summary>
		/// Makes an empty table.
		/// </summary>
		public void NewDocument(BasicProject project)
		{
			this._project = project;

			this._units.Clear();
			this._pipes.Clear();

			_undomanager.Clear();

			// now we reset some bizarre naming logic
			this._nextuid.Clear();
			this._nextwid = 1;
			this._nextpid = 1;

			// set the last undo command to null or it will not update the selected properties unit to the correct one (the absolute default)
			// when clicking/undoing into the drawingboard after loading a new plant
			_undomanager.LastExecutedCommand = null;

			IncompatibleLoad = false;
			GasPhase = "default";
			ModelPalette.ResetAll();
			_wannabeunits.Clear();

			NewPlantwide();
		}

		/// <summary>
		/// "Manually" add the PlantWide, CostCenter, and EnergyCenter units prototypes and clone them into the working table.
		/// </summary>
		public void NewPlantwide()
		{
			// With an empty palette no special units are created, and the properties Plantwide
			// through FlowDepUnit would throw KeyNotFoundException.
			if(UnitPalette.Instance().Units.Count > 0)
			{
				// Add the plantwide magic unit (ID = -1)
				// Do not call the standard AddUnit("PLANTWIDE") function from this class, as it will cause the magic unit to be renamed
				string last = "";
				try
				{
					last = "PlantFactory";
					ProcUnit pu = UnitPalette.Instance().Units["plantfactory"].Clone(this);
					pu.ShowName = false;
					pu.Name = "";
					pu.Label = "Plantwide";
					pu.Identifier = -1;
					pu.SameUnit[UnitPalette.Instance().Units["plantfactory"]] = pu;
					_units.Add(pu.Identifier, pu);

					last = "Energy center";
					ProcUnit eu = UnitPalette.Instance().Units["energy center"].Clone(this);
					eu.Name = "EnergyCenter";
					eu.Label = "Energy center";
					eu.ShowName = false;
					eu.Identifier = -2;
					eu.SameUnit[UnitPalette.Instance().Units["energy center"]] = eu;
					_units.Add(eu.Identifier, eu);

					last = "Cost center";
					ProcUnit eu2 = UnitPalette.Instance().Units["cost center"].Clone(this);
					eu2.Name = "CostCenter";
					eu2.Label = "Cost center";
					eu2.ShowName = false;
					eu2.Identifier = -3;
					eu2.SameUnit[UnitPalette.Instance().Units["cost center"]] = eu2;
					_units.Add(eu2.Identifier, eu2);

					last = "SRTIcon";
					ProcUnit eu3 = UnitPalette.Instance().Units["srticon"].Clone(this);
					eu3.ShowName = false;
					eu3.Name = "";
					eu3.Label = "SRT";
					eu3.Identifier = -4;
					eu3.SameUnit[UnitPalette.Instance().Units["srticon"]] = eu3;
					_units.Add(eu3.Identifier, eu3);

					last = "FlowDepIcon";
					ProcUnit fu = UnitPalette.Instance().Units["flowdepicon"].Clone(this);
					fu.ShowName = false;
					fu.Name = "";
					fu.Label = "Flow Dependence";
					fu.Identifier = -5;
					fu.SameUnit[UnitPalette.Instance().Units["flowdepicon"]] = fu;
					_units.Add(fu.Identifier, fu);
				}
				catch (Exception ex)
				{
					SumoMessageBox.Show("Failed to load " + last + ". The software will not start. Check the log for details.");
					SumoLogger.LogException(ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Should this unit appear on the main DrawingBoard?
		/// </summary>
		public bool IsUnitShown(ProcUnit pu)
		{
			// if it's a pipe, no
			if (this.UnitPalette.IsPipeUnit(pu))
				return false;
			
			// if it's an energy unit and energy turned off, no
			if (!GetGlobalAttributeValue("Energy") && pu.Shared.MultiPU.ProcUnitType == ProcUnitType.Energy)
				return false;

			// else, yes
			return true;
		}

		/// <summary>
		/// Gets the boundaries of the plant.
		/// Collects the lowest and highest x and y coordinates of all elements.
		/// </summary>
		public RectangleF GetPlantBoundaries()
		{
			float left = float.PositiveInfinity;
			float top	= float.PositiveInfinity;
			float right	= float.NegativeInfinity;
			float bottom = float.NegativeInfinity;

			foreach (ProcUnit pu in this.Units.Values)
			{
				// Ignore secrets
				if (pu.Identifier < 0)
					continue;

				//Ignore hidden units (like energy when turned off)
				if (!IsUnitShown(pu))
					continue;

				if (pu.Left < left)
					left = pu.Left;

				// Room is left above each unit for its label, in line with IsUnit's 12-pixel
				// allowance above the unit.
				if (pu.Top - Constants.DPI.DefaultFontHeight < top) //Leave space for Label over top of process unit
					top = pu.Top - Constants.DPI.DefaultFontHeight;

				if (pu.Left + pu.Width > right)
					right = pu.Left + pu.Width;

				if (pu.Top + pu.Height > bottom)
					bottom = pu.Top + pu.Height;
			}

			foreach (Pipe p in this.Pipes.Values)
			{
				if (p.InputPoint.X < left)
					left = p.InputPoint.X;

				if (p.InputPoint.Y < top)
					top = p.InputPoint.Y;

				if (p.InputPoint.X > right)
					right = p.InputPoint.X;

				if (p.InputPoint.Y > bottom)
					bottom = p.InputPoint.Y;

				if (p.OutputPoint.X < left)
					left = p.OutputPoint.X;

				if (p.OutputPoint.Y < top)
					top = p.OutputPoint.Y;

				if (p.OutputPoint.X > right)
					right = p.OutputPoint.X;

				if (p.OutputPoint.Y > bottom)
					bottom = p.OutputPoint.Y;
			}

			//Return a default RectangleF instead of infinities (bad news in sfad)
			if (float.IsInfinity(left))
			{
				left = 0f;
				right = 20f;
				top = 0f;
				bottom = 20f;
			}
			else
			{
				// add some space around the plant ... even if only a small amount
				left -= 10f;
				right += 10f;
				top -= 10f;
				bottom += 10f;
			}

			return new RectangleF(left, top, right - left, bottom - top); 
		}

		/// <summary>
		/// The code to load and assign the default global model, if the value specified in
		/// <see cref="ProgramSettings.GetDefaultModel"/> is not valid or loaded.
		/// </summary>
		public void AssignDefaultGlobalModel()
		{
			// The GlobalModel setter invokes GlobalModelChanged, so this can fire twice when the
			// fallback model "none" is used.
			GlobalModel = ModelPalette.GetModel(GlobalSumo.Settings.ProgramSettings.GetDefaultModel());
			if (GlobalModel != null)
			{
				ModelPalette.EnsureLoad(GlobalModel);
			}
			else
			{
				GlobalModel = ModelPalette.GetModel("none");
				ModelPalette.EnsureLoad(GlobalModel);

				string message = LanguageSupport.Instance().Translate("@ERROR_WORKINGTABLE_NODEFAULTMODEL", GlobalSumo.Settings.ProgramSettings.GetDefaultModel());
				string suggestion = LanguageSupport.Instance().Translate("@ERROR_WORKINGTABLE_NODEFAULTMODEL_SUGGESTION");
				TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, message, suggestion, BasicErrorTypes.Error));
			}
		}

		/// <summary>
		/// The seriously polluted method of loading plants...  :-\
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="datapath"></param>
		public void LoadPlantXML(string filename, string datapath)
		{
			this._delayedLoad.Clear();

			// this kind of sucks - the only way we know to bet sure the SUD file loads is to set the current dir
			string cwd = Directory.GetCurrentDirectory();
			Directory.SetCurrentDirectory(datapath);

			StreamReader stream = new StreamReader(filename);
			string plantdef = stream.ReadToEnd();
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			stream.Close();
			// load
			doc.LoadXml(plantdef);
			SaveFile = filename;

			// Only version 4.3 loads without a warning; a missing or different version marks the
			// load as incompatible but continues.
			XmlAttribute versionAttribute = doc.ChildNodes[0].Attributes["version"];
			string version = versionAttribute == null ? null : versionAttribute.Value;
			if (version == null || // THERE IS NOT EVEN A VERSION
				version != "4.3") // IT'S V4.2 or some other
			{
				string errormessage = "@PROJECTISSUES_PLANTVERSION_DIFFERENT";
				if (version == "3" ||
					version == "3.1")
				{
					errormessage = "@PROJECTISSUES_PLANTVERSION_WEFTECBETA";
				}
				else if (version == "4.2")
				{
					errormessage = "@PROJECTISSUES_PLANTVERSION_SUMO16";
				}

				IncompatibleLoad = true;
				_project.ErrorManager.AddError(BasicErrorTypes.Main, LanguageSupport.Instance().Translate(errormessage), LanguageSupport.Instance().Translate("@PROJECTISSUES_PLANTVERSION_DIFFERENT_SUGGESTION"), 0);
			}

			// Load global attributes - there's a special case for pH since we need it before the rest of the load
			if (doc.ChildNodes[0].Attributes["ph"] != null)
			{
				// An old-style ph attribute on the root element is applied before the attributes
				// list. A key in that list is applied only if it already exists in
				// GlobalAttributes.
				GlobalAttributes["pH"] = new Attribute<bool>("pH", "pH", doc.ChildNodes[0].Attributes["ph"].Value == "on"); // force...
			}

			foreach (XmlNode attNode in doc.SelectNodes("/plantdefinition/attributes/attribute"))
			{
				string att = ProjectXmlHelper.ReadParamString(attNode, "key", "");
				if (!string.IsNullOrEmpty(att) && GlobalAttributes.ContainsKey(att))
				{
					GlobalAttributes[att] = new Attribute<bool>(att, att, ProjectXmlHelper.ReadParamBool(attNode, "value", false));
				}
			}

			if (doc.ChildNodes[0].Attributes["gasphase"] != null)
				this.GasPhase = doc.ChildNodes[0].Attributes["gasphase"].Value;

			// load the Model
			// check is set to see if we currently have child models (as what means we must reload the plant)
			int status = 0;
			// status goes from 0 to 1 once the lookup has returned, which separates "model not
			// found" from "model failed to load" in the error message.
			string name = ProjectXmlHelper.ReadParamString(doc.ChildNodes[0], "globalmodel", "");
			try
			{
				this.GlobalModel = ModelPalette.GetModel(name);
				status = 1;

				if (null == GlobalModel || !GlobalModel.EnsureLoaded())
					throw new IOException("couldn't load model");
			}
			catch (Exception ex)
			{
				SumoLogger.LogException(ex);

				_project.ErrorManager.AddError(
							BasicErrorTypes.Error, LanguageSupport.Instance().Translate(status == 0 ? "@PROJECTISSUES_MODELNOTFOUND" : "@PROJECTISSUES_MODELFAILURE", name),
							LanguageSupport.Instance().Translate("@PROJECTISSUES_MODELFAILURE_SUGGESTION"),
							105);

				// do the default
				this.AssignDefaultGlobalModel();
			}

			// The nextpid attribute is read without a null check, so a file without it throws
			// here; the value is read again after the load because AddUnit advances the counter
			// through NextPID while units and pipes are created.
			this._nextpid = Convert.ToInt32(doc.ChildNodes[0].Attributes["nextpid"].Value);

			// load plant wide parameters
			foreach (XmlNode paraset in doc.SelectNodes("/plantdefinition/parametertable"))
			{
				Project.Environment.UnitExpander.UpdatePlantwideParameters(this);
				Plantwide.Parameters.UpdateParametersFromXMLNode(paraset, Project.ErrorManager, "Plantwide Parameters");
			}

			// legacy handling of "parameters"
			foreach (XmlNode paraset in doc.SelectNodes("/plantdefinition/parameterset"))
			{
				string paraname = ProjectXmlHelper.ReadParamString(paraset, "name", "");
				if (paraname == Plantwide.Parameters.Name)
				{
					Project.Environment.UnitExpander.UpdatePlantwideParameters(this);
					Plantwide.Parameters.UpdateParametersFromXMLNode(paraset, Project.ErrorManager, "Plantwide Parameters");
				}
			}

			// Load up any specified models
			foreach (XmlNode node in doc.SelectNodes("/plantdefinition/model"))
			{
				LoadModelFromNode(node);
			}

			// Load up procunits - partial pass - sort out the negatives (and that annoying plantfactory - not always negative)
			foreach (XmlNode node in doc.SelectNodes("/plantdefinition/procunit"))
			{
				int old;
				// First pass: only non-negative IDs are created here. Nodes for the special units
				// (negative IDs) return null and are queued until LoadDelayedData, because they
				// refer to units that already exist and must not be recreated.
				if (LoadProcUnitXMLNode(node, LoadUnit.LoadPositive, out old) == null)
					this._delayedLoad.Add(node);
			}

			// Load up pipes
			foreach (XmlNode node in doc.SelectNodes("/plantdefinition/pipe"))
			{
				// Pipes need both end units to exist, so this runs after the positive-ID pass.
				// Connect creates a pipe unit with a fresh ID, which LoadPipeFromNode then
				// replaces with the ID from the file.
				LoadPipeFromNode(Units, node, true);
			}

			// Load up procunits - remaining ones
			List<ICommand> updateCommands = new List<ICommand>();
			foreach (ProcUnit _pu in this._units.Values)
			{
				if (_pu.IsValidForModel == false)
				{
					ProcUnit proto;
					Dictionary<string, Attribute<string>> ncoretags;

					// Find better match than original choice
					proto = _pu.ModelBased.ChoosePrototype(this, out ncoretags);
					if (proto.Shared.CompName != _pu.Shared.CompName)
					{
						updateCommands.Add(new ChangeProcessUnitCommand(_project, _pu, proto, true, ncoretags));
						Project.ErrorManager.AddError(BasicErrorTypes.Info, LanguageSupport.Instance().Translate("@PROJECTISSUES_PROCESSUNIT_OPTIONS_BETTERCHOICE", _pu.VisibleName), LanguageSupport.Instance().Translate("@PROJECTISSUES_PROCESSUNIT_OPTIONS_BETTERCHOICE_SUGGESTION"), 5);
					}
				}
			}

			//Load Plantwide data from inputs which were paired with a file, but don't have data in the p file (< SUMO 22.2.0)
			List<InputDataTable> indat = Plantwide.InputData.ToList();//Make a second list to preserve the index in the original collection (calling Remove and Add all would push them to the end)
			// The list is emptied and refilled from the copy so that tables keep their order; a
			// table whose data fails to parse is left out.
			Plantwide.InputData.Clear();
			foreach (InputDataTable tab in indat)
			{
				using (StreamReader reader = new StreamReader(tab.SaveFilename))
				{
					string data = reader.ReadToEnd();
					if (!tab.PastedData(data, true, Plantwide))
					{
						Project.ErrorManager.AddError(
							BasicErrorTypes.Error,
							LanguageSupport.Instance().Translate("@PROJECTISSUE_DYNAMICDATALOADFAILURE", Plantwide.Name, LanguageSupport.Instance().Translate(tab.LastError)),
							LanguageSupport.Instance().Translate("@PROJECTISSUE_DYNAMICDATALOADFAILURE_SUGGESTION"),
							Constants.IssuePriorities.InputData);
						continue;
					}
					else
						Plantwide.InputData.Add(tab);
				}
			}


			//Load Plantwide data
			foreach (XmlNode node in doc.SelectNodes("/plantdefinition/inputdata"))
			{
				InputDataTable tab = new InputDataTable(Project);
				tab.Project = _project;
				try
				{
					tab.Name = node.Attributes["name"].Value;
					tab.Owner = null;
					tab.Interpolation = (InterpolationType)ProjectXmlHelper.ReadParamInt(node, "interpolation", 0);
					tab.Cycle = ProjectXmlHelper.ReadParamBool(node, "cycle", false);
					tab.CycleStartMs = ProjectXmlHelper.ReadParamLong(node, "cyclestartms", 0);
					tab.CycleTimeMs = ProjectXmlHelper.ReadParamLong(node, "cycletimems", 0);
					tab.Enabled = ProjectXmlHelper.ReadParamBool(node,"enabled",true);

					//Save a copy in the project folder (even if it's already there, when opening from a <= 16 file)
					try
					{
						tab.SaveFilename = Path.Combine(Project.ProjectDataPath, Path.GetFileName(ProjectXmlHelper.ReadParamString(node, "data", "")));

						//Update the reference to the original.
						tab.Filename = Path.Combine(Project.ProjectDataPath, Path.GetFileName(ProjectXmlHelper.ReadParamString(node, "filename", "")));
					}
					catch (ArgumentException ex) { SumoLogger.LogException(ex); } //Filename already has full path (eg when loading original from Zip)

					using (StreamReader reader = new StreamReader(tab.SaveFilename))
					{
						string data = reader.ReadToEnd();
						if (tab.PastedData(data, true, null))
							Plantwide.InputData.Add(tab);
						else
						{
							Project.ErrorManager.AddError(
								BasicErrorTypes.Error,
								LanguageSupport.Instance().Translate("@PROJECTISSUE_DYNAMICDATALOADFAILURE", "Plant", LanguageSupport.Instance().Translate(tab.LastError)),
								LanguageSupport.Instance().Translate("@PROJECTISSUE_DYNAMICDATALOADFAILURE_SUGGESTION"),
								Constants.IssuePriorities.InputData);
						}
					}
				}
				catch (Exception ex)
				{
					SumoLogger.LogException(ex);
				}
			}

			// OK - now load up any commands that need delaying BEFORE we clear the _undomanager
			// as we don't want to make undo'able changes
			foreach (ICommand cmd in updateCommands)
			{
				// Executed before the undo history is cleared, so the automatic prototype changes
				// are applied but cannot be undone.
				this._undomanager.Execute(cmd);
			}

			//We don't want undo for the load events
			this._undomanager.Clear();
			this._undomanager.LastExecutedCommand = null;

			// restore the next id as read from the file
			_nextpid = Convert.ToInt32(doc.ChildNodes[0].Attributes["nextpid"].Value);

			// The working directory is restored only when the load gets this far; an exception
			// earlier in the method leaves it set to datapath.
			Directory.SetCurrentDirectory(cwd);
			// Runs after _nextpid is restored from the file, so every loaded ID must be below the
			// value the file declared.
			SanityIDCheck();
		}

		/// <summary>
		/// Checks that no ID from the file is higher than nextpid. This prevents any ID
		/// conflicts when inserting a new unit.
		/// </summary>
		public void SanityIDCheck()
		{
			foreach (KeyValuePair<int, ProcUnit> kvp in _units)
			{
				// Each key must match its unit's Identifier and be below _nextpid, and a non-pipe
				// unit must not share its ID with a pipe. The negative IDs of the special units
				// always pass the _nextpid test.
				if (kvp.Key != kvp.Value.Identifier || kvp.Key >= _nextpid || (!this.UnitPalette.IsPipeUnit(kvp.Value) && GetPipeByID(kvp.Key) != null))
					throw new IOException("Plant file is damaged - ProcUnitID#" + kvp.Key +  "~" + kvp.Value.Identifier + " maximum is " + _nextpid);
			}
			foreach (KeyValuePair<int, Pipe> kvp in _pipes)
			{
				// Every pipe must have a pipe unit with the same ID, because Connect gives the
				// pipe its unit's identifier.
				if (kvp.Key != kvp.Value.Identifier || kvp.Key >= _nextpid || (UnitPalette.Instance().IsPipeUnit(GetUnitByID(kvp.Key)) == false))
					throw new IOException("Plant file is damaged - PipeID#" + kvp.Key +  "~" + kvp.Value.Identifier + " maximum is " + _nextpid);
			}
		}

		//Effectively a load cleanup method (to be run after the whole plant is loaded)
		public void LoadDelayedData()
		{
			foreach (XmlNode node in _delayedLoad)
			{
				int old;
				LoadProcUnitXMLNode(node, LoadUnit.LoadNegative, out old);
			}
			_delayedLoad.Clear();
		}

		/// <summary>
		/// Load a Process Unit from the specified node
		/// </summary>
		/// <param name="node">XML node being loaded</param>
		/// <param name="loadID">which IDs to load: positive ones, negative ones, or none</param>
		/// <param name="oldId">the old ID as it would appear in the plant file OR -999</param>
		/// <returns>the new unit, or null</returns>
		public ProcUnit LoadProcUnitXMLNode(XmlNode node, LoadUnit loadID, out int oldId)
		{
			ProcUnit proc = null;
			string unitname;

			string unitclass = ProjectXmlHelper.ReadParamString(node, "class", "");
			int tmpID = ProjectXmlHelper.ReadParamInt(node, "id", 0);

			// this actually makes the load unit more robust since v4.1's problem with long file stack traces
			unitname = ProjectXmlHelper.ReadParamString(node, "name", unitclass);
			string unitLabel = ProjectXmlHelper.ReadParamString(node, "label", "");
			// The name or label is recorded before anything can fail, so that error messages can
			// name the unit later.
			this._wannabeunits[tmpID] = string.IsNullOrEmpty(unitLabel) ? unitname : unitLabel ;

			//Base for failure message is -999
			oldId = -999;
			try
			{
				if (node == null || node.Name != "procunit")
					return null;

				// Each pass handles only one sign of ID. Negative IDs must already exist as
				// special units created by NewPlantwide.
				if (tmpID >= 0 && loadID == LoadUnit.LoadNegative)
					return null;

				if (tmpID < 0)
				{
					if (loadID != LoadUnit.LoadNegative)
						return null;
					proc = this.Units[tmpID];
				}
				else
				{
					// NUMBER 1!!! - create the procunit
					// ignoring the check for instanceableOnly since models can only be configured by file - of course - that's how they're made!
					if (this.UnitPalette.Units.ContainsKey(unitclass.ToLowerInvariant()))
					{
						proc = AddUnit(this.UnitPalette.Units[unitclass.ToLowerInvariant()], false);
					}
					else
					{
						proc = AddUnit(this.UnitPalette.MultiPUs[unitclass].DefaultPrototype, false);
					}
				}

				// Rejig ID
				if (loadID != LoadUnit.DontLoadId)
				{
					// The unit is moved to the ID from the file by re-keying the dictionary. Add
					// throws if that ID is already taken, and the catch block reports the unit as
					// missing.
					this._units.Remove(proc.Identifier);
					proc.Identifier = Convert.ToInt32(node.Attributes["id"].Value);
					oldId = proc.Identifier;
					this._units.Add(proc.Identifier, proc);
				}
				else
				{
					oldId = Convert.ToInt32(node.Attributes["id"].Value);
				}
			}
			catch (Exception ex)
			{
				SumoLogger.LogException(ex);

				// displayname may be the wrong thing to add
				// added check as not to print the overall name of the unit
				_project.ErrorManager.AddError(
							BasicErrorTypes.Error, LanguageSupport.Instance().Translate("@PROJECTISSUES_PROCUNITMISSING", tmpID <= 0 || !_wannabeunits.ContainsKey(tmpID) ? unitclass: unitclass + " - " + _wannabeunits[tmpID]),
							LanguageSupport.Instance().Translate("@PROJECTISSUES_PROCUNITMISSING_SUGGESTION"),
							100);
				return null;
			}

			if (!proc.FromXML(node))
			{
				//Message for unit could not load
				_project.ErrorManager.AddError(
							BasicErrorTypes.Warning, LanguageSupport.Instance().Translate("@PROJECTISSUES_PROCUNITPARAM", unitclass + " - " + proc.VisibleName),
							LanguageSupport.Instance().Translate("@PROJECTISSUES_PROCUNITPARAM_SUGGESTION"),
							5);
			}

			// if we are including magics, if it's NOT a magic number, and the old name was valid
			if (loadID != LoadUnit.DontLoadId && proc.Identifier >= 0)
			{
				// check the name is assigned correctly
				string oldname = proc.Name;
				unitname = proc.Name;
				// The name is cleared first so that AllowedName does not return SameAsPrev for the
				// unit's own current name.
				proc.Name = ""; // cheat for the check

				// check the new name is OK
				if (this.AllowedName(unitname, proc) != AllowedNameResult.Valid)
				{
					if (string.IsNullOrWhiteSpace(proc.Label))
					{
						proc.Label = FirstAllowedLabel(unitname, proc.Identifier);
					}

					// Fallback names count from 1 using the component name, unlike AddUnit, which
					// strips underscores from the translated name.
					unitname = HumanToAsciiConversion.Translate(proc.Shared.MultiPU.CompName, "");

					// find a good name - now it'll start from H1
					int i = 1;
					while (this.AllowedName(unitname + i, proc) != AllowedNameResult.Valid)
						i++;

					// append number
					unitname += i;

					// show a warning in the load failed notification
					_project.ErrorManager.AddError(
						BasicErrorTypes.Warning, LanguageSupport.Instance().Translate("@PROJECTISSUES_INVALIDUNITNAME", oldname, unitname),
						LanguageSupport.Instance().Translate("@PROJECTISSUES_INVALIDUNITNAME_SUGGESTION"),
						100);
				}
				proc.Name = unitname;
			}
			return proc;
		}

		/// <summary>
		/// Loads the pipe from XML with the appropriate checks.
		/// </summary>
		/// <param name="node">XML node to be converted in to a pipe</param>
		public Pipe LoadPipeFromNode(Dictionary<int, ProcUnit> units, XmlNode node, bool loadID)
		{
			int inputUnit = -1;
			int outputUnit = -1;

			//Base message for load failures
			string inconn = "";
			string outconn = "";
			string name = "";

			try
			{
				if (node == null || node.Name != "pipe")
					return null;

				outputUnit = Convert.ToInt32(node.Attributes["outputunit"].Value);
				inputUnit = Convert.ToInt32(node.Attributes["inputunit"].Value);

				inconn = node.Attributes["inputconn"].Value;
				outconn = node.Attributes["outputconn"].Value;

				Connector A = units[outputUnit].GetConnector(outconn);
				Connector B = units[inputUnit].GetConnector(inconn);

				if (node.Attributes["name"] != null && node.Attributes["name"].Value != null)
				{
					name = node.Attributes["name"].Value.ToString();
				}

				// OK - connect the damn thing
				Pipe _np = Connect(A, B, name);

				if (loadID)
				{
					// Get rid of undo'ability - as load should clear that anyway...
					this.Pipes.Remove(_np.Identifier);

					ProcUnit backup = this.Units[_np.Identifier];

					this.Units.Remove(_np.Identifier);
					_np.Identifier = Convert.ToInt32(node.Attributes["id"].Value);

					if (!this.Units.ContainsKey(_np.Identifier))
					{
						backup.Identifier = _np.Identifier;
						this.Units.Add(backup.Identifier, backup);
					}

					// rejigged ID now
					this.Pipes.Add(_np.Identifier, _np);
				}
				_np.FromXML(node);


				// name will already be checked for duplicates, and fixed, inside the pipe class
				string oldname = _np.Name;

				name = _np.Name;
				// The name is cleared for the same reason as for units: it avoids a SameAsPrev
				// result when checking the pipe's own name.
				_np.Name = "";

				// can't have the same name but different case, either
				if (this.AllowedName(name, _np) != AllowedNameResult.Valid)
				{
					if (string.IsNullOrWhiteSpace(_np.Label))
					{
						_np.Label = this.FirstAllowedLabel(name, _np.Identifier);
					}

					//New way that follows a numbering pattern
					name = "Pipe";

					int i = 1;
					while (this.AllowedName(name + i, _np) != AllowedNameResult.Valid)
						i++;
					name += i;
					// show a warning in the load failed notification
					_project.ErrorManager.AddError(
						BasicErrorTypes.Warning, LanguageSupport.Instance().Translate("@PROJECTISSUES_INVALIDPIPENAME", oldname, name),
						LanguageSupport.Instance().Translate("@PROJECTISSUES_INVALIDPIPENAME_SUGGESTION"),
						90);
				}
				_np.Name = name;
				return _np;
			}
			catch (Exception ex)
			{
				SumoLogger.LogException(ex);

				// _wannabeunits is filled by LoadProcUnitXMLNode before it validates the node, so
				// even units that failed to load have a readable name for this message.
				string in_name = _wannabeunits.ContainsKey(inputUnit) ? _wannabeunits[inputUnit] : "Unknown unit";
				string out_name = _wannabeunits.ContainsKey(outputUnit) ? _wannabeunits[outputUnit] : "Unknown unit";

				_project.ErrorManager.AddError(BasicErrorTypes.Error, LanguageSupport.Instance().Translate("@PROJECTISSUES_PIPECONNECTION", in_name, inconn, out_name, outconn),
					LanguageSupport.Instance().Translate("@PROJECTISSUES_PIPECONNECTION_SUGGESTION"),
					90);
				return null;
			}
		}

		/// <summary>
		/// Prototype of model.
		/// </summary>
		public Model LoadModelFromNode(System.Xml.XmlNode node)
		{
			string target = "@PROJECTISSUES_MODELNOTFOUND";
			BasicErrorTypes errortype = BasicErrorTypes.Error;
			string suggestionkey = "@PROJECTISSUES_MODELFAILURE_SUGGESTION";

			string name = ProjectXmlHelper.ReadParamString(node, "name", "");
			Model _model = null;
			try
			{
				_model = ModelPalette.GetModel(name);

				// Validity check is the name is incorrect
				if (null == _model)
					throw new IOException("couldn't find model");

				if (ProjectXmlHelper.ReadParamString(node, "md5check", "") != _model.MD5Check)
				{
					this.IncompatibleLoad = true;
					_project.ErrorManager.AddError(BasicErrorTypes.Info, LanguageSupport.Instance().Translate("@PROJECTISSUES_MODEL_CHANGED", name), LanguageSupport.Instance().Translate("@PROJECTISSUES_MODEL_CHANGED_SUGGESTION"), Constants.IssuePriorities.Model);
				}

				// The error key changes only after the lookup and the MD5 comparison succeed, so a
				// later failure is reported as a load failure rather than as a missing model.
				target = "@PROJECTISSUES_MODELFAILURE";
				if (!ModelPalette.Instance().EnsureLoad(_model))
					throw new IOException("couldn't load model");
			}
			catch (Exception ex)
			{
				SumoLogger.LogException(ex);
				_project.ErrorManager.AddError(errortype, LanguageSupport.Instance().Translate(target, name),
								LanguageSupport.Instance().Translate(suggestionkey),
								105);

				return null;
			}

			try
			{
				// From here on, failures are reported as parameter warnings and the model is still
				// returned.
				errortype = BasicErrorTypes.Warning;
				suggestionkey = "@PROJECTISSUES_MODELPARAM_SUGGESTION";
				target = "@PROJECTISSUES_MODELPARAM";
				_model.FromXML(node, this._project.ErrorManager);
				return _model;
			}
			catch (Exception ex)
			{
				SumoLogger.LogException(ex);

				_project.ErrorManager.AddError(errortype, LanguageSupport.Instance().Translate(target, name),
								LanguageSupport.Instance().Translate(suggestionkey),
								105);

				return _model;
			}
		}

		public List<string> GetInputCommandsForCore(SumoCore core, SCSType scstype, bool reinitTSVs)
		{
			List<string> result = new List<string>();

			// Write script file into data path.
			string filename = string.Format("script_{0}.scs", scstype.ToString());
			// The script is written to the project data path; the engine receives only an execute
			// command for that file.
			this.WriteScriptForCore(Project.ProjectDataPath, filename, core, scstype, reinitTSVs);

			// Add the line to commandline: execute "ProjectDataPath\script.scs"
			result.Add("execute \"" + Project.ProjectDataPath + System.IO.Path.DirectorySeparatorChar + filename + "\"");

			return result;
		}

		#endregion Saving / Loading

		#region script file operations

		/// <summary>Initialize parameter value at the engine core.</summary>
		/// <remarks>fullname must be in internal Sumo identifier, not human-readable.</remarks>
		private void InitParameter(IStringBuilder sb, SumoCore core, Parameter p, string fullname, bool forcevalue, bool canbemissing)
		{
			p.SumoName = fullname;

			// The core is initialized with state from version control - so before
			// we (re)initialize the core, we reset this as it's useless otherwise.
			p.LastSentValue = string.Empty;

			if (core.Variables.ContainsKey(fullname))
			{
				core.Variables[fullname].Parameter = p;
				sb.Append(p.GetCoreCommand(forcevalue));

				SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "INITPARAM Parameter initialized: " + fullname);
			}
			else if (!p.Rule_Constant && !canbemissing)
			{
				TextBroadcaster.Broadcast(
					this,
					new SumoMessage(
						SumoMessageCategory.CoreMessages,
						LanguageSupport.Instance().Translate("@WARNING_GUICORE_VARIABLEMISSING", fullname),
						LanguageSupport.Instance().Translate("@WARNING_GUICORE_VARIABLEMISSING_SUGGESTION"),
						BasicErrorTypes.Warning));
				SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "INITPARAM Parameter missing: " + fullname);
			}
			else
			{
				if(p.Rule_Constant)
					SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "INITPARAM Constant missing: " + fullname);
			}
		}

		/// <summary>
		/// Does this unit operate under the current settings?
		/// </summary>
		public bool IsUnitActive(ProcUnit pu)
		{
			//Hide components when the globals are set to OFF
			if (!GetGlobalAttributeValue("Energy"))
			{
				//Ignore pipes and secrets
				if (UnitPalette.Instance().IsPipeUnit(pu))
					return false;

				//Ignore Energy Center
				if (pu == EnergyCenter)
					return false;

				// Ignore Energy models
				if (pu.Shared.MultiPU.ProcUnitType == ProcUnitType.Energy)
					return false;
			}

			//Ignore fakeouts
			if (pu.Shared.MultiPU.CompName == "PipeFake")
				return false;

			return true;
		}

		/// <summary>
		/// Create input script for simulation.
		/// </summary>
		public void WriteScriptForCore(string dir, string scriptname, SumoCore core, SCSType scstype, bool reinitTSVs)
		{
			// Prepare dir.
			dir = dir.Replace(@"\", "/");
			if (!dir.EndsWith("/")) { dir += "/"; }
			SumoLogger.LogDebug(LogCategory.PROJECT, "Create script at " + dir + scriptname);

			// Write Script file.
			using (FileBuilder fb = new FileBuilder(dir + scriptname))
			{
				// Set working directory.
				fb.Append("path \"" + dir + "\";\n");

				// FULLINIT mode => In RS cases a full script would only be wasting time
				if (scstype == SCSType.FullInit) { fb.Append("mode dynamic;\n"); }

				#region Model, CostSet and unit parameters and models

				// First we send plantwide parameters
				if (scstype == SCSType.FullInit)
				{
					fb.Append("#plantwide parameters\n");
					Project.Environment.UnitExpander.UpdatePlantwideParameters(this);
					foreach (Parameter p in Plantwide.Parameters.ParameterBySymbol.Values)
					{
						Parameter pn = p;
						// Plantwide and SRT parameters share the Sumo__Plant__param__ prefix, so a
						// symbol used in both tables maps to the same core name.
						InitParameter(fb, core, pn, "Sumo__Plant__param__" + HumanToAsciiConversion.Translate(p.Symbol, "_"), false, false);
					}
					foreach (Parameter p in SRTUnit.Parameters.ParameterBySymbol.Values)
					{
						Parameter pn = p;
						InitParameter(fb, core, pn, "Sumo__Plant__param__" + HumanToAsciiConversion.Translate(p.Symbol, "_"), false, false);
					}
					fb.Append("#global model\n");
					foreach (Parameter p in GlobalModel.Parameters.ParameterBySymbol.Values)
					{
						Parameter pn = p;
						InitParameter(fb, core, pn, "Sumo__Plant__param__" + HumanToAsciiConversion.Translate(GlobalModel.Name + "__" + p.Symbol, "_"), false, false);
						foreach (ProcUnit pu in Units.Values)
						{
							if (pu.CustomParameters.Count > 0)
							{
								// For units that have custom parameters, global-model parameters
								// they do not override get a per-unit copy, marked as allowed to
								// be missing.
								if (!pu.CustomParameters.ContainsKey(p))
								{
									Parameter param = p.Clone();
									InitParameter(fb, core, param, HumanToAsciiConversion.Translate(String.Format("Sumo__Plant__{0}__param__{1}__{2}", pu.GetFullName(), GlobalModel.Name, p.Symbol), "_"), false, true);
								}
							}
						}
					}
				}

				// Now for each proc-unit, send parameters and model parameters.
				foreach (KeyValuePair<int, ProcUnit> kvp in _units)
				{
					ProcUnit pu = kvp.Value;

					//If it's a pipe, plantwidechild or any other component that shouldn't have parameters
					if (!IsUnitActive(pu))
						continue;

					// Plantwide stuff
					if (IsPlantwide(pu)) 
					{
						foreach (InputDataTable tsv in pu.InputData)
						{
							fb.Append("# inputsetup " + tsv.Name + "\n");
							// With reinitTSVs set, Loaded is reset so that WriteCoreTSV writes the
							// data again.
							if(reinitTSVs) { tsv.Loaded = false; } //If PSCs imply there shouldn't be any input tsvs, so we force the write
							tsv.WriteCoreTSV(dir);
							fb.Append(tsv.GetCoreCommand() + "\n");
						}
						continue;
					}
					// End plantwide stuff

					Project.Environment.UnitExpander.UpdateUnitParameters(this, pu);
					fb.Append("# id#" + kvp.Key + ": " + pu.GetFullName() + "\n");

					// Initialize all parameters at core.
					// Initial values are sent in every mode, the other parameters only in FullInit
					foreach (ParameterTable table in pu.Parameters.Tables)
					{
						fb.Append("# parameters " + table.Name + "\n");
						foreach (Parameter p in table.Table.Values)
						{
							Parameter pn = p;
							{
								string name = HumanToAsciiConversion.SumoName(pu, p.Symbol, true);
								if (!p.Disabled)
								{
									// Names ending in _0 are initial values and are sent in every
									// mode; they are forced only on ColdStart. Other parameters
									// are sent only in FullInit.
									if (name.EndsWith("_0"))
									{
										InitParameter(fb, core, pn, name, scstype == SCSType.ColdStart, false);
									}
									else if (scstype == SCSType.FullInit)
									{
										InitParameter(fb, core, pn, name, false, false);
									}
								}
							}
						}
					}

					if (scstype == SCSType.FullInit)
					{
						foreach (InputDataTable tsv in pu.InputData)
						{
							fb.Append("# inputsetup " + tsv.Name + "\n");

							if (reinitTSVs) { tsv.Loaded = false; }
							tsv.WriteCoreTSV(dir);

							fb.Append(tsv.GetCoreCommand() + "\n");
						}
					}

					// Model independent parameters
					// these should only be set when the unit load/spawns via file/api
					if(pu.CustomParameters.Count > 0 && scstype == SCSType.FullInit)
					{
						fb.Append("#local model parameters\n");
						foreach (KeyValuePair<Parameter, Parameter> kvp2 in pu.CustomParameters)
						{
							if (GlobalModel.Parameters.ParameterBySymbol.ContainsKey(kvp2.Key.Symbol))
							{
								InitParameter(fb, core, kvp2.Value, 
									HumanToAsciiConversion.Translate(String.Format("Sumo__Plant__{0}__param__{1}__{2}", pu.GetFullName(), GlobalModel.Name, kvp2.Key.Symbol), "_"),
									false, false);
							}
						}
					}
				}

				// Set CORESET tags
				if (scstype == SCSType.FullInit)
				{
					fb.Append("#model options\n");
					foreach (KeyValuePair<string,string> kvp in CoreSet)
					{
						fb.Append("set ");
						fb.Append(kvp.Key);
						fb.Append(" ");
						fb.Append(kvp.Value);
						fb.Append(";\n");
					}
				}

				#endregion Model, CostSet and unit parameters and models

				#region run all the commands linked from the prototypes (plantwide - as that's the only one that ever has Initcommands - but generic anyway)
				fb.Append("#plantwide\n");
				// The plantwide equation pages are written last, after the parameters and the set
				// commands.
				foreach (GeneralEquationTab gpage in this._project.Environment.PlantWide.GetEquationPages())
				{
					SchemeStore.GetScheme(gpage.Chart.Scheme).GetCoreCommands(gpage.Chart, fb);
				}

				#endregion

				// Display the script.
				SumoLogger.LogDebug(LogCategory.PROJECT, "Script:\n" + fb.ToString());

				// Close the script file.
				fb.Close();
			}
		}

		#endregion

		#region Event Handlers

		public void EV_UnitBeingDeleted(ProcUnit pu)
		{
			UnitBeingDeleted.Invoke(this, new ProcUnitArgs(pu));
		}

		#endregion

		#region Private helper methods

		/// <summary>
		/// Characters which break the plant name in Sumo.
		/// </summary>
		private static string[] _delimit = new string[] { NSDelimit };

		#endregion

		#region Constants

		public enum LoadUnit
		{
			DontLoadId = 0,
			LoadPositive = 1,
			LoadNegative = 2
		}

		/// <summary>SuStructure delimiter.</summary>
		public const string NSDelimit = "..";

		#endregion

	}
}
