/*
 * Append-only singly linked list of double-precision points. Each Add updates the running X and Y
 * minimum and maximum, the sum of Y and a flag telling whether X has never decreased. Readers walk
 * from start through next, up to a Count read beforehand. tagfast is a spare node reference that
 * TimeLine.Paint uses as a resume point.
 */
using System.Drawing;

namespace Sumo.GUI.Charts.Timecharts.CustomCharts
{
    class PointDListNode
    {
        public PointD value;
        /// <summary>
        /// Marked volatile, so each read of a link goes to memory rather than a cached copy.
        /// </summary>
        public volatile PointDListNode next;
    }

    class PointDList
    {
        public PointDListNode start;
        public PointDListNode tagfast;
        public PointDListNode end;
        private int _count;
        /// <summary>
        /// An empty list has minima at positive infinity and maxima at negative infinity, so the
        /// first Add sets all four.
        /// </summary>
        private double _yMax = double.NegativeInfinity;
        private double _xMax = double.NegativeInfinity;
        private double _yMin = double.PositiveInfinity;
        private double _xMin = double.PositiveInfinity;

        public bool MonotonGrowing { get; set; }

        public int Count
        {
            get { return _count; }
        }

        public double YMax
        {
            get { return _yMax; }
        }

        public double XMax
        {
            get { return _xMax; }
        }

        public double YMin
        {
            get { return _yMin; }
        }

        public double XMin
        {
            get { return _xMin; }
        }

        public double SumY { get; private set; }

        public bool FirstPointMode { get; set; }

        public PointDList()
        {
            this.MonotonGrowing = true;
        }

        public void Clear()
        {
            start = null;
            end = null;
            _xMax = double.NegativeInfinity;
            _yMax = double.NegativeInfinity;
            _yMin = double.PositiveInfinity;
            _xMin = double.PositiveInfinity;
            _count = 0;
            this.MonotonGrowing = true;
            this.FirstPointMode = false;
            this.SumY = 0;
        }

        /// <summary>
        /// Nodes hold a copy of the point. MonotonGrowing turns false as soon as an X is smaller
        /// than the previous one; equal X values keep it true, and only Clear sets it back.
        /// </summary>
        public void Add(PointD p)
        {
            PointDListNode next = new PointDListNode();
            next.value = new PointD(p.X, p.Y);
            if (p.Y > _yMax) _yMax = p.Y;
            if (p.X > _xMax) _xMax = p.X;
            if (p.Y < _yMin) _yMin = p.Y;
            if (p.X < _xMin) _xMin = p.X;
            this.SumY += p.Y;
            if (end != null && end.value.X > p.X) this.MonotonGrowing = false;

            if (start == null)
            {
                start = next;
            }
            else
            {
                end.next = next;
            }
            end = next;
            this._count++;
        }
    }

    /// <summary>
    /// Point with double coordinates. The implicit conversion to PointF narrows to float, and the
    /// explicit conversion to Point truncates each coordinate toward zero.
    /// </summary>
    struct PointD
    {
        public double X, Y;

        public PointD(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        // define implicit cast from PointD to System.Drawing.PointF
        public static implicit operator PointF(PointD d)
        {
            return new PointF((float)d.X, (float)d.Y);
        }

        // define an implicit cast from System.Drawing.PointF to PointD
        public static implicit operator PointD(PointF d)
        {
            return new PointD(d.X, d.Y);
        }

        // define an explicit cast from PointD to System.Drawing.Point
        public static explicit operator Point(PointD d)
        {
            return new Point((int)d.X, (int)d.Y);
        }

        public override string ToString()
        {
            // Numbers are formatted with the current culture.
            return "(" + this.X.ToString() + "; " + this.Y.ToString() + ")";
        }
    }
}
