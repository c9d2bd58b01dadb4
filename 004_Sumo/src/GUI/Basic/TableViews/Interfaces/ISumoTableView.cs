/*
 * Contract for a table view over items of type P: callers set the data, column descriptors and a
 * parameter descriptor, and subscribe to value, unit, format, expansion and cell change events.
 * The exponential limits can only be written.
 */
using System.Collections.Generic;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.TableViews.Interfaces
{
    /// <summary>
    /// Color schemes a column descriptor returns per row; Normal is 0.
    /// </summary>
    public enum STVColorScheme { Normal, Controlled, Disabled }

    

    internal interface ISumoTableView<P>
    {
        double FormatExponentialMaxLimit { set; }
        double FormatExponentialMinLimit { set; }
        List<P> DataSource { set; }
        List<IColumnDescriptor<P>> Columns { get; set; }
        IParameterDescriptor<P> ParameterDescriptor { get; set; }
        Event<EventArgsTableParameterArgs<P>> ValueChanged { get; }
        Event<EventArgsFormatChanged<P>> FormatChanged { get; }
        Event<EventArgsExpansionClicked<P>> ExpansionClicked { get; }
        Event<EventArgsTableParameterArgs<P>> UnitChanged { get;  }
        Event<EventArgsTableGeneralArgs<P>> CellChanged { get; }

        void Reset();
    }

}
