/*
 * Carries what a handler needs to paint one tab title: the Graphics to draw on, the button
 * rectangle and the tab index. CustomDraw starts false and stays false unless a handler sets it.
 */
using System;
using System.Drawing;

namespace Sumo.GUI.Basic.Panels
{
    class CustomDyTabPageTitleEventArgs : EventArgs
    {
        public Graphics Graphics { get; set; }

        public Rectangle ButtonPos { get; set; }

        public int Index { get; set; }

        public bool CustomDraw { get; set; }

        public CustomDyTabPageTitleEventArgs(Graphics gr, Rectangle rec, int index)
        {
            Graphics = gr;
            ButtonPos = rec;
            Index = index;

            // default ... im gonna do the custom draw
            CustomDraw = false;
        }
    }
}
