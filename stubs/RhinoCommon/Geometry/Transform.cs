// Stands in for RhinoCommon: Rhino.Geometry.Transform.
namespace Rhino.Geometry
{
    /// <summary>A 4x4 matrix acting on homogeneous points; new Transform() is the zero matrix.</summary>
    public struct Transform : IEquatable<Transform>
    {
        /// <summary>
        /// The diagonal constructor, the M00 to M33 entries, the row and column indexer, Identity
        /// and Translation are internal or private in this stub, while RhinoCommon's Transform
        /// makes all of them public.
        /// </summary>
        internal Transform(double diagonalValue) : this()
        {
            M00 = M11 = M22 = diagonalValue;
            M33 = 1.0;
        }

        internal double M00 { get; set; }
        internal double M01 { get; set; }
        internal double M02 { get; set; }
        internal double M03 { get; set; }
        internal double M10 { get; set; }
        internal double M11 { get; set; }
        internal double M12 { get; set; }
        internal double M13 { get; set; }
        internal double M20 { get; set; }
        internal double M21 { get; set; }
        internal double M22 { get; set; }
        internal double M23 { get; set; }
        internal double M30 { get; set; }
        internal double M31 { get; set; }
        internal double M32 { get; set; }
        internal double M33 { get; set; }

        internal static Transform Identity => new Transform(1.0);

        internal static Transform Translation(Vector3d motion) => Translation(motion.X, motion.Y, motion.Z);

        internal static Transform Translation(double dx, double dy, double dz)
        {
            var t = Identity;
            t.M03 = dx;
            t.M13 = dy;
            t.M23 = dz;
            return t;
        }

        /// <summary>Uniform scale about an anchor point.</summary>
        public static Transform Scale(Point3d anchor, double scaleFactor)
        {
            var t = Identity;
            t.M00 = t.M11 = t.M22 = scaleFactor;
            t.M03 = anchor.X * (1.0 - scaleFactor);
            t.M13 = anchor.Y * (1.0 - scaleFactor);
            t.M23 = anchor.Z * (1.0 - scaleFactor);
            return t;
        }

        double this[int r, int c]
        {
            get => r switch
            {
                0 => c switch { 0 => M00, 1 => M01, 2 => M02, _ => M03 },
                1 => c switch { 0 => M10, 1 => M11, 2 => M12, _ => M13 },
                2 => c switch { 0 => M20, 1 => M21, 2 => M22, _ => M23 },
                _ => c switch { 0 => M30, 1 => M31, 2 => M32, _ => M33 },
            };
            set
            {
                switch (r * 4 + c)
                {
                    case 0: M00 = value; break;
                    case 1: M01 = value; break;
                    case 2: M02 = value; break;
                    case 3: M03 = value; break;
                    case 4: M10 = value; break;
                    case 5: M11 = value; break;
                    case 6: M12 = value; break;
                    case 7: M13 = value; break;
                    case 8: M20 = value; break;
                    case 9: M21 = value; break;
                    case 10: M22 = value; break;
                    case 11: M23 = value; break;
                    case 12: M30 = value; break;
                    case 13: M31 = value; break;
                    case 14: M32 = value; break;
                    default: M33 = value; break;
                }
            }
        }

        /// <summary>Inverts by Gauss-Jordan elimination; a singular matrix gives false and the zero matrix.</summary>
        public bool TryGetInverse(out Transform inverseTransform)
        {
            var a = new double[4, 8];
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                    a[r, c] = this[r, c];
                a[r, 4 + r] = 1.0;
            }
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < 4; r++)
                    if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col]))
                        pivot = r;
                if (Math.Abs(a[pivot, col]) < 1e-14)
                {
                    inverseTransform = new Transform();
                    return false;
                }
                if (pivot != col)
                    for (int c = 0; c < 8; c++)
                        (a[col, c], a[pivot, c]) = (a[pivot, c], a[col, c]);
                double d = a[col, col];
                for (int c = 0; c < 8; c++)
                    a[col, c] /= d;
                for (int r = 0; r < 4; r++)
                {
                    if (r == col || a[r, col] == 0.0)
                        continue;
                    double f = a[r, col];
                    for (int c = 0; c < 8; c++)
                        a[r, c] -= f * a[col, c];
                }
            }
            var inv = new Transform();
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    inv[r, c] = a[r, 4 + c];
            inverseTransform = inv;
            return true;
        }

        public static Point3d operator *(Transform m, Point3d p)
        {
            double x = m.M00 * p.X + m.M01 * p.Y + m.M02 * p.Z + m.M03;
            double y = m.M10 * p.X + m.M11 * p.Y + m.M12 * p.Z + m.M13;
            double z = m.M20 * p.X + m.M21 * p.Y + m.M22 * p.Z + m.M23;
            double w = m.M30 * p.X + m.M31 * p.Y + m.M32 * p.Z + m.M33;
            if (w != 0.0 && w != 1.0)
                return new Point3d(x / w, y / w, z / w);
            return new Point3d(x, y, z);
        }

        public static bool operator ==(Transform a, Transform b)
        {
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    if (a[r, c] != b[r, c])
                        return false;
            return true;
        }

        public static bool operator !=(Transform a, Transform b) => !(a == b);

        public bool Equals(Transform other) => this == other;
        public override bool Equals(object obj) => obj is Transform t && this == t;
        public override int GetHashCode() => HashCode.Combine(HashCode.Combine(M00, M01, M02, M03, M10, M11, M12, M13),
                                                             HashCode.Combine(M20, M21, M22, M23, M30, M31, M32, M33));
        public override string ToString() => $"R0=({M00},{M01},{M02},{M03}), R1=({M10},{M11},{M12},{M13}), R2=({M20},{M21},{M22},{M23}), R3=({M30},{M31},{M32},{M33})";
    }
}
