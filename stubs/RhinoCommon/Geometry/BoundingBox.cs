// Stands in for RhinoCommon: Rhino.Geometry.BoundingBox.
namespace Rhino.Geometry
{
    /// <summary>An axis-aligned box; valid when Min is not above Max on any axis.</summary>
    public struct BoundingBox
    {
        public BoundingBox(Point3d min, Point3d max)
        {
            Min = min;
            Max = max;
        }

        internal BoundingBox(IEnumerable<Point3d> points)
        {
            Min = new Point3d(1, 0, 0);
            Max = new Point3d(-1, 0, 0);
            bool first = true;
            foreach (var p in points)
            {
                if (first)
                {
                    Min = p;
                    Max = p;
                    first = false;
                }
                else
                {
                    Union(p);
                }
            }
        }

        public Point3d Min { get; set; }
        public Point3d Max { get; set; }

        public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
        public Point3d Center => new Point3d(0.5 * (Min.X + Max.X), 0.5 * (Min.Y + Max.Y), 0.5 * (Min.Z + Max.Z));
        internal Vector3d Diagonal => Max - Min;

        public void Union(BoundingBox other)
        {
            if (!other.IsValid)
                return;
            if (!IsValid)
            {
                this = other;
                return;
            }
            Min = new Point3d(Math.Min(Min.X, other.Min.X), Math.Min(Min.Y, other.Min.Y), Math.Min(Min.Z, other.Min.Z));
            Max = new Point3d(Math.Max(Max.X, other.Max.X), Math.Max(Max.Y, other.Max.Y), Math.Max(Max.Z, other.Max.Z));
        }

        internal void Union(Point3d point) => Union(new BoundingBox(point, point));

        /// <summary>Swaps coordinates of Min and Max where Min is larger; true when the box is then valid.</summary>
        public bool MakeValid()
        {
            if (!Min.IsValid || !Max.IsValid)
                return false;
            Point3d a = Min, b = Max;
            Min = new Point3d(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
            Max = new Point3d(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
            return IsValid;
        }

        /// <summary>Grows the box by the given amounts on each side (shrinks it for negative amounts).</summary>
        public void Inflate(double xAmount, double yAmount, double zAmount)
        {
            if (!IsValid)
                return;
            Min = new Point3d(Min.X - xAmount, Min.Y - yAmount, Min.Z - zAmount);
            Max = new Point3d(Max.X + xAmount, Max.Y + yAmount, Max.Z + zAmount);
        }

        public override string ToString() => $"{Min} - {Max}";
    }
}
