// Stand-in for the host (RhinoCommon): only the members the plug-in calls.
// Value types of Rhino.Geometry; they compute for real.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Rhino.Geometry
{
    public struct Point3d : IEquatable<Point3d>
    {
        internal const double UnsetValue = -1.23432101234321e+308;

        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(UnsetValue, UnsetValue, UnsetValue);

        public bool IsValid => IsValidDouble(X) && IsValidDouble(Y) && IsValidDouble(Z);

        public double DistanceTo(Point3d other) => (this - other).Length;

        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static bool operator ==(Point3d a, Point3d b) => a.Equals(b);
        public static bool operator !=(Point3d a, Point3d b) => !a.Equals(b);

        public bool Equals(Point3d other) => X == other.X && Y == other.Y && Z == other.Z;
        public override bool Equals(object obj) => obj is Point3d p && Equals(p);
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);

        internal static bool IsValidDouble(double d) => d != UnsetValue && !double.IsNaN(d) && !double.IsInfinity(d);
    }

    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }

        public double X { get; set; }
        public double Y { get; set; }

        public double DistanceTo(Point2d other)
        {
            double dx = X - other.X, dy = Y - other.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y);
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>Scales the vector to length one; false (and unchanged) for a zero vector.</summary>
        public bool Unitize()
        {
            double len = Length;
            if (len == 0 || double.IsNaN(len)) return false;
            X /= len; Y /= len; Z /= len;
            return true;
        }

        /// <summary>Dot product.</summary>
        public static double Multiply(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public static Vector3d CrossProduct(Vector3d a, Vector3d b)
            => new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public static Vector3d operator -(Vector3d v) => new Vector3d(-v.X, -v.Y, -v.Z);
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator *(Vector3d v, double s) => new Vector3d(v.X * s, v.Y * s, v.Z * s);
        public static Vector3d operator *(double s, Vector3d v) => v * s;

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    /// <summary>A finite segment; parameters are normalized, 0 at From and 1 at To.</summary>
    public struct Line
    {
        public Line(Point3d from, Point3d to) { From = from; To = to; }
        public Line(Point3d start, Vector3d span) { From = start; To = start + span; }

        public Point3d From { get; set; }
        public Point3d To { get; set; }

        public Vector3d Direction => To - From;

        public Point3d PointAt(double t) => From + Direction * t;

        public override string ToString() => From + " - " + To;
    }

    public struct Interval : IEquatable<Interval>
    {
        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }

        public double T0 { get; set; }
        public double T1 { get; set; }

        public static Interval Unset => new Interval(Point3d.UnsetValue, Point3d.UnsetValue);

        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);
        /// <summary>T1 - T0, negative for a decreasing interval.</summary>
        public double Length => T1 - T0;
        public bool IsValid => Point3d.IsValidDouble(T0) && Point3d.IsValidDouble(T1);

        /// <summary>True when t lies between Min and Max, both ends included.</summary>
        public bool IncludesParameter(double t) => IsValid && t >= Min && t <= Max;

        public bool IncludesInterval(Interval other) => IncludesParameter(other.T0) && IncludesParameter(other.T1);

        /// <summary>Widens the interval so that it includes value (an increasing interval results).</summary>
        public void Grow(double value)
        {
            if (!Point3d.IsValidDouble(value)) return;
            if (!IsValid) { T0 = value; T1 = value; return; }
            double min = Min, max = Max;
            T0 = Math.Min(min, value);
            T1 = Math.Max(max, value);
        }

        public static bool operator ==(Interval a, Interval b) => a.Equals(b);
        public static bool operator !=(Interval a, Interval b) => !a.Equals(b);
        public bool Equals(Interval other) => T0 == other.T0 && T1 == other.T1;
        public override bool Equals(object obj) => obj is Interval i && Equals(i);
        public override int GetHashCode() => T0.GetHashCode() ^ (T1.GetHashCode() * 397);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", T0, T1);
    }

    public struct Plane
    {
        /// <summary>Axes are unitized; the y axis is made perpendicular to the x axis.</summary>
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            Vector3d x = xDirection; x.Unitize();
            Vector3d z = Vector3d.CrossProduct(x, yDirection); z.Unitize();
            Vector3d y = Vector3d.CrossProduct(z, x);
            Origin = origin; XAxis = x; YAxis = y; ZAxis = z;
        }

        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d ZAxis { get; set; }

        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);

        public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;
        public Point3d PointAt(double u, double v, double w) => Origin + XAxis * u + YAxis * v + ZAxis * w;

        internal Point3d ToPlaneCoordinates(Point3d point)
        {
            Vector3d d = point - Origin;
            return new Point3d(Vector3d.Multiply(d, XAxis), Vector3d.Multiply(d, YAxis), Vector3d.Multiply(d, ZAxis));
        }

        public override string ToString() => "Origin=" + Origin + " X=" + XAxis + " Y=" + YAxis;
    }

    /// <summary>Axis-aligned box. Empty (Min above Max) is invalid and is replaced by the first union.</summary>
    public struct BoundingBox
    {
        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }

        public BoundingBox(IEnumerable<Point3d> points)
        {
            this = Empty;
            if (points == null) return;
            foreach (Point3d p in points)
                Union(p);
        }

        public Point3d Min { get; set; }
        public Point3d Max { get; set; }

        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));

        public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;

        public Point3d Center => new Point3d((Min.X + Max.X) / 2, (Min.Y + Max.Y) / 2, (Min.Z + Max.Z) / 2);

        public double Volume => IsValid ? (Max.X - Min.X) * (Max.Y - Min.Y) * (Max.Z - Min.Z) : 0.0;

        public void Union(BoundingBox other)
        {
            if (!other.IsValid) return;
            if (!IsValid) { this = other; return; }
            Min = new Point3d(Math.Min(Min.X, other.Min.X), Math.Min(Min.Y, other.Min.Y), Math.Min(Min.Z, other.Min.Z));
            Max = new Point3d(Math.Max(Max.X, other.Max.X), Math.Max(Max.Y, other.Max.Y), Math.Max(Max.Z, other.Max.Z));
        }

        public void Union(Point3d point)
        {
            if (!point.IsValid) return;
            Union(new BoundingBox(point, point));
        }

        /// <summary>Grows every side by amount (a negative amount shrinks).</summary>
        public void Inflate(double amount)
        {
            if (!IsValid) return;
            Vector3d d = new Vector3d(amount, amount, amount);
            Min = Min - d;
            Max = Max + d;
        }

        /// <summary>Corners 0-3 go counter-clockwise round the bottom (Min.Z), 4-7 round the top.</summary>
        public Point3d[] GetCorners()
        {
            if (!IsValid) return null;
            double x0 = Min.X, y0 = Min.Y, z0 = Min.Z, x1 = Max.X, y1 = Max.Y, z1 = Max.Z;
            return new[]
            {
                new Point3d(x0, y0, z0), new Point3d(x1, y0, z0), new Point3d(x1, y1, z0), new Point3d(x0, y1, z0),
                new Point3d(x0, y0, z1), new Point3d(x1, y0, z1), new Point3d(x1, y1, z1), new Point3d(x0, y1, z1),
            };
        }

        public override string ToString() => Min + " - " + Max;
    }

    /// <summary>An oriented box: a plane and three intervals along its axes.</summary>
    public struct Box
    {
        public Box(BoundingBox box)
        {
            Plane = Plane.WorldXY;
            X = new Interval(box.Min.X, box.Max.X);
            Y = new Interval(box.Min.Y, box.Max.Y);
            Z = new Interval(box.Min.Z, box.Max.Z);
        }

        public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize)
        {
            Plane = basePlane; X = xSize; Y = ySize; Z = zSize;
        }

        public Plane Plane { get; set; }
        public Interval X { get; set; }
        public Interval Y { get; set; }
        public Interval Z { get; set; }

        /// <summary>Same corner order as BoundingBox.GetCorners, in the box's plane.</summary>
        public Point3d[] GetCorners()
        {
            Plane p = Plane;
            double x0 = X.Min, y0 = Y.Min, z0 = Z.Min, x1 = X.Max, y1 = Y.Max, z1 = Z.Max;
            return new[]
            {
                p.PointAt(x0, y0, z0), p.PointAt(x1, y0, z0), p.PointAt(x1, y1, z0), p.PointAt(x0, y1, z0),
                p.PointAt(x0, y0, z1), p.PointAt(x1, y0, z1), p.PointAt(x1, y1, z1), p.PointAt(x0, y1, z1),
            };
        }

        public BoundingBox BoundingBox => new BoundingBox(GetCorners());

    }

    /// <summary>A rectangle on a plane, spanning two plane-coordinate intervals.</summary>
    public struct Rectangle3d
    {
        public Rectangle3d(Plane plane, Interval x, Interval y) { Plane = plane; X = x; Y = y; }

        public Plane Plane { get; set; }
        public Interval X { get; set; }
        public Interval Y { get; set; }

        public static Rectangle3d Unset => new Rectangle3d(Plane.WorldXY, Interval.Unset, Interval.Unset);

        public bool IsValid => X.IsValid && Y.IsValid;
        public double Width => Math.Abs(X.Length);
        public double Height => Math.Abs(Y.Length);

        /// <summary>Corner 0 at (X.T0, Y.T0), then counter-clockwise.</summary>
        public Point3d Corner(int index)
        {
            switch (index)
            {
                case 0: return Plane.PointAt(X.T0, Y.T0);
                case 1: return Plane.PointAt(X.T1, Y.T0);
                case 2: return Plane.PointAt(X.T1, Y.T1);
                case 3: return Plane.PointAt(X.T0, Y.T1);
                default: throw new ArgumentOutOfRangeException(nameof(index));
            }
        }

        public BoundingBox BoundingBox
            => IsValid ? new BoundingBox(new[] { Corner(0), Corner(1), Corner(2), Corner(3) }) : BoundingBox.Empty;

        public override string ToString() => IsValid ? string.Format(CultureInfo.InvariantCulture, "Rectangle {0} x {1}", Width, Height) : "Invalid rectangle";
    }

    /// <summary>A 4x4 matrix, row-major: this[row, column].</summary>
    public struct Transform : IEquatable<Transform>
    {
        /// <summary>
        /// A null array makes default(Transform) and new Transform() read as the identity here. In
        /// RhinoCommon a default Transform is the zero matrix, and only Transform.Identity has ones
        /// on the diagonal.
        /// </summary>
        private double[] m; // null means identity, so default(Transform) is the identity too

        public static Transform Identity => new Transform();

        public double this[int row, int column]
        {
            // Before the first write, any row and column give 1 or 0 with no range check. After
            // that, only an index past 15 fails, so this[0, 5] reads m[5], which is row 1, column
            // 1. RhinoCommon's indexer throws for a row or column outside 0 to 3.
            get => m == null ? (row == column ? 1.0 : 0.0) : m[row * 4 + column];
            set
            {
                if (m == null) { m = new double[16]; m[0] = m[5] = m[10] = m[15] = 1.0; }
                else m = (double[])m.Clone(); // keep value semantics for copies
                m[row * 4 + column] = value;
            }
        }

        public bool IsIdentity
        {
            get
            {
                for (int r = 0; r < 4; r++)
                    for (int c = 0; c < 4; c++)
                        if (this[r, c] != (r == c ? 1.0 : 0.0)) return false;
                return true;
            }
        }

        public bool Equals(Transform other)
        {
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    if (this[r, c] != other[r, c]) return false;
            return true;
        }

        public static bool operator ==(Transform a, Transform b) => a.Equals(b);
        public static bool operator !=(Transform a, Transform b) => !a.Equals(b);
        public override bool Equals(object obj) => obj is Transform t && Equals(t);
        public override int GetHashCode()
        {
            int h = 17;
            for (int i = 0; i < 16; i++) h = h * 31 + this[i / 4, i % 4].GetHashCode();
            return h;
        }

        public override string ToString() => IsIdentity ? "Identity" : "Transform";
    }
}
