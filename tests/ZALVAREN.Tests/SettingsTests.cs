/*
 * Types the plug-in's settings commands and checks the printed settings and the values kept in the
 * analysis problem and the display settings. The top menu and the Analysis menu open the submenus
 * named on the line. Each _Escape backs out of one menu level, which is why the top menu ends with
 * Cancel.
 */
using Xunit;

namespace ZALVAREN.Tests;

public class SettingsTests
{
    [Fact]
    public void SettingsMenuRunsTheChosenSubmenusUntilEscape()
    {
        // Each _Enter closes a submenu's options and each _Escape leaves a menu, so General under
        // Analysis and then Display both run within one command.
        var s = new HostSession("ZALVARENSettings Analysis General Threads=1 _Enter _Escape Display ShowMesh=On _Enter _Escape", "Exit");

        Assert.Equal(1, s.Data.AnalysisData.esProblem.numThreads);
        Assert.True(s.Data.Settings.display.showMesh);
        Assert.Equal("Cancel", s.ResultOf("ZALVARENSettings"));
    }

    [Fact]
    public void SettingsAnalysisOpensBem()
    {
        var s = new HostSession("ZALVARENSettingsAnalysis BEM FEorder=2 _Enter _Escape", "Exit");

        Assert.Contains("BEM settings: ", s.Output);
        Assert.Equal(2, s.Data.AnalysisData.esProblem.feOrder);
    }

    [Fact]
    public void GeneralSetsThreads()
    {
        var s = new HostSession("ZALVARENSettingsAnalysisGeneral Threads=1 _Enter", "Exit");

        Assert.Contains("General options ( Threads=1 ): _Enter", s.Output);
        Assert.Equal(1, s.Data.AnalysisData.esProblem.numThreads);
    }

    [Fact]
    public void BemSetsOrderFmmAndTree()
    {
        // FEorder, FMMdegree, Leafsize and LeafQuadrature set feOrder, fmm.degree, tree.leafSize
        // and fmm.leafQuadratureOrder. Adaptive is not typed and reads true.
        var s = new HostSession("ZALVARENSettingsAnalysisBEM FEorder=0 FMMdegree=7 Leafsize=50 LeafQuadrature=10 _Enter", "Exit");

        Assert.Contains("BEM settings: Quadrature: ", s.Output);
        Assert.Contains("FMM: degree=7, leafQuadratureOrder=10, adaptive=True, leafSize=50, order: 0", s.Output);
        var es = s.Data.AnalysisData.esProblem;
        Assert.Equal((0, 7, 50, 10, true), (es.feOrder, es.bem.fmm.degree, es.bem.tree.leafSize, es.bem.fmm.leafQuadratureOrder, es.bem.tree.adaptive));
    }

    [Fact]
    public void SolverSetsSystemSolver()
    {
        var s = new HostSession("ZALVARENSettingsAnalysisSolver rTol=1e-6 maxIter=50 verbose=Off _Enter", "Exit");

        // aTol is not typed, so 1E-14 is the value already held, printed alongside.
        Assert.Contains("System solver settings: rTol=1E-06, aTol=1E-14, maxIter=50, verbose=False", s.Output);
        var solver = s.Data.AnalysisData.esProblem.systemSolver;
        Assert.Equal((1e-6, 50, false), (solver.rtol, solver.maxIter, solver.verbose));
    }

    [Fact]
    public void PostprocessingKeepsVtkFlagAndFileBasename()
    {
        var file = Path.Combine(Path.GetTempPath(), "zalvaren-out", "result.vtk");
        // The second command only presses _Enter, so it prints what the first one kept. The
        // printed basename is the file path without the .vtk extension.
        var s = new HostSession($"ZALVARENSettingsAnalysisPostprocessing VTK=Off Filename \"{file}\" _Enter", "ZALVARENSettingsAnalysisPostprocessing _Enter", "Exit");

        // An option's value shows only option-name characters, so dots and separators are dropped.
        Assert.Contains("( VTK=On  Filename=ZALVARENPostProcessvtk )", s.Output);
        Assert.DoesNotContain($"Filename={file}", s.Output);
        var basename = Path.Combine(Path.GetTempPath(), "zalvaren-out", "result");
        Assert.Equal(2, s.Output.Split($"Postprocessing settings: VTK output=False, File basename={basename}\n").Length - 1);
        Assert.Equal((false, basename), (s.Data.AnalysisData.esProblem.postProc.vtk, s.Data.AnalysisData.esProblem.postProc.outBasename));
    }

    [Fact]
    public void DisplaySetsMeshFlags()
    {
        var s = new HostSession("ZALVARENSettingsDisplay ShowMesh=On ShowMeshVertices=On Linethickness=3 _Enter", "Exit");

        var display = s.Data.Settings.display;
        Assert.Equal((true, true, 3), (display.showMesh, display.showMeshVertices, display.meshLineThickness));
        // The typed values are kept although the command's result is Cancel.
        Assert.Equal("Cancel", s.ResultOf("ZALVARENSettingsDisplay"));
    }
}
