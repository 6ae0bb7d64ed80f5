using System.Globalization;
using System.Text;
using Rhino;
using Rhino.FileIO;
using Rhino.Geometry;

using static ZALVAREN.Extensions.Archive;

namespace ZALVAREN;

/// <summary>
/// The INDES grid: surface elements of the meshed regions, or the points of an evaluation mesh.
/// Coordinates are in metres, element k uses the node ids entities[addresses[k]..addresses[k+1]).
/// Element types: 4 = tri3, 5 = tri6, 7 = quad4, 9 = quad9, corners first.
/// </summary>
public class GridData
{
  private static Version ClassVersion => new Version(1, 0);

  /// <summary>
  /// The element as a mesh filter sees it.
  /// </summary>
  public class Element
  {
    public int GeomEntity { get; init; }
  }

  public List<int> nodes { get; set; } = new();
  public List<double> coords { get; set; } = new();
  public List<int> addresses { get; set; } = new();
  public List<int> entities { get; set; } = new();
  public List<int> etypes { get; set; } = new();
  public List<int> geomEntity { get; set; } = new();
  public int dimWorld { get; set; } = 3;
  public int numNodes { get; set; }
  public int numEntities { get; set; }

  public GridData()
  {
  }

  /// <summary>
  /// Grid of a mesh: node i is vertex i, element k is face k (region 0).
  /// </summary>
  public GridData(RhinoDoc doc, Mesh mesh)
  {
    var scale = RhinoMath.UnitScale(doc.ModelUnitSystem, UnitSystem.Meters);
    for (int i = 0; i < mesh.Vertices.Count; i++)
    {
      Point3d p = mesh.Vertices[i];
      nodes.Add(i);
      coords.Add(p.X * scale);
      coords.Add(p.Y * scale);
      coords.Add(p.Z * scale);
    }
    addresses.Add(0);
    foreach (MeshFace face in mesh.Faces)
    {
      entities.AddRange(face.IsQuad ? new[] { face.A, face.B, face.C, face.D } : new[] { face.A, face.B, face.C });
      etypes.Add(face.IsQuad ? 7 : 4);
      geomEntity.Add(0);
      addresses.Add(entities.Count);
    }
    numNodes = nodes.Count;
    numEntities = etypes.Count;
  }

  /// <summary>
  /// A mesh in model units with every node as a vertex and a face for each element the filter
  /// accepts (all without one); higher-order elements give their corner face.
  /// </summary>
  public Mesh Mesh(RhinoDoc doc, Func<Element, bool>? filter = null)
  {
    var scale = RhinoMath.UnitScale(UnitSystem.Meters, doc.ModelUnitSystem);
    var mesh = new Mesh();
    var index = new Dictionary<int, int>();
    for (int i = 0; i < nodes.Count; i++)
    {
      index[nodes[i]] = i;
      mesh.Vertices.Add(new Point3d(coords[3 * i] * scale, coords[3 * i + 1] * scale, coords[3 * i + 2] * scale));
    }
    for (int k = 0; k < etypes.Count; k++)
    {
      if (filter != null && !filter(new Element { GeomEntity = geomEntity[k] }))
      {
        continue;
      }
      int a = addresses[k];
      if (etypes[k] == 7 || etypes[k] == 9)
      {
        mesh.Faces.AddFace(index[entities[a]], index[entities[a + 1]], index[entities[a + 2]], index[entities[a + 3]]);
      }
      else
      {
        mesh.Faces.AddFace(index[entities[a]], index[entities[a + 1]], index[entities[a + 2]]);
      }
    }
    return mesh;
  }

  public string Info()
  {
    return $"{numNodes} nodes, {numEntities} elements in {geomEntity.Distinct().Count()} regions";
  }

  /// <summary>
  /// The text the solver reads; lines starting with '#' are comments, numbers are separated by
  /// blanks:
  /// <code>
  /// # ZALVAREN grid
  /// # yyyy-MM-dd HH:mm:ss
  /// # dimWorld numNodes numEntities
  /// 3          8          2
  /// # nodes: id x y z [m]
  /// 10000      0.00000000000000e+00 1.00000000000000e-01 0.00000000000000e+00
  /// # elements: etype geomEntity nNodes nodeIds...   (nNodes = addresses[k+1]-addresses[k])
  /// 7          1          4          10000      10001      10002      10003
  /// </code>
  /// </summary>
  public override string ToString()
  {
    var str = new StringBuilder();
    var nowStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

    str.AppendLine($"# ZALVAREN grid");
    str.AppendLine($"# {nowStr}");
    str.AppendLine($"# dimWorld numNodes numEntities");
    str.AppendLine(Columns(new[] { dimWorld, numNodes, numEntities }));
    str.AppendLine($"# nodes: id x y z [m]");
    for (int i = 0; i < nodes.Count; i++)
    {
      var xyz = coords.GetRange(3 * i, 3).Select(c => c.ToString("0.00000000000000e+00", CultureInfo.InvariantCulture));
      str.AppendLine($"{nodes[i].ToString().PadRight(10)} {string.Join(" ", xyz)}");
    }
    str.AppendLine($"# elements: etype geomEntity nNodes nodeIds...   (nNodes = addresses[k+1]-addresses[k])");
    for (int k = 0; k < etypes.Count; k++)
    {
      int count = addresses[k + 1] - addresses[k];
      str.AppendLine(Columns(new[] { etypes[k], geomEntity[k], count }.Concat(entities.GetRange(addresses[k], count))));
    }
    return str.ToString();
  }

  private static string Columns(IEnumerable<int> values)
  {
    return string.Join(" ", values.Select(v => v.ToString().PadRight(10))).TrimEnd();
  }

  public bool Write(BinaryArchiveWriter archive)
  {
    archive.WriteVersion(ClassVersion);
    archive.WriteInt(dimWorld);
    archive.WriteInt(numNodes);
    archive.WriteInt(numEntities);
    archive.WriteIntArray(nodes);
    archive.WriteInt(coords.Count);
    foreach (var c in coords)
    {
      archive.WriteDouble(c);
    }
    archive.WriteIntArray(addresses);
    archive.WriteIntArray(entities);
    archive.WriteIntArray(etypes);
    archive.WriteIntArray(geomEntity);
    return !archive.WriteErrorOccured;
  }

  public bool Read(BinaryArchiveReader archive)
  {
    var version = archive.ReadVersion();
    if (version != ClassVersion) throw new BinaryArchiveException(
      $"ZALVAREN {GetType().Name} archive format v{version} not compatible with v{ClassVersion}");

    dimWorld = archive.ReadInt();
    numNodes = archive.ReadInt();
    numEntities = archive.ReadInt();
    nodes = archive.ReadIntArray().ToList();
    int count = archive.ReadInt();
    coords = new List<double>(count);
    for (int i = 0; i < count; i++)
    {
      coords.Add(archive.ReadDouble());
    }
    addresses = archive.ReadIntArray().ToList();
    entities = archive.ReadIntArray().ToList();
    etypes = archive.ReadIntArray().ToList();
    geomEntity = archive.ReadIntArray().ToList();
    return !archive.ReadErrorOccured;
  }
}
