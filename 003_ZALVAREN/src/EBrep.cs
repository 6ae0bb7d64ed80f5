/*
 * Holds the analysis data attached to one Rhino Brep: its document object id, a region number, a
 * mesh wrapper, per-edge interval lists and tolerances. Edges are resolved back to live BrepEdge
 * objects through the RhinoDoc on each use, so most queries need the document. AddEEdge fills
 * EEdges, and AddEVertexToEMesh then reads those intervals to decide how many EVertex records a
 * point on an edge yields. Info builds a readable summary from PluginData, and Write and Read
 * serialise every field in one fixed order that both must keep.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;

using ZALVAREN.Extensions;

using ZALVAREN.ResultDataYaml;
using ZALVAREN.AnalysisDataYaml;

namespace ZALVAREN;

public class EBrep
{
    /// <summary>
    /// Read rejects any archive whose stored version differs from this value, so changing it makes
    /// data saved earlier unreadable by this class.
    /// </summary>
    static Version ClassVersion => new Version(1, 0);

    /// <summary>
    /// An empty Guid means no Brep is attached; HasBrep and Read both rely on that.
    /// </summary>
    public Guid BrepObjectId { get; private set; }

    public int RegionId { get; set; } = -1; // Used for both Regions and Surfaces (default val -1 signals invalid)
    public EMesh EMesh { get; private set; } = new EMesh();
    // per construction it is possible that Edges are invalid but EVertices have been created
    public List<EEdge> EEdges { get; set; } = new List<EEdge>();
    public Tolerance Tolerance { get; set; } = new Tolerance();
    /// <summary>
    /// Only carried through Write and Read here; nothing in this class changes it.
    /// </summary>
    public int InvalidEEdgeEVertices { get; set; }
    public EBrepOrientation orientation { get; set; } = EBrepOrientation.Unknown;
    public EBrep()
    { }

    public EBrep(ObjRef objRef)
    {
        BrepObjectId = objRef.ObjectId;
    }

    public bool HasBrep()
    {
        return BrepObjectId != Guid.Empty;
    }

    public Brep GetBrep(RhinoDoc doc)
    {
        if (HasBrep()) { return Utilities.GetBrep(doc, BrepObjectId); }
        return null;
    }

    /// <summary>
    /// Rejects an edge that is already present by comparing, with ==, the BrepEdge that each stored
    /// EEdge resolves to in doc. Returns true only when a new EEdge was appended; that EEdge keeps
    /// the caller's interval list and may add to it.
    /// </summary>
    public bool AddEEdge(RhinoDoc doc, BrepEdge edge, List<EInterval> conformingIntervals)
    {
        // Check if edge exists:
        bool edgeExists = EEdges.Any((v) => v.Edge(doc) == edge);

        if (!edgeExists) { EEdges.Add(new EEdge(BrepObjectId, edge, conformingIntervals)); }
        return !edgeExists;
    }

    /// <summary>
    /// An edge with no intervals counts as one, otherwise each of its intervals counts; edges with
    /// 0, 2 and 3 intervals give 1 + 5 = 6.
    /// </summary>
    public int EIntervalNum()
    {
        return EEdges.Where(e => e.EIntervals.Count == 0).Count() + EEdges.Sum(e => e.EIntervals.Count());
    }

    /// <summary>
    /// Edges with no intervals count as naked, plus every interval that has no target Brep.
    /// </summary>
    public int NakedEIntervalNum()
    {
        return EEdges.Where(e => e.EIntervals.Count == 0).Count() + EEdges.Sum(e => e.EIntervals.Where(i => i.IsNaked()).Count());
    }

    /// <summary>
    /// Interior means exactly one target Brep and non-manifold means more than one, following
    /// EInterval's predicates.
    /// </summary>
    public int InteriorEIntervalNum()
    {
        return EEdges.Sum(e => e.EIntervals.Where(i => i.IsInterior()).Count());
    }

    public int NonManifoldEIntervalNum()
    {
        return EEdges.Sum(e => e.EIntervals.Where(i => i.IsNonManifold()).Count());
    }

    /// <summary>
    /// Adds one EVertex per target Brep for each non-naked interval that contains eEdgeParam,
    /// linking each to that target's EBrep, so a point on a span with two targets gives two records
    /// sharing vertexId. If no interval matches, a single untargeted EVertex is added instead, so
    /// every call adds at least one record.
    /// </summary>
    public void AddEVertexToEMesh(RhinoDoc doc, int vertexId, EEdge eEdge, double eEdgeParam)
    {
        bool nmOrInterior = false; // Don't add EVertex if not
        List<EInterval> eIntervals = eEdge.EIntervals.Where(x => !x.IsNaked()).ToList();
        foreach (EInterval eInterval in eIntervals)
        {
            BrepEdge brep_e = eEdge.Edge(doc);
            // Extended inclusion lets a parameter just outside a span's ends, within
            // Tolerance.VertexInterval, still match; a parameter near a shared end can match two
            // neighbouring spans and add vertices for both.
            if (eInterval.I.IncludesParameterExtended(brep_e.EdgeCurve, eEdgeParam, Tolerance.VertexInterval))
            {
                foreach (Guid id in eInterval.TargetBrepObjectIds)
                {
                    var targetEBrep = Utilities.GetEBrep(doc, id);
                    EVertex v = new EVertex(EMesh, vertexId, brep_e, eEdgeParam, targetEBrep);
                    EMesh.EVertices.Add(v);
                    nmOrInterior = true;
                }
            }
        }
        // If Edge is naked
        if (!nmOrInterior)
        {
            EMesh.EVertices.Add(new EVertex(EMesh, vertexId, eEdge.Edge(doc), eEdgeParam));
        }
    }

    public override string ToString()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        sb.Append($"EBrep {BrepObjectId}");
        if (EMesh != null) { sb.Append($", Holding EMesh"); }
        if (EEdges != null) { sb.Append($", {EEdges.Count} EEdges"); }
        sb.Append($", surfaceId: {RegionId}");
        sb.Append($", {NakedEIntervalNum()} naked edges");
        sb.Append($", orientation: {orientation}");
        sb.Append($", {Tolerance.ToString()}");
        return sb.ToString();
    }

    /// <summary>
    /// Builds lines and joins them with sep, putting pre before each one. Without analysis data
    /// only RegionId is shown. With it, the region number comes from AnalysisData rather than the
    /// RegionId property, and the electrode, dielectric and floating names are listed only when
    /// that number is zero or more.
    /// </summary>
    public string Info(string sep = "\n", string pre = "", PluginData pd = null)
    {
        List<string> info = new List<string> { };

        AnalysisData an = pd?.AnalysisData;

        if (an != null)
        {
            int regionID = an.GetRegionId(this);
            if (regionID >= 0)
            {
                info.Add($"Surface: {regionID}");

                info.Add($"Electrodes: " + string.Join(", ", an.GetElectrodesForRegion(regionID).Select(e => e.name)));
                info.Add($"Dielectrics: " + string.Join(", ", an.GetDielectricsForRegion(regionID).Select(d => d.name)));
                info.Add($"Floating potentials: " + string.Join(", ", an.GetFloatingsForRegion(regionID).Select(f => f.name)));
            }
            if (EMesh != null) info.Add("Mesh: " + EMesh.Info(", ", "", pd));

            ResultData rd = pd?.ResultData;
            if (rd != null)
            {
                info.Add($"Results:"); // header
                // With sep "\n" a result line reads '  - Voltage: …'; any other sep takes the
                // place of both the indent and the bullet.
                string indent = sep == "\n" ? "  " : sep;
                string minus = sep == "\n" ? "- " : sep;
                int index = -1;
                List<Electrode> es = pd.Electrodes;
                List<Dielectric> ds = pd.Dielectrics;
                List<Floating> fs = pd.Floatings;

                // Electrodes
                if (es != null && es.Count > 0)
                {
                    // Picks the first electrode whose regionIds contain this region, and uses the
                    // same position to index the parallel names, voltage, charge and energy lists;
                    // the length checks skip the block when any list is too short.
                    index = es.FindIndex(e => e.regionIds.FindIndex(r => r == regionID) >= 0);
                    FieldResult electrodeResult = rd.results.field.electrodes;
                    if (index >= 0 && electrodeResult.names.Count > index && electrodeResult.voltage.Count > index && electrodeResult.charge.Count > index && electrodeResult.energy.Count > index)
                    {
                        info.Add(indent + $"For the electrode '{electrodeResult.names[index]}':");
                        info.Add($"{indent}{minus}Voltage: {electrodeResult.voltage[index]}");
                        info.Add($"{indent}{minus}Total charge: {electrodeResult.charge[index]}");
                        info.Add($"{indent}{minus}Energy: {electrodeResult.energy[index]}");
                    }
                }
                // Dielectrics
                if (ds != null && ds.Count > 0)
                {
                    // Dielectric results have no voltage, so only the names, charge and energy
                    // lengths are checked.
                    index = ds.FindIndex(e => e.regionIds.FindIndex(r => r == regionID) >= 0);
                    FieldResult dielectricResult = rd.results.field.dielectrics;
                    if (index >= 0 && dielectricResult.names.Count > index && dielectricResult.charge.Count > index && dielectricResult.energy.Count > index)
                    {
                        info.Add(indent + $"For the dielectric '{dielectricResult.names[index]}':");
                        info.Add($"{indent}{minus}Total charge: {dielectricResult.charge[index]}");
                        info.Add($"{indent}{minus}Energy: {dielectricResult.energy[index]}");
                    }
                }
                // Floatings
                if (fs != null && fs.Count > 0)
                {
                    index = fs.FindIndex(e => e.regionIds.FindIndex(r => r == regionID) >= 0);
                    FieldResult floatingResult = rd.results.field.floatings;
                    if (index >= 0 && floatingResult.names.Count > index && floatingResult.voltage.Count > index && floatingResult.charge.Count > index && floatingResult.energy.Count > index)
                    {
                        info.Add(indent + $"For the floating potential '{floatingResult.names[index]}':");
                        info.Add($"{indent}{minus}Voltage: {floatingResult.voltage[index]}");
                        info.Add($"{indent}{minus}Total charge: {floatingResult.charge[index]}");
                        info.Add($"{indent}{minus}Energy: {floatingResult.energy[index]}");
                    }
                }
            }
        }
        else { info.Add($"Surface ID: {RegionId}"); }

        return string.Join(sep, info.Select(line => pre + line));
    }

    /// <summary>
    /// Read expects exactly this order: version, edge count, each edge, Brep id, region, tolerance,
    /// invalid count, orientation as an int, then the mesh. Returns false if the archive reported a
    /// write error.
    /// </summary>
    public bool Write(BinaryArchiveWriter archive)
    {
        Log.Trace($"Write EBrep v{ClassVersion}, {EEdges.Count} edges, {BrepObjectId}");

        archive.WriteVersion(ClassVersion);

        // write edges
        archive.WriteInt(EEdges.Count);
        foreach (EEdge e in EEdges) { e.Write(archive); }

        archive.WriteGuid(BrepObjectId);
        archive.WriteInt(RegionId);
        archive.WriteTolerance(Tolerance);
        archive.WriteInt(InvalidEEdgeEVertices);
        archive.WriteInt((int)orientation);

        EMesh.Write(archive);

        return !archive.WriteErrorOccured;
    }

    /// <summary>
    /// Throws BinaryArchiveException on a version mismatch or an empty Brep id; other archive
    /// errors show up only as a false return.
    /// </summary>
    public bool Read(BinaryArchiveReader archive)
    {
        Version version = archive.ReadVersion();
        if (version != ClassVersion) {
            throw new BinaryArchiveException($"ZALVAREN {GetType().Name} archive format v{version} not compatible with v{ClassVersion}");
        }

        // read edges
        int numEdges = archive.ReadInt();
        // Replaces any existing edges rather than adding to them.
        EEdges = new List<EEdge>(numEdges);
        for (int i = 0; i < numEdges; i++) { EEdge e = new EEdge(); e.Read(archive); EEdges.Add(e); }

        BrepObjectId = archive.ReadGuid();
        if (BrepObjectId == Guid.Empty) { throw new BinaryArchiveException($"ZALVAREN {GetType().Name} BrepObjectId corrupted {BrepObjectId}"); }
        Log.Trace($"{BrepObjectId}");
        RegionId = archive.ReadInt();
        Tolerance = archive.ReadTolerance();
        InvalidEEdgeEVertices = archive.ReadInt();
        orientation = (EBrepOrientation)archive.ReadInt();


        // The mesh is read into the existing EMesh instance.
        EMesh.Read(archive);

        return !archive.ReadErrorOccured;

    }
}
