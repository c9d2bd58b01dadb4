/*
 * Describes one column of a table view over rows of type P: its title, edit, format and sort
 * options and width, plus methods that turn a row into text, combo choices, sort keys, colors,
 * tooltips, images and copy text, taking a formatter and unit converter where values need them.
 * SetStringValue reports its outcome as SetEvent flags.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Sumo.Support.Conversion;
using Sumo.Logic.Plants;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.TableViews.Interfaces
{
    internal enum ColumnType { Text, ComboBox, PictureColumn, CheckBox }
    
    [Flags]
    internal enum SetEvent { Failed = 0, Succeed = 1, ValueChanged = 2, UnitChanged = 4, FormatChanged = 8 }


    internal interface IColumnDescriptor<P>
    {
        //Basic
        string Title { get; }
        bool Editable { get; }
        bool Formatable { get; }
        ColumnType ColumnType { get; }
        bool CustomSort { get; }

        //Column drag options
        float ColumnWidth { get; set; }
        int AutoSizeColumnMinWidth { get; }

        // Data manipulation
        List<string> GetComboBox(P parameter, IUnitConverter conv);
        string GetStringValue(P parameter, IFormatter format, IUnitConverter conv);
        /// <summary>
        /// Returns SetEvent flags rather than a bool, so one call can report success together with
        /// value, unit or format changes.
        /// </summary>
        SetEvent SetStringValue(P parameter, IFormatter format, IUnitConverter conv, string value);
        IComparable GetSortingValue(P parameter, IUnitConverter conv);

        // Colors
        bool Highlighted(P parameter);
        bool Errorous(P parameter);
        STVColorScheme ColorScheme(P parameter);
        
        //Informative
        string GetToolTip(P parameter);
        Image GetImage(P parameter);
        bool Extendable(P parameter);
        string CopyTitle();

        string GetCopyContent(P parameter, IFormatter format, IUnitConverter conv);
    }



}
