using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Sumo.Support.DataManipulation;

namespace Sumo.Support.Drawing
{
    /// <summary>
    /// Builds polygon paths point by point: Start begins a new path, LineTo adds a corner and
    /// ClosePath closes and returns it. The paths are disposed with the wrapper.
    /// </summary>
    class GPWrapper : IDisposable
    {
        private GraphicsPath _path;
        private PointF _last;

        public void Start(Vector2D point)
        {
            if (_path != null) _path.Dispose();
            _path = new GraphicsPath();
            _last = (PointF)point;
        }

        public void LineTo(Vector2D point)
        {
            PointF next = (PointF)point;
            _path.AddLine(_last, next);
            _last = next;
        }

        public GraphicsPath ClosePath()
        {
            _path.CloseFigure();
            return _path;
        }

        public void Dispose()
        {
            if (_path != null) _path.Dispose();
            _path = null;
        }
    }
}
