using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Sumo.Support.Conversion
{
    /// <summary>
    /// Gives the focus to the registered control under the mouse, so the wheel scrolls what the
    /// user points at. While a registered breaker (a text field) has the focus, the user is typing
    /// there and the focus is left alone.
    /// </summary>
    static class HoverFocusHelper
    {
        private static readonly Dictionary<Control, Control> _targets = new Dictionary<Control, Control>();
        private static Control _hovered;
        private static Control _activeBreaker;

        /// <summary>
        /// Hovering the control focuses it, or the focusTarget when that is a control.
        /// </summary>
        public static void RegisterControl(Control control, object focusTarget = null)
        {
            if (control == null || _targets.ContainsKey(control)) return;
            _targets[control] = (focusTarget as Control) ?? control;
            control.MouseEnter += Control_MouseEnter;
            control.MouseLeave += Control_MouseLeave;
            control.Disposed += (s, e) => { _targets.Remove(control); if (_hovered == control) _hovered = null; };
        }

        public static void RegisterBreaker(Control control)
        {
            if (control == null) return;
            control.Enter += (s, e) => _activeBreaker = control;
            control.Leave += (s, e) => { if (_activeBreaker == control) _activeBreaker = null; };
            control.Disposed += (s, e) => { if (_activeBreaker == control) _activeBreaker = null; };
        }

        /// <summary>
        /// Focuses the hovered control again, after something else took the focus.
        /// </summary>
        public static void RestoreFocus()
        {
            if (_hovered != null) Focus(_hovered);
        }

        private static void Control_MouseEnter(object sender, EventArgs e)
        {
            _hovered = sender as Control;
            Focus(_hovered);
        }

        private static void Control_MouseLeave(object sender, EventArgs e)
        {
            if (_hovered == sender) _hovered = null;
        }

        private static void Focus(Control control)
        {
            if (_activeBreaker != null && _activeBreaker.Focused) return;
            Control target;
            if (!_targets.TryGetValue(control, out target)) return;
            Form form = target.FindForm();
            // Only within the active window: hovering must not pull another window to the front.
            if (form == null || Form.ActiveForm != form) return;
            if (target.CanFocus && !target.Focused) target.Focus();
        }
    }
}
