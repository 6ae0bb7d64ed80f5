/*
 * Records which parts of one Brep edge's parameter domain touch other Breps, as EInterval spans.
 * The constructor makes the spans cover the whole domain by filling gaps with naked spans, and
 * Edge later finds the live edge again from the Brep id and edge curve index. Write and Read share
 * one field order.
 */
using Rhino;
using Rhino.FileIO;
using Rhino.Geometry;

using ZALVAREN.Extensions;

namespace ZALVAREN;

public class EEdge
{
    static Version ClassVersion => new Version(1, 0);

    public Guid BrepObjectId { get; private set; }
    /// <summary>
    /// Identifies the edge within its Brep; Edge returns the first edge whose EdgeCurveIndex equals
    /// this value.
    /// </summary>
    public int EdgeCurveIndex { get; private set; }
    public List<EInterval> EIntervals { get; set; }
    public EEdge()
    {
        BrepObjectId = Guid.Empty;
        EIntervals = new List<EInterval>();
    }

    /// <summary>
    /// Keeps the caller's list: it may add to it and then stores that same list as EIntervals. An
    /// empty list becomes one naked span over the whole domain.
    /// </summary>
    public EEdge(Guid brepObjId, BrepEdge edge, List<EInterval> eIntervals)
    {
        BrepObjectId = brepObjId;
        EdgeCurveIndex = edge.EdgeCurveIndex;
        Interval domain = edge.EdgeCurve.Domain;

        if (eIntervals.Count == 0) { eIntervals.Add(new EInterval(domain, new List<Guid>())); }

        // Tolerance for comparing the covered length with the domain length, derived from the
        // domain with factor 0.01.
        double smallNumber = Tolerance.IntervalParameter(domain, 0.01);
        double sum = eIntervals.Sum(x => Math.Abs(x.I.Length));
        // assign already grouped iEIntervals
        if (Math.Abs(sum - Math.Abs(domain.Length)) < smallNumber)
        {
            this.EIntervals = eIntervals;
            return;
        }
        // could be that some isolated (giving 0 intersections) SSIs are not grouped (larger than Rhino.DocObjects.SpecialSettings.IntersectionSnapSize)
        else
        {

            // add missing iEIntervals (from 'isolated' SSI curves that do not overlap the brep edge)
            HashSet<double> groupedMids = new HashSet<double>(eIntervals.Select(x => x.I.Mid));
            // Splitting the full domain at every span's ends and dropping the pieces whose
            // midpoint matches an existing span's midpoint leaves only the gaps. For domain [0,10]
            // with one span [2,5], the pieces are [0,2], [2,5] and [5,10], and [0,2] and [5,10]
            // are added as naked.
            List<double> splitPoints = eIntervals.SelectMany((EInterval e) => { return new double[] { e.I.Min, e.I.Max }; }).ToList();
            EInterval edgeInterval = new EInterval(domain, new List<Guid> { });
            List<EInterval> missingEIs = edgeInterval.SplitCopy(splitPoints).Where(x => !groupedMids.Contains(x.I.Mid)).ToList();

            eIntervals.AddRange(missingEIs);
            sum = sum + missingEIs.Sum(x => Math.Abs(x.I.Length));
        }
        this.EIntervals = eIntervals;
    }

    public BrepEdge Edge(RhinoDoc doc)
    {
        if (BrepObjectId != Guid.Empty)
        {
            // Returns null if the document has no such Brep; if the Brep exists but no edge has
            // this curve index, First throws InvalidOperationException.
            Brep brep = Utilities.GetBrep(doc, BrepObjectId);
            // The edge is the one whose edge curve has EdgeCurveIndex.
            if (brep != null) { return brep.Edges.First(e => e.EdgeCurveIndex == EdgeCurveIndex); }
            else { return null; }
        }
        else { return null; }
    }

    public override string ToString()
    {
        return $"EEdge #intervals={EIntervals.Count}";
    }

    /// <summary>
    /// Writes the version, Brep id, curve index, span count and then the spans; Read expects this
    /// order.
    /// </summary>
    public bool Write(BinaryArchiveWriter archive)
    {
        archive.WriteVersion(ClassVersion);

        archive.WriteGuid(BrepObjectId);
        archive.WriteInt(EdgeCurveIndex);
        archive.WriteInt(EIntervals.Count);
        foreach (EInterval e in EIntervals) { e.Write(archive); }

        return !archive.WriteErrorOccured;
    }

    public bool Read(BinaryArchiveReader archive)
    {
        Version version = archive.ReadVersion();
        if (version != ClassVersion)
        {
            throw new BinaryArchiveException($"ZALVAREN {GetType().Name} archive format v{version} not compatible with v{ClassVersion}");
        }

        BrepObjectId = archive.ReadGuid();
        EdgeCurveIndex = archive.ReadInt();
        int eIntervalsCount = archive.ReadInt();
        EIntervals = new List<EInterval>(eIntervalsCount);
        for (int i = 0; i < eIntervalsCount; i++)
        {
            EInterval ei = new EInterval();
            ei.Read(archive);
            EIntervals.Add(ei);
        }

        return !archive.ReadErrorOccured;
    }
}
