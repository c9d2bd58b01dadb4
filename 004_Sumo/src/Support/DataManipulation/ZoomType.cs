/*
 * Zoom anchors: the top-left corner or the mouse position.
 */
namespace Sumo.Support.DataManipulation
{
    internal enum ZoomType { TopLeftCorner, MousePosition }
}
