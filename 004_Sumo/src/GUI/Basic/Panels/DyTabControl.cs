/*
 * Builds a custom tab strip: a horizontal SplitContainer whose top panel holds a PictureBox that
 * paints a house-shaped start button followed by a row of chevron-shaped tab buttons, and whose
 * bottom panel hosts every page docked to fill, with one shown at a time. Pages live in an
 * EventfulList whose add and remove handlers keep the bottom panel's controls in step. Clicks are
 * resolved through an off-screen bitmap in which each button is filled with a color made from its
 * index, and GetTabAt reads a pixel back into an index. FirstButtonX scrolls the row, moved by
 * mouse drags or by holding the edge arrows (tm_scroll), while tm_blink counts down each page's
 * BlinkTime to flash buttons. Whenever button geometry changes, the hit map must be marked stale
 * (map_pages = -1 or map_bmp = null) so it is rebuilt on the next hit test.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Media;
using System.Windows.Forms;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Initialization;
using Sumo.Support.Logging;

namespace Sumo.GUI.Basic.Panels
{
	/// <summary>
	/// Visual states a half-button can take; SetColors maps each one to a text, border and gradient
	/// color set.
	/// </summary>
	internal enum DySelected
	{
		NotSelected,
		Hovered,
		Selected,
		Disabled,
		Blinking
	}

	internal class DyTabControl:UserControl 
	{
		/// <summary>
		/// Changing the width marks the hit map stale so the next GetTabAt rebuilds it with the new
		/// button positions.
		/// </summary>
		public int ButtonWidth
		{
			get { return _buttonwidth; }
			set
			{
				_buttonwidth = value;
				map_pages = -1;
			}
		}
		/// <summary>
		/// Gap between buttons and depth of each chevron tip; it also marks the hit map stale.
		/// </summary>
		public int ButtonMargin
		{
			get { return _buttonmargin; }
			set
			{
				_buttonmargin = value;
				map_pages = -1;
			}
		}
		public int FirstButtonX { get; set; }
		/// <summary>
		/// Values at or above Pages.Count are ignored, while negative values are accepted: -1 makes
		/// the painter draw the start button as selected. Only the highlight and a repaint change
		/// here; no page is shown or hidden.
		/// </summary>
		public int SelectedTabIndex
		{
			get { return _selectedtabindex; }
			set
			{
				if (value < Pages.Count)
				{
					_selectedtabindex = value;					
					Refresh();
				}
			}
		}
		/// <summary>
		/// -1 means the pointer is over the start button, -2 means over nothing; set by mouse move
		/// and mouse leave.
		/// </summary>
		public int HoveredTabIndex { get; private set; }
		public Point HoverPoint { get; private set; }

		//By default, control's base panel
		public DyTabPage Base
		{
			// The new base page is added to the bottom panel hidden; HideAllPages is what shows
			// it.
			get { return _base; }
			set
			{
				_base = value;
				sc.Panel2.Controls.Add(_base);
				_base.Dock = DockStyle.Fill;
				_base.Hide();
			}
		}
		/// <summary>
		/// Restarting the counter on a page that is already blinking just extends its blink, while
		/// the timer, sound and phase reset happen only when no page was blinking.
		/// </summary>
		public void BlinkPage(DyTabPage page)
		{
			// 12 ticks of the 200 ms blink timer last about 2.4 seconds, and the blink colors show
			// on the even ticks.
			page.BlinkTime = 12;
            if (!_blinking)
            {
                _blinking = true;
                _time = 0;
                tm_blink.Start();
                SystemSounds.Exclamation.Play();
                //Refresh blinking
                pb_buttons.Refresh();
            }
		}
		
		/// <summary>
		/// Shows the base page in place of every tab and sets the index to -1, so the start button
		/// is painted as selected.
		/// </summary>
		public void HideAllPages()
		{
			_selectedtabindex = -1;
			_base.Show();
			foreach (DyTabPage page in Pages)
			{
				page.Hide();
			}
			_selectedtab = _base;
		}
		/// <summary>
		/// The new page is looked up by reference in Pages, and its TabIndex becomes the selected
		/// index. The painter compares that index with its running button counter, so the two agree
		/// only while each page's TabIndex matches its position in Pages.
		/// </summary>
		public void SetPage(DyTabPage page)
		{
			DyTabPage prev = _selectedtab;
			if(page!= _selectedtab)
			{
				_selectedtab = Pages.Find(x=>x==page);
				if(_selectedtab!= null)
				{
					_selectedtabindex = _selectedtab.TabIndex;					
					_selectedtab.Show();
					// prev can be the base page after HideAllPages, so the base is hidden here as
					// well.
					if(prev!=null && prev != _selectedtab)
					{
						prev.Hide();
					}
					Refresh();
				}
			}
		}
		public Image Logo { get; set; }

		/// <summary>
		/// The strip fills the top panel, so moving the splitter by the difference sets the height:
		/// with strip 40 and splitter 40, setting 50 moves the splitter to 50.
		/// </summary>
		public int ButtonHeight
		{
			get { return pb_buttons.Height; }
			set
			{
				sc.SplitterDistance = value +sc.SplitterDistance - pb_buttons.Height;
				map_pages = -1;
			}
		}
		public EventfulList<DyTabPage> Pages { get; private set; }

		#region Internals
		/// <summary>
		/// Page count the hit map was built for; -1 forces a rebuild on the next hit test.
		/// </summary>
		int map_pages = -1;
		/// <summary>
		/// TabIndex of the last and first visible buttons, found on each paint and used to round
		/// the outer ends.
		/// </summary>
		int _lastdrawnbuttonid = -1;
		int _fistdrawnbuttonid = -1;
		/// <summary>
		/// Pixel x just after the last button in the latest paint; compared with _clipWidth to
		/// decide whether the '&gt;' button shows and how far the row may scroll.
		/// </summary>
		int _lastx = -1;
		int _selectedtabindex;
		DyTabPage _selectedtab;
		int _buttonmargin;
		int _buttonwidth;
		/// <summary>
		/// Hit-test bitmap covering only the tab buttons, unscrolled and without the start button.
		/// </summary>
		Bitmap map_bmp;
		/// <summary>
		/// Blink phase counter: even values draw blinking pages in their blink colors.
		/// </summary>
		int _time;
		bool _blinking;
		/// <summary>
		/// Pointer position at the previous mouse event, used to turn movement into a scroll delta.
		/// </summary>
		Point _dragpoint;
		/// <summary>
		/// Tracks what the current press is doing: a click candidate, a drag, or holding a scroll
		/// arrow.
		/// </summary>
		ClickState _clickstate;
		private DyTabPage _base = new DyTabPage();
		/// <summary>
		/// Tab under the pointer at mouse down; mouse up selects only if it is still over the same
		/// tab.
		/// </summary>
		int _selectix = -1;
		float _logoWidth;
		/// <summary>
		/// Width available for buttons: the control width, or up to 2 px left of the logo when one
		/// is drawn.
		/// </summary>
		float _clipWidth;
		/// <summary>
		/// Scroll speed read from the INI settings on each arrow press and used by tm_scroll_Tick.
		/// </summary>
		int _dragSpeed;
		/// <summary>
		/// Set when a drag call actually moved FirstButtonX.
		/// </summary>
		bool _dragUsed;
		/// <summary>
		/// Raised once per visible button before it is painted; a handler that sets CustomDraw
		/// takes over that button's drawing, for example with DrawDoubleButton, and the painter
		/// just advances.
		/// </summary>
		public Event<CustomDyTabPageTitleEventArgs> CustomDrawing = new Event<CustomDyTabPageTitleEventArgs>(true);
		public Event<DyTabPageSelectedEventArgs> TabPageSelected = new Event<DyTabPageSelectedEventArgs>(true);

		public Font ButtonFont;

		#endregion
		/// <summary>
		/// Pages is created before InitializeComponent, and its handlers are registered after it,
		/// because they add to sc, which exists only once the components are built.
		/// </summary>
		public DyTabControl()
		{
			ButtonWidth = 180;
			ButtonMargin = 10;
		    try
		    {
		        // The button font is 1.4 times the default UI font size, for example 8.25 pt
		        // becomes 11.55 pt.
		        ButtonFont =
		            new Font(SystemFonts.DefaultFont.FontFamily, SystemFonts.DefaultFont.SizeInPoints * 1.4f);
		    }
		    catch (Exception)
		    {
                // Fallback used if the scaled default font cannot be created.
                ButtonFont = new Font(Font.FontFamily, 11.25F, FontStyle.Bold,
                    GraphicsUnit.Point, 238);
            }

			Pages = new EventfulList<DyTabPage>();
			
			InitializeComponent();

			Pages.Event_Add.RegisterPermanent(Pages_Event_Add);
			Pages.Event_Remove.RegisterPermanent(Pages_Event_Remove);

			// The base page is placed in the bottom panel from the start so HideAllPages has
			// something to show.
			_base.Dock = DockStyle.Fill;
			sc.Panel2.Controls.Add(_base);
		}

        /// <summary>
        /// Every output starts from the normal button colors, which NotSelected keeps. Blinking
        /// swaps in the blink colors only when _time is even, so the half flashes on alternate
        /// ticks of tm_blink.
        /// </summary>
        private void SetColors(DySelected selected, out Color textcolor, out Color bordercolor, out Color uppercolor, out Color lowercolor)
        {
            textcolor = SumoSettings.MainTCColors.ButtonText;
            bordercolor = SumoSettings.MainTCColors.ButtonBorder;
            uppercolor = SumoSettings.MainTCColors.ButtonBackTop;
            lowercolor = SumoSettings.MainTCColors.ButtonBackBottom;

            switch (selected)
            {
                case DySelected.Blinking:
                    if (_time % 2 == 0)
                    {
                        bordercolor = SumoSettings.MainTCColors.BlinkingButtonBorder;
                        uppercolor = SumoSettings.MainTCColors.BlinkingButtonBackTop;
                        lowercolor = SumoSettings.MainTCColors.BlinkingButtonBackBottom;
                        textcolor = SumoSettings.MainTCColors.BlinkingButtonText;
                        break;
                    } break;
                case DySelected.Disabled:
                    bordercolor = SumoSettings.MainTCColors.DisabledButtonBorder;
                    uppercolor = SumoSettings.MainTCColors.DisabledButtonBackTop;
                    lowercolor = SumoSettings.MainTCColors.DisabledButtonBackBottom;
                    textcolor = SumoSettings.MainTCColors.DisabledButtonText;
                    break;
                case DySelected.Selected:
                    bordercolor = SumoSettings.MainTCColors.SelectedButtonBorder;
                    uppercolor = SumoSettings.MainTCColors.SelectedButtonBackTop;
                    lowercolor = SumoSettings.MainTCColors.SelectedButtonBackBottom;
                    textcolor = SumoSettings.MainTCColors.SelectedButtonText;
                    break;
                case DySelected.Hovered:
                    bordercolor = SumoSettings.MainTCColors.HoveredButtonBorder;
                    uppercolor = SumoSettings.MainTCColors.HoveredButtonBackTop;
                    lowercolor = SumoSettings.MainTCColors.HoveredButtonBackBottom;
                    textcolor = SumoSettings.MainTCColors.HoveredButtonText;
                    break;
            }
        }
        /// <summary>
        /// Helper for CustomDrawing handlers that paints one button split into an upper and a lower
        /// half, each with its own text and state. The upper half keeps the chevron on its left;
        /// the lower half's left end is rounded on the first visible button, and both halves round
        /// the right end on the last visible one.
        /// </summary>
        public void DrawDoubleButton(string uppertext, string lowertext, DySelected upperselected, DySelected lowerselected, 
            CustomDyTabPageTitleEventArgs e)
        {
            GraphicsPath gp = new GraphicsPath();
            // One pixel less than the strip so the 2 px border stays inside the picture box.
            int height = pb_buttons.Height-1;
            AddLeftArrowTop(gp, e.ButtonPos.Left, e.ButtonPos.Y, ButtonWidth, height, ButtonMargin);
            if (e.Index == _lastdrawnbuttonid)
            {
                AddRightCircleTop(gp, e.ButtonPos.Left, e.ButtonPos.Y, ButtonWidth, height, height / 4);
            }
            else
            {
                AddRightArrowTop(gp, e.ButtonPos.Left, e.ButtonPos.Y, ButtonWidth, height, ButtonMargin);
            }
            //DrawShape
            Color textcolor;
            Color bordercolor;
            Color uppercolor;
            Color lowercolor;
            SetColors(upperselected, out textcolor, out bordercolor, out uppercolor, out lowercolor);
            using (Pen p = new Pen(bordercolor, 2f))
            using (LinearGradientBrush Brush_SelectedBackground = new LinearGradientBrush(new Point(e.ButtonPos.Left, e.ButtonPos.Top),
               new Point(e.ButtonPos.Left, e.ButtonPos.Top + e.ButtonPos.Height / 2), uppercolor, lowercolor))
            {

                e.Graphics.FillPath(Brush_SelectedBackground, gp);
                e.Graphics.DrawPath(p, gp);
            }
            //Draw text
            SizeF measure = e.Graphics.MeasureString(uppertext, ButtonFont);
            // Shifts text right to sit in the middle of the visible chevron; with margin 10 a
            // middle button gets (10)/2 = 5, a first or last one 2.5, and one that is both gets 0.
            float addition = ButtonMargin;
            if (e.Index == _fistdrawnbuttonid) addition -= ButtonMargin * 0.5f;
            if (e.Index == _lastdrawnbuttonid) addition -= ButtonMargin * 0.5f;
            addition /= 2;
            using (SolidBrush b = new SolidBrush(textcolor))
            {
                e.Graphics.DrawString(uppertext, ButtonFont, b,
                    e.ButtonPos.Left + (e.ButtonPos.Width - measure.Width) / 2 + addition,
                    e.ButtonPos.Top + (e.ButtonPos.Height / 2 - measure.Height) / 2);
            }
            //AddButton - for second button
            gp.Reset();
            if (e.Index == _fistdrawnbuttonid)
            {
                AddLeftCircleBottom(gp, e.ButtonPos.Left, e.ButtonPos.Y, ButtonWidth, height, height / 4);
            }
            else
            {
                AddLeftArrowBottom(gp, e.ButtonPos.Left, e.ButtonPos.Y, ButtonWidth, height, ButtonMargin);
            }
            if (e.Index == _lastdrawnbuttonid)
            {
                AddRightCircleBottom(gp, e.ButtonPos.Left, e.ButtonPos.Y, ButtonWidth, height, height / 4);
            }
            else
            {
                AddRightArrowBottom(gp, e.ButtonPos.Left, e.ButtonPos.Y, ButtonWidth, height, ButtonMargin);
            }
            //DrawShape
            SetColors(lowerselected, out textcolor, out bordercolor, out uppercolor, out lowercolor);
            using (Pen p = new Pen(bordercolor, 2f))
            using (LinearGradientBrush Brush_SelectedBackground = new LinearGradientBrush(new Point(e.ButtonPos.Left, e.ButtonPos.Top + e.ButtonPos.Height / 2),
               new Point(e.ButtonPos.Left, e.ButtonPos.Top + e.ButtonPos.Height), uppercolor, lowercolor))
            {

                e.Graphics.FillPath(Brush_SelectedBackground, gp);
                e.Graphics.DrawPath(p, gp);
            }
            //Draw text
            measure = e.Graphics.MeasureString(lowertext, ButtonFont);
            using (SolidBrush b = new SolidBrush(textcolor))
            {
                e.Graphics.DrawString(lowertext, ButtonFont, b,
                    e.ButtonPos.Left + (e.ButtonPos.Width - measure.Width) / 2 + addition, 
                    e.ButtonPos.Top + (e.ButtonPos.Height*3/2 - measure.Height) / 2);
            }
        }
		#region Events
        //When page is added, add it to the panel too
		void Pages_Event_Add(object sender, EventfulList<DyTabPage>.EventfulListEventArgs e)
		{
			// Pages are docked into the bottom panel as they are added. Only the first page stays
			// visible and becomes selected, and later pages start hidden.
			sc.Panel2.Controls.Add(e.Item);
			e.Item.Dock = DockStyle.Fill;
			e.Item.BringToFront();
			//if its first page, set selected tab index to 0, and save the page.
			if(Pages.Count > 1)
			{
				e.Item.Hide();
				return;
			}
			SelectedTabIndex = 0;
			_selectedtab = Pages[0];
		}
        //When page is removed, remove it from the panel too
		void Pages_Event_Remove(object sender, EventfulList<DyTabPage>.EventfulListEventArgs e)
		{
			// The page is only taken out of the panel; selection and the hit map are left as they
			// are.
			sc.Panel2.Controls.Remove(e.Item);
		}
        //Add each page to the panel (when all visual components are loaded)
		private void DyTabcontrol_Load(object sender, EventArgs e)
		{
			// Adds every page to the bottom panel again once the control loads.
			foreach (DyTabPage page in Pages)
			{
				sc.Panel2.Controls.Add(page);
			}
		}
		#endregion
		#region Drawing
		/// <summary>
		/// Outlines the rounded left half of a pill from top middle to bottom middle. AddArc takes
		/// radius as its bounding box size, so the visible corner radius is half of it.
		/// </summary>
		public void AddLeftCircle(GraphicsPath gp, int x, int y, int width, int height, int radius)
		{
			gp.AddLine(x + width / 2, y, x + radius, y);
			gp.AddArc(x, y, radius, radius, 270, -90);
			gp.AddLine(x, y + radius, x, y + height - radius);
			gp.AddArc(x, y + height - radius, radius, radius, 180, -90);
			gp.AddLine(x + radius, y + height, x + width / 2, y + height);
		}
		/// <summary>
		/// Continues from bottom middle around the right end back to top middle, so pairing it with
		/// a left half gives one continuous closed outline.
		/// </summary>
		public void AddRightCircle(GraphicsPath gp, int x, int y, int width, int height, int radius)
		{
			gp.AddLine(x + width / 2, y + height, x + width - radius, y + height);
			gp.AddArc(x + width - radius, y + height - radius, radius, radius, 90, -90);
			gp.AddLine(x + width, y + height - radius, x + width, y + radius);
			gp.AddArc(x + width - radius, y, radius, radius, 0, -90);
			gp.AddLine(x + width - radius, y, x + width / 2, y);
		}
        /// <summary>
        /// Right end of the upper half only, running from the center line up around the top-right
        /// corner.
        /// </summary>
        public void AddRightCircleTop(GraphicsPath gp, int x, int y, int width, int height, int radius)
        {
            gp.AddLine(x + width / 2, y + height / 2, x + width, y + height/2);
            gp.AddLine(x + width, y + height / 2, x + width, y + radius);
            gp.AddArc(x + width - radius, y, radius, radius, 0, -90);
            gp.AddLine(x + width - radius, y, x + width / 2, y);
        }
        /// <summary>
        /// Right end of the lower half only, from the bottom around the corner up to the center
        /// line and back to the middle.
        /// </summary>
        public void AddRightCircleBottom(GraphicsPath gp, int x, int y, int width, int height, int radius)
        {
            gp.AddLine(x + width / 2, y + height, x + width - radius, y + height);
            gp.AddArc(x + width - radius, y + height - radius, radius, radius, 90, -90);
            gp.AddLine(x + width, y + height - radius, x + width, y+height/2);
            gp.AddLine(x + width, y + height / 2, x + width / 2, y + height / 2);
        }
		/// <summary>
		/// The left edge is a notch pointing inward by margin at mid-height, shaped to receive the
		/// previous button's tip.
		/// </summary>
		public void AddLeftArrow(GraphicsPath gp, int x, int y, int width, int height, int margin)
		{
			gp.AddLine(x + width / 2, y, x, y);
			gp.AddLine(x, y, x + margin, y + height / 2);
			gp.AddLine(x + margin, y + height / 2, x, y + height);
			gp.AddLine(x, y + height, x + width / 2, y + height);
		}
        /// <summary>
        /// Upper half of the notched left edge, closed along the center line.
        /// </summary>
        public void AddLeftArrowTop(GraphicsPath gp, int x, int y, int width, int height, int margin)
        {
            gp.AddLine(x + width / 2, y, x, y);
            gp.AddLine(x, y, x + margin, y + height / 2);
            gp.AddLine(x + margin, y + height / 2, x + width/2, y + height / 2);
        }
        /// <summary>
        /// Lower half of the notched left edge, starting on the center line.
        /// </summary>
        public void AddLeftArrowBottom(GraphicsPath gp, int x, int y, int width, int height, int margin)
        {
            gp.AddLine(x + width / 2, y + height/2, x + margin, y + height / 2);
            gp.AddLine(x + margin, y + height / 2, x, y + height);
            gp.AddLine(x, y + height, x + width / 2, y + height);
        }
        /// <summary>
        /// Rounded top-left corner for an upper half, closed along the center line.
        /// </summary>
        public void AddLeftCircleTop(GraphicsPath gp, int x, int y, int width, int height, int radius)
        {
            gp.AddLine(x + width / 2, y, x + radius, y);
            gp.AddArc(x, y, radius, radius, 270, -90);
            gp.AddLine(x, y + radius, x, y+height/2);
            gp.AddLine(x, y + height / 2, x + width / 2, y + height/2);
        }
        /// <summary>
        /// Rounded bottom-left corner for a lower half, starting on the center line.
        /// </summary>
        public void AddLeftCircleBottom(GraphicsPath gp, int x, int y, int width, int height, int radius)
        {
            gp.AddLine(x + width / 2, y+height/2, x, y + height/2);
            gp.AddLine(x, y + height / 2, x, y + height - radius);
            gp.AddArc(x, y + height - radius, radius, radius, 180, -90);
            gp.AddLine(x + radius, y + height, x + width / 2, y + height);
        }
		/// <summary>
		/// The tip sticks out margin pixels past width. With buttons spaced width + margin apart,
		/// say width 180 and margin 10, the tip reaches 190 at mid-height while the next notch sits
		/// at 200, leaving an even 10 px chevron gap.
		/// </summary>
		public void AddRightArrow(GraphicsPath gp, int x, int y, int width, int height, int margin)
		{
			gp.AddLine(x + width / 2, y + height, x + width, y + height);
			gp.AddLine(x + width, y + height, x + width + margin, y + height / 2);
			gp.AddLine(x + width + margin, y + height / 2, x + width, y);
			gp.AddLine(x + width, y, x + width / 2, y);
		}
        /// <summary>
        /// Upper half of the chevron tip, closed along the center line.
        /// </summary>
        public void AddRightArrowTop(GraphicsPath gp, int x, int y, int width, int height, int margin)
        {
            gp.AddLine(x + width / 2, y + height/2, x + width + margin, y + height / 2);
            gp.AddLine(x + width + margin, y + height / 2, x + width, y);
            gp.AddLine(x + width, y, x + width / 2, y);
        }
        /// <summary>
        /// Lower half of the chevron tip, ending on the center line.
        /// </summary>
        public void AddRightArrowBottom(GraphicsPath gp, int x, int y, int width, int height, int margin)
        {
            gp.AddLine(x + width / 2, y + height, x + width, y + height);
            gp.AddLine(x + width, y + height, x + width + margin, y + height / 2);
            gp.AddLine(x + width + margin, y + height / 2, x + width/2, y + height/2);
        }
		/// <summary>
		/// Resets the path and builds one button outline. Index -1 is the start button with a
		/// rounded left end, other buttons get a notch, and only the last visible button gets a
		/// rounded right end.
		/// </summary>
		public void AddButtonAt(GraphicsPath gp, int x, int y, int width, int height, int index, int count, int radius, int margin)
		{
			gp.Reset();
			if (index == -1)
			{
				AddLeftCircle(gp, x, y, width, height, radius);
			}
			else
			{
				AddLeftArrow(gp, x, y, width, height, margin);
			}
			if (index == _lastdrawnbuttonid)
			{
				AddRightCircle(gp, x, y, width, height, radius);
			}
			else
			{
				AddRightArrow(gp, x, y, width, height, margin);
			}
		}
		/// <summary>
		/// Fills the whole strip with the title gradient and draws top and bottom border lines,
		/// running 1 px past each side so the 2 px pen covers the edges.
		/// </summary>
		public void DrawButtonBackground(Graphics gr, Color col, int width, int height)
		{
			using(Pen p = new Pen(col, 2.0f))
            using (LinearGradientBrush backgroundBrush = new LinearGradientBrush(new Point(0, 0), new Point(0, height), SumoSettings.MainTCColors.TitleBackTop, SumoSettings.MainTCColors.TitleBackBottom))
			{
				gr.FillRectangle(backgroundBrush, -1, 0, width + 2, height);
				gr.DrawLine(p, -1, 0, width + 2, 0);
				gr.DrawLine(p, -1, height - 1, width + 2, height - 1);
			}
		}

		/// <summary>
		/// Paints the whole strip on every refresh in this order: background, logo and clip, first
		/// and last visible buttons, start button with its symbol, tab buttons, then the scroll
		/// arrows. It also records _clipWidth and _lastx, which the mouse handlers rely on.
		/// </summary>
		private void pb_buttons_Paint(object sender, PaintEventArgs e)
		{
			Graphics gr = e.Graphics;
			int height = pb_buttons.Height - 1;
			int radius = height / 4;
			GraphicsPath gp = new GraphicsPath();

			gr.SmoothingMode = SmoothingMode.AntiAlias;
			DrawButtonBackground(gr, SumoSettings.MainTCColors.ButtonBorder, pb_buttons.Width, pb_buttons.Height);
            // The unclipped region is kept so the '>' button can be drawn after the logo clip.
            Region clip = gr.Clip;
            _clipWidth = Width;
            //- draw logo
            if (Logo != null)
            {
                // Scales the logo to strip height and anchors it 5 px from the right edge; a
                // 100x80 logo in a 40 px strip is drawn 50x40.
                float ratio = (float) pb_buttons.Height/Logo.Height;
                float pos = pb_buttons.Width - Logo.Width*ratio - 5;
                _logoWidth = Logo.Width*ratio;
                gr.DrawImage(Logo, pos, 0f, _logoWidth, Logo.Height*ratio);
                gr.Clip=new Region(new RectangleF(0,e.ClipRectangle.Top,pos-2,e.ClipRectangle.Height));
                _clipWidth = pos - 2;
            }
            else
                _logoWidth = 0;
			//- find first and last visible buttons
			_fistdrawnbuttonid = -1;
			foreach (DyTabPage page in Pages)
			{
				if (page.ButtonVisible)
				{
					if (_fistdrawnbuttonid < 0)
						_fistdrawnbuttonid = page.TabIndex;
					_lastdrawnbuttonid = page.TabIndex;
				}
			}
			using (Pen pen = new Pen(SumoSettings.CommonColors.Col_Black, 2f))
			using (LinearGradientBrush hoveredBrush = new LinearGradientBrush(new Point(0, 0), new Point(0, pb_buttons.Height), SumoSettings.MainTCColors.HoveredButtonBackTop, SumoSettings.MainTCColors.HoveredButtonBackBottom))
			using (LinearGradientBrush normalBrush = new LinearGradientBrush(new Point(0, 0), new Point(0, pb_buttons.Height), SumoSettings.MainTCColors.ButtonBackTop, SumoSettings.MainTCColors.ButtonBackBottom))
			using (LinearGradientBrush selectedBrush = new LinearGradientBrush(new Point(0, 0), new Point(0, pb_buttons.Height), SumoSettings.MainTCColors.SelectedButtonBackTop, SumoSettings.MainTCColors.SelectedButtonBackBottom))
			using (LinearGradientBrush blinkingBrush = new LinearGradientBrush(new Point(0, 0), new Point(0, pb_buttons.Height), SumoSettings.MainTCColors.BlinkingButtonBackTop, SumoSettings.MainTCColors.BlinkingButtonBackBottom))
			using (LinearGradientBrush disabledBrush = new LinearGradientBrush(new Point(0, 0), new Point(0, pb_buttons.Height), SumoSettings.MainTCColors.DisabledButtonBackTop, SumoSettings.MainTCColors.DisabledButtonBackBottom))
			{
				// x counts pages, hidden ones included, and is the index compared with selection
				// and hover, while y is the pixel position, starting at FirstButtonX, which is
				// negative when scrolled.
				int x = 0;
				int y = FirstButtonX;
				// Pages sharing a TabIndex are drawn once; CreateMap skips duplicates the same way
				// so hit-map colors match the indices used here.
				List<int> drewn = new List<int>();
				//- start button            
				AddButtonAt(gp, y, 0, height, height, -1, Pages.Count, radius, ButtonMargin);

				// Selected wins over hovered for the start button.
				if (-1 == SelectedTabIndex)
				{
					gr.FillPath(selectedBrush, gp);
					pen.Color = SumoSettings.MainTCColors.SelectedButtonBorder;
					SumoSettings.CommonColors.Common_Brush.Color = SumoSettings.MainTCColors.SelectedButtonText;
				}
				else if (-1 == HoveredTabIndex)
				{
					gr.FillPath(hoveredBrush, gp);
					pen.Color = SumoSettings.MainTCColors.HoveredButtonBorder;
					SumoSettings.CommonColors.Common_Brush.Color = SumoSettings.MainTCColors.HoveredButtonText;
				}
				else
				{
					gr.FillPath(normalBrush, gp);
					pen.Color = SumoSettings.MainTCColors.ButtonBorder;
					SumoSettings.CommonColors.Common_Brush.Color = SumoSettings.MainTCColors.ButtonText;
				}
				gr.DrawPath(pen, gp);
				//draw symbol
				pen.Color = SumoSettings.CommonColors.Common_Brush.Color;
				gp.Reset();
				gp.AddLine(y + height * 0.25f, height * 0.5f, y + height * 0.25f, height * 0.85f);
				gp.AddLine(y + height * 0.25f, height * 0.85f, y + height * 0.75f, height * 0.85f);
				gp.AddLine(y + height * 0.75f, height * 0.85f, y + height * 0.75f, height * 0.5f);
				gp.AddLine(y + height * 0.75f, height * 0.5f, y + height * 0.85f, height * 0.5f);
				gp.AddLine(y + height * 0.85f, height * 0.5f, y + height * 0.5f, height * 0.15f);
				gp.AddLine(y + height * 0.5f, height * 0.15f, y + height * 0.15f, height * 0.5f);
				gp.AddLine(y + height * 0.15f, height * 0.5f, y + height * 0.25f, height * 0.5f);
				gr.DrawRectangle(pen, y + height * 0.4f, height * 0.55f, height * 0.2f, height * 0.3f);
				gr.DrawPath(pen, gp);
				// GetTabAt subtracts this same start-button offset before reading the map.
				y += height + ButtonMargin;

				//- tab buttons
				foreach (DyTabPage page in Pages)
				{
					if (!drewn.Contains(page.TabIndex))
					{
						drewn.Add(page.TabIndex);
						// Hidden pages use up an index but take no space.
						if (!page.ButtonVisible)
						{
							x++;
							continue;
						}
	                    if (CustomDrawing != null)
	                    {
	                        CustomDyTabPageTitleEventArgs e2 =
	                            new CustomDyTabPageTitleEventArgs(gr, new Rectangle(y, 0, ButtonWidth, height), x);
	                        CustomDrawing.Invoke(this, e2);
	                        // A handler has drawn this button itself, so only the index and
	                        // position advance.
	                        if (e2.CustomDraw)
	                        {
	                            x++;
	                            y += ButtonWidth + ButtonMargin;
	                            continue;
	                        }
	                    }
						AddButtonAt(gp, y, 0, ButtonWidth, height, x, Pages.Count, radius, ButtonMargin);
						SizeF measure = gr.MeasureString(page.Title, ButtonFont);
						float addition = ButtonMargin;
						// A middle button's text is shifted by the full margin and a first or last
						// one by half of it.
						if (x == _fistdrawnbuttonid) addition -= ButtonMargin * 0.5f;
						if (x == _lastdrawnbuttonid) addition -= ButtonMargin * 0.5f;
						// Priority: disabled, then selected, then blinking on even ticks, then
						// hovered, then normal.
						if (!page.Enabled)
						{
							gr.FillPath(disabledBrush, gp);
							pen.Color = SumoSettings.MainTCColors.DisabledButtonBorder;
							SumoSettings.CommonColors.Common_Brush.Color = SumoSettings.MainTCColors.DisabledButtonText;
						}
						else if (x == SelectedTabIndex)
						{
							gr.FillPath(selectedBrush, gp);
							pen.Color = SumoSettings.MainTCColors.SelectedButtonBorder;
							SumoSettings.CommonColors.Common_Brush.Color = SumoSettings.MainTCColors.SelectedButtonText;
						}
						else if (page.BlinkTime > 0 && _time % 2 == 0)
						{
							gr.FillPath(blinkingBrush, gp);
							pen.Color = SumoSettings.MainTCColors.BlinkingButtonBorder;
							SumoSettings.CommonColors.Common_Brush.Color = SumoSettings.MainTCColors.BlinkingButtonText;
						}
						else if (x == HoveredTabIndex)
						{
							gr.FillPath(hoveredBrush, gp);
							pen.Color = SumoSettings.MainTCColors.HoveredButtonBorder;
							SumoSettings.CommonColors.Common_Brush.Color = SumoSettings.MainTCColors.HoveredButtonText;
						}
						else
						{
							gr.FillPath(normalBrush, gp);
							pen.Color = SumoSettings.MainTCColors.ButtonBorder;
							SumoSettings.CommonColors.Common_Brush.Color = SumoSettings.MainTCColors.ButtonText;
						}
						gr.DrawPath(pen, gp);
						gr.DrawString(page.Title, ButtonFont, SumoSettings.CommonColors.Common_Brush,
							(float)y + (ButtonWidth - measure.Width) / 2 + addition, ((height - measure.Height) / 2));
						x++;
						y += ButtonWidth + ButtonMargin;
					}
				}
				// Kept for the scroll checks in mouse down and DragButtons.
				_lastx = y;
				// The row runs past the usable width, so a 20 px '>' pill is drawn at the right
				// end of the button area.
				if (_lastx > _clipWidth)
				{
					gr.Clip = clip;
					//draw '>' button at the end
					pen.Color = SumoSettings.MainTCColors.ButtonBorder;
					gp.Reset();
					AddLeftCircle(gp, (int)_clipWidth - 20, 0, 20, height, radius);
					AddRightCircle(gp, (int)_clipWidth - 20, 0, 20, height, radius);
					SizeF m2 = gr.MeasureString(">", ButtonFont);
					if (_clickstate == ClickState.RightButton)
					{
						SumoSettings.CommonColors.Common_Brush.Color = SumoSettings.MainTCColors.SelectedButtonText;
						gr.FillPath(selectedBrush, gp);
					}
					else
					{
						SumoSettings.CommonColors.Common_Brush.Color = SumoSettings.MainTCColors.ButtonText;
						gr.FillPath(normalBrush, gp);

					}
					gr.DrawPath(pen, gp);
					gr.DrawString(">", ButtonFont, SumoSettings.CommonColors.Common_Brush, _clipWidth - 10 - m2.Width / 2f, (height - m2.Height) / 2);
				}
				// The row is scrolled left, so a 20 px '<' pill is drawn at the left edge, over
				// the start button.
				if (FirstButtonX < 0)
				{
					//draw '<' button at the begining
					pen.Color = SumoSettings.MainTCColors.ButtonBorder;
					gp.Reset();
					AddLeftCircle(gp, 0, 0, 20, height, radius);
					AddRightCircle(gp, 0, 0, 20, height, radius);
					SizeF m2 = gr.MeasureString("<", ButtonFont);
					if (_clickstate == ClickState.LeftButton)
					{
						SumoSettings.CommonColors.Common_Brush.Color = SumoSettings.MainTCColors.SelectedButtonText;
						gr.FillPath(selectedBrush, gp);
					}
					else
					{
						gr.FillPath(normalBrush, gp);
						SumoSettings.CommonColors.Common_Brush.Color = SumoSettings.MainTCColors.ButtonText;
					}
					gr.DrawPath(pen, gp);
					gr.DrawString("<", ButtonFont, SumoSettings.CommonColors.Common_Brush, 10 - m2.Width / 2f, (height - m2.Height) / 2);
				}
			}
		}
		/// <summary>
		/// Rebuilds the hit bitmap at scroll offset zero without the start button. Each visible
		/// button is filled with the color made from its index, and no anti-aliasing is enabled, so
		/// edge pixels aren't blended between two buttons. Width counts every page: three pages at
		/// 180 with margin 10 give 3 × 190 − 10 = 560 px. GetTabAt calls it only when at least one
		/// page exists.
		/// </summary>
		private void CreateMap()
		{
			if (map_bmp != null)
			{
				map_bmp.Dispose();
			}
			map_pages = Pages.Count;
			int width = (ButtonWidth + ButtonMargin) * map_pages - ButtonMargin;
			int height = pb_buttons.Height;
			int radius = height / 4;

			map_bmp = new Bitmap(width, height);
			Graphics gr = Graphics.FromImage(map_bmp);
			GraphicsPath gp = new GraphicsPath();
			int x=0;
			int y = 0;
			List<int> indexes = new List<int>();
			foreach (DyTabPage page in Pages)
			{
				if(!indexes.Contains(page.TabIndex))
				{
					indexes.Add(page.TabIndex);
					if (!page.ButtonVisible)
					{
						x++;
						continue;
					}
					AddButtonAt(gp, y, 0, ButtonWidth, height, x, Pages.Count, radius, ButtonMargin);
					SumoSettings.CommonColors.Common_Brush.Color = DConv.ColorFromID(x);
					gr.FillPath(SumoSettings.CommonColors.Common_Brush, gp);
					x++;
					y += ButtonWidth + ButtonMargin;
				}
			}
		}
		//Each control has an assigned color in the bitmap. From this bitmap, also knows at what tap control was clicked
		private int GetTabAt(Point e)
		{
			int index = -1;
			int width = 0;
			int height = 0;
            if (Pages.Count == 0)
                return -1;
			if (Logo != null && e.X >= _clipWidth)
				return index;
			// Rebuilt only when missing or when the page count changed; visibility or TabIndex
			// changes need ResetMap.
			if (map_bmp == null || map_pages != Pages.Count)
			{
				CreateMap();
			}
			//button map only contains main buttons, not the start button
			width = e.X - FirstButtonX - ButtonHeight - ButtonMargin;
			height = e.Y;
			
			if(width >= 0 && width < map_bmp.Width &&
				height >= 0 && height < map_bmp.Height)
			{
				index = DConv.IDFromColor(map_bmp.GetPixel(width,height));
			}
			return index;
		}
		/// <summary>
		/// Raises TabPageSelected for the start button or for an enabled tab. The last argument
		/// tells whether the click was in the upper half, matching DrawDoubleButton's halves. The
		/// new index is assigned after the event, so handlers receive the old one as a separate
		/// argument.
		/// </summary>
		private void ClickToSelectTab(Point e, int index)
		{
			if (index < 0)
			{
				index = -1;
				TabPageSelected.Invoke(this, new DyTabPageSelectedEventArgs(e, index, SelectedTabIndex, true));
			}
			else if (Pages[index].Enabled)
			{
				// map_bmp is not null here, because a non-negative index comes only from GetTabAt,
				// which rebuilds the map first.
				TabPageSelected.Invoke(this, new DyTabPageSelectedEventArgs(e, index, SelectedTabIndex, e.Y < map_bmp.Height / 2));
			}
			if (index != SelectedTabIndex)
			{
				SelectedTabIndex = index;
			}
		}
		/// <summary>
		/// Repaints on resize; any failure is logged and reported to the user instead of being
		/// thrown.
		/// </summary>
		private void pb_buttons_Resize(object sender, EventArgs e)
		{
			try
			{
				SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "RESIZE: dytabcontrol pb_buttons - refresh()");
				Refresh();
			}
			catch (Exception exception)
			{
				SumoLogger.LogError(LogCategory.GUI_OPERATION, "Resize Error");
				SumoLogger.LogException(exception);
				SumoMessageBox.Show("Resize error occured. Please send the log to support@vendor.example (logs are found at View->Directories->Logs)");
			}
		}
		/// <summary>
		/// Sorts a press into three zones: the '&lt;' pill in the left 20 px while scrolled, the
		/// '&gt;' pill in the 20 px before _clipWidth while overflowing, or otherwise a click
		/// candidate on a tab.
		/// </summary>
		private void pb_buttons_MouseDown(object sender, MouseEventArgs e)
		{
			if (FirstButtonX < 0 && e.X < 20)
			{
				_clickstate = ClickState.LeftButton;
				_dragSpeed = INIManager.Instance.GetInteger("MainTabControl_ScrollingSpeed");
				if (!tm_scroll.Enabled)
				{
					tm_scroll.Start();
				}
			}
			else if (_lastx > _clipWidth && e.X > _clipWidth - 20 && e.X < _clipWidth)
			{
				_clickstate = ClickState.RightButton;
				_dragSpeed = INIManager.Instance.GetInteger("MainTabControl_ScrollingSpeed");
				if (!tm_scroll.Enabled)
				{
					tm_scroll.Start();
				}
			}
			else
			{
				_dragUsed = false;
				_selectix = GetTabAt(e.Location);
				_clickstate = ClickState.Click;
			}
			// Stored for every press so the first move yields a correct drag delta.
			_dragpoint = e.Location;
		}
		/// <summary>
		/// A click selects only when press and release are over the same tab. A press that became a
		/// drag is in the Drag state by now and selects nothing.
		/// </summary>
		private void pb_buttons_MouseUp(object sender, MouseEventArgs e)
		{
			switch (_clickstate)
			{
				case ClickState.Click:
					if (GetTabAt(e.Location) == _selectix)
					{
						ClickToSelectTab(e.Location, _selectix);
					}
					break;
				case ClickState.RightButton:
				case ClickState.LeftButton:
					tm_scroll.Stop();
					_clickstate = ClickState.None;
					pb_buttons.Refresh();
					break;
			}
			_clickstate = ClickState.None;
		}
		/// <summary>
		/// Positive drag moves the row left. It is capped so the last button stops at the clip
		/// edge, and FirstButtonX never goes above 0. With _lastx 900 and clip 700, a drag of 300
		/// becomes 200.
		/// </summary>
		private void DragButtons(int drag)
		{
			int firstpos = FirstButtonX;
			int lastoffset = _lastx - (int)_clipWidth;
			// Everything already fits and the drag is not back toward the start, so nothing moves.
			if (lastoffset <= 0 && drag >= 0)
			{
				return;
			}
			if (drag > lastoffset && drag > 0)
			{
				drag = lastoffset;
			}
			FirstButtonX -= drag;
			if (FirstButtonX > 0)
			{
				FirstButtonX = 0;
			}
			// The map is discarded; the next GetTabAt rebuilds it.
			if (map_bmp != null)
			{
				map_bmp.Dispose();
				map_bmp = null;
			}
			if (firstpos != FirstButtonX)
				_dragUsed = true;
			pb_buttons.Refresh();
		}
		/// <summary>
		/// Forces a hit-map rebuild; needed when buttons change without a change in page count,
		/// because GetTabAt does not notice that.
		/// </summary>
		public void ResetMap()
		{
			if (map_bmp != null)
			{
				map_bmp.Dispose();
			}
			map_bmp = null;
		}
		/// <summary>
		/// With nothing pressed the pointer updates hover. During a press any horizontal move
		/// scrolls the row, and while an arrow is held the press zone is checked again at the new
		/// position.
		/// </summary>
		private void pb_buttons_MouseMove(object sender, MouseEventArgs e)
		{
			switch (_clickstate)
			{
				case ClickState.None:
					HoverPoint = e.Location;
					HoveredTabIndex = GetTabAt(e.Location);
					if (HoveredTabIndex < 0)
						if (e.Location.X > FirstButtonX + ButtonHeight)
							HoveredTabIndex = -2;
					pb_buttons.Refresh();
					break;
				case ClickState.Drag:
				case ClickState.Click:
					if (e.X != _dragpoint.X)
					{
						_clickstate = ClickState.Drag;
						int drag = _dragpoint.X - e.X;
						_dragpoint = e.Location;
						DragButtons(drag);
						//If not use, set click mode back and dont repaint
						if (!_dragUsed)
						{
							// Nothing scrolled, so the press still counts as a click and a release
							// on the same tab selects it.
							_clickstate = ClickState.Click;
						}
					}
					break;
				case ClickState.LeftButton:
				case ClickState.RightButton:
					//if moved to the topbox, this will enable dragging
					pb_buttons_MouseDown(sender, e);
					// The pointer left the arrow pill, so MouseDown saw a click zone; scrolling
					// stops and the press ends without a selection.
					if (_clickstate != ClickState.LeftButton && _clickstate != ClickState.RightButton)
					{
						tm_scroll.Stop();
						_clickstate = ClickState.None;
					}
					break;
			}
		}
		/// <summary>
		/// Each tick uses up one unit of every blinking page's BlinkTime and flips the phase. Once
		/// no page is blinking, the timer stops and the flag clears so the next BlinkPage starts it
		/// again.
		/// </summary>
		private void tm_blink_Tick(object sender, EventArgs e)
		{
			int cnt = 0;

			foreach (DyTabPage page in Pages)
			{
				if (page.BlinkTime > 0)
				{
					cnt++;
					page.BlinkTime--;
				}
			}
			if (cnt > 0)
			{
				_time++;
				pb_buttons.Refresh();
			}
			else
			{
				tm_blink.Stop();
				_blinking = false;
			}
		}
		#endregion
		#region component
		IContainer components = null;
		public SplitContainer sc;
		private PictureBox pb_buttons;
		private System.Windows.Forms.Timer tm_blink;
		private System.Windows.Forms.Timer tm_scroll;
		#endregion
		#region resize
		private void DyTabControl_Resize(object sender, EventArgs e)
		{
			try
			{
				SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "RESIZE: dytabcontrol - refresh()");
				Refresh();
			}
			catch (Exception exc)
			{
				SumoLogger.LogError(LogCategory.GUI_OPERATION, "Resize Error");
				SumoLogger.LogException(exc);
				SumoMessageBox.Show("Resize error occured. Please send the log to support@vendor.example (logs are found at View->Directories->Logs)");
			}
		}
		#endregion
		/// <summary>
		/// Speed is in thousandths of the control width per second: speed 500 on a 1000 px control
		/// gives 500 px/s, or 25 px per 50 ms tick.
		/// </summary>
		private void tm_scroll_Tick(object sender, EventArgs e)
		{
			double ps = _dragSpeed * Width * 0.001;
			if (_clickstate == ClickState.LeftButton)
			{
				DragButtons((int)(-ps * tm_scroll.Interval / 1000));
			}
			else if (_clickstate == ClickState.RightButton)
			{
				DragButtons((int)(ps * tm_scroll.Interval / 1000));
			}
		}
		#region MouseMove
		/// <summary>
		/// -2 clears the hover highlight from every button, the start button included.
		/// </summary>
		private void pb_buttons_MouseLeave(object sender, EventArgs e)
		{
			HoveredTabIndex = -2;
			pb_buttons.Refresh();
		}
		#endregion
		#region Dispose
		/// <summary>
		/// Besides the designer components, it also frees the hit bitmap and the button font.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			if (map_bmp != null)
			{
				map_bmp.Dispose();
			}
			ButtonFont.Dispose();	
			base.Dispose(disposing);
		}
		#endregion
		/// <summary>
		/// Designer layout: the top panel is fixed at 40 px to hold the button strip, the blink
		/// timer ticks every 200 ms and the scroll timer every 50 ms.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.sc = new System.Windows.Forms.SplitContainer();
			this.pb_buttons = new System.Windows.Forms.PictureBox();
			this.tm_blink = new System.Windows.Forms.Timer( this.components );
			this.tm_scroll = new System.Windows.Forms.Timer( this.components );
			( ( System.ComponentModel.ISupportInitialize ) ( this.sc ) ).BeginInit();
			this.sc.Panel1.SuspendLayout();
			this.sc.SuspendLayout();
			( ( System.ComponentModel.ISupportInitialize ) ( this.pb_buttons ) ).BeginInit();
			this.SuspendLayout();
			// 
			// sc
			// 
			this.sc.BackColor = Sumo.Support.DataManipulation.SumoSettings.CommonColors.Col_Back;
			this.sc.Dock = System.Windows.Forms.DockStyle.Fill;
			this.sc.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.sc.IsSplitterFixed = true;
			this.sc.Location = new System.Drawing.Point( 0, 0 );
			this.sc.Name = "sc";
			this.sc.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// sc.Panel1
			// 
			this.sc.Panel1.Controls.Add( this.pb_buttons );
			this.sc.Size = new System.Drawing.Size( 347, 300 );
			this.sc.SplitterDistance = 40;
			this.sc.SplitterWidth = 1;
			this.sc.TabIndex = 0;
			// 
			// pb_buttons
			// 
			this.pb_buttons.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pb_buttons.Location = new System.Drawing.Point( 0, 0 );
			this.pb_buttons.Name = "pb_buttons";
			this.pb_buttons.Size = new System.Drawing.Size( 347, 40 );
			this.pb_buttons.TabIndex = 0;
			this.pb_buttons.TabStop = false;
			this.pb_buttons.Paint += new System.Windows.Forms.PaintEventHandler( this.pb_buttons_Paint );
			this.pb_buttons.MouseDown += new System.Windows.Forms.MouseEventHandler( this.pb_buttons_MouseDown );
			this.pb_buttons.MouseLeave += new System.EventHandler( this.pb_buttons_MouseLeave );
			this.pb_buttons.MouseMove += new System.Windows.Forms.MouseEventHandler( this.pb_buttons_MouseMove );
			this.pb_buttons.MouseUp += new System.Windows.Forms.MouseEventHandler( this.pb_buttons_MouseUp );
			this.pb_buttons.Resize += new System.EventHandler( this.pb_buttons_Resize );
			// 
			// tm_blink
			// 
			this.tm_blink.Interval = 200;
			this.tm_blink.Tick += new System.EventHandler( this.tm_blink_Tick );
			// 
			// tm_scroll
			// 
			this.tm_scroll.Interval = 50;
			this.tm_scroll.Tick += new System.EventHandler( this.tm_scroll_Tick );
			// 
			// DyTabControl
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add( this.sc );
			this.Name = "DyTabControl";
			this.Size = new System.Drawing.Size( 347, 300 );
			this.Load += new System.EventHandler( this.DyTabcontrol_Load );
			this.Resize += new System.EventHandler( this.DyTabControl_Resize );
			this.sc.Panel1.ResumeLayout( false );
			( ( System.ComponentModel.ISupportInitialize ) ( this.sc ) ).EndInit();
			this.sc.ResumeLayout( false );
			( ( System.ComponentModel.ISupportInitialize ) ( this.pb_buttons ) ).EndInit();
			this.ResumeLayout( false );
		}
	}
}
