/*
 * Holds every glue line of a model and converts the whole set to and from text and a Rhino binary
 * archive. Text begins with optional '#' lines and a count line, after which each GlueLine reads
 * its own header and relations from the same reader in sequence. ToString writes the same layout
 * with '#' remark lines, and the binary form is a version tag, a count and each glue line in
 * order.
 */
using System.Text;
using System.Text.RegularExpressions;
using Rhino.Commands;
using Rhino.FileIO;

using static ZALVAREN.Extensions.Archive;

namespace ZALVAREN;

public class GlueLineData
{
  private static Version ClassVersion { get => new Version(1, 0); }

  public List<GlueLine> Data { get; set; } = new();

  public GlueLineData()
  {
  }

  public GlueLineData(string str)
  {
    FromString(str);
  }

  public bool FromString(string str)
  {
    var result = true;

    using var reader = new StringReader(str);

    // Only '#' lines at the very start are skipped here; a leading blank line stops the loop and
    // is then taken as the count line.
    while (reader.Peek() == '#')
    {
      var line = reader.ReadLine();
      Log.Trace("GlueLineData omitting comment: '" + line + "' ");
    }

    var token = reader.ReadLine();

    if (token == null)
    {
      Log.Exception("Empty glue line data");
      return false;
    }

    var tokens = Regex.Split(token.Trim(), @"\s+");

    // Only the first token is read as the count; any others on the line are ignored.
    if (tokens.Length < 1 || !int.TryParse(tokens[0], out var nrGlueLines))
    {
      Log.Exception("Unknown size of glue line data: " + token);
      return false;
    }

    Data.Clear();
    
    Data.Capacity = nrGlueLines;

    // Each GlueLine constructor consumes its own lines from the shared reader, so glue lines must
    // appear in the text in order.
    for (var i = 0; i < nrGlueLines; i++)
    {
      Log.Trace($"Parsing glueline {i}");
      var glueLine = new GlueLine(reader);
      Data.Add(glueLine);
    }

    return result;
  }

  public override string ToString()
  {
    var str = new StringBuilder();

    var now = DateTime.Now;
    // Uses the local clock, so two calls on the same data give different text.
    var nowStr = now.ToString("yyyy-MM-dd HH:mm:ss");

    str.AppendLine($"# ZALVAREN glue-lines");
    str.AppendLine($"# {nowStr}");
    str.AppendLine($"# Number of glue-lines");
    str.AppendLine($"{Data.Count.ToString().PadRight(10)}");
    var glCounter = 0;
    foreach (var data in Data)
    {
      // Each glue line is preceded by a '#' remark, which its parser is asked to skip as a
      // comment.
      str.AppendLine($"# Glue line {glCounter}");
      str.AppendLine(data.ToString());
      glCounter++;
    }

    return str.ToString();
  }

  /// <summary>
  /// Layout is version, count, then each glue line's own versioned block; Read expects the same
  /// order.
  /// </summary>
  public bool Write(BinaryArchiveWriter archive)
  {
    archive.WriteVersion(ClassVersion);
    archive.WriteInt(Data.Count);

    foreach (var gl in Data)
    {
      gl.Write(archive);
    }

    return !archive.WriteErrorOccured;
  }

  public bool Read(BinaryArchiveReader archive)
  {
    var version = archive.ReadVersion();
    
    // Unlike the other classes, a version mismatch is logged and not thrown; the return is false
    // and Data keeps its old contents.
    if (version != ClassVersion) {
      Log.Error($"{this.GetType().Name} archive format v{version} not compatible v{ClassVersion}"); 
      return false;
    }

    var count = archive.ReadInt();

    Data = new List<GlueLine>(count);

    for (var i = 0; i < count; i++)
    {
      var element = new GlueLine();
      element.Read(archive);
      Data.Add(element);
    }

    return !archive.ReadErrorOccured;
  }
}
