/*
 * Shows items as a grid of scaled icons under collapsible category headers, and maps pointer
 * positions back to items. AddObject fills the categories in first-seen order. Paint lays them out
 * and records each category's YPos. The mouse handlers rely on those YPos values, and on _inarow
 * from the latest layout, to find the header or grid cell under the pointer. Toggling a header
 * raises EstimatedHeightChanged, and clicking an item sets Selected and raises ObjectClick.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;
using Sumo.GUI.Basic.ToolTips;

namespace Sumo.GUI.Basic.CategoryViewers
{
    [Serializable]
    partial class CategoryViewer : UserControl
    {
        List<string> _categories = new List<string>();
        Dictionary<string, Category> _objs = new Dictionary<string, Category>();
        public float GridSize { get; set; }
        public float ItemSize { get; set; }
        public float CategorySpace { get; set; }
        public float ScrollUp { get; set; }
        public string LanguageComponent { get; set; }
        public Event<ObjectSelectedEventArgs> ObjectClick = new Event<ObjectSelectedEventArgs>(true);
        public Event EstimatedHeightChanged = new Event(true);
        public ObjectSelectedEventArgs Selected { get; set; }
        /// <summary>
        /// Icons per grid row, recomputed from Width by EstimatedHeight and Paint and never below
        /// 1; the mouse handlers use it to turn a row and column into a list index.
        /// </summary>
        private int _inarow = 5;

        public float EstimatedHeight
        {
            get
            {
                if (Width == 0)
                    return 0;
                _inarow = (int)(Width / GridSize);
                if (_inarow < 1)
                    _inarow = 1;
                int objects = 0;
                foreach (KeyValuePair<string, Category> category in _objs)
                {
                    // Each open category adds its row count rounded up, then one spare row is
                    // added in total and every category adds a header band. With Width 160 and
                    // GridSize 30 there are 5 icons per row, so an open category of 12 items takes
                    // 3 rows; with one more closed category the height is (3 + 1) * 30 + 2 * 24 =
                    // 168.
                    if(!category.Value.Closed)
                        objects += (category.Value.Objects.Count + _inarow - 1) / _inarow;
                }
                return (objects + 1) * GridSize + _categories.Count * CategorySpace;
            }
        }

        public Dictionary<string, Category> Categories
        {
            get { return _objs; }
        }
        public CategoryViewer()
        {
            GridSize = 30; CategorySpace = 24; ItemSize = 24;
            InitializeComponent();
            LanguageComponent = "";
            this.DoubleBuffered = true;
            this.MouseDown += new MouseEventHandler(CategoryViewer_MouseDown);
        }

        private void CategoryViewer_Paint(object sender, PaintEventArgs e)
        {
            if (!this.Font.Bold)
                this.Font = new Font(this.Font, FontStyle.Bold);
            float YPos = -ScrollUp;
            float XPos = 0;
            float XInit = XPos;
            _inarow = (int)(Width / GridSize);
            if (_inarow < 1)
                _inarow = 1;
            Graphics g = e.Graphics;
            SizeF size = g.MeasureString("A", this.Font);
            foreach (string category in _categories)
            {
                g.DrawString(ObjectSelectedEventArgs.CategoryTranslate(LanguageComponent, category), this.Font, SumoSettings.CommonColors.Br_Black, GridSize-ItemSize, YPos + CategorySpace - size.Height);
                YPos += CategorySpace;
                // Top of this category's item area in client coordinates, already shifted by
                // ScrollUp; the mouse handlers read it.
                _objs[category].YPos = YPos;

                if (_objs[category].Closed)
                {
                    g.DrawLine(SumoSettings.CategoryViewerColors.Pen_ClosedCategory, 0, YPos, Width, YPos);
                    continue;
                }

                foreach (var obj in _objs[category].Objects)
                {
                    // Wraps when no further cell fits: with Width 160 and GridSize 30 the sixth
                    // icon at X 150 exceeds 130 and starts a new row, matching an _inarow of 5.
                    if (XPos > Width - GridSize)
                    {
                        XPos = XInit;
                        YPos += GridSize;
                    }
                    // The longer image side is scaled to ItemSize and the icon is centered in its
                    // cell, so a 48 by 24 image with ItemSize 24 and GridSize 30 is drawn 24 by 12
                    // at offsets 3 and 9.
                    if (obj.Image.Width >= obj.Image.Height)
                    {
                        float newsize = ItemSize * obj.Image.Height / obj.Image.Width;
                        g.DrawImage(obj.Image, XPos + (GridSize - ItemSize) / 2f,
                            YPos + (GridSize - newsize) / 2f,
                            ItemSize, newsize);
                    }
                    else
                    {
                        float newsize = ItemSize * obj.Image.Width / obj.Image.Height;
                        g.DrawImage(obj.Image, XPos + (GridSize - newsize) / 2f,
                            YPos + (GridSize - ItemSize) / 2f,
                            newsize, ItemSize);
                    }
                    XPos += GridSize;
                }
                YPos += GridSize;
                XPos = XInit;
            }
        }

        void CategoryViewer_MouseDown(object sender, MouseEventArgs e)
        {
            Category last = null;
            foreach (string category in _categories)
            {
                // The first category whose item area starts below the pointer decides the case.
                // Within CategorySpace above that YPos the click is on its header; otherwise it
                // lies in the items of the category before it, held in last.
                if (_objs[category].YPos > e.Y)
                {
                    if (_objs[category].YPos - CategorySpace < e.Y)
                    {
                        _objs[category].Closed = !_objs[category].Closed;
                        EstimatedHeightChanged.Invoke(this, EventArgs.Empty);
                        Refresh();
                        return;
                    }
                    break;
                }
                else
                {
                    last = _objs[category];
                }
            }
            if (last == null || last.Closed)
                return;
            // Row times _inarow plus column gives the list index. With GridSize 30, _inarow 5 and
            // last.YPos 50, a click at (65, 112) is row 2, column 2, index 12; a column past the
            // row width or an index past the items is ignored.
            int YPos = (int)((e.Y - last.YPos) / GridSize);
            int XPos = (int)((e.X) / GridSize);
            int index = YPos * _inarow + XPos;
            if (XPos < _inarow && last.Objects.Count > index)
                Selected = last.Objects[index];
            else
                return;
            ObjectClick.Invoke(this, Selected);
            Refresh();
        }

        private ObjectSelectedEventArgs _lastshown = null;

        private void CategoryViewer_MouseMove(object sender, MouseEventArgs e)
        {
            int XPos = 0;
            Category last = new Category();
            foreach (string category in _categories)
            {
                if (_objs[category].YPos > e.Y)
                    break;
                last = _objs[category];
            }
            if (last.Closed)
                return;
            int YPos = (int)((e.Y - last.YPos) / GridSize);
            int XPosI = (int)((e.X - XPos) / GridSize);
            int index = YPos * _inarow + XPosI;
            if (XPosI < _inarow && last.Objects.Count > index)
            {
                // The tooltip is shown only when the hovered item changes, using the item's grid
                // cell as its area and its description passed through TranslateEntryWithDefault.
                if (_lastshown != last.Objects[index])
                {
                    _lastshown = last.Objects[index];
                    ToolTipWindow.ShowToolTip(
                        "",
                        LanguageSupport.Instance().TranslateEntryWithDefault(_lastshown.Description, _lastshown.Description),
                        (int)(XPos + XPosI * GridSize),
                        (int)(last.YPos + YPos * GridSize),
                        (int)(XPos + (1+XPosI) * GridSize),
                        (int)(last.YPos + (1+YPos) * GridSize),
                        e.X,
                        e.Y);
                }
            }
            else
            {
                // Outside every item the tooltip is hidden and _lastshown is reset, so returning
                // to the same item shows it again.
                ToolTipWindow.HideToolTip();
                _lastshown = null;
            }
        }

        /// <summary>
        /// A new category starts closed and is appended to the display order; the current
        /// LanguageComponent is copied into each item as it is added.
        /// </summary>
        public void AddObject(IComparable obj, Image im, string desc, string category)
        {
            if (!_objs.ContainsKey(category))
            {
                _categories.Add(category);
                _objs[category] = new Category();
            }
            ObjectSelectedEventArgs arg = new ObjectSelectedEventArgs();
            arg.Object = obj;
            arg.Image = im;
            arg.Description = desc;
            arg.Category = category;
            arg.LanguageComponent = this.LanguageComponent;
            _objs[category].Objects.Add(arg);
        }

        /// <summary>
        /// Orders items within each category by their wrapped objects through
        /// ObjectSelectedEventArgs.CompareTo; category order stays as added.
        /// </summary>
        public void Sort()
        {
            foreach (var category in _objs.Values)
            {
                category.Objects.Sort();
            }
        }

        /// <summary>
        /// Disposes every item image before dropping the categories, so images handed to AddObject
        /// must not be used afterwards.
        /// </summary>
        public void Clear()
        {
            foreach (KeyValuePair<string, Category> category in _objs)
            {
                foreach (ObjectSelectedEventArgs obj in category.Value.Objects)
                {
                    obj.Image.Dispose();
                }
            }
            _objs.Clear();
            _categories.Clear();
        }
    }
}
