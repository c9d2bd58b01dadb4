/*
 * Holds the last drawn plot area (origin X0, Y0 and size Width, Height) with its value range, and
 * converts points between the two linearly; Init must fill all fields before either conversion is
 * used.
 */
using System;
using System.Drawing;

namespace Sumo.Support.DataManipulation
{
    class LastDrawedPointing
    {
        public Double X0;
        public Double Y0;
        public Double Width;
        public Double Height;
        public Double MinX;
        public Double MinY;
        public Double MaxX;
        public Double MaxY;
        
        /// <summary>
        /// Drawing position to value, with Y flipped so the top edge Y0 gives MaxY; with X0=10,
        /// Width=100, MinX=0, MaxX=50, x=60 gives 25.
        /// </summary>
        public PointF Pointing(Double x, Double y)
        {
            return new PointF()
            {
                X = (Single)(((x - X0) * (MaxX - MinX) / Width) + MinX),
                Y = (Single)((Height - y + Y0) / Height * (MaxY - MinY) + MinY)
            };
        }

        /// <summary>
        /// Inverse of Pointing: value 25 maps back to 60 with the same settings.
        /// </summary>
        public PointF RealWorldCoord(Double x, Double y)
        {
            return new PointF()
            {
                X = (Single)(((x - MinX) / (MaxX - MinX)) * Width + X0),
                Y = (Single)(Height - ((y - MinY) / (MaxY - MinY)) * Height + Y0)
            };
        }

        public void Init(Double x0, Double y0, Double width, Double height, Double minx, Double miny, Double maxx, Double maxy)
        {
            X0 = x0;
            Y0 = y0;
            Width = width;
            Height = height;
            MinX = minx;
            MinY = miny;
            MaxX = maxx;
            MaxY = maxy;
        }
    }
}
