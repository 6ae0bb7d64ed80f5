/*
 * Stores display and result-plot preferences and converts them to and from YAML through VYaml,
 * whose YamlObject attribute works on partial classes. In a Rhino archive the settings are written
 * as a version tag followed by one YAML string, so adding or removing fields does not change the
 * binary layout. Colors are not serialized directly but through string properties that hold their
 * HTML form.
 */
using System.Text;
using Rhino.Commands;
using ZALVAREN.Post;
using VYaml.Serialization;
using VYaml.Annotations;

using static ZALVAREN.Extensions.Archive;

namespace ZALVAREN;

[YamlObject]
public partial class Settings
{
  [YamlObject]
  public  partial class Display
  {
    public bool showMesh { get; set; }
    public bool showMeshVertices { get; set; }
    public int meshLineThickness { get; set; } = 1;
  }

  [YamlObject]
  public partial class Results
  {
    public bool showResults { get; set; }
    public bool showColorBar { get; set; }
    public bool showResultValues { get; set; }
    public bool showExtrema { get; set; }

    [YamlIgnore]
    public System.Drawing.Color colorMin { get; set; } = System.Drawing.Color.Blue;

    /// <summary>
    /// ToHtml writes a known color by name, such as "Blue", and others as "#RRGGBB", dropping
    /// alpha; the setter parses either form back.
    /// </summary>
    [YamlMember("colorMin")]
    public string colorMinHtml
    {
      get => System.Drawing.ColorTranslator.ToHtml(colorMin);
      set => colorMin = System.Drawing.ColorTranslator.FromHtml(value);
    }

    [YamlIgnore]
    public System.Drawing.Color colorMax { get; set; } = System.Drawing.Color.Red;

    [YamlMember("colorMax")]
    public string colorMaxHtml
    {
      get => System.Drawing.ColorTranslator.ToHtml(colorMax);
      set => colorMax = System.Drawing.ColorTranslator.FromHtml(value);
    }

    public Conduits.ColorBarSize colorBarSize { get; set; } = Conduits.ColorBarSize.MEDIUM;
    public Conduits.ColorBarPosition colorBarPosition { get; set; } = Conduits.ColorBarPosition.BOTTOM_LEFT;
    public ResultType resultType { get; set; } = ResultType.VOLTAGE;
    public int colorSteps { get; set; } = 4;
    /// <summary>
    /// Holds three values, 0.0, 0.5 and 1.0, unless changed.
    /// </summary>
    public List<double> marker { get; set; } = new List<double> { 0.0, 0.5, 1.0 };
    public Post.Range range { get; set; } = new Post.Range();
  }

  public Display display { get; set; } = new();
  public Results results { get; set; } = new ();

  private static Version ClassVersion
  {
    get { return new Version(1, 0); }
  }


  /// <summary>
  /// Parameterless constructor marked for the YAML deserializer, which then sets the properties.
  /// </summary>
  [YamlConstructor]
  public Settings() { }
  public Settings(string yaml)
  {
    FromYAML(yaml);
  }

  public override string ToString()
  {
    return ToYAML();
  }

  public string ToYAML()
  {
    var option = YamlSerializerOptions.Standard;
    return YamlSerializer.SerializeToString(this, option);
  }

  /// <summary>
  /// Deserializes into a temporary Settings and copies its two groups across, so this instance
  /// keeps its identity while both groups are replaced.
  /// </summary>
  public void FromYAML(string yaml)
  {
    var settings = YamlSerializer.Deserialize<Settings>
      (Encoding.UTF8.GetBytes(yaml));
    display = settings.display;
    results = settings.results;
  }

  public bool Write(Rhino.FileIO.BinaryArchiveWriter archive)
  {
    archive.WriteVersion(ClassVersion);
    archive.WriteString(ToYAML());
    return !archive.WriteErrorOccured;
  }

  /// <summary>
  /// A version other than 1.0 throws; otherwise the stored YAML replaces the current display and
  /// results groups.
  /// </summary>
  public bool Read(Rhino.FileIO.BinaryArchiveReader archive)
  {
    var version = archive.ReadVersion();
    
    if (version != ClassVersion) throw new Rhino.FileIO.BinaryArchiveException(
      $"ZALVAREN {this.GetType().Name} archive format v{version} not compatible with v{ClassVersion}");
    
    var yaml = archive.ReadString();
    FromYAML(yaml);
    
    return !archive.ReadErrorOccured;
  }
}
