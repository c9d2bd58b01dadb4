/*
 * Event argument classes that carry a table row's parameter to handlers, together with the column,
 * the formatter or the expansion state involved. All of them are generic over the row type P.
 * Values are set once in each constructor and have private setters, with one exception.
 */
using System;
using Sumo.Support.Conversion;
using Sumo.GUI.Basic.TableViews.Interfaces;
namespace Sumo.GUI.Basic.TableViews.Interfaces {
    class EventArgsTableParameterArgs<P> : EventArgs {
        public P Parameter { get; private set; }

        public EventArgsTableParameterArgs(P parameter) {
            Parameter = parameter;
        }
    }

    class EventArgsTableGeneralArgs<P> : EventArgs {
        public P Parameter { get; private set; }
        public IColumnDescriptor<P> Column { get; private set; }

        public EventArgsTableGeneralArgs(P parameter, IColumnDescriptor<P> column) {
            Parameter = parameter;
            Column = column;
        }
    }

    class EventArgsFormatChanged<P> : EventArgs {
        public P Parameter { get; private set; }
        public IFormatter Format { get; private set; }

        public EventArgsFormatChanged(P parameter, IFormatter format) {
            Parameter = parameter;
            Format = format;
        }
    }

    class EventArgsExpansionClicked<P> : EventArgs {
        /// <summary>
        /// Unlike every other property here, Open has a public setter, so a handler can overwrite
        /// it after construction.
        /// </summary>
        public bool Open { get; set; }
        public P Parameter { get; private set; }

        public EventArgsExpansionClicked(P parameter, bool open) {
            Open = open;
            Parameter = parameter;
        }
    }
}
