/*
 * Wraps one piece of sortable model code as a node in a dependency graph. Each node keeps lists of
 * incoming and outgoing neighbour nodes and a counter of incoming edges, and it counts as ready
 * once that counter is zero. On construction the node reads the code's left-hand-side identifiers
 * and flags whether it writes state variables or derivatives. Nodes built from a bare function
 * name wrap a ModelCodeSorterFunction. That placeholder emits only the function symbol and reports
 * no identifiers, so its flags stay false and NeedSort is off. Equality compares the wrapped code
 * object by reference.
 */
namespace ModelCodeSorter
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;
	using SumoModelTranslator20;
	using SumoModelTranslator20.Interfaces;

	[ComVisible(false)]
	public class ModelCodeSorter : IEquatable<ModelCodeSorter>, IEqualityComparer<ModelCodeSorter>
	{
		private List<ModelCodeSorter> _inp = new List<ModelCodeSorter>();
		private List<ModelCodeSorter> _out = new List<ModelCodeSorter>();
		/// <summary>
		/// Incoming-edge count: only IncIn, DecIn and Reset change it.
		/// </summary>
		private int _in;
		private ISortableModelCode _code;
		private string _key = "";
		private bool _needsort = true;
		private bool _finished;

		public List<ModelCodeSorter> Out
		{
			get { return _out; }
		}

		public List<ModelCodeSorter> Inp
		{
			get { return _inp; }
		}

		public ISortableModelCode Code
		{
			get { return _code; }
		}

		public string Key
		{
			get { return _key; }
			set { _key = value; }
		}

		public bool Finished
		{
			get { return _finished; }
			set { _finished = value; }
		}

		public bool NeedSort
		{
			get { return _needsort; }
			set { _needsort = value; }
		}

		/// <summary>
		/// Clears the edge counter, Finished and both neighbour lists. Key, NeedSort, the role
		/// flags, Caller and Tag keep their values.
		/// </summary>
		public void Reset()
		{
			_in = 0;
			Finished = false;
			Inp.Clear();
			Out.Clear();
		}

		public void IncIn()
		{
			++_in;
		}

		public void DecIn()
		{
			// Decrementing at zero throws rather than letting the count go negative.
			if (_in <= 0)
			{
				throw new Exception(this.Code.ToString() + " incoming edge below zero");
			}
			--_in;
		}

		public int GetIn()
		{
			return _in;
		}

		public bool Ready()
		{
			return (_in == 0);
		}

		public bool DependsOnSV { get; set; }
		public bool RequiredForDt { get; set; }
		public ModelCodeSorter Caller { get; set; }
		public int Tag = 0;
		public bool IsDt { get; set; }

		/// <summary>
		/// Runs only from the constructors that take code, so the parameterless constructor leaves
		/// every flag at its default. A null code also leaves the flags unset. A state variable or
		/// accumulated state variable on the left sets DependsOnSV; a derivative or accumulated
		/// derivative sets both IsDt and RequiredForDt.
		/// </summary>
		private void Init()
		{
			if (_code != null)
			{
				DependsOnSV = false;
				RequiredForDt = false;

				foreach (TypedIdentifier id in _code.GetLHSIdentifiers())
				{
					if (id.Role == VariableRole.StateVariable)
					{
						DependsOnSV = true;
					}
					if (id.Role == VariableRole.Derivative)
					{
						IsDt = RequiredForDt = true;
					}
					if (id.Role == VariableRole.AccumulatedStateVariable)
						DependsOnSV = true;
					if (id.Role == VariableRole.AccumulatedDerivative)
						IsDt = RequiredForDt = true;
				}
			}
		}

		public ModelCodeSorter()
		{ }

		public ModelCodeSorter(ISortableModelCode code, string key)
		{
			_code = code;
			_key = key;
			Init();
		}

		public ModelCodeSorter(ISortableModelCode code, string key, bool needsort)
		{
			_code = code;
			_key = key;
			_needsort = needsort;
			Init();
		}

		/// <summary>
		/// The name serves as the key and as the code. Because ModelCodeSorterFunction returns no
		/// left-hand identifiers, Init leaves every flag false here.
		/// </summary>
		public ModelCodeSorter(string function)
		{
			_code = new ModelCodeSorterFunction(function);
			_key = function;
			_needsort = false;
			Init();
		}

		public ModelCodeSorter(string function, CodeLocation cl)
		{
			var cb = new ModelCodeSorterFunction(function);
			cb.SetCodeLocation(cl);
			_code = cb;
			_key = function;
			_needsort = false;
			Init();
		}

		public ModelCodeSorter(string function, CodeLocation cl, ModelCodeSorter loopbreaker)
		{
			var cb = new ModelCodeSorterFunction(function);
			cb.SetCodeLocation(cl);
			_code = cb;
			_key = function;
			_needsort = false;
			// Stored on the wrapped function code, where GetLoopBreakers returns the breaker's
			// left-hand identifiers.
			cb.LoopBreaker = loopbreaker;
			Init();
		}

		public bool Equals(ModelCodeSorter other)
		{
			if (other == null)
			{
				return false;
			}

			if (this.GetType() != other.GetType())
			{
				return false;
			}

			// The field has an interface type, so == compares references: two distinct code
			// objects with the same content are still unequal.
			return _code == other._code;
		}

		public bool Equals(ModelCodeSorter x, ModelCodeSorter y)
		{
			// Unlike the instance Equals, this skips the type check and treats null as unequal to
			// everything, even another null.
			if (x == null || y == null)
				return false;

			return x._code == y._code;
		}

		public int GetHashCode(ModelCodeSorter obj)
		{
			return _code.GetHashCode();
		}

		public override string ToString()
		{
			// Function code text ends in a newline, so for function nodes "CL: " and the location
			// appear on the next line.
			return Code.ToString()+ "CL: " + Code.CodeLocation.ToString();
		}
	}

	[ComVisible(false)]
	public class ModelCodeSorterFunction : ISortableModelCode
	{
		private readonly List<TypedIdentifier> _lhs = new List<TypedIdentifier>();
		/// <summary>
		/// Starts at one shared default location for functions. Static initializers run before any
		/// instance exists, so _scodeloc is already set although it is declared below.
		/// </summary>
		private CodeLocation _codeloc = _scodeloc;
		private static readonly List<Identifier> _empty = new List<Identifier>();
		private static readonly CodeLocation _scodeloc = new CodeLocation("#Functions", "0");

		public ModelCodeSorterFunction(string name)
		{
			// Only ToString reads this identifier; GetLHSIdentifiers does not return it.
			_lhs.Add(new TypedIdentifier(name, new List<string>(), null, VariableRole.Algebraic, string.Empty));
		}

		public void SetCodeLocation(CodeLocation cl)
		{
			this._codeloc = cl;
		}

		public string GetLHSsymbol()
		{
			return "";
		}

		public System.Collections.Generic.IList<TypedIdentifier> GetLHSIdentifiers()
		{
			return new List<TypedIdentifier>();
		}

		public System.Collections.Generic.IList<Identifier> GetRHSIdentifiers()
		{
			// Every instance returns the same static list, so a change made through it would be
			// seen by all of them.
			return _empty;
		}

		public void ToCPPString(ref System.Text.StringBuilder strBuilder)
		{
			// A symbol "f" becomes "f;\n": only newline characters are trimmed before the
			// terminator.
			strBuilder.Append(this.ToString().Trim(new char[] { '\n' }));
			strBuilder.Append(";\n");
		}

		public CodeLocation GetCodeLocation()
		{
			return _codeloc;
		}

		public CodeLocation CodeLocation
		{
			get { return _codeloc; }
			set { _codeloc = value; }
		}

		public override string ToString()
		{
			return _lhs[0].ScalarCPPSymbol + "\n";
		}

		public void NormalizeCode()
		{
		}

		public bool IsExtendable
		{
			get { return false; }
		}

		public bool IsCodeNestingExpression
		{
			get { return false; }
		}

		public bool CanBeLoopbreaker
		{
			get { return false; }
		}

		public ModelCodeSorter LoopBreaker { get; set; }

		public System.Collections.Generic.IList<TypedIdentifier> GetLoopBreakers()
		{
			if (LoopBreaker == null)
			{
				// Null, not an empty list, when no loop breaker was given.
				return null;
			}
			else
			{
				return LoopBreaker.Code.GetLHSIdentifiers();
			}
		}

		public void ReplaceRightHandSideEquationVariable(string from, string to)
		{
			throw new NotSupportedException();
		}
	}
}
