/*
 * Records one clickable area per paint: `Code` selects the action, `Rectangle` is the hit box, and
 * `Hovered` and `Selected` drive outline drawing.
 */
using System.Drawing;

namespace Install
{
	class RegisteredButton
	{
		public string Code { get; private set; }
		public bool Hovered { get; set; }
		public bool Selected { get; set; }
		public RectangleF Rectangle { get; private set; }

		public RegisteredButton(string code, float left, float top, float width, float height, bool selected = false) {
			Code = code;
			Rectangle = new RectangleF(left, top, width, height);
			Selected = selected;
		}
	}
}
