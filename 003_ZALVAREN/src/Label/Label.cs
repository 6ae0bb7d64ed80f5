/*
 * Builds on-screen labels out of document objects, such as text dots and leader lines, and tags
 * each one with ZALVARENObject user data of type LABEL so Tools.GetAllLabels can find them later
 * and delete them. Each subclass adds its objects to Objects inside Create and then calls the base
 * Create, which drops ids that are empty or not found and tags the rest. LabelBase also shows,
 * hides, locks, groups, erases and archives the objects it holds. A Marker is a text dot joined to
 * its point by a line, and the MarkerUserData on the dot keeps the line's end on the dot when the
 * dot is transformed.
 */
namespace ZALVAREN.Label;

using Rhino.DocObjects;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;

using UI;

using global::ZALVAREN.UserData;

using Guid = System.Guid;

/// <summary>
/// Finds document objects carrying ZALVARENObject user data of type LABEL; every Decision prompt uses
/// this to clear its markers.
/// </summary>
public static class Tools
{
  /// <summary>
  /// Goes through every object in the document table and keeps those whose ZALVARENObject data has
  /// Type LABEL. Objects with no such data are skipped, so an empty list means nothing is tagged.
  /// The Decision prompts pass this list straight to a delete.
  /// </summary>
  public static List<Guid> GetAllLabels(Rhino.RhinoDoc doc)
  {
    List<Guid> allLabels = new List<Guid>();
    foreach (RhinoObject obj in doc.Objects)
    {
      ZALVARENObject zalvarenObject = ZALVAREN.UserData<ZALVARENObject>.Get(obj);
      if (zalvarenObject is not null && zalvarenObject.Type == global::ZALVAREN.UserData.ZALVARENObject.ObjectType.LABEL)
      {
        allLabels.Add(obj.Id);
      }

    }

    return allLabels;
  }

}

public class LabelBase : ILabel
{
  /// <summary>
  /// The culture and the formats below are exposed for formatting numbers. For example, 12345 with
  /// FormatShort gives "1.23E+04", and with FormatLong it gives "1.2345E+04".
  /// </summary>
  private static readonly System.Globalization.CultureInfo culture_ = CultureInfo.InvariantCulture;

  private List<Guid> objects_;
  private string name_;
  /// <summary>
  /// Holds the result of the last Show or Hide call, and Write and Read store it.
  /// </summary>
  protected bool visibility_;
  /// <summary>
  /// Stays -1 until Group stores the index the group table returns, and UnGroup deletes whatever
  /// index is held here.
  /// </summary>
  protected int groupIndex_;
  protected const Boolean ignoreLayerMode_ = true;
  protected const Boolean ignoreDeletedGroups_ = false;
  private const string formatShort_ = "{0:0.##E+00}";
  private const string formatLong_ = "{0:0.######E+00}";
  /// <summary>
  /// Attributes used when the label's objects are added. The Name setter copies its value into
  /// Attributes.Name as well.
  /// </summary>
  public ObjectAttributes Attributes { get; set; } = new()
  {
    ColorSource = ObjectColorSource.ColorFromObject
  };

  public List<Guid> Objects => objects_;

  public Boolean Empty => objects_.Count == 0;

  public string Name
  {
    get { return name_; }
    set
    {
      name_ = value;
      Attributes.Name = value;
    }
  }

  public static string FormatShort => formatShort_;

  public static string FormatLong => formatLong_;

  public static System.Globalization.CultureInfo Culture => culture_;

  /// <summary>
  /// Written first by Write and read back first by Read, before the label's fields.
  /// </summary>
  private static Version ClassVersion
  {
    get { return new System.Version(0, 1); }
  }

  public LabelBase()
  {
    objects_ = new List<Guid>();
    visibility_ = true;
    groupIndex_ = -1;
    name_ = "";
  }

  public override string ToString()
  {
    return "Label: " + Name + " ";
  }

  /// <summary>
  /// Drops ids that are empty or not found, then tags every remaining object as a LABEL so
  /// GetAllLabels can find it. Existing ZALVARENObject data is reused, and only its Name is updated.
  /// </summary>
  public virtual void Create(Rhino.RhinoDoc doc)
  {
    // Validation has to run before the loop so that only ids that resolve in the document are
    // tagged.
    ValidateObjects(doc);

    foreach (var objectId in Objects)
    {
      var obj = UI.Tools.GetObject(doc, objectId);
      if (obj is null)
      {
        throw new NullReferenceException($"Object {objectId} not found while creating labels");
      }

      // A new LABEL record is used only when the object has no ZALVARENObject data. Data that
      // already exists is reused with its Type left unchanged.
      var zalvarenObject = new ZALVARENObject { Type = ZALVARENObject.ObjectType.LABEL };
      if (ZALVAREN.UserData<ZALVARENObject>.Has(obj))
      {
        zalvarenObject = ZALVAREN.UserData<ZALVARENObject>.Get(obj);
      }
      else
      {
        ZALVAREN.UserData<ZALVARENObject>.Set(obj, zalvarenObject);
      }

      zalvarenObject.Name = Name;
      // Also, add/update user data (if not Untransformable)
      if (!ZALVAREN.UserData<Untransformable>.Has(obj))
      {
        ZALVAREN.UserData<ZALVARENObject>.Set(obj, zalvarenObject);
      }
    }
  }
  // remove invalid objects from the list
  private void ValidateObjects(Rhino.RhinoDoc doc)
  {
    // Keeps the valid ids in their original order, so [a, empty, not found, b] becomes [a, b].
    // objects_ is replaced by a new list, so a list taken from Objects before this call no longer
    // follows the label.
    List<Guid> valid = new(Objects.Count);
    List<int> invalid = new(Objects.Count);
    for (int i = 0; i < Objects.Count; ++i)
    {
      var obj = UI.Tools.GetObject(doc, Objects[i]);
      if (Objects[i] == default)
      {
        invalid.Add(i);
      }
      else if (obj is null)
      {
        invalid.Add(i);
      }
      else
      {
        valid.Add(Objects[i]);
      }
    }

    objects_ = valid;
  }

  public void Erase(Rhino.RhinoDoc doc)
  {
    // Each object is shown, unlocked and taken out of its group before the delete loop runs, so
    // the deletes act on objects in their normal state.
    Show(doc);
    UnLock(doc);
    UnGroup(doc);
    var objectTable = doc.Objects;
    bool quiet = false;
    foreach (var obj in objects_)
    {
      objectTable.Delete(obj, quiet);
    }
  }

  public void Show(Rhino.RhinoDoc doc)
  {
    var objectTable = doc.Objects;
    foreach (var obj in objects_)
    {
      // The second argument is true, so layer settings are ignored and each object is shown by id.
      objectTable.Show(obj, true);
    }

    visibility_ = true;
  }

  public void Hide(Rhino.RhinoDoc doc)
  {
    var objectTable = doc.Objects;
    foreach (var obj in objects_)
    {
      objectTable.Hide(obj, true);
    }

    visibility_ = false;
  }


  public void Lock(Rhino.RhinoDoc doc)
  {
    var objectTable = doc.Objects;
    foreach (var obj in objects_)
    {
      objectTable.Lock(obj, true);
    }
  }

  public void Visible(Rhino.RhinoDoc doc, Boolean visible)
  {
    if (visible)
    {
      Show(doc);
    }
    else
    {
      Hide(doc);
    }
  }

  public void UnLock(Rhino.RhinoDoc doc)
  {
    var objectTable = doc.Objects;
    foreach (var obj in objects_)
    {
      objectTable.Unlock(obj, true);
    }
  }

  public int Group(Rhino.RhinoDoc doc, String name)
  {
    // Stores the index the group table returns so that UnGroup can delete that group later.
    groupIndex_ = doc.Groups.Add(name, objects_);
    return groupIndex_;
  }

  public bool UnGroup(Rhino.RhinoDoc doc)
  {
    return doc.Groups.Delete(groupIndex_);
  }

  /// <summary>
  /// Writes the version, name, ids and visibility in that order, and Read must read them in the
  /// same order. Attributes and the group index are not stored.
  /// </summary>
  public bool Write(Rhino.FileIO.BinaryArchiveWriter archive)
  {
    Extensions.Archive.WriteVersion(archive, ClassVersion);
    archive.WriteString(name_);
    archive.WriteGuidArray(objects_);
    archive.WriteBool(visibility_);
    return !archive.WriteErrorOccured;
  }

  public bool Read(Rhino.FileIO.BinaryArchiveReader archive)
  {
    var version = Extensions.Archive.ReadVersion(archive);
    name_ = archive.ReadString();
    objects_ = new List<Guid>(archive.ReadGuidArray());
    visibility_ = archive.ReadBool();
    return !archive.ReadErrorOccured;
  }
}


public class MovableLabelBase : LabelBase
{
  public MovableLabelBase()
    : base()
  {
  }

  public override String ToString()
  {
    return "RITS removable label: ";
  }

  /// <summary>
  /// The base Create tags the objects first. Then any Untransformable data is removed from each
  /// object, so the tagged dot and line can be moved with their user data following.
  /// </summary>
  public override void Create(Rhino.RhinoDoc doc)
  {
    base.Create(doc);
    // Remove "untransformable" user stuff
    foreach (Guid objectId in Objects)
    {
      var obj = UI.Tools.GetObject(doc, objectId);
      ZALVAREN.UserData<Untransformable>.Remove(obj);
    }
  }
}

public class LabelOfLabelsBase : LabelBase
{
  private List<LabelBase> labels_;

  protected List<LabelBase> Labels => labels_;

  public LabelOfLabelsBase()
    : base()
  {
    labels_ = new List<LabelBase>();
  }

  public override String ToString()
  {
    return base.ToString();
  }

  /// <summary>
  /// Creates each child label, which tags the child's objects, and then appends the child's ids.
  /// This override runs no validation or tagging pass of its own, and each call appends the ids
  /// again.
  /// </summary>
  public override void Create(Rhino.RhinoDoc doc)
  {
    foreach (LabelBase obj in labels_)
    {
      obj.Create(doc);
      Objects.AddRange(obj.Objects);
    }
  }
}

public class Marker : MovableLabelBase
{
  private Rhino.Geometry.Point3d location_;
  private string? description_;
  private string? remark_;
  public ObjectAttributes AttributesLine { get; set; } = new()
  {
    ColorSource = ObjectColorSource.ColorFromObject
  };

  public Marker(Rhino.Geometry.Point3d location,
    string? description,
    string? remark = "") : base()
  {
    location_ = location;
    description_ = description;
    remark_ = remark;
    Attributes.Name = description;
  }

  public override String ToString()
  {
    return base.ToString() + "Marker " + description_;
  }

  public override void Create(Rhino.RhinoDoc doc)
  {
    // A null description becomes an empty dot text. The same rule gives the name of the line.
    Rhino.Geometry.TextDot dot = new(description_ ?? "", location_);
    dot.SecondaryText = remark_;
    dot.FontHeight = 10;

    // Moves the dot away from the point by the model tolerance on each axis so that the leader
    // line has length. With a tolerance of 0.01, a point (1,2,3) puts the dot at (1.01,2.01,3.01).
    dot.Translate(doc.ModelAbsoluteTolerance, doc.ModelAbsoluteTolerance, doc.ModelAbsoluteTolerance);
    var name = description_ ?? "";
    var attributes = new ObjectAttributes
    {
      ColorSource = ObjectColorSource.ColorFromObject,
      ObjectColor = Attributes.ObjectColor,
      LayerIndex = Attributes.LayerIndex,
      Name = name
    };
    // The line uses its own attributes with the marker's color and layer, so it matches the dot.
    Guid lineId = doc.Objects.AddLine(location_, dot.Point, attributes);

    // Setting LineId reads the new line's end points. The data then goes on Attributes before
    // AddTextDot, so the dot carries the line's id.
    var userData = new MarkerUserData();
    userData.LineId = lineId;
    try
    {
      // workaround for a user-dictionary bug when adding user data
      Attributes.UserData.Add(userData);
    }
    catch (IndexOutOfRangeException)
    {
      Log.Error("Running into user-dictionary bug 'http://mcneel.myjetbrains.com/youtrack/issue/RH-31343' " +
        "when adding userdata. Fixed in SR13");
    }

    Guid textDotId = doc.Objects.AddTextDot(dot, Attributes);

    // The dot and the line are both added so that base.Create tags both as LABEL, and both are
    // removed when the labels are cleared.
    Objects.Add(textDotId);
    Objects.Add(lineId);

    base.Create(doc);
  }

  /// <summary>
  /// Makes one marker and returns the ids of its dot and line so the caller can delete them. A
  /// negative layer leaves the layer index in Attributes unchanged.
  /// </summary>
  public static List<Guid> Add(Rhino.RhinoDoc doc,
      Rhino.Geometry.Point3d location,
      System.Drawing.Color color,
      string description,
      string remark = "",
      int layer = -1)
  {
    Marker marker = new Marker(location, description, remark);
    marker.Attributes.ObjectColor = color;
    if (layer >= 0)
    {
      marker.Attributes.LayerIndex = layer;
    }

    marker.Create(doc);
    return marker.Objects;
  }
}

/// <summary>
/// User data carried by a marker's text dot. When the dot is transformed, only the stored end point
/// is moved and the line is rewritten, so the line's start stays on the marked point while its end
/// follows the dot. For example, moving the dot by (5,0,0) stretches the line by that amount at its
/// end only.
/// </summary>
[System.Runtime.InteropServices.Guid("9559ECC1-8B71-4CF2-9E9A-86D7CBE43AD5")]
public class MarkerUserData : Rhino.DocObjects.Custom.UserData
{
  // storing the start and end point of the line that is associated to the text dot
  // (for transformation purposes)
  private Rhino.Geometry.Point3d start_;
  private Rhino.Geometry.Point3d end_;
  private Guid lineId_;

  public override Boolean ShouldWrite => true;

  public Guid LineId
  {
    get
    {
      return lineId_;
    }
    set
    {
      // The end points are looked up in the active document, not in a document passed in by the
      // caller. The lookup runs in Read as well, so loading the data caches them again.
      lineId_ = value;

      // get curve and store start and end point
      var lineObject = (Rhino.DocObjects.CurveObject)UI.Tools.GetObject(Rhino.RhinoDoc.ActiveDoc, value);
      if (lineObject is not null)
      {
        var curve = lineObject.CurveGeometry;
        end_ = new Rhino.Geometry.Point3d(curve.PointAtEnd);
        start_ = new Rhino.Geometry.Point3d(curve.PointAtStart);
      }
    }
  }

  public MarkerUserData()
  {
    // The line id starts as Guid.Empty, and both points start at the origin.
    lineId_ = new System.Guid();
    start_ = new Rhino.Geometry.Point3d();
    end_ = new Rhino.Geometry.Point3d();
  }

  /// <summary>
  /// Copies the line id and both points, so a copy of the dot refers to the same line.
  /// </summary>
  protected override void OnDuplicate(Rhino.DocObjects.Custom.UserData source)
  {
    var markerUserData = source as MarkerUserData;
    if (markerUserData is not null)
    {
      lineId_ = markerUserData.lineId_;
      start_ = markerUserData.start_;
      end_ = markerUserData.end_;
    }
  }


  protected override void OnTransform(Rhino.Geometry.Transform transform)
  {
    // set new start and end point
    var lineObject = (Rhino.DocObjects.CurveObject)UI.Tools.GetObject(Rhino.RhinoDoc.ActiveDoc, LineId);
    if (lineObject is not null)
    {
      var curve = lineObject.CurveGeometry;

      // start_ is not transformed, so the line keeps its start point.
      end_.Transform(transform);
      curve.SetStartPoint(start_);
      curve.SetEndPoint(end_);
      lineObject.CommitChanges();
    }

    base.OnTransform(transform);
  }

  /// <summary>
  /// Only the line id is stored. The points are recovered by setting LineId, which reads the line
  /// from the active document.
  /// </summary>
  protected override Boolean Read(Rhino.FileIO.BinaryArchiveReader archive)
  {
    LineId = archive.ReadGuid();
    return !archive.ReadErrorOccured;
  }

  protected override Boolean Write(Rhino.FileIO.BinaryArchiveWriter archive)
  {
    archive.WriteGuid(lineId_);
    return !archive.WriteErrorOccured;
  }
}

public class MeshFaceId : LabelBase
{
  /// <summary>
  /// Face centers are taken once, in the constructor, so later changes to the mesh are not shown.
  /// </summary>
  private List<Rhino.Geometry.Point3d> faceCenters_;
  private List<string> remarks_;

  public List<String> Remarks
  {
    get { return remarks_; }
    set { remarks_ = value; }
  }

  public string Prefix { get; set; } = string.Empty;

  public MeshFaceId(Rhino.Geometry.Mesh mesh)
  {
    faceCenters_ = new List<Rhino.Geometry.Point3d>();
    var faces = mesh.Faces;
    for (int i = 0; i < faces.Count; ++i)
    {
      Rhino.Geometry.Point3d pt = faces.GetFaceCenter(i);
      faceCenters_.Add(pt);
    }
  }

  public override String ToString()
  {
    return base.ToString() + "Mesh face ids";
  }

  /// <summary>
  /// Places one dot per face, numbered from 0. When Remarks is set, it needs at least one entry per
  /// face: face 3 with remark "x" gives the text "3 (x)", and its name is Prefix followed by "3".
  /// </summary>
  public override void Create(Rhino.RhinoDoc doc)
  {
    int id = 0;
    foreach (Rhino.Geometry.Point3d pt in faceCenters_)
    {
      var text = $"{id}";
      if (remarks_ is not null)
      {
        text += " (" + remarks_[id] + ")";
      }

      // Duplicates the attributes for each face so that naming one dot does not rename the shared
      // Attributes.
      var faceAttributes = Attributes.Duplicate();
      faceAttributes.Name = $"{Prefix}{id}";
      var textDotId = doc.Objects.AddTextDot(text, pt, faceAttributes);
      Objects.Add(textDotId);
      id++;
    }

    base.Create(doc);
  }
}

public class MeshNodeId : LabelBase
{
  private List<Rhino.Geometry.Point3f> vertexCoordinates_;

  /// <summary>
  /// Copies each vertex's coordinates in index order, and that order is the id shown on the dot.
  /// </summary>
  public MeshNodeId(Rhino.Geometry.Mesh mesh)
  {
    vertexCoordinates_ = new List<Rhino.Geometry.Point3f>();

    var vertices = mesh.Vertices;
    for (int i = 0; i < vertices.Count; ++i)
    {
      vertexCoordinates_.Add(vertices[i]);
    }
  }

  public override String ToString()
  {
    return base.ToString() + "Mesh node id";
  }

  public override void Create(Rhino.RhinoDoc doc)
  {
    int id = 0;
    foreach (Rhino.Geometry.Point3f pt in vertexCoordinates_)
    {
      // Every dot uses the same Attributes, so all of them get the label's Name.
      var textDotId = doc.Objects.AddTextDot($"{id}", pt, Attributes);
      Objects.Add(textDotId);
      id++;
    }

    base.Create(doc);
  }
}
