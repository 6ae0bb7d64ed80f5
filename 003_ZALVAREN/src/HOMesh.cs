using Rhino;
using Rhino.Geometry;

namespace ZALVAREN;

/// <summary>
/// A higher-order mesh built on a linear mesh: its nodes start with the linear mesh's topology
/// vertices, in order, followed by the nodes the higher-order edges and elements add.
/// </summary>
public class HOMesh
{
  /// <summary>
  /// The linear mesh this was built from (the same instance, not a copy).
  /// </summary>
  public Mesh MeshLin { get; }

  /// <summary>
  /// Node ids of each higher-order edge, by edge index.
  /// </summary>
  public Dictionary<int, List<int>> HOEdges { get; set; } = new Dictionary<int, List<int>>();

  /// <summary>
  /// Node ids of each higher-order element, by face index.
  /// </summary>
  public Dictionary<int, List<int>> HOElements { get; set; } = new Dictionary<int, List<int>>();

  public List<Point3d> HOVertices { get; set; } = new List<Point3d>();

  public HOMesh(Mesh meshLin)
  {
    MeshLin = meshLin;
    for (int i = 0; i < meshLin.TopologyVertices.Count; i++)
    {
      HOVertices.Add(meshLin.TopologyVertices[i]);
    }
  }

  public static bool Point3dEqualityTol(Point3d a, Point3d b, double tol)
  {
    return a.DistanceTo(b) <= tol;
  }

  public List<Point3d> HOVertexGet(List<int> ids)
  {
    return ids.Select(id => HOVertices[id]).ToList();
  }

  /// <summary>
  /// Adds a text dot at every node, labelled with its id when labels is set; without a document
  /// the nodes are written to the command line instead.
  /// </summary>
  public void HOMeshPlotNodes(RhinoDoc doc, bool labels)
  {
    for (int i = 0; i < HOVertices.Count; i++)
    {
      string text = labels ? i.ToString() : "";
      Point3d p = HOVertices[i];
      if (doc != null)
      {
        doc.Objects.AddTextDot(text, p, doc.CreateDefaultAttributes());
      }
      else
      {
        RhinoApp.WriteLine($"{text} {p.X} {p.Y} {p.Z}");
      }
    }
  }
}
