/*
 * Holds a Variable and an element index as one row; SumoFinalArrayTable uses this class as the row
 * type its columns read.
 */
using System;
using System.Windows.Forms;
using Sumo.Engine;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Basic.TableViews.ArrayDescriptors
{
    partial class ArrayRow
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
