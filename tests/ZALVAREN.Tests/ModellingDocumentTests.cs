/*
 * Checks how the plug-in fits into the host's document: its properties page, saving to and opening
 * .3dm files, the reset command, and the warnings raised when grouped surfaces are moved or
 * deleted. Each test builds BoxA and mixes host commands such as Properties, Save, Open and List
 * with plug-in commands. It then reads the output, or the plug-in and brep data kept when the
 * document closed.
 */
using Xunit;
using static ZALVAREN.Tests.HostSession;

namespace ZALVAREN.Tests;

/// <summary>The plug-in's part in the document: properties page, saving, reset and document events.</summary>
public class ModellingDocumentTests
{
    [Fact]
    public void PropertiesPageShowsZalvarenSurfacesOnly()
    {
        // A-Top is face 2 of BoxA and is assigned to Top, so its page shows surface 2 and
        // electrode Top. The plain mesh M gets no ZALVAREN page.
        var s = new HostSession([.. BoxA, "ZALVARENAddElectrode Top 1", "ZALVARENAssignToElectrode A-* _Enter Top No",
            "MeshPlane M 20,0,0 30,0,0 20,10,0 2 2", "Properties A-Top _Enter", "Properties M _Enter", "Exit"]);

        Assert.Contains("Page ZALVAREN:\n  PropertiesPageControl\n    DynamicLayout\n      Label: ZALVAREN Object Properties\n      Panel\n"
            + "      RichTextArea:\n        Object #1\n        Name: A-Top\n        Surface: 2\n        Electrodes: Top\n", s.Output);
        Assert.Contains("Object M: mesh on layer 'Default'\nPage ZALVAREN: not shown for these objects\n", s.Output);
    }

    [Fact]
    public void SaveAndOpenKeepThePluginDataAndTheBrepData()
    {
        // A fresh GUID in the name keeps files from different runs apart, and the finally block
        // deletes the file even when an assertion fails.
        string file = Path.Combine(Path.GetTempPath(), $"zalvaren-{Guid.NewGuid():N}.3dm");
        try
        {
            // Reset clears the data before Open, so each value checked afterwards must come back
            // from the file. That covers voltage 2, regions 1 to 6, the 9 nodes of the 2 by 2 mesh
            // plane (3 by 3) and line thickness 3.
            var s = new HostSession([.. BoxA, "ZALVARENAddElectrode Top 2", "ZALVARENAssignToElectrode A-* _Enter Top No",
                "ZALVARENMeshAll Linear", "MeshPlane M 20,0,0 30,0,0 20,10,0 2 2", "ZALVARENSetEvaluationMesh M _Enter",
                "ZALVARENSettingsDisplay LineThickness=3 _Enter", $"Save \"{file}\"", "ZALVARENReset _Enter", $"Open \"{file}\"", "List", "Exit"]);

            Assert.Equal(("Top", 2.0), (s.Data.Electrodes.Single().name, s.Data.Electrodes.Single().voltage));
            Assert.Equal([1, 2, 3, 4, 5, 6], s.Data.Electrodes.Single().regionIds);
            Assert.Equal([1, 2, 3, 4, 5, 6], s.Data.AnalysisData.GetRegionIds());
            Assert.Equal(9, s.Data.EvalData.numNodes);
            Assert.Equal(3, s.Data.Settings.display.meshLineThickness);
            // A-Top's 16 mesh faces come from the linear meshing and are restored with the brep's
            // user data.
            Assert.Equal(16, s.EBrep("A-Top").EMesh.Mesh.Faces.Count);
            Assert.Contains("  A-Top (surface) layer 'Default' groups 'ZALVAREN-BoxA'\n    user text ZALVAREN-Group = ZALVAREN-BoxA\n"
                + "    geometry user data BrepUserData\n", s.Output[s.Output.LastIndexOf("Command: List")..]);
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void TemplateGeometryOnlyAndSelectedOnlySavesLeaveOutThePluginData()
    {
        string dir = Directory.CreateTempSubdirectory("zalvaren").FullName;
        try
        {
            // The template, geometry-only and selected-only files are each reopened and listed, so
            // three listings report no electrodes even though Top existed when they were saved.
            var s = new HostSession([.. BoxA, "ZALVARENAddElectrode Top 1",
                $"Save Template=Yes \"{dir}/t\"", $"Save GeometryOnly=Yes \"{dir}/g\"", $"Save SelectedOnly=Yes \"{dir}/s\" A-Top _Enter",
                $"Open \"{dir}/t.3dm\"", "ZALVARENListMaterial", $"Open \"{dir}/g.3dm\"", "ZALVARENListMaterial", "List",
                $"Open \"{dir}/s.3dm\"", "ZALVARENListMaterial", "Exit"]);

            // Splitting on the marker gives one more piece than there are matches, hence the minus
            // one.
            Assert.Equal(3, s.Output.Split("  Electrodes: none\n").Length - 1);
            Assert.DoesNotContain("geometry user data", s.Output);
            // Only the picked A-Top went into the selected-only file.
            Assert.Contains("Opened s.3dm with 1 objects.", s.Output);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void ResetClearsThePluginDataAndDeletesItsObjects()
    {
        // The visualization adds objects that Reset must delete. The later List then counts 6
        // objects, the box faces alone, none of them carrying user data.
        var s = new HostSession([.. BoxA, "ZALVARENAddElectrode Top 1", "ZALVARENVisualizeEdgeConformance",
            "ZALVARENReset _Enter", "List", "ZALVARENListMaterial", "Exit"]);

        Assert.Contains("6 objects in the untitled document:", s.Output);
        Assert.DoesNotContain("user data", s.Output[s.Output.LastIndexOf("Command: List")..]);
        Assert.Empty(s.Data.Electrodes);
        Assert.Empty(s.Data.AnalysisData.GetRegionIds());
        Assert.Null(s.EBrep("A-Top"));
    }

    [Fact]
    public void EditingSurfacesOrTheirGroupWarns()
    {
        // Moving A-Top warns for its own region 2. Deleting it changes the BoxA group, which warns
        // for the other regions in that group, 1 and 3 among them.
        var s = new HostSession([.. BoxA, "Move A-Top _Enter 0,0,0 0,0,1", "Delete A-Top _Enter", "Exit"]);

        Assert.Contains("Warning: ZALVAREN region 2 affected by geometry modification. ZALVAREN data may have become obsolete.\n"
            + "Moved 1 of 1 objects.", s.Output);
        Assert.Contains("Warning: ZALVAREN region 1 affected by group change of ZALVAREN-BoxA\n"
            + "Warning: ZALVAREN region 3 affected by group change of ZALVAREN-BoxA\n", s.Output);
        Assert.Contains("Group 'ZALVAREN-BoxA' has been modified\nDeleted 1 objects.", s.Output);
    }
}
