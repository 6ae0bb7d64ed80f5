using Rhino;

namespace ZALVAREN.Label
{
    /// <summary>
    /// Object that can add itself to a Rhino document and remove itself again.
    /// </summary>
    public interface ILabel
    {
        void Create(RhinoDoc doc);

        void Erase(RhinoDoc doc);
    }
}
