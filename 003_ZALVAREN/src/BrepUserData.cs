/*
 * Rhino user data that keeps an EBrep on a Brep and saves it with the document. Write and Read
 * pass the archive straight to the EBrep, and the parameterless constructor gives Rhino an empty
 * EBrep before it reads.
 */
using System.Runtime.InteropServices;
using Rhino.DocObjects.Custom;
using Rhino.FileIO;

namespace ZALVAREN;

/// <summary>
/// Rhino user data that attaches an EBrep to a Brep; a duplicated Brep shares the same EBrep.
/// </summary>
[Guid("6A1E2F0B-58C4-4E0D-9B57-2D6C3E8A41F7")]
public class BrepUserData : Rhino.DocObjects.Custom.UserData
{
  public EBrep EBrep { get; private set; }

  public override bool ShouldWrite => true;
  public override string Description => "ZALVAREN Brep";

  public BrepUserData()
  {
    EBrep = new EBrep();
  }

  public BrepUserData(EBrep eBrep)
  {
    EBrep = eBrep;
  }

  public string Info(string sep = "\n", string pre = "", PluginData pd = null)
  {
    return EBrep.Info(sep, pre, pd);
  }

  public override string ToString()
  {
    return EBrep.ToString();
  }

  /// <summary>
  /// Only the reference is copied, so changes through either Brep's data show in both; a source of
  /// another type keeps this one's EBrep.
  /// </summary>
  protected override void OnDuplicate(Rhino.DocObjects.Custom.UserData source)
  {
    if (source is BrepUserData src)
    {
      EBrep = src.EBrep;
    }
  }

  protected override bool Read(BinaryArchiveReader archive)
  {
    // A new EBrep replaces the current one, so reading never changes an instance that another copy
    // shares.
    EBrep = new EBrep();
    return EBrep.Read(archive);
  }

  protected override bool Write(BinaryArchiveWriter archive)
  {
    return EBrep.Write(archive);
  }
}
