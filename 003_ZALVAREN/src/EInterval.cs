/*
 * Stores a parameter span on an edge together with the ids of the Breps touching it; the number of
 * ids marks it as naked (0), interior (1) or non-manifold (more). SplitCopy cuts a span at given
 * parameters, and Write and Read serialise it.
 */
using Rhino.FileIO;
using Rhino.Geometry;

using ZALVAREN.Extensions;

namespace ZALVAREN;

public struct EInterval
{
    static Version ClassVersion => new Version(1, 0);

    public Interval I { get; private set; }
    /// <summary>
    /// A default-constructed value has this set to null until Read runs, so the predicates below
    /// need a constructed or read instance.
    /// </summary>
    public List<Guid> TargetBrepObjectIds { get; private set; }

    public EInterval(Interval edgeInterval, Guid targetBrepObjectId)
    {
        I = edgeInterval;
        TargetBrepObjectIds = new List<Guid> { targetBrepObjectId };
    }

    public EInterval(Interval edgeInterval, List<Guid> targetBrepObjectIds)
    {
        I = edgeInterval;
        TargetBrepObjectIds = targetBrepObjectIds;
    }

    public List<EInterval> SplitCopy(List<double> t)
    {
        List<EInterval> intervals = new List<EInterval>();
        // Sorting guarantees lower to upper
        if (t.Count == 0)
        {
            // No new EIntervals needed
            intervals.Add(new EInterval(new Interval(I), TargetBrepObjectIds));
            return intervals;
        }
        else { t.Sort(); }

        t = t.Distinct().ToList();

        if (!(I.IncludesParameter(t.First(), false) && I.IncludesParameter(t.Last(), false)))
        { return intervals; }

        double smallNumber = Tolerance.IntervalParameter(I, 0.01);
        if (Math.Abs(t.First() - I.Min) > smallNumber) { t.Insert(0, I.Min); }
        if (Math.Abs(t.Last() - I.Max) > smallNumber) { t.Add(I.Max); }

        for (int i = 1; i < t.Count; i++) { intervals.Add(new EInterval(new Interval(t[i - 1], t[i]), TargetBrepObjectIds)); }

        return intervals;
    }
    public bool IsNonManifold() { return TargetBrepObjectIds.Count > 1; }
    public bool IsInterior() { return TargetBrepObjectIds.Count == 1; }
    public bool IsNaked() { return TargetBrepObjectIds.Count == 0; }
    public EIntervalType Type()
    {
        // A count of 0 maps to enum value 1 and a count of 1 to value 2; larger counts are capped
        // at NonManifold.
        return (EIntervalType)Math.Min(TargetBrepObjectIds.Count + 1, (int)EIntervalType.NonManifold);
    }

    public bool Write(BinaryArchiveWriter archive)
    {
        archive.WriteVersion(ClassVersion);

        archive.WriteInterval(I);
        archive.WriteGuidArray(TargetBrepObjectIds.ToArray());

        return !archive.WriteErrorOccured;
    }

    public bool Read(BinaryArchiveReader archive)
    {

        Version version = archive.ReadVersion();
        if (version != ClassVersion)
        {
            throw new BinaryArchiveException($"ZALVAREN {this.GetType().Name} archive format v{version} not compatible with v{ClassVersion}");
        }
        I = new Interval(archive.ReadInterval());
        TargetBrepObjectIds = archive.ReadGuidArray().ToList();

        return !archive.ReadErrorOccured;
    }
}
