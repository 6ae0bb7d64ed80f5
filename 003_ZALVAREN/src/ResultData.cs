using System.Text;
using Rhino.FileIO;
using VYaml.Serialization;
using ZALVAREN.Post;
using ZALVAREN.ResultDataYaml;

using static ZALVAREN.Extensions.Archive;

namespace ZALVAREN;

/// <summary>
/// The solver's results, read from and written as the YAML whose root mapping is
/// <see cref="ResultDataYaml.Results"/> (info, surface, volume, field, debug).
/// </summary>
public class ResultData
{
  private static Version ClassVersion => new Version(1, 0);

  public Results results { get; set; } = new();

  public ResultData()
  {
  }

  public ResultData(string yaml)
  {
    results = YamlSerializer.Deserialize<Results>(Encoding.UTF8.GetBytes(yaml));
  }

  public string ToYAML()
  {
    return YamlSerializer.SerializeToString(results, YamlSerializerOptions.Standard);
  }

  /// <summary>
  /// Result names, in the order of DataTypes and Data.
  /// </summary>
  public static List<string> DataNames()
  {
    return ResultTypeTraits.Names;
  }

  public static List<ResultType> DataTypes()
  {
    return Enumerable.Range(1, ResultTypeTraits.Names.Count).Select(ResultTypeTraits.Type).ToList();
  }

  /// <summary>
  /// Surface values per grid element, then volume values per evaluation node (the field with x,
  /// y and z per node).
  /// </summary>
  public List<List<double>> Data()
  {
    return new List<List<double>>
    {
      results.surface.voltage,
      results.surface.chargeIn,
      results.surface.chargeOut,
      results.volume.voltage,
      results.volume.electricField,
    };
  }

  public bool Write(BinaryArchiveWriter archive)
  {
    archive.WriteVersion(ClassVersion);
    archive.WriteString(ToYAML());
    return !archive.WriteErrorOccured;
  }

  public bool Read(BinaryArchiveReader archive)
  {
    var version = archive.ReadVersion();
    if (version != ClassVersion) throw new BinaryArchiveException(
      $"ZALVAREN {GetType().Name} archive format v{version} not compatible with v{ClassVersion}");
    results = new ResultData(archive.ReadString()).results;
    return !archive.ReadErrorOccured;
  }
}
