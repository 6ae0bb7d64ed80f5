/*
 * Bundles the settings for producing a mesh: RhinoCommon meshing parameters, quad-remesh
 * parameters, and three enum choices for option, algorithm and element order. The setters and the
 * copy constructor store copies made by the DeepCopy helpers rather than the caller's objects.
 * Write and Read persist all five settings in one fixed order.
 */
using Rhino.FileIO;
using Rhino.Geometry;

using ZALVAREN.Extensions;

using MeshingParameters = Rhino.Geometry.MeshingParameters;
using QuadRemeshParameters = Rhino.Geometry.QuadRemeshParameters;

namespace ZALVAREN;

public class EMeshParameters
{
    static Version ClassVersion => new Version(1, 0);

    public enum Option { AnalyisMesh, Document, Custom };
    public enum Algorithm { Automatic, CombinedQuads, Triangles, QuadRemesh }
    public enum MeshOrder { Unknown, Linear, Quadratic }

    public MeshingParameters Meshing { get; private set; } = new MeshingParameters();
    /// <summary>
    /// Quad-remesh defaults used until Set or Read replaces them: a fixed target of 20 quads, with
    /// hard-edge detection on.
    /// </summary>
    public QuadRemeshParameters QuadRemesh { get; private set; } = new QuadRemeshParameters()
    {
        AdaptiveQuadCount = false,
        AdaptiveSize = 20,
        DetectHardEdges = true,
        PreserveMeshArrayEdgesMode = 2,
        TargetQuadCount = 20,
    };

    public EMeshParameters.Option MeshingOption { get; set; }
    public EMeshParameters.Algorithm MeshingAlgorithm { get; set; }
    public EMeshParameters.MeshOrder MeshingOrder { get; set; }

    public EMeshParameters() { }

    public EMeshParameters(MeshingParameters meshing, QuadRemeshParameters quadRemesh = null)
    {
        Set(meshing, quadRemesh);
    }

    /// <summary>
    /// Only the two parameter sets are copied; MeshingOption, MeshingAlgorithm and MeshingOrder
    /// start at their first enum members (AnalyisMesh, Automatic, Unknown).
    /// </summary>
    public EMeshParameters(EMeshParameters par)
    {

        Meshing = Extensions.MeshingParameters.DeepCopy(par.Meshing);
        QuadRemesh = Extensions.QuadRemeshParameters.DeepCopy(par.QuadRemesh);
    }

    /// <summary>
    /// A null argument leaves the current parameters unchanged.
    /// </summary>
    public void Set(MeshingParameters para)
    {
        if (para != null) { Meshing = Extensions.MeshingParameters.DeepCopy(para); }
    }

    public void Set(QuadRemeshParameters para)
    {
        if (para != null) { QuadRemesh = Extensions.QuadRemeshParameters.DeepCopy(para); }
    }

    /// <summary>
    /// Each argument is applied on its own, so passing null for one keeps its current value while
    /// the other is replaced.
    /// </summary>
    public void Set(MeshingParameters mp, QuadRemeshParameters qrp)
    {
        Set(mp);
        Set(qrp);
    }

    /// <summary>
    /// Reports only MeshingOption.
    /// </summary>
    public string Info(string sep = ", ", string pre = "")
    {
        List<string> info = new List<string> { };
        info.Add("Mesh type: " + MeshingOption.ToString());

        return string.Join(sep, info.Select(line => pre + line));
    }

    /// <summary>
    /// The enums are stored as ints, so reordering their members changes what saved files mean;
    /// Read casts the ints back without range checks.
    /// </summary>
    public bool Write(BinaryArchiveWriter archive)
    {
        archive.WriteVersion(ClassVersion);

        archive.WriteMeshingParameters(Meshing);
        archive.WriteQuadRemeshParameters(QuadRemesh);
        archive.WriteInt((int)MeshingOption);
        archive.WriteInt((int)MeshingAlgorithm);
        archive.WriteInt((int)MeshingOrder);

        return !archive.WriteErrorOccured;
    }

    public bool Read(BinaryArchiveReader archive)
    {
        Version version = archive.ReadVersion();

        if (version != ClassVersion)
        {
            throw new BinaryArchiveException($"ZALVAREN {GetType().Name} archive format v{version} not compatible with v{ClassVersion}");
        }

        Meshing = archive.ReadMeshingParameters();
        QuadRemesh = archive.ReadQuadRemeshParameters();
        MeshingOption = (EMeshParameters.Option)archive.ReadInt();
        MeshingAlgorithm = (EMeshParameters.Algorithm)archive.ReadInt();
        MeshingOrder = (EMeshParameters.MeshOrder)archive.ReadInt();

        return !archive.ReadErrorOccured;
    }
}
