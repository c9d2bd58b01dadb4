/*
 * Image drawn at a float position, reporting integer height and width.
 */
using System.Drawing;

namespace Sumo.Support.DataManipulation
{
    internal interface IImageWrapper
    {
        void DrawImage(Graphics gr, float x, float y);

        int Height { get; }

        int Width { get; }
    }
}
