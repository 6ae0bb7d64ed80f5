// Stands in for RhinoCommon: Rhino.Geometry point and vector structs.
using System.Globalization;

namespace Rhino.Geometry
{
    public struct Point3d : IEquatable<Point3d>
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Point3d(Point3d point) : this(point.X, point.Y, point.Z) { }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Point3d Origin => new Point3d(0, 0, 0);
        /// <summary>
        /// Unset and IsValid are internal here, while RhinoCommon's Point3d.Unset and
        /// Point3d.IsValid are public, so plug-in code cannot reach them through this stub.
        /// </summary>
        internal static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        internal bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);

        public double DistanceTo(Point3d other) => (this - other).Length;

        public void Transform(Transform xform)
        {
            Point3d p = xform * this;
            X = p.X;
            Y = p.Y;
            Z = p.Z;
        }

        public static implicit operator Point3d(Point3f point) => new Point3d(point.X, point.Y, point.Z);
        public static Vector3d operator -(Point3d point1, Point3d point2) => new Vector3d(point1.X - point2.X, point1.Y - point2.Y, point1.Z - point2.Z);
        public static Point3d operator +(Point3d point, Vector3d vector) => new Point3d(point.X + vector.X, point.Y + vector.Y, point.Z + vector.Z);
        public static Point3d operator *(Point3d point, double t) => new Point3d(point.X * t, point.Y * t, point.Z * t);
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);

        public bool Equals(Point3d other) => this == other;
        public override bool Equals(object obj) => obj is Point3d p && this == p;
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    public struct Point3f : IEquatable<Point3f>
    {
        /// <summary>
        /// This constructor and DistanceTo below are internal here, while RhinoCommon makes the
        /// Point3f(float, float, float) constructor and Point3f.DistanceTo public.
        /// </summary>
        internal Point3f(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }

        internal double DistanceTo(Point3f other) => ((Point3d)this).DistanceTo(other);

        public static explicit operator Point3f(Point3d point) => new Point3f((float)point.X, (float)point.Y, (float)point.Z);
        public static bool operator ==(Point3f a, Point3f b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3f a, Point3f b) => !(a == b);

        public bool Equals(Point3f other) => this == other;
        public override bool Equals(object obj) => obj is Point3f p && this == p;
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    public struct Point2d : IEquatable<Point2d>
    {
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// X and Y are internal here, while they are public properties of RhinoCommon's Point2d.
        /// </summary>
        internal double X { get; set; }
        internal double Y { get; set; }

        public static bool operator ==(Point2d a, Point2d b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Point2d a, Point2d b) => !(a == b);

        public bool Equals(Point2d other) => this == other;
        public override bool Equals(object obj) => obj is Point2d p && this == p;
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y);
    }

    public struct Vector3d : IEquatable<Vector3d>
    {
        /// <summary>
        /// The constructor, X, Y, Z, Length, Unitize, CrossProduct and VectorAngle are internal in
        /// this stub, while RhinoCommon's Vector3d makes all of them public.
        /// </summary>
        internal Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        internal double X { get; set; }
        internal double Y { get; set; }
        internal double Z { get; set; }

        internal double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>Points the vector the other way.</summary>
        public bool Reverse()
        {
            X = -X;
            Y = -Y;
            Z = -Z;
            return true;
        }

        /// <summary>Scales the vector to length 1; false for a zero vector.</summary>
        internal bool Unitize()
        {
            double l = Length;
            if (l <= 0.0 || double.IsNaN(l))
                return false;
            X /= l;
            Y /= l;
            Z /= l;
            return true;
        }

        internal static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        internal static double VectorAngle(Vector3d a, Vector3d b)
        {
            double la = a.Length, lb = b.Length;
            if (la <= 0.0 || lb <= 0.0)
                return RhinoMath.UnsetValue;
            double c = a * b / (la * lb);
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, c)));
        }

        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static Vector3d operator *(Vector3d v, double t) => new Vector3d(v.X * t, v.Y * t, v.Z * t);
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);

        public bool Equals(Vector3d other) => this == other;
        public override bool Equals(object obj) => obj is Vector3d v && this == v;
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }
}
