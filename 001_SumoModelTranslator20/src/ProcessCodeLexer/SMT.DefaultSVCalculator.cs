using System.Collections.Generic;
using ProcessCodeReader;
using Utl;
using static ProcessCodeReader.SourceCodeExtension;

namespace ProcessCodeLexer
{
	/// <summary>
	/// Expands expandable symbols to state variables with the help of a given model.
	/// </summary>
	public class DefaultSVCalculator : IProcessStateVariable
	{
		/// <summary>
		/// No-op implementation: it adds nothing, and every Add method returns false.
		/// </summary>
		public void Execute(List<SumoCode> accumulator)
		{
		}

		public bool AddNonExpandable(SumoCode codeLine)
		{
			return false;
		}

		public bool AddExpandable(SumoCode codeLine)
		{
			return false;
		}

		public bool AddDerivative(SumoCode codeLine)
		{
			return false;
		}
	}

}
