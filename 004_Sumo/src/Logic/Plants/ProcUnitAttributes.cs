using Sumo.Support.Conversion;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sumo.Logic.Plants
{
  class ProcUnitAttributes
  {
    public WorkingTable Table { get; private set; }

    // Any SV attributes not implied in a rule (other than the custom min/max
    // rules).  These are for adding custom rules unknown to Sumo, e.g.,
    // for plant-specific rules, at the expense of losing its Excel relink.
    public Dictionary<string, Attribute<string>> CustomSVHandling { get; private set; }

    // Any PU-level attributes, such as things designating it is a furnace
    // or whatever.  This can include custom rules.
    public Dictionary<string, Attribute<bool>> PULevelAttributes { get; private set; }

    // Any multi-choice attributes and their respective selected enablement
    // flags.  Symbol = enablement flags as a string (with no rules, for multiple
    // attribute defintions compatibility with PUL), with value as a bool indicating
    // whether it is set in the PU.
    public Dictionary<string, AttributeGroup> AttributeGroups { get; private set; }

    public ProcUnitAttributes( ProcUnit pu )
    {
      CustomSVHandling = new Dictionary<string, Attribute<string>>();
      PULevelAttributes = new Dictionary<string, Attribute<bool>>();
      AttributeGroups = new Dictionary<string, AttributeGroup>();
      // pu must not be null. Table may still be null, in which case plant-wide lookups are
      // skipped.
      Table = pu.Parent;
    }


    public ProcUnitAttributes Clone( ProcUnit pu )
    {
      ProcUnitAttributes result = new ProcUnitAttributes( pu );
      CloneTo( result );
      return result;
    }


    /// <summary>
    /// Order sets precedence: unit-level flags, then groups in dictionary order, then plant-wide
    /// attributes. If a key is in several groups, the first one enumerated wins.
    /// </summary>
    public AttributePresent IsAttributePresent( string key )
    {
      // Check verbose ones first.
      if ( PULevelAttributes.ContainsKey( key ) )
      {
        return AttributePresent.AsAttribute;
      }

      foreach ( AttributeGroup group in AttributeGroups.Values )
      {
        if ( group.Values.ContainsKey( key ) )
        {
          return group.Rule_GUIGroup ? AttributePresent.InGUIGroup : AttributePresent.InAttributeGroup;
        }
      }

      // If nowhere else, check if it's globally claimed, including a custom rule.
      if ( Table != null && Table.GlobalAttributes.ContainsKey( key ) )
      {
        return AttributePresent.GlobalAttribute;
      }

      return AttributePresent.NotPresent;
    }

    /// <summary>
    /// Follows the same lookup order as IsAttributePresent, so both always agree on where a key is
    /// found.
    /// </summary>
    public AttributePresent GetAttributeValue( string key )
    {
      // Check verbose ones first.
      if ( PULevelAttributes.ContainsKey( key ) )
      {
        return PULevelAttributes[key].Value ? AttributePresent.True : AttributePresent.False;
      }

      foreach ( AttributeGroup group in AttributeGroups.Values )
      {
        if ( group.Values.ContainsKey( key ) )
        {
          // Compares by reference, so Selected must be one of this group's own entry objects, not
          // an equal copy; AttributeGroup.Clone keeps this by re-pointing Selected into the cloned
          // Values.
          return group.Selected == group.Values[key] ? AttributePresent.True : AttributePresent.False;
        }
      }

      // If nowhere else, check if it's globally claimed (which defaults to false if not set in the plant data)
      if ( Table != null && Table.GlobalAttributes.ContainsKey( key ) )
      {
        // Reached only when the unit itself does not hold the key, so a unit-level value always
        // overrides the plant-wide default.
        return Table.GlobalAttributes[key].Value ? AttributePresent.True : AttributePresent.False;
      }

      return AttributePresent.NotPresent;
    }

    /// <summary>
    /// Uses Add, so the target must not already hold any of these keys or ArgumentException is
    /// thrown; call it on a freshly built instance as Clone does.
    /// </summary>
    public void CloneTo( ProcUnitAttributes pa )
    {
      foreach ( KeyValuePair<string, Attribute<string>> attr in CustomSVHandling )
      {
        pa.CustomSVHandling.Add( attr.Key, attr.Value.Clone() );
      }

      foreach ( KeyValuePair<string, Attribute<bool>> attr in PULevelAttributes )
      {
        pa.PULevelAttributes.Add( attr.Key, attr.Value.Clone() );
      }

      foreach ( KeyValuePair<string, AttributeGroup> attr in AttributeGroups )
      {
        pa.AttributeGroups.Add( attr.Key, attr.Value.Clone() );
      }
    }
  }

  class AttributeGroup
  {
    public string Name { get; set; }
    public bool Rule_GUIGroup { get; set; }
    public bool Rule_Energy { get; set; }
    public Dictionary<string, AttributeGroupEntry> Values { get; private set; }
    public AttributeGroupEntry Selected { get; set; }

    public AttributeGroup( string name )
    {
      Name = name;
      Values = new Dictionary<string, AttributeGroupEntry>();
    }
    

    public AttributeGroup Clone()
    {
      AttributeGroup result = new AttributeGroup( Name );
      result.Rule_GUIGroup = Rule_GUIGroup;
      result.Rule_Energy = Rule_Energy;

      foreach ( KeyValuePair<string, AttributeGroupEntry> kvp in Values )
      {
        result.Values[kvp.Key] = kvp.Value.Clone();
      }

      // Selected is looked up by its Symbol in the new Values, so it must be keyed by its own
      // Symbol; a Selected whose symbol is not a key throws KeyNotFoundException.
      result.Selected = Selected == null ? null : result.Values[Selected.Symbol];

      return result;
    }
  }



  class AttributeGroupEntry
  {
    public string Symbol { get; set; }
    public string Name { get; set; }
    public int Priority { get; set; }
    public bool Used { get; set; } // When multiple attribute symbols are present for the same symbol (PUL compatibility issues)
    public string Rule { get; set; } // Purely for reconstruction/saving purposes

    public AttributeGroupEntry( string symbol, string name, string rule )
    {
      Symbol = symbol;
      Name = name;
      Rule = rule;

      // Only the first "Priority(" is read. E.g. "Priority( High )" gives 100 and "Priority(25)"
      // gives 25; with no closing parenthesis, or no Priority at all, Priority stays 0.
      int pos = rule.IndexOf( "Priority(" );
      if ( pos >= 0 )
      {
        rule = rule.Substring( pos + 9 );
        pos = rule.IndexOf( ')' );
        if ( pos >= 0 )
        {
          rule = rule.Substring( 0, pos ).Trim();
          switch ( rule.ToLowerInvariant() )
          {
            case "normal": Priority = 0; break;
            case "high": Priority = 100; break;
            case "low": Priority = -100; break;
            case "fallback": Priority = -1000; break;
            // Any other text goes through SumoConverter.ToInt with 0 as the fallback value.
            default: Priority = SumoConverter.ToInt( rule, 0 ); break;
          }
        }
      }

      Used = true;
    }


    public AttributeGroupEntry Clone()
    {
      // The constructor re-parses Rule, so Priority comes back from the rule text; a Priority set
      // by hand after construction is not carried over.
      return new AttributeGroupEntry( Symbol, Name, Rule ) { Used = Used };
    }


    public override string ToString()
    {
      return Name;
    }
  }


  class Attribute<T>
  {
    public T Value { get; set; }
    public bool Rule_Constant { get; set; }
    public bool Rule_Inherit { get; set; }
    public bool Rule_Required { get; set; } // Cannot be deleted from the plant data
    public bool Rule_IfExists { get; set; }
    public string Symbol { get; set; } // Needed to be able to go back to an old symbol.
    public string Name { get; set; }


    public Attribute()
    {
      Rule_Constant = false;
      Rule_Inherit = false;
    }


    public Attribute( string symbol, string name, T value )
    {
      Rule_Constant = false;
      Rule_Inherit = false;
      Value = value;
      Name = name;
      Symbol = symbol;
    }


    public Attribute<T> Clone()
    {
      // Value is assigned as is, so for a reference type T both copies share one object.
      return new Attribute<T>()
      {
        Rule_Constant = Rule_Constant,
        Rule_Inherit = Rule_Inherit,
        Rule_Required = Rule_Required,
        Rule_IfExists = Rule_IfExists,
        Name = Name,
        Symbol = Symbol, 
        Value = Value
      };
    }
  }
}
