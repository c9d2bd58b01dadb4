/*
 * Holds one symbol, its alternate symbol and its unit; CodeCollection.Add sets IsArray.
 */
namespace Sumo.Support.DataManipulation
{
	class CodePiece
	{
		public string Symbol { get; set; }
		public string SumoSymbol { get; set; }
		public string Unit { get; set; }
		public bool IsArray {get; set;}
	}
}
