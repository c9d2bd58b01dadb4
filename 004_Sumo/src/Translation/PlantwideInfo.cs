using Sumo.Logic.Plants;
using ProcessCodeReader;
using System.Collections.Generic;

namespace Sumo.Translation
{
	/// <summary>
	/// All the parsing information used during the build process is extracted from the equations here.
	/// </summary>
	class PlantwideInfo
	{
		/// <summary>
		/// A reference to the control variables defined per procunit, controller, ...
		/// </summary>
		public Dictionary<string, ISet<string>> ControlVars { get; private set; } = new Dictionary<string, ISet<string>>();

		/// <summary>
		/// The plantwide parameters
		/// </summary>
		public List<SumoCode> PlantwideParam { get; private set; } = new List<SumoCode>();

		/// <summary>
		/// The plantwide code for the simulator
		/// </summary>
		public List<SumoCode> PlantwideCode { get; private set; } = new List<SumoCode>();

		/// <summary>
		/// Adds a control variable - derived from the access interface
		/// </summary>
		/// <param name="pu">The ProcUnit for whom the variable is added</param>
		/// <param name="con">The connector's local name</param>
		/// <param name="param">The variable</param>
		public void AddControlVar(ProcUnit pu, string con, string param)
		{
			string name = pu.Name;
			// Keys are object names and each set drops duplicates, so repeated calls add nothing
			// new.
			if (!ControlVars.ContainsKey(name))
				ControlVars[name] = new HashSet<string>();
			Connector c = pu.GetConnector(con);
			ControlVars[name].Add(con + ".." + param);
			// Only the first pipe is followed; with no connector found or no pipes, only the unit
			// itself gets the entry.
			if (c != null && c.Pipes.Count > 0)
			{
				Connector connector = c.Pipes[0].OtherConnector(c);
				name = connector.Owner.Name;
				if (!ControlVars.ContainsKey(name))
					ControlVars[name] = new HashSet<string>();
				//Note that the pipe is watched through a connector to BKPIs are reached as well:
				ControlVars[name].Add(connector.OriginalName + ".." + param);

				// For a connector "in" and a parameter "T", the unit gets "in..T", the far owner
				// gets its connector's original name plus "..T", and the pipe gets "T".
				name = c.Pipes[0].Name;
				if (!ControlVars.ContainsKey(name))
					ControlVars[name] = new HashSet<string>();
				ControlVars[name].Add(param);
			}
		}
	}
}
