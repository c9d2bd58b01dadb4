/*
 * Draws a chart legend as a column of rows, each with a visibility checkbox, a style sample drawn
 * by the row and the row's name with its unit, plus an arrow box at the top-right corner showing
 * whether the legend is open. Size measures the rows to get the box that Paint fills. The
 * PaintFrom methods fetch the rows once, so both steps use the same list. Paint stores the drawn
 * rectangles on each row and in OpenClose, and clears the row rectangles while the legend is
 * closed.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Charts
{

	internal class Legend
	{
		/// <summary>
		/// Shared by every legend instance; Paint sets the brush color before each use.
		/// </summary>
		private static SolidBrush _br = new SolidBrush(Color.White);
		private static Pen _pn = new Pen(Color.Black);

		public bool Open { get; set; } = true;
		public RectangleF OpenClose { get; private set; }
		
		public Func<List<ILegendRow>> GetRows { get; private set; }
		public Font Font { get; set; } = SystemFonts.DefaultFont;
		

		public Legend(Func<List<ILegendRow>> rows)
		{
			GetRows = rows;
		}

		/// <summary>
		/// Each row takes 1.5 text heights. The width is three text heights for the checkbox and
		/// style column plus the text, and one more height for the arrow box. Example: rows 13 high
		/// with texts 80 and 50 wide, and "F" also 13 high, give 39 by 132. A closed legend
		/// measures 0 by 0.
		/// </summary>
		public SizeF Size(Graphics gr, List<ILegendRow> rows = null)
		{
			if (!Open) return new Size(0, 0);
			if (rows == null)
				rows = GetRows();
			SizeF result = new SizeF(0, 0);
			int maxwidth = 0;
			foreach(ILegendRow row in rows)
			{
				// A unit name of "?" counts as no unit. Paint builds the same string, so both must
				// change together or the measured width won't match the drawn text.
				string text = row.UnitConversion == null || row.UnitConversion.UnitName == "?" ? row.FormattedName : string.Format("{0} ({1})", row.FormattedName, row.UnitConversion.UnitName);
				SizeF sz = gr.MeasureString(text, Font);
				result.Height += 1.5f * sz.Height;
				float width = 2 * sz.Height + sz.Width + sz.Height;
				maxwidth = (int)width;
				if (width > result.Width)
					result.Width = maxwidth;
			}
			// Añadimos espacio al final para la caja de cerrar la leyenda
			result.Width += gr.MeasureString("F", Font).Height;
			return result;
		}

		public void PaintFromLeft(Graphics gr, float left, float top)
		{
			List<ILegendRow> rows = GetRows();
			SizeF size = Size(gr, rows);
			Paint(gr, left, top, size, rows);
		}

		public void PaintFromRight(Graphics gr, float right, float top)
		{
			List<ILegendRow> rows = GetRows();
			SizeF size = Size(gr, rows);
			// A closed legend has width 0, so its arrow ends exactly at right.
			Paint(gr, right - size.Width, top, size, rows);			
		}

		public void Paint(Graphics gr, float X, float Y, SizeF size, List<ILegendRow> rows)
		{
			float currentY = Y;
			SizeF _size = size;
			SizeF _charsize = gr.MeasureString("F", Font);
			float _charheight = _charsize.Height;
			if (Open)
			{
				_br.Color = SumoSettings.CommonColors.Col_Back;
				gr.FillRectangle(_br, X, Y, _size.Width, _size.Height);

				_br.Color = SumoSettings.CommonColors.Col_Black;
				
				foreach (ILegendRow row in rows)
				{
					// Draw rectangle checkbox
					gr.DrawRectangle(_pn, (int)X, (int)currentY, (int)_charheight, (int)_charheight);
					// Draw Check if curve are visible
					if (row.Visible)
					{
						// The check mark is two strokes in text-height units: one from (0.2, 0.5)
						// and one from (0.8, 0.2), both ending at (0.4, 0.8).
						gr.DrawLine(_pn, X + _charsize.Height * 0.2f, currentY + _charsize.Height * 0.5f, X + _charsize.Height * 0.4f, currentY + _charsize.Height * 0.8f);
						gr.DrawLine(_pn, X + _charsize.Height * .8f, currentY + _charsize.Height * .2f, X + _charsize.Height * 0.4f, currentY + _charsize.Height * .8f);
					}

					// Draw the name of the curves
					row.DrawStyle(gr, X + _charheight * 1.5f, currentY, _charheight, _charheight);
					string text = row.UnitConversion == null || row.UnitConversion.UnitName == "?" ? row.FormattedName : string.Format("{0} ({1})", row.FormattedName, row.UnitConversion.UnitName);
					gr.DrawString(text, Font, _br, X + 3 * _charheight, currentY);
					row.LegendPosition = new RectangleF(X, currentY, _size.Width, _charsize.Height*1.2f);
					row.LegendCheckbox = new RectangleF(X, currentY, _charsize.Height, _charsize.Height);
					
					currentY += _charheight * 1.5f;
				}
				OpenClose = new RectangleF(X + _size.Width - _charheight, Y, _charheight, _charheight);
				gr.DrawImage(ImageCache.GetBitmap("LegendArrow", ImageCache.DoubleArrowUp, (int)_charheight, (int)_charheight), OpenClose.Left, OpenClose.Top);
			}
			else
			{
				gr.DrawImage(ImageCache.GetBitmap("LegendArrow", ImageCache.DoubleArrowDown, (int)_charheight, (int)_charheight), X + _size.Width - _charheight, Y);
				OpenClose = new RectangleF(X + _size.Width - _charheight, Y, _charheight, _charheight);
				foreach (ILegendRow row in rows)
				{
					// Empty rectangles contain no point, so hit tests against a closed legend
					// match no row.
					row.LegendPosition = new RectangleF();
					row.LegendCheckbox = new RectangleF();
				}
			}
		}


	}
}
