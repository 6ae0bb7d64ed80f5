/*
 * Two kinds of Rhino user data attached to document objects and saved with them. Untransformable
 * refers to a target object by id, and whenever its host is transformed it moves that target back,
 * by the inverse transform or by returning the target's bounding-box centre to a stored origin.
 * ZALVARENObject tags its host with a name and an ObjectType. Both classes write a version header
 * before their fields, and on reading they log a mismatched version and go on reading.
 */
namespace ZALVAREN.UserData;

using Extensions;
using System;
using System.Runtime.InteropServices;
using Rhino.Display;
using Rhino.DocObjects.Custom;
using Rhino.FileIO;
using Rhino.Geometry;

/// <summary>
/// Rhino uses this Guid to match saved user data to the class, so changing it leaves data already
/// written unmatched.
/// </summary>
[Guid("D276DC40-3266-4133-9DA6-495EA5245C63")]
public class Untransformable : UserData
{
    private static Version ClassVersion => new Version(0, 1);
    public override bool ShouldWrite => true;
    public override string Description => "Untransformable object";
    /// <summary>
    /// Bounding-box centre of the target; the ObjId setter refreshes it when the target is found,
    /// and OnTransform falls back on it.
    /// </summary>
    private Point3d origin_;
    private Guid objId;
    const bool accurate_ = true;

    public Guid ObjId
    {
        get => objId;
        set
        {
            objId = value;
            var obj = UI.Tools.GetObject(global::Rhino.RhinoDoc.ActiveDoc, value);
            if (obj is not null && obj.Geometry is not null)
            {
                var bb = obj.Geometry.GetBoundingBox(true);
                origin_ = new Point3d(bb.Center);
            }
        }
    }

    public Untransformable()
    {
        origin_ = new Point3d();
        objId = new Guid();
    }

    /// <summary>
    /// Copies the fields directly, bypassing the ObjId setter, so the duplicate keeps the source's
    /// origin without measuring again.
    /// </summary>
    protected override void OnDuplicate(UserData source)
    {
        Untransformable src = source as Untransformable;
        if (src is not null)
        {
            objId = src.objId;
            origin_ = src.origin_;
        }
    }

    /// <summary>
    /// If the inverse is not equal to a default-constructed Transform, it is applied to the target;
    /// otherwise the target is translated so its bounding-box centre lands on origin_. The change
    /// is committed before the base handler runs.
    /// </summary>
    protected override void OnTransform(Transform transform)
    {
        var obj = UI.Tools.GetObject(global::Rhino.RhinoDoc.ActiveDoc, ObjId);
        if (obj is not null)
        {
            transform.TryGetInverse(out Transform tr);
            var geom = obj.Geometry;
            if (tr != new Transform())
            {
                geom.Transform(tr);
            }
            else
            {
                var motion = origin_ - geom.GetBoundingBox(true).Center;
                geom.Translate(motion);
            }
            obj.CommitChanges();
        }
        base.OnTransform(transform);
    }

    protected override bool Read(BinaryArchiveReader archive)
    {
        Version v = Extensions.Archive.ReadVersion(archive);
        if (v != ClassVersion) Log.Error($"Archive version {v} for {ToString()} not compatible with plugin version {ClassVersion}");
        // ObjId is set through its setter after origin_ is read, so if the target is found in the
        // active document its current centre replaces the origin just read.
        origin_ = archive.ReadPoint3d();
        ObjId = archive.ReadGuid();
        return !archive.ReadErrorOccured;
    }

    protected override bool Write(BinaryArchiveWriter archive)
    {
        Extensions.Archive.WriteVersion(archive, ClassVersion);
        archive.WritePoint3d(origin_);
        archive.WriteGuid(ObjId);
        return !archive.WriteErrorOccured;
    }
}


[Guid("0302A1FD-57D6-440D-8D26-54BF58E3AEB3")]
public class ZALVARENObject : UserData
{
    public enum ObjectType
    {
        UNKNOWN = 0,
        MODEL,
        MESH,
        RESULT,
        LABEL
    }

    private static Version ClassVersion => new Version(1, 0);
    public override bool ShouldWrite => true;
    public override string Description => base.Description + " - ZALVAREN based plugin user data which identifies artificial objects";

    private string name_;
    private ObjectType type_;

    public string Name
    {
        get { return name_; }
        set { name_ = value; }
    }
    public ObjectType Type
    {
        get { return type_; }
        set { type_ = value; }
    }

    public ZALVARENObject()
    {
        Clear();
    }

    /// <summary>
    /// Used both on construction and at the start of Read, so a failed read leaves the name '-' and
    /// the type UNKNOWN.
    /// </summary>
    private void Clear()
    {
        name_ = "-";
        Type = ObjectType.UNKNOWN;
    }

    protected override void OnDuplicate(UserData source)
    {
        ZALVARENObject src = source as ZALVARENObject;
        if (src is not null)
        {
            name_ = src.name_;
            type_ = src.type_;
        }
    }

    protected override void OnTransform(Transform transform)
    {
        Log.Debug($"ZALVARENObject.OnTransform: object '{name_}' of type '{type_}' transformed");
    }

    /// <summary>
    /// Exceptions from reading are logged, not rethrown; the result depends only on the archive's
    /// error flag.
    /// </summary>
    protected override bool Read(BinaryArchiveReader archive)
    {
        Clear();

        try
        {
            Version v = Extensions.Archive.ReadVersion(archive);
            if (v != ClassVersion) Log.Error($"Archive version {v} for {ToString()} not compatible with plugin version {ClassVersion}");
            name_ = archive.ReadString();
            // Stored as an int and cast back without a check, so an unknown number gives a value
            // outside the named members.
            type_ = (ObjectType)archive.ReadInt();
        }
        catch (Exception e)
        {
            Log.Error($"Archive for {ToString()} not compatible with plugin version {ClassVersion}.\n{e.ToString()}");
        }

        return !archive.ReadErrorOccured;
    }

    protected override bool Write(BinaryArchiveWriter archive)
    {
        Extensions.Archive.WriteVersion(archive, ClassVersion);
        // An empty name is saved as unknown, so it does not come back empty.
        if (Name.Length.Equals(0))
            archive.WriteString("unknown");
        else
            archive.WriteString(Name);
        archive.WriteInt((int)Type);
        return !archive.WriteErrorOccured;
    }
}
