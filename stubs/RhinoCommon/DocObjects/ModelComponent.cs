// Stand-in for RhinoCommon's table entries (Rhino.DocObjects ModelComponent, Layer, Group).
using System.Drawing;

namespace Rhino.DocObjects
{
    public abstract class ModelComponent
    {
        public virtual int Index { get; set; } = -1;

        internal Guid Id { get; set; } = Guid.NewGuid();

        public virtual string Name { get; set; } = string.Empty;
    }

    public sealed class Layer : ModelComponent
    {
        public override string Name { get; set; } = string.Empty;

        /// <summary>
        /// Internal here; RhinoCommon's Layer.Color is public.
        /// </summary>
        internal Color Color { get; set; } = Color.Black;

        public static bool operator ==(Layer left, Layer right)
        {
            if (ReferenceEquals(left, right))
                return true;
            if (left is null || right is null)
                return false;
            return left.Id == right.Id;
        }

        public static bool operator !=(Layer left, Layer right) => !(left == right);

        public override bool Equals(object obj) => obj is Layer other && this == other;

        public override int GetHashCode() => Id.GetHashCode();
    }

    public sealed class Group : ModelComponent
    {
        internal bool IsDeleted { get; set; }
    }
}
