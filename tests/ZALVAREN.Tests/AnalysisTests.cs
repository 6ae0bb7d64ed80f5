/*
 * Runs the plug-in's analysis commands in a scripted HostSession over two boxes, an open plate and
 * an evaluation mesh. It then checks the exported grid, the solver results, the attributes written
 * onto document objects, the drawn colour bars, the baked meshes and the VTK file. Model builds
 * the script: geometry, groups, two electrodes and a floating conductor, the exterior domain,
 * meshing parameters with a chosen quad count, and meshing. Run and RunFine add a test's lines and
 * a final Exit. Lines made by Seen (Started, Polled and others) sit between commands so that the
 * next command comes after that output. Tests then read the session's output, each command's
 * result, the stored data and the document.
 */
using Rhino.Geometry;
using Xunit;
using static ZALVAREN.Tests.HostSession;

namespace ZALVAREN.Tests;

/// <summary>
/// The analysis jobs on two 10 mm boxes, Top at 1 V (z 0..10) and Bottom at 0 V (z 20..30), a floating plate
/// Shield carrying 1E-13 C beside the gap and the exterior air; M is an evaluation mesh in the gap (z = 15).
/// Each surface gets 16 quads, or 64 where a command must find the solver still running (it then runs ~0.4 s, not ~0.03 s).
/// </summary>
public class AnalysisTests
{
    /// <summary>
    /// Vacuum permittivity in F/m, used to estimate the charge on a 10 mm cube at 1 V.
    /// </summary>
    const double Eps0 = 8.8541878128e-12;
    /// <summary>
    /// Set as Shield's charge in the script and expected back, within a relative tolerance of 1e-6,
    /// in the floating results and the plate's Charge attribute.
    /// </summary>
    const double ShieldCharge = 1e-13;

    /// <summary>
    /// The geometry gives 13 surfaces: 6 per box and 1 plate. With 16 quads each that is 208 faces.
    /// Each surface has its own 5 × 5 nodes, so the grid has 13 × 25 = 325 nodes. MeshPlane M
    /// divided 2 × 2 gives 9 points and 4 faces.
    /// </summary>
    static string[] Model(int quads) => new[]
    {
        "Box A 0,0,0 10,10,10", "Box B 0,0,20 10,10,30", "Plane P 20,0,15 30,0,15 20,10,15",
        "MeshPlane M 0,0,15 10,0,15 0,10,15 2 2",
        "ZALVARENAddClosedGroup A-* _Enter _Enter _Enter _Enter _Enter _Enter _Enter BoxA",
        "ZALVARENAddClosedGroup B-* _Enter _Enter _Enter _Enter _Enter _Enter _Enter BoxB",
        "ZALVARENAddOpenGroup P _Enter No Plate",
        "ZALVARENAddElectrode Top 1", "ZALVARENAddElectrode Bottom 0", $"ZALVARENAddFloating Shield {ShieldCharge}",
        "ZALVARENAssignToElectrode A-* _Enter Top No", "ZALVARENAssignToElectrode B-* _Enter Bottom No",
        "ZALVARENAssignToFloating P _Enter Shield No",
        "ZALVARENSetExteriorDomain Air All _Enter Outward",
        $"ZALVARENSetMeshingParameter _Enter Automatic Scripted MinInitialGridQuads={quads} _Enter Yes",
        "ZALVARENMeshAll Linear",
    };

    const string EvaluationMesh = "ZALVARENSetEvaluationMesh M _Enter";

    /// <summary>The solver's first progress report: the analysis runs.</summary>
    static readonly string Started = Seen("[INDES #0]");

    /// <summary>The plug-in's polling of the finished solver task wrote the results it returned.</summary>
    static readonly string Polled = Seen("Analysis completed sucessfully");

    static HostSession Run(params string[] lines) => new(Model(16).Concat(lines).Append("Exit").ToArray());

    static HostSession RunFine(params string[] lines) => new(Model(64).Concat(lines).Append("Exit").ToArray());

    [Fact]
    public void ExportEMeshWritesTheGridInMetresAndGlueLines()
    {
        var s = Run("ZALVARENExportEMesh");

        Assert.Equal("Success", s.ResultOf("ZALVARENExportEMesh"));
        var grid = s.Data.GridData;
        // 13 surfaces × 16 quads = 208 entities, and 13 × 25 unshared nodes = 325.
        Assert.Equal((208, 325), (grid.numEntities, grid.numNodes));
        Assert.All(grid.etypes, t => Assert.Equal(7, t));
        // Each quad carries its surface's ID, so IDs 1 to 13 each appear 16 times in order.
        Assert.Equal(Enumerable.Range(1, 13).SelectMany(r => Enumerable.Repeat(r, 16)), grid.geomEntity);
        // Every element has 4 nodes, so the 209 offsets step by 4 from 0 to 832.
        Assert.Equal(Enumerable.Range(0, 209).Select(k => 4 * k), grid.addresses);
        Assert.Subset(grid.nodes.ToHashSet(), grid.entities.ToHashSet());
        // Coordinates are in metres: the model spans z 0 to 30 mm, so the largest value is 0.03.
        Assert.Equal((0.0, 0.03), (grid.coords.Min(), grid.coords.Max()));
        Assert.NotEmpty(s.Data.GlueLineData.Data);
        // Every vertex on a glue line must be a grid node.
        Assert.All(s.Data.GlueLineData.Data, g => Assert.Subset(grid.nodes.ToHashSet(), g.Data.Select(r => r.VertexID).ToHashSet()));
    }

    [Fact]
    public void AnalyzeWaitWritesSensibleResults()
    {
        // RunFine's 64 quads per surface keep the solver running past Started, so AnalyzeWait
        // really waits.
        var s = RunFine("ZALVARENAnalyze", Started, "ZALVARENAnalyzeWait");

        Assert.Equal("Success", s.ResultOf("ZALVARENAnalyzeWait"));
        Assert.Contains("Waiting for the analysis to complete ...\n", s.Output);
        Assert.Contains("Analysis completed sucessfully", s.Output);
        var r = s.Data.ResultData.results;
        Assert.Equal(0, r.info.status);
        // 13 surfaces × 64 quads = 832 values in each surface list.
        Assert.All(new[] { r.surface.voltage, r.surface.chargeIn, r.surface.chargeOut }, l => Assert.Equal(832, l.Count));
        // The first 384 values are box A's 6 surfaces × 64 quads at 1 V. The next 384 are box B's
        // at 0 V, and the last 64 belong to the plate.
        Assert.All(r.surface.voltage.Take(384), v => Assert.Equal(1, v, 1e-9));
        Assert.All(r.surface.voltage.Skip(384).Take(384), v => Assert.Equal(0, v, 1e-9));
        // A lone 10 mm cube at 1 V carries about 0.66·4πε0·a = 0.73 pC; Bottom gets part of it as negative charge.
        var electrodes = r.field.electrodes;
        Assert.Equal(new[] { "Top", "Bottom" }, electrodes.names);
        // 0.66 × 4π × ε0 × 0.01 m is about 0.73 pC. The allowed range is half to twice that, about
        // 0.37 to 1.47 pC.
        Assert.InRange(electrodes.charge[0], 0.5 * 0.66 * 4 * Math.PI * Eps0 * 0.01, 2 * 0.66 * 4 * Math.PI * Eps0 * 0.01);
        Assert.InRange(electrodes.charge[1], -electrodes.charge[0], 0);
        Assert.Equal(ShieldCharge, r.field.floatings.charge[0], ShieldCharge * 1e-6);
        // The floating plate's potential must lie between the two electrodes' 0 V and 1 V.
        Assert.InRange(r.field.floatings.voltage[0], 0, 1);
        // No evaluation mesh is set in this run, so no domain values are produced.
        Assert.Empty(r.volume.voltage);
    }

    [Fact]
    public void AnalyzeWaitsForTheSolverBeforeWritingResults()
    {
        // With 128 quads a surface the solver runs for seconds, past the plug-in's first look at it after 1 s.
        var s = new HostSession(Model(128).Append("ZALVARENAnalyze").Append(Polled).Append("Exit").ToArray());

        // Expects the "currently running" message not to appear during this run.
        Assert.DoesNotContain("Analysis is currently running...", s.Output);
        Assert.Equal(0, s.Data.ResultData.results.info.status);
    }

    [Fact]
    public void AnalyzeCancelDuringAnalysisStopsTheSolver()
    {
        // Cancel is sent after Started, while the solver runs. Seen("Analysis failed") then waits
        // for the run to end as a failure.
        var s = RunFine("ZALVARENAnalyze", Started, "ZALVARENAnalyzeCancel", Seen("Analysis failed"));

        Assert.Contains("Cancel INDES analysis cancelled and stops after next step", s.Output);
        Assert.Equal("Success", s.ResultOf("ZALVARENAnalyzeCancel"));
        var r = s.Data.ResultData.results;
        Assert.Equal(1, r.info.status);
        Assert.Equal("cancelled", r.info.log.Last());
        // A cancelled run leaves status 1, "cancelled" as the last log line and no surface values.
        Assert.Empty(r.surface.voltage);
    }

    [Fact]
    public void AnalyzeCancelWithoutAnalysisCouldNotCancel()
    {
        // The session has no model and no analysis, yet cancelling still reports Success after
        // printing that it could not cancel.
        var s = new HostSession("ZALVARENAnalyzeCancel", "Exit");

        Assert.Contains("Could not cancel INDES analysis", s.Output);
        Assert.Equal("Success", s.ResultOf("ZALVARENAnalyzeCancel"));
    }

    [Fact]
    public void EvaluateAfterAnalyzeAddsTheDomainResults()
    {
        // The evaluation mesh is set only after the first analysis. Evaluate reuses that run's
        // charge density, and a second Polled waits for its task.
        var s = Run("ZALVARENAnalyze", Polled, EvaluationMesh, "ZALVARENEvaluate", Polled);

        Assert.Equal("Success", s.ResultOf("ZALVARENEvaluate"));
        var r = s.Data.ResultData.results;
        Assert.Equal(0, r.info.status);
        Assert.Contains("charge density taken from the given results", r.info.log);
        Assert.Equal(208, r.surface.chargeOut.Count);
        // M has 9 points, and the field stores 3 components per point, so 27 values. Index 3i + 2
        // is point i's z component.
        Assert.Equal(9, r.volume.voltage.Count);
        Assert.All(r.volume.voltage, v => Assert.InRange(v, 0.01, 0.99));
        // In the gap the field points from Top to Bottom, along +z.
        Assert.Equal(27, r.volume.electricField.Count);
        Assert.All(Enumerable.Range(0, 9), i => Assert.True(r.volume.electricField[3 * i + 2] > 0));
    }

    [Fact]
    public void ImportResultsWaitsAndWritesEachSurfacesResults()
    {
        // No wait command comes before ImportResults, so the import itself waits for the running
        // solver.
        var s = RunFine("ZALVARENAnalyze", Started, "ZALVARENImportResults");

        Assert.Contains("Waiting for the analysis to complete ...\n", s.Output);
        Assert.Equal("Success", s.ResultOf("ZALVARENImportResults"));
        string Text(string name, string key) => s.Doc.Objects.Single(o => o.Attributes.Name == name).Attributes.GetUserString("ZALVAREN " + key);
        Assert.Equal(("Electrode", "1", "Top", "2"), (Text("A-Top", "Type"), Text("A-Top", "ID"), Text("A-Top", "Name"), Text("A-Top", "RegionID")));
        Assert.Equal(("Electrode", "2", "Bottom", "7"), (Text("B-Bottom", "Type"), Text("B-Bottom", "ID"), Text("B-Bottom", "Name"), Text("B-Bottom", "RegionID")));
        Assert.Equal(("Floating", "3", "Shield", "13"), (Text("P", "Type"), Text("P", "ID"), Text("P", "Name"), Text("P", "RegionID")));
        double Number(string name, string key) => double.Parse(Text(name, key), System.Globalization.CultureInfo.InvariantCulture);
        Assert.Equal(1, Number("A-Top", "Voltage"), 1e-9);
        Assert.True(Number("A-Left", "Charge") > 0);
        // Energy is half the charge, which is Q × V / 2 with A's 1 V.
        Assert.Equal(Number("A-Left", "Charge") / 2, Number("A-Left", "Energy"), 1e-20);
        // Box B at 0 V carries induced negative charge.
        Assert.True(Number("B-Right", "Charge") < 0);
        Assert.Equal(ShieldCharge, Number("P", "Charge"), ShieldCharge * 1e-6);
        Assert.InRange(Number("P", "Voltage"), 0, 1);
    }

    [Fact]
    public void ImportResultsSkipsASurfaceDeletedAfterTheAnalysis()
    {
        // A-Left is deleted after the analysis but before the import. The import still succeeds
        // and types the remaining objects.
        var s = Run("ZALVARENAnalyze", Polled, "Delete A-Left _Enter", "ZALVARENImportResults");

        Assert.Equal("Success", s.ResultOf("ZALVARENImportResults"));
        string Type(string name) => s.Doc.Objects.Single(o => o.Attributes.Name == name).Attributes.GetUserString("ZALVAREN Type");
        Assert.Equal(("Electrode", "Electrode", "Floating"), (Type("A-Top"), Type("B-Bottom"), Type("P")));
    }

    [Fact]
    public void SettingsResultsShowsTheChosenResultAndColourBar()
    {
        var s = Run(EvaluationMesh, "ZALVARENAnalyze", Polled, "ZALVARENImportResults",
            "ZALVARENSettingsResults Showresults=On Showcolorbar=On Resulttype Chargein Resulttype Chargeout Colorsteps=8 _Enter", "Redraw",
            "ZALVARENSettingsResults Resulttype Electricfield Resulttype Voltage Autorange=Off Min=0 Max=2 _Enter", "Redraw",
            "ZALVARENSettingsResults Resulttype Domainvoltage Min=-0.5 Max=1.5 _Enter", "Redraw");

        // Splitting on each Redraw command line and dropping the text before the first gives one
        // frame per Redraw, in order.
        var frames = s.Output.Split("Command: Redraw\n").Skip(1).ToArray();
        // 208 faces × 4 unshared vertices = 832 vertices, with one colour per vertex.
        Assert.Contains("AnalysisMesh: 2 items\n  mesh false colours: 832 vertices, 208 faces, 832 vertex colours", frames[0]);
        Assert.Contains("text 'Charge (out)'", frames[0]);
        // Split gives one more piece than there are matches, so this counts exactly 9 rectangles.
        Assert.Equal(9, frames[0].Split("  rectangle ").Length - 1);
        // The top band and the maximum's label beside it are ColorMax.
        Assert.Contains("ColorBar: 16 items\n  rectangle (20,280) 30x33, #FF0000", frames[0]);
        Assert.Matches(@"text '[-0-9.e+]+' at \(57,280\), #FF0000", frames[0]);
        // With a fixed range of 0 to 2, the minimum's label is at y 580 and the maximum's at 280.
        Assert.Contains("text '0.000e+00' at (57,580)", frames[1]);
        Assert.Contains("text '2.000e+00' at (57,280)", frames[1]);
        // Domain voltage is drawn on the evaluation mesh: 9 vertices and 4 faces.
        Assert.Contains("  mesh false colours: 9 vertices, 4 faces, 9 vertex colours", frames[2]);
        Assert.Contains("text 'Domain voltage'", frames[2]);
        Assert.Contains("text '-5.000e-01'", frames[2]);
        Assert.Contains("text '1.500e+00'", frames[2]);
        var settings = s.Data.Settings.results;
        // Settings carry over between commands and a repeated Resulttype keeps the last one.
        // Colour steps 8 from the first command is still set after the third.
        Assert.Equal((true, true, 8, Post.ResultType.DOMAINVOLTAGE), (settings.showResults, settings.showColorBar, settings.colorSteps, settings.resultType));
        Assert.Equal((false, -0.5, 1.5), (settings.range.Auto, settings.range.Min, settings.range.Max));
    }

    [Fact]
    public void BakeResultsAddsColouredMeshesOnTheResultLayers()
    {
        var s = Run(EvaluationMesh, "ZALVARENAnalyze", Polled, "ZALVARENImportResults",
            "ZALVARENBakeResults Voltage", "ZALVARENBakeResults Domainvoltage");

        // ResultOf's second argument picks the second BakeResults command.
        Assert.Equal(new[] { "Success", "Success" }, new[] { s.ResultOf("ZALVARENBakeResults"), s.ResultOf("ZALVARENBakeResults", 1) });
        var baked = s.Doc.Objects.Where(o => o.Attributes.GetUserString("ZALVAREN Result") != null).ToList();
        var surfaces = baked.Where(o => o.Attributes.GetUserString("ZALVAREN Result") == "Voltage").ToList();
        // One Voltage mesh per surface, in surface ID order 1 to 13.
        Assert.Equal(Enumerable.Range(1, 13).Select(r => r.ToString()), surfaces.Select(o => o.Attributes.GetUserString("ZALVAREN Surface ID")));
        // 16 quads × 4 unshared vertices = 64 colours per surface mesh.
        Assert.All(surfaces, o => Assert.Equal(16 * 4, ((Mesh)o.Geometry).VertexColors.Count));
        // Colours run from blue at the lowest voltage (Bottom) to red in bands: Top, at the highest, is red.
        var top = ((Mesh)surfaces[0].Geometry).VertexColors[0];
        Assert.Equal(System.Drawing.Color.Red.ToArgb(), top.ToArgb());
        Assert.Equal(System.Drawing.Color.Blue.ToArgb(), ((Mesh)surfaces[6].Geometry).VertexColors[0].ToArgb());
        var domain = Assert.Single(baked, o => o.Attributes.GetUserString("ZALVAREN Result") == "Domain voltage");
        Assert.Equal(9, ((Mesh)domain.Geometry).VertexColors.Count);
        Assert.Equal("domain", domain.Attributes.GetUserString("ZALVAREN Evaluation"));
        Assert.Equal(new[] { "ZALVARENResults Voltage", "ZALVARENResults Domain voltage" },
            baked.Select(o => s.Doc.Layers.FindIndex(o.Attributes.LayerIndex).Name).Distinct());
    }

    [Fact]
    public void ExportResultsToVtkWritesTheTypedFile()
    {
        // A Guid in the file name keeps runs apart, and finally deletes the file even when an
        // assertion fails.
        string file = Path.Combine(Path.GetTempPath(), $"zalvaren-{Guid.NewGuid():N}.vtk");
        try
        {
            var s = Run("ZALVARENAnalyze", Polled, "ZALVARENExportResultsToVTK", file);

            Assert.Contains($"Created VTK-file {file}", s.Output);
            var lines = File.ReadAllLines(file);
            Assert.Equal("# vtk DataFile Version 3.0", lines[0]);
            // 325 points. In legacy VTK, CELLS gives the cell count and the list size: 208 × (1
            // count + 4 node IDs) = 1040.
            Assert.Contains("POINTS 325 double", lines);
            Assert.Contains("CELLS 208 1040", lines);
            int voltage = Array.IndexOf(lines, "SCALARS voltage double 1");
            // Skips the SCALARS line and the line after it, then reads 96 values: box A's 6
            // surfaces × 16 quads, all at 1 V.
            Assert.All(lines.Skip(voltage + 2).Take(96), v => Assert.Equal(1, double.Parse(v, System.Globalization.CultureInfo.InvariantCulture), 1e-9));
            Assert.Contains("SCALARS chargeOut double 1", lines);
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void ImportAfterAFailedAnalysisIsRefused()
    {
        // A relative permittivity of 0 makes the analysis fail with a "not positive" log line,
        // which the import then refuses.
        var s = Run("ZALVARENEditDielectric Air Relativepermittivityeps_r=0 _Enter", "ZALVARENAnalyze", Seen("Analysis failed"), "ZALVARENImportResults");

        Assert.Contains("Analysis did not finish correctly. Cannot import results.", s.Output);
        Assert.Equal("Failure", s.ResultOf("ZALVARENImportResults"));
        Assert.Equal(1, s.Data.ResultData.results.info.status);
        Assert.Contains("not positive", s.Data.ResultData.results.info.log.Last());
        // No object may carry a Charge attribute after the refused import.
        Assert.DoesNotContain(s.Doc.Objects, o => o.Attributes.GetUserString("ZALVAREN Charge") != null);
    }

    [Fact]
    public void ImportBeforeAnyAnalysisIsRefused()
    {
        // Without any model or analysis, the import fails with the unknown-error message.
        var s = new HostSession("ZALVARENImportResults", "Exit");

        Assert.Contains("No analysis has been started yet.\nError: ZALVAREN - Analysis Unknown Error: An unknown error during analysis occured.", s.Output);
        Assert.Equal("Failure", s.ResultOf("ZALVARENImportResults"));
    }
}
