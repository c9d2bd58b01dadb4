using System;
using System.Drawing;

namespace Sumo.Support.DataManipulation
{
    static class GraphicsExpander
    {
        /// <summary>
        /// Draws the image scaled into the rectangle; a missing image or an empty rectangle draws
        /// nothing.
        /// </summary>
        public static void DrawImageSafe(this Graphics g, Image image, float x, float y, int width, int height)
        {
            if (g == null || image == null || width <= 0 || height <= 0) return;
            g.DrawImage(image, x, y, width, height);
        }
    }
}
