using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Sumo.Engine;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.GUI.Basic.TableViews.OutputDescriptors;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Basic.TableViews
{
    /// <summary>
    /// Table row made of a variable, a property name and a computation string. The parameterless
    /// constructor leaves all three null.
    /// </summary>
    class TableViewParameter
    {
        public TableViewParameter(Variable V, string Property, string Computation)
        {
            this.V = V;
            this.Property = Property;
            this.Computation = Computation;
        }
        public Variable V;
        public string Property;
        public string Computation;

        public TableViewParameter()
        {
            this.V = null;
            this.Property = null;
            this.Computation = null;
        }

    }

}
