/*
 * Reads and writes one glue line: two patch indices followed by a list of vertex-edge relations,
 * each tying a vertex index to an edge given by two endpoint indices and a coordinate along that
 * edge. The text form is parsed from a StringReader that other glue lines share, with '#' passed
 * to ReadNonEmptyLine, and each parse reads exactly the lines it needs. The binary form goes
 * through a Rhino archive, led by a version tag that Read checks. GetDegenerated,
 * GetInvalidVertexEdgeRelations and GetDuplicates return positions in Data that RemoveAtIndices
 * can drop, and those positions go stale once Data changes.
 */
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using Rhino.FileIO;
using Rhino.Commands;

using static ZALVAREN.Extensions.SR;
using static ZALVAREN.Extensions.Archive;

namespace ZALVAREN;

public class GlueLine
{
  /// <summary>
  /// Edge holds two endpoint indices; the parameterless constructor sets both to -1, so a new
  /// relation counts as degenerated until it is filled.
  /// </summary>
  public class VertexEdgeRelation
  {
    public int VertexID { get; set; }
    public int[] Edge { get; set; } = new int[2];
    public double EdgeCoordinate { get; set; }

    private static Version ClassVersion { get => new Version(1, 0);  }

    public VertexEdgeRelation()
    {
      Edge[0] = -1;
      Edge[1] = -1;
    }

    public VertexEdgeRelation(string str)
    {
      FromString(str);
    }

    /// <summary>
    /// True when both endpoints are the same index, including the unset pair -1, -1.
    /// </summary>
    public bool IsDegenerated()
    {
      return Edge[0] == Edge[1];
    }

    /// <summary>
    /// Direction does not matter: a relation on edge {3, 7} matches both {3, 7} and {7, 3}, and the
    /// argument needs at least two elements.
    /// </summary>
    public bool IsEdge(int[] edge)
    {
      return (edge[0] == Edge[0]
              && edge[1] == Edge[1]) ||
             (edge[1] == Edge[0]
              && edge[0] == Edge[1]);
    }

    /// <summary>
    /// Needs at least four whitespace-separated tokens: vertex, two edge ends and coordinate; extra
    /// tokens are ignored, so "5 3 7 0.25 x" gives VertexID 5, Edge [3, 7] and EdgeCoordinate 0.25.
    /// With fewer tokens it returns false and leaves the fields as they were.
    /// </summary>
    public bool FromString(string str)
    {
      Log.Trace("     VertexEdgeRelation: " + str);
      var result = true;

      using var reader = new StringReader(str);

      var tokens = Regex.Split(str.Trim(), @"\s+");

      if (tokens.Length < 4)
      {
        Log.Exception("Wrong vertex-edge relation: " + str);
        return false;
      }

      VertexID = int.Parse(tokens[0]);
      Edge[0] = int.Parse(tokens[1]);
      Edge[1] = int.Parse(tokens[2]);
      // Parsed with the invariant culture, so the decimal separator must be '.', whatever the
      // machine locale.
      EdgeCoordinate = double.Parse(tokens[3],
        NumberStyles.Float, CultureInfo.InvariantCulture);

      Log.Trace(
        $"VertexEdgeRelation: {VertexID}, {Edge[0]}, {Edge[1]}, {EdgeCoordinate}");

      return result;
    }

    /// <summary>
    /// Integers are left-aligned in 10-character columns, and the coordinate is written in
    /// scientific notation with 14 decimals, for example 0.25 as 2.50000000000000e-01, so
    /// FromString can read the line back.
    /// </summary>
    public override string ToString()
    {
      var edgeCoordinateFormat = "0.00000000000000e+00";
      return $"{VertexID.ToString().PadRight(10)} " +
             $"{Edge[0].ToString().PadRight(10)} " +
             $"{Edge[1].ToString().PadRight(10)} " +
             $"{EdgeCoordinate.ToString(edgeCoordinateFormat.PadLeft(15, ' '), CultureInfo.InvariantCulture)}";
    }

    /// <summary>
    /// Writes version, vertex, both edge ends and coordinate, and Read must consume them in that
    /// same order.
    /// </summary>
    public bool Write(BinaryArchiveWriter archive)
    {
      archive.WriteVersion(ClassVersion);
      archive.WriteInt(VertexID);
      archive.WriteInt(Edge[0]);
      archive.WriteInt(Edge[1]);
      archive.WriteDouble(EdgeCoordinate);

      return !archive.WriteErrorOccured;
    }

    public bool Read(BinaryArchiveReader archive)
    {
      var version = archive.ReadVersion();
      // Any version other than exactly 1.0 throws rather than returning false.
      if (version != ClassVersion) throw new BinaryArchiveException(
        $"ZALVAREN {this.GetType().Name} archive format v{version} not compatible with v{ClassVersion}");

      VertexID = archive.ReadInt();
      Edge[0] = archive.ReadInt();
      Edge[1] = archive.ReadInt();
      EdgeCoordinate = archive.ReadDouble();

      return !archive.ReadErrorOccured;
    }
  }

  public int PatchFrom { get; set; }
  public int PatchTo { get; set; }
  public List<VertexEdgeRelation> Data { get; set; } = new();

  private static Version ClassVersion { get => new Version(1, 0); }

  public GlueLine()
  {
  }

  public GlueLine(StringReader strReader)
  {
    FromStringReader(strReader);
  }

  public List<int> GetDegenerated()
  {
    var indices = new List<int>();
    var index = 0;

    foreach (var ve in Data)
    {
      if (ve.IsDegenerated()) indices.Add(index);
      index++;
    }

    return indices;
  }

  /// <summary>
  /// A relation is invalid when its edge, in either direction, appears nowhere in allEdges; each
  /// relation scans the whole list.
  /// </summary>
  public List<int> GetInvalidVertexEdgeRelations(List<int[]> allEdges)
  {
    var indices = new List<int>();
    var index = 0;

    foreach (var veRel in Data)
    {
      if (!allEdges.Any(e => { return veRel.IsEdge(e); })) indices.Add(index);
      index++;
    }

    return indices;
  }

  /// <summary>
  /// Compares the edge in stored order, unlike IsEdge, so {3, 7} and {7, 3} on the same vertex are
  /// distinct here; the XOR hash gives equal values for equal relations.
  /// </summary>
  private class VertexEdgeRelationComparer : IEqualityComparer<VertexEdgeRelation>
  {
    public bool Equals( VertexEdgeRelation lhs, VertexEdgeRelation rhs ) =>
      lhs.Edge[0] == rhs.Edge[0] && lhs.Edge[1] == rhs.Edge[1] && lhs.VertexID == rhs.VertexID;

    public int GetHashCode( VertexEdgeRelation ver ) {
      return ver == null ? 0 : ver.VertexID ^ ver.Edge[0] ^ ver.Edge[1];
    }
  }

  /// <summary>
  /// HashSet.Add returns false for an already-seen relation, so the first occurrence is kept and
  /// only later copies are reported: for [A, B, A'] with A' equal to A the result is [2].
  /// </summary>
  public List<int> GetDuplicates()
  {
    var unique = new HashSet<VertexEdgeRelation>(Data.Count, new VertexEdgeRelationComparer());

    return (from data in Data.Select((ver, index) => (ver, index)) 
            where !unique.Add(data.ver) 
            select data.index).ToList();
  }

  /// <summary>
  /// Builds a new list that keeps every item whose position is not listed; indices out of range or
  /// repeated have no effect.
  /// </summary>
  public void RemoveAtIndices(List<int> indices)
  {
    Data = Data.Where((item, index) => !indices.Contains(index)).ToList();
  }

  /// <summary>
  /// Expects a header line "from to count", for example "2 5 3", followed by exactly count relation
  /// lines, and leaves the reader just after them so the next glue line can continue from there.
  /// </summary>
  public bool FromStringReader(StringReader reader)
  {
    var result = true;

    var token = reader.ReadNonEmptyLine('#');

    if (token == null)
    {
      Log.Exception("Empty glue line");
      return false;
    }

    Log.Trace("GlueLine info: " + token, 0);

    var tokens = Regex.Split(token.Trim(), @"\s+");

    if (tokens.Length < 3)
    {
      Log.Exception("Wrong glue line header: " + token);
      return false;
    }

    PatchFrom = int.Parse(tokens[0]);
    PatchTo = int.Parse(tokens[1]);
    var nrDataPoints = int.Parse(tokens[2]);

    // Earlier contents are dropped before reading; a negative count makes setting Capacity throw.
    Data.Clear();
    Data.Capacity = nrDataPoints;

    for (var i = 0; i < nrDataPoints; i++)
    {
      token = reader.ReadNonEmptyLine('#');

      if (token == null)
      {
        Log.Exception("Missing vertex-edge relation");
        return false;
      }

      Log.Trace("   data: " + token, 0);

      // A short relation line returns false; a malformed number still makes the parse throw.
      var ve = new VertexEdgeRelation();

      if (!ve.FromString(token)) return false;

      Data.Add(ve);
    }

    return result;
  }

  /// <summary>
  /// Emits the header and relation lines in the layout FromStringReader expects, one line each.
  /// </summary>
  public override string ToString()
  {
    var str = new StringBuilder();
    str.AppendLine($"{PatchFrom.ToString().PadRight(10)} {PatchTo.ToString().PadRight(10)} {Data.Count.ToString().PadRight(10)}");
    foreach (var data in Data)
    {
      str.AppendLine(data.ToString());
    }

    return str.ToString();
  }

  /// <summary>
  /// The nested writes' return values are not checked; failure is taken only from the archive's
  /// error flag at the end.
  /// </summary>
  public bool Write(BinaryArchiveWriter archive)
  {
    archive.WriteVersion(ClassVersion);
    archive.WriteInt(PatchFrom);
    archive.WriteInt(PatchTo);
    archive.WriteInt(Data.Count);

    foreach (var relation in Data)
    {
      relation.Write(archive);
    }

    return !archive.WriteErrorOccured;
  }

  public bool Read(BinaryArchiveReader archive)
  {
    var version = archive.ReadVersion();
    
    if (version != ClassVersion) throw new Rhino.FileIO.BinaryArchiveException(
      $"ZALVAREN {this.GetType().Name} archive format v{version} not compatible with v{ClassVersion}");

    PatchFrom = archive.ReadInt();
    PatchTo = archive.ReadInt();

    var count = archive.ReadInt();

    // Data is replaced by a fresh list sized from the stored count.
    Data = new List<VertexEdgeRelation>(count);

    for (var i = 0; i < count; i++)
    {
      var element = new VertexEdgeRelation();
      element.Read(archive);
      Data.Add(element);
    }

    return !archive.ReadErrorOccured;
  }
}
