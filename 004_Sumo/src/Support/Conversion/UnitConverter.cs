using Sumo.Support.DataManipulation;
using System;
using System.Collections.Generic;

namespace Sumo.Support.Conversion
{
	class UnitConverter : IUnitConverter
	{
		public static readonly UnitConverter MasterInstance = new UnitConverter();
		public Event CurrentUnitSystemChanged
		{
			get;
			private set;
		} = new Event(true);
		public class Conversion
		{
			public string NativeUnit;
			public string UnitName;
			public string System;
			public double Factor = 0;
			public double Constant = 0;
			/// <summary>
			/// Target equals native times Factor plus Constant; for °C to F, 100 gives 100 × 1.8 +
			/// 32 = 212.
			/// </summary>
			public virtual double ConvertFromNative(double native) { return native * Factor + Constant; }
			/// <summary>
			/// Inverse of ConvertFromNative; a Factor of 0 divides by zero.
			/// </summary>
			public virtual double ConvertToNative(double value) { return (value - Constant) / Factor; }
			public Conversion(string native, string unit, string system, double factor)
			{
				NativeUnit = native;
				UnitName = unit;
				System = system;
				Factor = factor;
			}
			public Conversion()
			{


			}
			public Conversion Clone()
			{
				return new Conversion()
				{
					NativeUnit=NativeUnit,
					UnitName = UnitName,
					System=System,
					Factor=Factor,
					Constant=Constant
				};
			}

		}
		Dictionary<string, Dictionary<string, Conversion>> _bysystem = new Dictionary<string, Dictionary<string, Conversion>>();
		Dictionary<string, Dictionary<string, Conversion>> _byunit = new Dictionary<string, Dictionary<string, Conversion>>();
		System.Collections.Generic.HashSet<string> _allunits = new System.Collections.Generic.HashSet<string>();
		private Dictionary<System.Drawing.Font, int> _widest = new Dictionary<System.Drawing.Font, int>();
		string _currentsystem = "";

		public UnitConverter()
		{
			UnitSystems = new List<string>();
			// "In code" starts as the current system; since no added conversion is indexed under
			// it, values show in native units until another system is chosen.
			_currentsystem = "In code";
			//Always available Conversions that are calculated in code
			_byunit["d"] = new Dictionary<string, Conversion>() { };
			_byunit["d"]["d"] = new Conversion("d", "d", "", 1);
			// One day is 86,400,000 ms: 24 × 60 × 60 × 1000.
			_byunit["d"]["msec"] = new Conversion("d", "msec", "", 24 * 60 * 60 * 1000);
			_byunit["d"]["sec"] = new Conversion("d", "sec", "", 24 * 60 * 60);
			_byunit["d"]["min"] = new Conversion("d", "min", "", 24 * 60);
			_byunit["d"]["h"] = new Conversion("d", "h", "", 24);
			_byunit["°C"] = new Dictionary<string, Conversion>() { };
			_byunit["°C"]["°C"] = new Conversion("°C", "°C", "", 1);
			// Several spellings of Celsius map to °C with factor 1.
			_byunit["°C"]["C"] = new Conversion("°C", "C", "", 1);
			_byunit["°C"]["Celsius"] = new Conversion("°C", "Celsius", "", 1);
			_byunit["°C"]["Co"] = new Conversion("°C", "Co", "", 1);
			_byunit["°C"]["oC"] = new Conversion("°C", "oC", "", 1);
			_byunit["°C"]["F"] = new Conversion("°C", "F", "", 1.8) { Constant = 32 };
		}
		public List<string> GetAvailableConversions(string nativeunit)
		{
			List<string> ret = new List<string>();
			if (nativeunit != "?" && _byunit.ContainsKey(nativeunit))
			{
				foreach (var conv in _byunit[nativeunit])
				{
					if (!ret.Contains(conv.Value.UnitName))
						ret.Add(conv.Value.UnitName);
				}
			}
			// When no conversions exist the native unit alone is offered, so callers always get
			// one entry.
			if (ret.Count < 1)
			{
				ret.Add(nativeunit);
			}
			return ret;
		}
		/// <summary>
		/// Gets the conversion descriptor for a unit based on the nativeunit
		/// </summary>
		/// <param name="nativeUnit">the nativeunit</param>
		/// <param name="targetUnit">the target unit</param>
		/// <returns>the conversion descriptor, null if it does not exist</returns>
		public Conversion GetConversion(string nativeUnit, string targetUnit)
		{
			// "?" means an unknown unit: conversion by factor 1, whatever the target.
			if (nativeUnit == "?")
				return new Conversion() { Factor = 1.0, NativeUnit = nativeUnit, UnitName = targetUnit };
			if (nativeUnit == targetUnit || nativeUnit == null)
			{
				Conversion conv = new Conversion() { Factor = 1.0 };
				// A null native unit is reported as "?" on both sides.
				if (nativeUnit == null)
				{
					nativeUnit = "?";
					targetUnit = "?";
				}
				conv.NativeUnit = nativeUnit;
				conv.UnitName = targetUnit;
				return conv;
			}
			// The marker means the unit for this native unit in the current system.
			if (targetUnit == "!!SystemDefault!!")
				return GetConversion(nativeUnit, GetCurrentUnitForInCodeUnit(nativeUnit));

			if (!_byunit.ContainsKey(nativeUnit))
				return null;
			if (_byunit[nativeUnit].ContainsKey(targetUnit))
				return _byunit[nativeUnit][targetUnit];
			return null;
		}
		/// <summary>
		/// Queries whether a particular conversion is possible
		/// </summary>
		/// <param name="nativeunit">the native unit</param>
		/// <param name="tounit">the target unit</param>
		/// <returns>whether the conversion is available</returns>
		public bool CanConvert(string nativeunit, string tounit)
		{
			if (tounit == "!!SystemDefault!!")
				return true;
			if (nativeunit == tounit)
				return true;
			if (!_byunit.ContainsKey(nativeunit))
				return false;
			return _byunit[nativeunit].ContainsKey(tounit);
		}
		/// <summary>
		/// The Current selected unit system
		/// </summary>
		public string CurrentUnitSystem
		{
			get
			{
				return _currentsystem;
			}
			set
			{
				_currentsystem = value;
				CurrentUnitSystemChanged.Invoke(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// The list of all currently available unit systems
		/// </summary>
		public List<string> UnitSystems
		{
			get;
			private set;
		}
		/// <summary>
		/// Gets the unit to use for values
		/// </summary>
		/// <param name="nativeunit">the native unit being used</param>
		/// <returns>the unit to use when displaying/representing a value of native unit nativeunit</returns>
		public string GetCurrentUnitForInCodeUnit(string nativeunit)
		{
			if (nativeunit == "?")
				return nativeunit;
			if (!_bysystem.ContainsKey(nativeunit))
				return nativeunit;
			if (!_bysystem[nativeunit].ContainsKey(_currentsystem))
				return nativeunit;
			return _bysystem[nativeunit][_currentsystem].UnitName;
		}
		/// <summary>
		/// Adds a unit conversion to the database
		/// </summary>
		/// <param name="nativeunit">the native unit</param>
		/// <param name="system">the target unit system</param>
		/// <param name="unit">the unit name within the target unit system</param>
		/// <param name="factor">the multiplication factor when converting from a value in nativeunit to the target unit</param>
		public void Add(string nativeunit, string system, string unit, double factor)
		{
			Conversion conv = new Conversion();
			conv.Factor = factor;
			conv.NativeUnit = nativeunit;
			conv.System = system;
			conv.UnitName = unit;
			if (!_byunit.ContainsKey(nativeunit))
			{
				_byunit[nativeunit] = new Dictionary<string, Conversion>() { };
			}
			if (!_bysystem.ContainsKey(nativeunit))
			{
				_bysystem[nativeunit] = new Dictionary<string, Conversion>() { };
			}
			// Adding the same unit again is allowed only with the same factor.
			if (_byunit[nativeunit].ContainsKey(unit))
				if (_byunit[nativeunit][unit].Factor != conv.Factor)
					throw new InvalidOperationException(unit + " unit is added more than once to native unit " + nativeunit + "with different factors");
			_byunit[nativeunit][unit] = conv;
			// A second unit for the same native unit and system replaces the system default.
			_bysystem[nativeunit][system] = conv;
			_allunits.Add(nativeunit);
			_allunits.Add(unit);
			if (!UnitSystems.Contains(system))
				UnitSystems.Add(system);
		}
		/// <summary>
		/// Converts a value to native units from the given sourceUnit
		/// </summary>
		/// <param name="value">the value</param>
		/// <param name="sourceUnit">the source unit</param>
		/// <param name="nativeUnit">the native unit</param>
		/// <returns>the value, converted to the native unit</returns>
		public double ToNative(double value, string sourceUnit, string nativeUnit)
		{
			if (sourceUnit == nativeUnit)
				return value;
			if (sourceUnit == "!!SystemDefault!!")
				return ToNative(value, GetCurrentUnitForInCodeUnit(nativeUnit), nativeUnit);
			// Throws KeyNotFoundException for an unknown pair, unlike FromNative, which throws
			// FormatException.
			return _byunit[nativeUnit][sourceUnit].ConvertToNative(value);
		}
		/// <summary>
		/// Converts a value from native unit to target unit
		/// </summary>
		/// <param name="value">the value</param>
		/// <param name="targetUnit">the target unit</param>
		/// <param name="nativeUnit">the native unit</param>
		/// <returns>the converted value</returns>
		public double FromNative(double value, string targetUnit, string nativeUnit)
		{
			if (targetUnit == nativeUnit)
				return value;
			if (targetUnit == "!!SystemDefault!!")
				return FromNative(value, GetCurrentUnitForInCodeUnit(nativeUnit), nativeUnit);
			if (!_byunit.ContainsKey(nativeUnit))
				throw new FormatException(string.Format("Native unit '{0}' does not exists (tried to convert to '{1}'", nativeUnit, targetUnit));

			if (!_byunit[nativeUnit].ContainsKey(targetUnit))
				throw new FormatException(string.Format("DEBUG Target Unit '{0}' does not exist (tried to convert from '{1}'", targetUnit, nativeUnit));
			return _byunit[nativeUnit][targetUnit].ConvertFromNative(value);
		}
		public int GetWidestUnit(System.Drawing.Font f)
		{
			// Widths are cached per font; units added later do not update a cached width.
			if (_widest.ContainsKey(f))
				return _widest[f];
			int ret = 0;

			foreach (string k in _allunits)
			{
				System.Drawing.Size size = System.Windows.Forms.TextRenderer.MeasureText(k, f);
				if (size.Width > ret)
					ret = size.Width;
			}
			_widest[f] = ret;
			return ret;
		}
	}

}
