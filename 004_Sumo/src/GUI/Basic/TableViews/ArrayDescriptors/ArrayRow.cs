using System;
using System.Windows.Forms;
using Sumo.Engine;
using Sumo.GUI.Basic.ChooseLists;
using Sumo.GUI.Basic.ImageLists;
using Sumo.GUI.Basic.StateControl;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.GUI.Basic.TableViews.InputDescriptors;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Basic.TableViews.ArrayDescriptors
{
    /// <summary>
    /// One row of an array table: the variable and the element index passed in.
    /// </summary>
    class ArrayRow
    {
        public ArrayRow(Variable variable, int Index)
        {
            Variable = variable;
            Index_INDEX = Index;
        }
        public Variable Variable;
        public int Index_INDEX;
    }
}
