/*
 * Lists items as text rows under collapsible category headers and keeps a selection that is either
 * one item in Selected or several in MultipleSelected. AddObject fills categories in first-seen
 * order, Paint lays them out and stores each category's YPos, and MouseClick uses those positions
 * to toggle a header or pick a row. The Select and AddSelect methods set the selection from code
 * by object reference or description. With ShowModelOpen set, a right click on a row offers to
 * launch EXCEL.EXE on the selected model's file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Sumo.GUI.Basic.ToolTips;
using Sumo.Logic.Models;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;

namespace Sumo.GUI.Basic.CategoryViewers
{
    partial class ModelLibraryViewer : UserControl
    {
        List<string> _categories = new List<string>();
        Dictionary<string, Category> _objs = new Dictionary<string, Category>();
        public float ItemHeight { get; set; }
        public float CategorySpace { get; set; }
        public float ScrollUp { get; set; }
        public string LanguageComponent { get; set; }
        public Event<ObjectSelectedEventArgs> ObjectClick = new Event<ObjectSelectedEventArgs>(true);
        public Event EstimatedHeightChanged = new Event(true);
        public ObjectSelectedEventArgs Selected { get; set; }
        public List<ObjectSelectedEventArgs> MultipleSelected { get; private set; }

        public float EstimatedHeight
        {
            get
            {
                int objects = 0;
                foreach (KeyValuePair<string, Category> category in _objs)
                {
                    if (!category.Value.Closed)
                        objects += category.Value.Objects.Count;
                }
                // Every open item takes one row, plus one spare row, and each category takes a
                // header band; 7 open items under 2 categories give (7 + 1) * 20 + 2 * 24 = 208.
                return (objects + 1) * ItemHeight + _categories.Count * CategorySpace;
            }
        }

        public Dictionary<string, Category> Categories
        {
            get { return _objs; }
        }

        public ModelLibraryViewer()
        {
            ItemHeight = 20; CategorySpace = 24;
            InitializeComponent();
            this.DoubleBuffered = true;
            MultipleSelected = new List<ObjectSelectedEventArgs>();
            LanguageComponent = "";
        }

        private void ModelLibraryViewer_Paint(object sender, PaintEventArgs e)
        {
            float YPos = -ScrollUp;
            // Headers are indented by one default font height and item text by two.
            float XPos = Constants.DPI.DefaultFontHeight;
            float XInit = 2 * XPos;
            Graphics g = e.Graphics;
            foreach (string category in _categories)
            {
                g.DrawString(ObjectSelectedEventArgs.CategoryTranslate(LanguageComponent, category), this.Font, SumoSettings.CommonColors.Br_Black, XPos, YPos + CategorySpace - Constants.DPI.DefaultFontHeight);
                YPos += CategorySpace;
                _objs[category].YPos = YPos;

                if (_objs[category].Closed)
                {
                    g.DrawLine(SumoSettings.CategoryViewerColors.Pen_ClosedCategory, 0, YPos, Width, YPos);
                }
                else
                {
                    foreach (var obj in _objs[category].Objects)
                    {
                        // Selected takes precedence over MultipleSelected when choosing the row
                        // background.
                        if (Selected == obj)
                            g.FillRectangle(SumoSettings.CategoryViewerColors.Br_SelectedBack, 0, YPos, Width, ItemHeight);
                        else if (MultipleSelected.Contains(obj))
                            g.FillRectangle(SumoSettings.CategoryViewerColors.Br_MultipleSelectedBack, 0, YPos, Width, ItemHeight);
                        g.DrawString(obj.Description, this.Font, SumoSettings.CommonColors.Br_Black, XInit, YPos + (ItemHeight - Constants.DPI.DefaultFontHeight) / 2);
                        YPos += ItemHeight;
                    }
                }
            }
        }

        /// <summary>
        /// Compares by reference, since both sides are typed as interface or object, and returns
        /// the first hit in dictionary enumeration order, or null.
        /// </summary>
        private ObjectSelectedEventArgs LookForObject(object o)
        {
            foreach (Category category in _objs.Values)
            {
                foreach (ObjectSelectedEventArgs obj in category.Objects)
                {
                    if (obj.Object == o)
                        return obj;
                }
            }
            return null;
        }

        private void ModelLibraryViewer_MouseClick(object sender, MouseEventArgs e)
        {
            Category last = null;
            foreach (string category in _categories)
            {
                // The first category whose item area starts below the pointer decides the case.
                // Within CategorySpace above it the click is on that header, which only a left
                // click toggles; otherwise the click lies in the rows of the category before it.
                if (_objs[category].YPos > e.Y)
                {
                    if (_objs[category].YPos - CategorySpace < e.Y)
                    {
                        if (e.Button == MouseButtons.Left)
                        {
                            _objs[category].Closed = !_objs[category].Closed;
                            
                            EstimatedHeightChanged.Invoke(this, EventArgs.Empty);
                            Refresh();
                        }

                        return;
                    }
                    break;
                }
                last = _objs[category];
            }
            if (last == null || last.Closed)
                return;
            // Each row is ItemHeight tall, so with ItemHeight 20 and last.YPos 100 a click at Y
            // 145 is row 2; a row past the items clears Selected.
            int YPos = (int)((e.Y - last.YPos) / ItemHeight);
            if (last.Objects.Count > YPos)
            {
                Selected = last.Objects[YPos] as ObjectSelectedEventArgs;
                // A right click on a row with ShowModelOpen set opens the context menu at the
                // cursor and returns before MultipleSelected is cleared.
                if (e.Button == MouseButtons.Right && ShowModelOpen)
                {
                    cm_model.Show(Cursor.Position);
                    Refresh();
                    return;
                }
            }
            else
                Selected = null;

            // Any other click on an open category's rows ends a multiple selection; only a left
            // click on an item raises ObjectClick.
            MultipleSelected.Clear();

            if (e.Button == MouseButtons.Left && Selected != null)
            {
                ObjectClick.Invoke(this, Selected);
                Refresh();
            }
        }

        public void AddObject(IComparable obj, string desc, string category)
        {
            if (!_objs.ContainsKey(category))
            {
                _categories.Add(category);
                _objs[category] = new Category() { Closed = true };
            }
            ObjectSelectedEventArgs arg = new ObjectSelectedEventArgs();
            arg.Object = obj;
            arg.Image = null;
            arg.Description = desc; 
            arg.Category = category; arg.LanguageComponent = this.LanguageComponent;
            _objs[category].Objects.Add(arg);
        }

        /// <summary>
        /// No images are disposed here, since AddObject stores none; Selected and MultipleSelected
        /// are left as they are.
        /// </summary>
        public void Clear()
        {
            _objs.Clear();
            _categories.Clear();
        }

        /// <summary>
        /// Extends the selection from code and always returns true. A null, unknown or already
        /// selected object changes nothing. With nothing selected, the object becomes Selected;
        /// otherwise Selected moves into MultipleSelected and is cleared, so selecting A and then
        /// adding B gives MultipleSelected [A, B] and Selected null.
        /// </summary>
        public bool AddSelectObject(object o)
        {
            if (o == null) { return true; }
            var arg = LookForObject(o);
            if (arg != null && !MultipleSelected.Contains(arg) && Selected != arg)
            {
                if (Selected != null || MultipleSelected.Count > 0)
                {
                    if (MultipleSelected.Count == 0) { MultipleSelected.Add(Selected); }
                    MultipleSelected.Add(arg);
                    Selected = null;
                }
                else { Selected = arg; }
            }
            
            return true;
        }

        /// <summary>
        /// Replaces the selection with the given object; returns false and leaves Selected null
        /// when it is not found, while null clears the selection and returns true.
        /// </summary>
        public bool SelectObject(object o)
        {
            MultipleSelected.Clear();
            if (o == null)
            {
                Selected = null;
                return true;
            }
            Selected = LookForObject(o);
            if (Selected != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Selects the first item whose description equals text exactly; when none matches,
        /// MultipleSelected is already cleared but Selected keeps its old value.
        /// </summary>
        public bool SelectDescription(string text)
        {
            MultipleSelected.Clear();
            if (string.IsNullOrEmpty(text))
            {
                Selected = null;
                return true;
            }

            foreach (Category category in _objs.Values)
            {
                foreach (ObjectSelectedEventArgs obj in category.Objects)
                {
                    if (obj.Description == text)
                    {
                        Selected = obj;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Makes the first item with an exactly matching description Selected and appends it to
        /// MultipleSelected, without clearing or checking for duplicates.
        /// </summary>
        public bool AddSelectDescription(string text)
        {
            foreach (Category category in _objs.Values)
            {
                foreach (ObjectSelectedEventArgs obj in category.Objects)
                {
                    if (obj.Description == text)
                    {
                        Selected = obj;
                        MultipleSelected.Add(obj);
                        return true;
                    }
                }
            }
            return false;
        }

        private void openModelFileReadOnlyModeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (Selected != null)
            {
                Model m = (Model)Selected.Object;
                if (m != null)
                {
                    // A model without a file path, or whose file is missing, is logged and
                    // reported instead of being launched.
                    if (string.IsNullOrEmpty(m.ProxyForFile))
                    {
                        SumoLogger.LogError(LogCategory.GUI_OPERATION, "Model open with Excel: Model file is not specified (" + m.Name + ")");
                        SumoMessageBox.Show("Can't open that model, sorry. See log for details.");
                    }
                    else if (!SumoFileHandler.Exists(m.ProxyForFile))
                    {
                        SumoLogger.LogError(LogCategory.GUI_OPERATION, "Model open with Excel: Model file is missing: " + m.ProxyForFile + " (" + m.Name + ")");
                        SumoMessageBox.Show("Can't open that model, sorry. See log for details.");
                    }
                    else
                    {
                        openExcelFile(m.ProxyForFile);
                    }
                }
            }
        }

        private void openExcelFile(string path)
        {
            try
            {
                // Runs EXCEL.EXE with the /r switch and the quoted path, matching the menu's
                // read-only wording; any failure to start is logged and shown to the user.
                var p = new System.Diagnostics.Process();
                p.StartInfo = new System.Diagnostics.ProcessStartInfo()
                {
                    FileName = "EXCEL.EXE",
                    Arguments = "/r \"" + path + "\""
                };
                p.Start();
            }
            catch (Exception ex)
            {
                SumoLogger.LogException(ex);
                SumoMessageBox.Show("Can't open that model, sorry. See log for details");
            }
        }

        /// <summary>
        /// Enables the right-click open menu in MouseClick.
        /// </summary>
        public bool ShowModelOpen { get; set; }
        private void ModelLibraryViewer_MouseMove(object sender, MouseEventArgs e)
        {
        }
    }
}
