/*
 * Builds models with the host's Box, Plane and MeshPlane commands and runs the plug-in's modelling
 * commands on them. These register closed and open surface groups, join groups, show edge
 * conformance, assign surfaces to materials, mesh, bake and set the evaluation mesh. Results are
 * read back from the kept plug-in data, from each surface's enhanced brep data through EBrep, and
 * from the printed object list. Region ids follow the order of registration, so BoxA's faces are 1
 * to 6 and the next group starts at 7.
 */
using Xunit;
using static ZALVAREN.Tests.HostSession;

namespace ZALVAREN.Tests;

/// <summary>Modelling jobs typed into the host on models made with its own geometry commands.</summary>
public class ModellingTests
{
    [Fact]
    public void SurfaceGroupsAreRegisteredAndJoined()
    {
        var s = new HostSession([
            "ZALVARENSettingsEdgeConformanceParameters Jointolerance=0.01 _Enter", .. BoxA,
            "Plane F 0,0,10 10,0,10 0,0,20", "ZALVARENAddOpenGroup F _Enter No Fin",
            "ZALVARENJoinGroups A-Top _Enter F _Enter A _Enter", "ZALVARENVisualizeEdgeConformance", "List", "Exit"]);

        // The join tolerance typed first is the value EdgeConformance.MaxDistance reports.
        Assert.Equal(0.01, s.Data.EdgeConformance.MaxDistance);
        Assert.Equal([1, 2, 3, 4, 5, 6, 7], s.Data.AnalysisData.GetRegionIds());
        Assert.Equal((2, EBrepOrientation.Outward), (s.EBrep("A-Top").RegionId, s.EBrep("A-Top").orientation));
        Assert.Contains("  A-Top (surface) layer 'Default' groups 'ZALVAREN-BoxA'\n    user text ZALVAREN-Group = ZALVAREN-BoxA\n"
            + "    geometry user data BrepUserData\n", s.Output);
        Assert.Contains("  F (surface) layer 'Default' groups 'ZALVAREN-Fin'\n", s.Output);
        Assert.Equal("Success", s.ResultOf("ZALVARENJoinGroups"));
        // both groups' surfaces are left selected
        Assert.Equal(7, s.Doc.Objects.UnselectAll());
        // the fin (7) now conforms to the top (2) and front (3) faces along their shared edge, and they to it
        foreach (string dot in new[] { "S7->S2", "S7->S3", "S2->S7", "S3->S7" })
            Assert.Contains($"  {dot} (text dot) layer 'ZALVARENEdgeConformance'", s.Output);
    }

    [Fact]
    public void OpenSurfacesConformWhereTheirEdgesMeet()
    {
        // P's bottom edge runs along y = 0 from x 0 to 10, touching B's edge on 0 to 4 and C's on
        // 6 to 10. Q rises 0.02 in y over its 20 units of x, so its edge crosses R's at x = 5 and
        // stays close to it only near there.
        var s = new HostSession("Plane P 0,0,0 10,0,0 0,10,0", "Plane B 0,0,0 4,0,0 0,-5,0", "Plane C 6,0,0 10,0,0 6,-5,0",
            "ZALVARENAddOpenGroup P B C _Enter Plates",
            "Plane R 0,20,0 10,20,0 0,30,0", "Plane Q -5,19.99,0 15,20.01,0 -5,19.99,5", "ZALVARENAddOpenGroup R Q _Enter Crossing", "Exit");
        // Shared collects the min and max, rounded to two places, of each edge interval that has a
        // target brep, that is the stretches of edge lying along another surface.
        List<double> Shared(string name) => s.EBrep(name).EEdges.SelectMany(e => e.EIntervals).Where(i => i.TargetBrepObjectIds.Count > 0)
            .SelectMany(i => new[] { i.I.Min, i.I.Max }).Select(v => Math.Round(v, 2)).ToList();

        Assert.Equal(["Success", "Success"], new[] { 0, 1 }.Select(n => s.ResultOf("ZALVARENAddOpenGroup", n)));
        // P's bottom edge meets B along 0-4 and C along 6-10, with a naked gap between them
        Assert.Equal([0, 4, 6, 10], Shared("P"));
        // Q's edge crosses R's at a shallow angle and stays within tolerance from x = 2.9 to 7.1, seen from either side
        Assert.Equal([2.9, 7.1], Shared("R"));
        // Q's edge starts 5 units further left than R's, so the same stretch reads 5 higher on Q:
        // 2.9 + 5 = 7.9 and 7.1 + 5 = 12.1.
        Assert.Equal([7.9, 12.1], Shared("Q"));
    }

    [Fact]
    public void ClosedGroupIsRefusedWhenTheSurfacesDoNotClose()
    {
        // With A-Top deleted, only five box faces are left for the closed group.
        var s = new HostSession("Box A 0,0,0 10,10,10", "Delete A-Top _Enter",
            "ZALVARENAddClosedGroup A-* _Enter No No No No No", "List", "Exit");

        Assert.Contains("Canceled since the surfaces do not form a closed group. Please select again.", s.Output);
        Assert.Equal("Cancel", s.ResultOf("ZALVARENAddClosedGroup"));
        Assert.Empty(s.Data.AnalysisData.GetRegionIds());
        // Slicing from the List command checks only the object listing, where no ZALVAREN group
        // name may appear.
        Assert.DoesNotContain("ZALVAREN-", s.Output[s.Output.IndexOf("Command: List")..]);
    }

    [Fact]
    public void SurfacesAreAssignedAndRemoved()
    {
        // Regions are BoxA 1 to 6, SlabC 7 to 12 and plate D 13. Yes on the electrode line also
        // gives A-* to Glass, with orientation 0. C-*'s fourth face is Inward (-1).
        // SetExteriorDomain puts all 13 in Air, with D Inward.
        var s = new HostSession([.. BoxA,
            "Box C 0,0,13 10,10,17", "ZALVARENAddClosedGroup C-* _Enter _Enter _Enter _Enter _Enter _Enter _Enter SlabC",
            "Plane D 20,0,0 30,0,0 20,10,0", "ZALVARENAddOpenGroup D _Enter No Plate",
            "ZALVARENAddElectrode Top 1", "ZALVARENAddDielectric Glass 4", "ZALVARENAddFloating Shield 0",
            "ZALVARENAssignToElectrode A-* _Enter Top Yes Glass",
            "ZALVARENAssignToMaterial Dielectrics C-* _Enter Glass Outward Outward Outward Inward Outward Outward",
            "ZALVARENAssignToFloating D _Enter Shield No",
            "ZALVARENSetExteriorDomain Air All _Enter Inward", "ZALVARENListMaterial",
            "ZALVARENRemoveFromElectrode A-Top _Enter Top", "ZALVARENRemoveFromDielectric C-Top _Enter Glass",
            "ZALVARENRemoveFromFloating D _Enter All", "ZALVARENRemoveFromMaterial Dielectrics A-Top _Enter Glass", "Exit"]);

        // This listing is printed before the removals that follow it.
        Assert.Contains("  Electrodes:\n    - 'Top': id=1, voltage=1, surfaces=[1, 2, 3, 4, 5, 6]\n  Dielectric material:\n"
            + "    - 'Air': id=0, epsR=1, surfaces=[1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13], orientations=[1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, -1]\n"
            + "    - 'Glass': id=2, epsR=4, surfaces=[1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12], orientations=[0, 0, 0, 0, 0, 0, 1, 1, 1, -1, 1, 1]\n"
            + "  Floating conductors:\n    - 'Shield': id=3, charge=0, surfaces=[13]\n", s.Output);
        Assert.Empty(s.Data.Electrodes.Single().regionIds);
        Assert.Empty(s.Data.Floatings.Single().regionIds);
        var glass = s.Data.Dielectrics.Single(d => d.name == "Glass");
        // Glass's region and orientation lists are emptied together, so they stay the same length.
        Assert.Equal((0, 0), (glass.regionIds.Count, glass.orientations.Count));
        Assert.Equal(13, s.Data.Dielectrics.Single(d => d.name == "Air").regionIds.Count);
    }

    [Fact]
    public void RemovalWithNothingAssignedFails()
    {
        // Nothing is assigned to the box faces, so each removal fails. This includes the
        // dielectric one, although Air exists, because Air starts with no surfaces.
        var s = new HostSession([.. BoxA, "ZALVARENAddElectrode Top 1", "ZALVARENAddFloating Shield 0",
            "ZALVARENRemoveFromElectrode A-* _Enter", "ZALVARENRemoveFromMaterial Dielectrics A-* _Enter",
            "ZALVARENRemoveFromFloating A-* _Enter", "Exit"]);

        Assert.Contains("Error: Selected ZALVAREN surfaces are not part of an electrode", s.Output);
        Assert.Contains("Error: Selected ZALVAREN surfaces are not part of a dielectric", s.Output);
        Assert.Contains("Error: Selected ZALVAREN surfaces are not part of a floating potential", s.Output);
        Assert.Equal(["Failure", "Failure", "Failure"],
            new[] { "ZALVARENRemoveFromElectrode", "ZALVARENRemoveFromMaterial", "ZALVARENRemoveFromFloating" }.Select(c => s.ResultOf(c)));
    }

    [Fact]
    public void SurfacesAreMeshedShownAndBaked()
    {
        var s = new HostSession([.. BoxA, "Plane D 20,0,0 30,0,0 20,10,0", "ZALVARENAddOpenGroup D _Enter No Plate",
            "ZALVARENSetMeshingParameter A-Top _Enter QuadRemesh 50 0.5 Yes",
            "ZALVARENSetMeshingParameter D _Enter CombinedQuads Simple MaxEdgeLength=2 _Enter Yes",
            "ZALVARENSetMeshingParameter A-Bottom _Enter Triangles Advanced _Enter Yes",
            "ZALVARENSetMeshingParameter A-Front _Enter Automatic Scripted MaxEdgeLength=5 _Enter Yes",
            "ZALVARENMeshAll Linear", "ZALVARENMeshAll Quadratic No Yes No No No No No No",
            "ZALVARENSettingsDisplay ShowMesh=On _Enter", "Redraw", "ZALVARENBakeMeshes A-* _Enter Yes", "List", "Exit"]);

        // Both MeshAll runs print the same totals over the 7 breps, so the piece count minus one
        // must be 2.
        Assert.Equal(2, s.Output.Split("Meshed 7 breps with 225 nodes and 170 faces").Length - 1);
        // With ShowMesh on, Redraw lists one mesh wire item per brep, 7 in all.
        Assert.Contains("Mesh: 7 items\n  mesh wires: 25 vertices, 32 faces, #47EA77, thickness 1 [Neutral]\n"
            + "  mesh wires: 64 vertices, 49 faces, #A647EA, thickness 1 [Neutral]\n"
            + "  mesh wires: 25 vertices, 16 faces, #EAD647, thickness 1 [Neutral]\n", s.Output);
        Assert.Contains("  mesh wires: 36 vertices, 25 faces, #4E47EA, thickness 1 [Neutral]\n", s.Output);
        // Parameters set per surface are kept on that surface's EMesh, such as A-Front's
        // MaxEdgeLength of 5.
        Assert.Equal(EMeshParameters.Algorithm.QuadRemesh, s.EBrep("A-Top").EMesh.MeshingParameters.MeshingAlgorithm);
        Assert.Equal(5.0, s.EBrep("A-Front").EMesh.MeshingParameters.Meshing.MaximumEdgeLength);
        // only the bottom's mesh was replaced by the quadratic meshing
        Assert.True(s.EBrep("A-Bottom").EMesh.IsHigherOrder());
        Assert.False(s.EBrep("A-Top").EMesh.IsHigherOrder());
        // Baking puts region 6's mesh on a mesh layer, in a group named after every baked region.
        Assert.Contains("  Region 6  (mesh) layer 'ZALVARENMesh Default' groups 'ZALVARENMeshes 1 2 3 4 5 6'\n"
            + "    user text ZALVAREN Surface ID = 6 \n", s.Output);
    }

    [Fact]
    public void EvaluationMeshIsTakenFromAMeshObject()
    {
        // A 4 by 4 mesh plane has 5 by 5 = 25 nodes and 16 elements, all in one region.
        var s = new HostSession("MeshPlane M 5,-5,-5 5,15,-5 5,-5,15 4 4", "ZALVARENSetEvaluationMesh M _Enter", "Exit");

        Assert.Contains("Set evaluation mesh: 25 nodes, 16 elements in 1 regions", s.Output);
        Assert.Equal((25, 16), (s.Data.EvalData.numNodes, s.Data.EvalData.numEntities));
    }
}
