using Rhino.FileIO;
using Rhino.Geometry;

using static ZALVAREN.Extensions.Archive;

namespace ZALVAREN;

/// <summary>
/// Tolerances of one EBrep, kept in its archive entry.
/// </summary>
public class Tolerance
{
  private static Version ClassVersion => new Version(1, 0);

  /// <summary>
  /// Distance within which a vertex counts as lying on an edge interval.
  /// </summary>
  public double VertexInterval { get; set; } = 1E-8;

  public Tolerance()
  {
  }

  /// <summary>
  /// The given fraction of the interval's span, e.g. 0.01 of [2, 4] is 0.02.
  /// </summary>
  public static double IntervalParameter(Interval interval, double fraction)
  {
    return Math.Abs(interval.Length) * fraction;
  }

  public override string ToString()
  {
    return $"vertex interval tolerance: {VertexInterval}";
  }

  public bool Write(BinaryArchiveWriter archive)
  {
    archive.WriteVersion(ClassVersion);
    archive.WriteDouble(VertexInterval);
    return !archive.WriteErrorOccured;
  }

  public bool Read(BinaryArchiveReader archive)
  {
    var version = archive.ReadVersion();
    if (version != ClassVersion) throw new BinaryArchiveException(
      $"ZALVAREN {GetType().Name} archive format v{version} not compatible with v{ClassVersion}");
    VertexInterval = archive.ReadDouble();
    return !archive.ReadErrorOccured;
  }
}
