/*
 * Gives column descriptors over a row type P a default for every IColumnDescriptor member except
 * Title and GetStringValue, which subclasses must supply. With only those two supplied, a column
 * is read-only, plain text and unformatted, without custom sorting, combo box, tooltip, image,
 * highlight or error mark, and it has normal colours and empty copy text.
 */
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

    abstract class DescriptorBase<P> : IColumnDescriptor<P>
    {

        /// <summary>
        /// Starts at 100 until something assigns ColumnWidth; the setter keeps whatever value it is
        /// given.
        /// </summary>
        private float _columnwidth = 100;

        public abstract string Title { get; }
        public abstract string GetStringValue(P parameter, IFormatter format, IUnitConverter conv);
        public virtual bool Editable { get { return false; } }
        public virtual bool Extendable(P parameter) { return false; }
        public virtual bool Formatable { get { return false; } }
        public virtual ColumnType ColumnType { get { return ColumnType.Text; } }
        public virtual bool CustomSort { get { return false; } }
        public virtual float ColumnWidth { get { return _columnwidth; } set { _columnwidth = value; } }
        public virtual int AutoSizeColumnMinWidth { get { return 20; } }

        public virtual List<string> GetComboBox(P parameter, IUnitConverter conv)
        {
            return null;
        }
        public virtual string GetToolTip(P parameter)
        {
            return String.Empty;
        }

        /// <summary>
        /// Rejects every edit by returning SetEvent.Failed, so a descriptor that turns Editable on
        /// must override this as well before any input is accepted.
        /// </summary>
        public virtual SetEvent SetStringValue(P parameter, IFormatter format, IUnitConverter conv, string value)
        {
            return SetEvent.Failed;
        }
        public virtual IComparable GetSortingValue(P parameter, IUnitConverter conv)
        {
            return null;
        }
        public virtual bool Highlighted(P parameter)
        {
            return false;
        }
        public virtual bool Errorous(P parameter)
        {
            return false;
        }
        public virtual Image GetImage(P parameter)
        {
            return null;
        }

        public virtual STVColorScheme ColorScheme(P parameter)
        {
            return STVColorScheme.Normal;
        }

        /// <summary>
        /// Both copy members return empty strings, giving no title or cell text for copying unless
        /// overridden.
        /// </summary>
        public virtual string CopyTitle()
        {
            return "";
        }
        public virtual string GetCopyContent(P parameter, IFormatter format, IUnitConverter conv)
        {
            return "";
        }
    }
}
