/*
 * Describes one engine variable: its type, names, unit and array sizes, with sizes read live from
 * dimension variables through the owning core. The unit is fetched lazily from the unit provider
 * and cached. FixSize snapshots the sizes, and GetSizeChanged later compares the first dimension
 * against that snapshot.
 */
using System;
using System.Collections.Generic;

namespace Sumo.Engine
{
	internal class Variable
	{
		List<int> _sizes = new List<int>();
		string _unit = "?";
		bool _unitfilled;
		Interfaces.IUnitProvider _proxy;
		bool _sizeChanged;
		bool _alreadyCheckedSize;

		public string Unit {
			get {
				// Before the model is loaded "?" is returned without caching, so a later read asks
				// the provider again; once fetched or set, the provider is not asked again.
				if (_unitfilled)
					return _unit;
				if (Owner.ModelLoaded == ModelLoadedStatus.NotLoaded)
					return "?";
				_unit = _proxy.GetUnit(this);
				_unitfilled = true;
				return _unit;
			}

			set {
				_unit = value;
				_unitfilled = true;
			}
		}

		public int intType { get; set; }

		public CType_e Type { get; set; }

		public int ArrayIndex { get; set; }

		public int NameIndex { get; set; }

		public string FullName { get; set; }

		public string Name { get; set; }

		public string FormattedName { get; set; }

		public Support.DataManipulation.Parameter Parameter { get; set; }
		
		public List<string> DimensionVariables { get; private set; }

		public SumoCore Owner{ get; set; }

		public List<int> Sizes
		{
			get
			{
				return _sizes;
			}
		}

		public List<int> OldSizes { get; private set; }

		public Variable(Interfaces.IUnitProvider proxy) {
			_proxy = proxy;
			Parameter = null;
			DimensionVariables = new List<string>();
			OldSizes = new List<int>();
		}

		/// <summary>
		/// Takes the current Sizes as the baseline for GetSizeChanged and clears its cached answer.
		/// </summary>
		public void FixSize() {
			_sizeChanged = false;
			_alreadyCheckedSize = false;
			OldSizes.Clear();
			OldSizes.AddRange(Sizes);
		}

		/// <summary>
		/// Only dimension 0 is compared, and the answer is cached until the next FixSize; OldSizes
		/// must hold an entry, so FixSize must have run while Sizes was non-empty.
		/// </summary>
		public bool GetSizeChanged() {
			if (_sizeChanged)
				return true;
			if (_alreadyCheckedSize)
				return _sizeChanged;

			int csize = OldSizes[0];
			_sizeChanged = GetCurrentSize(0) != csize;
			_alreadyCheckedSize = true;
			return _sizeChanged;
		}

		public int GetCurrentSize(int dimension)
        {
	        if (dimension < 0)
                return 1;

	        // A named dimension variable wins over the stored size: its value is read through
	        // Owner, converted to int and written back into Sizes when that slot exists, and any
	        // exception gives 1.
	        if (DimensionVariables.Count > dimension)
	        {
                int ret;
                try {
                    ret = Convert.ToInt32(Owner.CSumo_Var_Get(DimensionVariables[dimension]));
                    if (Sizes.Count > dimension)
                        Sizes[dimension] = ret;
                } catch (Exception) {
                    return 1;
                }
                return ret;
	        }
	        else
            {
	            if (Sizes.Count > dimension)
	                return Sizes[dimension];
	            return 1;
            }
        }
	}
}
