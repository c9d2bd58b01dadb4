/*
 * Mutable float 2D vector used for drawing geometry. It offers rotation, length scaling,
 * perpendiculars, a signed angle between vectors, tolerance comparison, arithmetic and dot-product
 * operators, and conversions to and from System.Drawing points. Rotate and Angle share a sign
 * convention: calling this.Rotate(this.Angle(other)) turns this vector to point along other.
 */
using System;
using System.Drawing;

namespace Sumo.Support.DataManipulation
{
    /// <summary>
    /// Rotatable 2D vector structure
    /// </summary>
    internal struct Vector2D
    {
        public const float PI = 3.1415926535897932384626433832795f;

        /// <summary>
        /// These are readonly fields of a mutable struct, so calling Rotate or Scale on them acts
        /// on a copy and leaves them unchanged.
        /// </summary>
        public static readonly Vector2D Null = new Vector2D(0, 0);
        public static readonly Vector2D UnitX = new Vector2D(1, 0);
        public static readonly Vector2D UnitY = new Vector2D(0, 1);

        private float _x;
        private float _y;

        public float X
        {
            get
            {
                return this._x;
            }
            set
            {
                this._x = value;
            }
        }

        public float Y
        {
            get
            {
                return this._y;
            }
            set
            {
                this._y = value;
            }
        }

        public float Length
        {
            get
            {
                return (float)Math.Sqrt(X * X + Y * Y);
            }
            // Rescales both components by value / oldLength and keeps the direction, so (3, 4) set
            // to 10 becomes (6, 8); a zero vector stays zero, and a negative value reverses the
            // direction.
            set
            {
                float oldLength = Length;
                if (oldLength > 0)
                {
                    X *= value / oldLength;
                    Y *= value / oldLength;
                }
            }
        }
        public Vector2D(float x, float y)
        {
            _x = x;
            _y = y;
        }

        public void SetLength(float length)
        {
            Length = length;
        }

        /// <summary>
        /// Rotate vector in radians
        /// </summary>
        public void Rotate(float radian)
        {
            // Uses -radian, so the result is x' = x·cos r + y·sin r and y' = -x·sin r + y·cos r;
            // Rotate(-π/2) turns (1, 0) into about (0, 1).
            float cos = (float)Math.Cos(-radian);
            float sin = (float)Math.Sin(-radian);
            float x = X * cos - Y * sin;
            float y = X * sin + Y * cos;
            X = x;
            Y = y;
        }

        /// <summary>
        /// Find angle of rotation from current vector to other
        /// </summary>
        /// <param name="other">Other vector to determine point of view</param>
        /// <returns>Angle of rotation in radians</returns>
        public float Angle(Vector2D other)
        {
            // Solves other = R(t)·this for sin t and cos t, then returns -t to match Rotate. The
            // result lies in (-π, π]. Example: this = (1, 0) and other = (0, 1) give ysin 1 and
            // xcos 0, so asin gives π/2 and the method returns -π/2. If this vector has zero
            // length, the divisions give NaN.
            float angle = 0;
            Vector2D a = other;
            var b = this;
            // Scaling a to b's length makes the denominators below equal to |a|·|b|, so ysin and
            // xcos are the true sine and cosine.
            a.Length = b.Length;
            float ysin, xcos;
            if (b.Y != 0)
            {
                // Both expressions reduce to (a.Y·b.X − a.X·b.Y) / |b|² and (a.X·b.X + a.Y·b.Y) /
                // |b|²; they are written with divisions by b.Y, so b.Y = 0 takes the else branch.
                ysin = (a.Y * b.X / b.Y - a.X) / (b.X * b.X / b.Y + b.Y);
                xcos = (a.Y + a.X * b.X / b.Y) / (b.Y + b.X * b.X / b.Y);
            }
            else
            {
                ysin = a.Y / b.X;
                xcos = a.X / b.X;
            }
            angle = (float)Math.Asin(ysin);
            // Asin only covers [-π/2, π/2]. A negative cosine moves the angle into the other half:
            // π − angle, less 2π when the sine is negative, which keeps the result within (-π, π].
            // Example: (1, 0) against (-1, 0) gives π, returned as -π.
            if (xcos < 0)
            {
                angle = PI - angle;
                if (ysin < 0)
                {
                    angle -= 2 * PI;
                }
            }
            angle = -angle;
            return angle;
        }

        public void Scale(float scale)
        {
            _x *= scale;
            _y *= scale;
        }

        /// <summary>
        /// Return right-turned vector (current vector is pointing straight UP)
        /// </summary>
        public Vector2D Right()
        {
            // In screen coordinates with y pointing down, up is (0, -1), and Right gives (1, 0).
            return new Vector2D(-_y, _x);
        }

        /// <summary>
        /// Return left-turned vector (current vector is pointing straight UP)
        /// </summary>
        public Vector2D Left()
        {
            // For up (0, -1) this gives (-1, 0).
            return new Vector2D(_y, -_x);
        }

        /// <summary>
        /// Determines, wether the current vector is close enough to target
        /// </summary>
        /// <param name="target">Testing vector</param>
        /// <param name="diff">Precision for comparision</param>
        /// <returns>True, if current vector is close enough to target</returns>
        public bool CloseEnough(Vector2D target, float diff)
        {
            // Compares each axis on its own, not the Euclidean distance, and a difference exactly
            // equal to diff still counts as close; (0, 0) and (1, 1) with diff 1 return true.
            if (Math.Abs(_x - target.X) > diff)
            {
                return false;
            }
            if (Math.Abs(_y - target.Y) > diff)
            {
                return false;
            }
            return true;
        }

        #region operators

        public static Vector2D operator +(Vector2D c1, Vector2D c2)
        {
            return new Vector2D(c1.X + c2.X, c1.Y + c2.Y);
        }

        public static Vector2D operator -(Vector2D c1, Vector2D c2)
        {
            return new Vector2D(c1.X - c2.X, c1.Y - c2.Y);
        }

        public static bool operator ==(Vector2D c1, Vector2D c2)
        {
            // Exact float comparison with no tolerance; use CloseEnough for computed values.
            return (c1.X == c2.X) && (c1.Y == c2.Y);
        }

        public static bool operator !=(Vector2D c1, Vector2D c2)
        {
            return c1.X != c2.X || c1.Y != c2.Y;
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Dot product
        /// </summary>
        /// <returns>Returns dot product</returns>
        public static float operator *(Vector2D c1, Vector2D c2)
        {
            return (c1.X * c2.X + c1.Y * c2.Y);
        }

        public static Vector2D operator *(float c1, Vector2D c2)
        {
            return new Vector2D(c1 * c2.X, c1 * c2.Y);
        }

        public static Vector2D operator *(Vector2D c2, float c1)
        {
            return new Vector2D(c1 * c2.X, c1 * c2.Y);
        }

        #endregion operators

        #region Type conversions

        public static implicit operator PointF(Vector2D d)
        {
            return new PointF(d.X, d.Y);
        }

        public static implicit operator Vector2D(PointF d)
        {
            return new Vector2D(d.X, d.Y);
        }

        /// <summary>
        /// Explicit because the int casts truncate toward zero: (1.9, -1.9) becomes (1, -1).
        /// </summary>
        public static explicit operator Point(Vector2D d)
        {
            return new Point((int)d.X, (int)d.Y);
        }

        #endregion Type conversions

        public override string ToString()
        {
            // Float formatting follows the current culture, so the decimal separator can differ
            // between machines.
            return "(" + X.ToString() + "; " + Y.ToString() + ")";
        }
    }
}
