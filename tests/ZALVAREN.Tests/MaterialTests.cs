/*
 * Runs the plug-in's material commands through HostSession scripts: adding, editing, removing and
 * listing electrodes, dielectrics and floating conductors. Each script ends with Exit, so the
 * document closes and the plug-in data is kept. The test then checks the printed lines and the
 * Electrodes, Dielectrics and Floatings lists. Ids in the expected text count up in the order
 * items are added, starting at 1, because Air already holds dielectric id 0.
 */
using Xunit;

namespace ZALVAREN.Tests;

public class MaterialTests
{
    [Fact]
    public void AddElectrodeAsksAgainForARepeatedName()
    {
        // The second line repeats 'Top', so the command asks for a name again; 'Bottom' answers
        // that prompt and '0' becomes its voltage, giving it id 2 after Top's id 1.
        var s = new HostSession("ZALVARENAddElectrode Top 1", "ZALVARENAddElectrode Top Bottom 0", "Exit");

        Assert.Contains("'Top' is already used. Please choose an unique name.", s.Output);
        Assert.Contains("Successfully added electrode 'Bottom': id=2, voltage=0, surfaces=[]", s.Output);
        Assert.Equal(new[] { ("Top", 1, 1.0), ("Bottom", 2, 0.0) }, s.Data.Electrodes.Select(e => (e.name, e.id, e.voltage)));
    }

    [Fact]
    public void CancelAfterARepeatedNameEndsTheAdd()
    {
        var s = new HostSession("ZALVARENAddElectrode Top 1", "ZALVARENAddElectrode Top _Escape",
            "ZALVARENAddFloating Top _Escape", "ZALVARENListMaterial", "Exit");

        // ResultOf with index 1 picks the second ZALVARENAddElectrode result line, because the
        // first run succeeded and printed its own result first.
        Assert.Equal(("Cancel", "Cancel"), (s.ResultOf("ZALVARENAddElectrode", 1), s.ResultOf("ZALVARENAddFloating")));
        Assert.Contains("Materials and boundary conditions", s.Output);
        Assert.Equal(new[] { "Top" }, s.Data.Electrodes.Select(e => e.name));
        Assert.Empty(s.Data.Floatings);
    }

    [Fact]
    public void AddDielectricTakesPermittivity()
    {
        var s = new HostSession("ZALVARENAddDielectric Glass 4", "Exit");

        Assert.Contains("Successfully added dielectric material 'Glass': id=1, epsR=4", s.Output);
        Assert.Equal(("Glass", 1, 4.0), s.Data.Dielectrics.Select(d => (d.name, d.id, d.epsR)).Last());
    }

    [Fact]
    public void AddFloatingDefaultsToNoCharge()
    {
        // _Enter accepts the default at the charge prompt, and the assertions pin that default to
        // 0.
        var s = new HostSession("ZALVARENAddFloating Shield _Enter", "Exit");

        Assert.Equal("Success", s.ResultOf("ZALVARENAddFloating"));
        var floating = Assert.Single(s.Data.Floatings);
        Assert.Equal(("Shield", 1, 0.0), (floating.name, floating.id, floating.charge));
    }

    [Fact]
    public void AddMaterialRunsTheChosenAdd()
    {
        // ZALVARENAddMaterial takes the kind as its first answer and passes the rest of the line
        // on to that add. The charge 2e-9 prints as 2E-09, the default text form of that double.
        var s = new HostSession("ZALVARENAddMaterial Floating Shield 2e-9", "Exit");

        Assert.Contains("Successfully added floating conductor 'Shield': id=1, charge=2E-09, surfaces=[]", s.Output);
        Assert.Equal(2e-9, Assert.Single(s.Data.Floatings).charge);
    }

    [Fact]
    public void ListMaterialPrintsEveryList()
    {
        var s = new HostSession("ZALVARENAddElectrode Top 1", "ZALVARENListMaterial", "Exit");

        // Slicing from the heading drops the start-up text, so StartsWith can check the whole
        // listing in order. Air appears in it although only an electrode was added.
        var list = s.Output[s.Output.IndexOf("Materials and boundary conditions")..];
        Assert.StartsWith("Materials and boundary conditions for the electrostatic model in this document:\n"
            + "  Electrodes:\n    - 'Top': id=1, voltage=1, surfaces=[]\n"
            + "  Dielectric material:\n    - 'Air': id=0, epsR=1, surfaces=[], orientations=[]\n"
            + "  Floating conductors: none\n", list);
    }

    [Fact]
    public void EditElectrodeRenamesAndSetsVoltage()
    {
        // Voltage=5 sets an option in place, Name then takes 'Upper' as the new name, and _Enter
        // ends the option loop, giving a single edited electrode with id 1 unchanged.
        var s = new HostSession("ZALVARENAddElectrode Top 1", "ZALVARENEditElectrode Top Voltage=5 Name Upper _Enter", "Exit");

        Assert.Contains("Electrode 'Upper': id=1, voltage=5, surfaces=[] edited.", s.Output);
        Assert.Equal(("Upper", 5.0), s.Data.Electrodes.Select(e => (e.name, e.voltage)).Single());
    }

    [Fact]
    public void EditOnAnEmptyListFailsWithIndexError()
    {
        // With no electrodes, _Enter picks from an empty list. The host reports the exception and
        // a Failure result, and the session goes on to Exit.
        var s = new HostSession("ZALVARENEditElectrode _Enter", "Exit");

        Assert.Contains("Command ZALVARENEditElectrode raised System.ArgumentOutOfRangeException", s.Output);
        Assert.Equal("Failure", s.ResultOf("ZALVARENEditElectrode"));
        Assert.Empty(s.Data.Electrodes);
    }

    [Fact]
    public void EditDielectricSetsPermittivity()
    {
        var s = new HostSession("ZALVARENAddDielectric Glass 4", "ZALVARENEditDielectric Glass Relativepermittivityeps_r=3 _Enter", "Exit");

        // Only the tail of the printed line, from the name onward, is matched.
        Assert.Contains("Glass': id=1, epsR=3, surfaces=[], orientations=[] edited.", s.Output);
        Assert.Equal(3.0, s.Data.Dielectrics.Single(d => d.name == "Glass").epsR);
    }

    [Fact]
    public void EditFloatingSetsCharge()
    {
        var s = new HostSession("ZALVARENAddFloating Shield 0", "ZALVARENEditFloating Shield Charge=1e-9 _Enter", "Exit");

        Assert.Contains("Floating conductor 'Shield': id=1, charge=1E-09, surfaces=[] edited.", s.Output);
        Assert.Equal(1e-9, Assert.Single(s.Data.Floatings).charge);
    }

    [Fact]
    public void EditMaterialRunsTheChosenEdit()
    {
        var s = new HostSession("ZALVARENAddElectrode Top 1", "ZALVARENEditMaterial Electrode Top Voltage=6 _Enter", "Exit");

        Assert.Equal("Success", s.ResultOf("ZALVARENEditMaterial"));
        Assert.Equal(6.0, Assert.Single(s.Data.Electrodes).voltage);
    }

    [Fact]
    public void RemoveElectrodeListsTheRest()
    {
        var s = new HostSession("ZALVARENAddElectrode Top 1", "ZALVARENAddElectrode Bottom 0", "ZALVARENRemoveElectrode Top", "Exit");

        // The removal message is followed at once by the remaining electrodes, so this also checks
        // that Bottom keeps id 2 after Top is gone.
        Assert.Contains("Successfully removed electrode 'Top' from the model\nElectrodes left in the model:\n- 'Bottom': id=2", s.Output);
        Assert.Equal("Bottom", Assert.Single(s.Data.Electrodes).name);
    }

    [Fact]
    public void RemoveIsRefusedWhileRegionsAreAssigned()
    {
        // BoxA's six faces are assigned to Top, with No at the follow-up prompt, so Top holds
        // regions 1 to 6 when its removal is tried.
        var s = new HostSession([.. HostSession.BoxA, "ZALVARENAddElectrode Top 1", "ZALVARENAssignToElectrode A-* _Enter Top No",
            "ZALVARENRemoveElectrode Top", "Exit"]);

        Assert.Contains("Cannot remove electrode since it's still assigned to following regions: 1,2,3,4,5,6", s.Output);
        Assert.Equal("Failure", s.ResultOf("ZALVARENRemoveElectrode"));
        // The refused removal leaves both the electrode and its region list as they were.
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, Assert.Single(s.Data.Electrodes).regionIds);
    }

    [Fact]
    public void RemoveDielectricKeepsAir()
    {
        var s = new HostSession("ZALVARENAddDielectric Glass 4", "ZALVARENRemoveDielectric Glass", "Exit");

        Assert.Contains("Successfully removed dielectric material 'Glass' from the model", s.Output);
        // Air is built in and stays after the only added dielectric is removed.
        Assert.Equal("Air", Assert.Single(s.Data.Dielectrics).name);
    }

    [Fact]
    public void RemoveFloatingEmptiesTheList()
    {
        var s = new HostSession("ZALVARENAddFloating Shield 0", "ZALVARENRemoveFloating Shield", "Exit");

        // An emptied list prints the none message instead of a list.
        Assert.Contains("No floating conductors in the model", s.Output);
        Assert.Empty(s.Data.Floatings);
    }

    [Fact]
    public void RemoveMaterialRunsTheChosenRemove()
    {
        var s = new HostSession("ZALVARENAddElectrode Top 1", "ZALVARENRemoveMaterial Electrode Top", "Exit");

        Assert.Equal("Success", s.ResultOf("ZALVARENRemoveMaterial"));
        Assert.Empty(s.Data.Electrodes);
    }
}
