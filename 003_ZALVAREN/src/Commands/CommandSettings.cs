/*
 * Settings commands are built as nested command-line menus. Settings offers Display, Analysis and
 * Results, and Analysis in turn offers General, BEM, Solver and Postprocessing. Each menu reaches
 * the next through its public static Run, so one menu can call another directly. Each leaf command
 * reads its current values from the plugin's shared data and offers them as options. It keeps
 * prompting until the prompt returns Failure or Cancel, then writes the chosen values straight
 * back into that shared data. Display changes are also pushed to the mesh conduit and redrawn,
 * while the analysis leaves change the AnalysisData that later analysis steps read.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Runtime;
using System.Collections.Generic;
using ZALVAREN.AnalysisDataYaml;
using ZALVAREN.Conduits;
using ZALVAREN.Extensions;
using CommandLine = ZALVAREN.UI.CommandLine;
using Option = ZALVAREN.UI.Option;
using static ZALVAREN.UI.CommandLine;

namespace ZALVAREN.Commands
{

    /// <summary>
    /// Top-level settings menu; it loops so the user can visit several sections in one run of the
    /// command.
    /// </summary>
    public class Settings : Rhino.Commands.Command
    {
        public override string EnglishName => Name;

        public static string Name => "ZALVARENSettings";
        protected override string CommandContextHelpUrl
        {
            get { return ZALVAREN.Help.LocalHTML(Name); }
        }


        protected override Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            return Run(doc, mode);
        }

        /// <summary>
        /// Returns only when the menu prompt itself fails or is cancelled, or when an index outside
        /// 0..2 comes back. The results of the submenus are ignored, so cancelling a submenu comes
        /// back to this menu rather than closing it.
        /// </summary>
        public static Result Run(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            ZALVARENPlugin.ZALVARENPlugin plugin = ZALVARENPlugin.ZALVARENPlugin.Instance;

            string[] options = new string[]{
                "Display",
                "Analysis",
                "Results"
            };

            int index = 0;
            Rhino.Commands.Result res = Rhino.Commands.Result.Success;
            while (res.ToBool())
            {
                // Option 0 (Display) is offered as the default each time the menu is shown.
                res = CommandLine.Option("Settings", options, 0, out index);
                if (!res.ToBool())
                    return Log.Result(res);
                switch (index)
                {
                    case 0:
                        SettingsDisplay.Run(doc, mode);
                        break;
                    case 1:
                        SettingsAnalysis.Run(doc, mode);
                        break;
                    case 2:
                        SettingsResults.Run(doc, mode);
                        break;
                    // An unexpected index sets Failure, which ends the while loop and is then
                    // returned.
                    default:
                        res = Rhino.Commands.Result.Failure;
                        Log.Result(res);
                        break;
                }
            }

            return res;
        }
    }
    public class SettingsDisplay : Rhino.Commands.Command
    {
        public override string EnglishName => Name;

        public static string Name => "ZALVARENSettingsDisplay";
        protected override string CommandContextHelpUrl
        {
            get { return ZALVAREN.Help.LocalHTML(Name); }
        }


        protected override Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            return Run(doc, mode);
        }

        public static Result Run(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            ZALVARENPlugin.ZALVARENPlugin plugin = ZALVARENPlugin.ZALVARENPlugin.Instance;
            ConduitContainer container = plugin.Data.Conduits;
            // display is the stored settings object; the options below start from its values and
            // are written back into it after the prompt ends.
            ZALVAREN.Settings.Display display = plugin.Data.Settings.display;

            // create options
            List<Option> options = new List<Option>();
            Option showMesh = Option.OptionBool("Show mesh", display.showMesh);
            Option showMeshVertices = Option.OptionBool("Show mesh vertices", display.showMeshVertices);
            Option lineThickness = Option.OptionInt("Line thickness", display.meshLineThickness);

            options.Add(showMesh);
            options.Add(showMeshVertices);
            options.Add(lineThickness);

            Result res = Result.Nothing;
            // The prompt repeats until CommandLine.Options reports Failure or Cancel, and any
            // other result keeps it open, so cancelling is the normal way out. The values are then
            // copied back whatever ended the loop, so edits made before cancelling are kept.
            while (res != Result.Failure && res != Result.Cancel)
            {
                res = CommandLine.Options("Display options", options);
            }

            // update options
            display.showMesh = showMesh.GetBool();
            display.showMeshVertices = showMeshVertices.GetBool();
            display.meshLineThickness = lineThickness.GetInt();

            // update conduit
            ConduitBase conduit = container[LabelType.MESH];
            // vertexConduit is cast to ZALVAREN.Conduits.Mesh below, so the MESH entry of the
            // container must hold that type or the cast throws InvalidCastException.
            ConduitBase vertexConduit = container[LabelType.MESH];
            conduit.Enabled = showMesh.GetBool();
            ((ZALVAREN.Conduits.Mesh)vertexConduit).EnabledVertices = showMeshVertices.GetBool();
            // The line thickness is set on every object currently held by the mesh conduit.
            foreach (var conduitObject in conduit.Objects)
                conduitObject.Properties.Thickness = lineThickness.GetInt();

            // Redraw so the conduit changes appear at once; the log line then records the stored
            // display settings.
            doc.Views.Redraw();
            Log.Info(display.ToString());
            // The result returned is the Cancel or Failure that ended the prompt, even though the
            // settings were applied.
            return Log.Result(res);
        }
    }
    public class SettingsAnalysis : Rhino.Commands.Command
    {
        public override string EnglishName => Name;

        public static string Name => "ZALVARENSettingsAnalysis";
        protected override string CommandContextHelpUrl
        {
            get { return ZALVAREN.Help.LocalHTML(Name); }
        }


        protected override Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            return Run(doc, mode);
        }

        /// <summary>
        /// Works like Settings.Run: submenu results are ignored, and only a failed or cancelled
        /// menu prompt, or an index outside 0..3, ends the loop.
        /// </summary>
        public static Result Run(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            ZALVARENPlugin.ZALVARENPlugin plugin = ZALVARENPlugin.ZALVARENPlugin.Instance;

            string[] options = new string[]{
                "General",
                "BEM",
                "Solver",
                "Postprocessing"
            };
            int index = 0;
            Rhino.Commands.Result res = Rhino.Commands.Result.Success;
            while (res.ToBool())
            {
                res = CommandLine.Option("Anaysis Settings", options, 0, out index);
                if (!res.ToBool())
                    return Log.Result(res);
                switch (index)
                {
                    case 0:
                        SettingsAnalysisGeneral.Run(doc, mode);
                        break;
                    case 1:
                        SettingsAnalysisBEM.Run(doc, mode);
                        break;
                    case 2:
                        SettingsAnalysisSolver.Run(doc, mode);
                        break;
                    case 3:
                        SettingsAnalysisPostprocessing.Run(doc, mode);
                        break;
                    default:
                        res = Rhino.Commands.Result.Failure;
                        Log.Result(res);
                        break;
                }
            }

            return res;
        }
    }
    public class SettingsAnalysisGeneral : Rhino.Commands.Command
    {
        public override string EnglishName => Name;

        public static string Name => "ZALVARENSettingsAnalysisGeneral";
        protected override string CommandContextHelpUrl
        {
            get { return ZALVAREN.Help.LocalHTML(Name); }
        }


        protected override Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            return Run(doc, mode);
        }

        public static Result Run(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            AnalysisData analysisData = ZALVARENPlugin.ZALVARENPlugin.Instance.Data.AnalysisData;
            // Each analysis leaf needs loaded AnalysisData and returns Failure without prompting
            // when it is null.
            if (analysisData == null)
                return Log.Result(Rhino.Commands.Result.Failure);


            // create options
            List<Option> options = new List<Option>();

            // Upper thread limit is the processor count capped at 8, for example 4 on a 4-core
            // machine and 8 on a 16-core one.
            int maxThreads = System.Math.Min(System.Environment.ProcessorCount, 8);
            // A stored count below 1 is replaced by that maximum before it becomes the option's
            // default.
            if (analysisData.esProblem.numThreads < 1)
                analysisData.esProblem.numThreads = maxThreads;
            // The option limits the user's choice to 1..maxThreads.
            Option threads = Option.OptionInt("Threads", analysisData.esProblem.numThreads, 1, maxThreads, "Number of threads for analysis");

            options.Add(threads);

            Result res = Result.Nothing;
            while (res != Result.Failure && res != Result.Cancel)
            {
                res = CommandLine.Options("General options", options);
            }

            // update options
            analysisData.esProblem.numThreads = threads.GetInt();

            return Log.Result(res);
        }
    }
    public class SettingsAnalysisBEM : Rhino.Commands.Command
    {
        public override string EnglishName => Name;

        public static string Name => "ZALVARENSettingsAnalysisBEM";
        protected override string CommandContextHelpUrl
        {
            get { return ZALVAREN.Help.LocalHTML(Name); }
        }


        protected override Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            return Run(doc, mode);
        }

        public static Result Run(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            AnalysisData analysisData = ZALVARENPlugin.ZALVARENPlugin.Instance.Data.AnalysisData;
            if (analysisData == null)
                return Log.Result(Rhino.Commands.Result.Failure);

            ESProblem esProblem = analysisData.esProblem;


            // create options
            List<Option> options = new List<Option>();
            // Ranges enforced by the options: FE order 0..2, FMM degree 2..20, leaf size 1..10000
            // and leaf quadrature order 2..30.
            Option feOrder = Option.OptionInt("FE order", esProblem.feOrder, 0, 2, "Finite Element order for BEM");
            Option fmmDegree = Option.OptionInt("FMM degree", analysisData.esProblem.bem.fmm.degree, 2, 20, "FMM expansion degree");
            Option leafSize = Option.OptionInt("Leafsize", analysisData.esProblem.bem.tree.leafSize, 1, 10000, "FMM maximal leaf size");
            Option leafQuadrature = Option.OptionInt("Leaf Quadrature", analysisData.esProblem.bem.fmm.leafQuadratureOrder, 2, 30, "FMM leaf quadrature order");

            options.Add(feOrder);
            options.Add(fmmDegree);
            options.Add(leafSize);
            options.Add(leafQuadrature);

            Result res = Result.Nothing;
            while (res != Result.Failure && res != Result.Cancel)
            {
                res = CommandLine.Options("Set up system solver", options);
            }

            // update options
            analysisData.esProblem.feOrder = feOrder.GetInt();
            analysisData.esProblem.bem.fmm.degree = fmmDegree.GetInt();
            // The adaptive tree is switched on every time these settings are confirmed; no option
            // exposes it.
            analysisData.esProblem.bem.tree.adaptive = true;
            analysisData.esProblem.bem.tree.leafSize = leafSize.GetInt();
            analysisData.esProblem.bem.fmm.leafQuadratureOrder = leafQuadrature.GetInt();

            // The values are already stored when this check runs, so returning the Log.Error
            // result here still leaves them in the analysis data.
            if (analysisData.esProblem.bem.fmm.leafQuadratureOrder > 30)
                return Log.Error("FMM leaf quadrature order " + analysisData.esProblem.bem.fmm.leafQuadratureOrder + " is too high");


            // Logs the whole BEM block together with the FE order.
            Log.Info($"BEM settings: {analysisData.esProblem.bem}, order: {esProblem.feOrder}");
            return Log.Result(res);
        }
    }
    public class SettingsAnalysisSolver : Rhino.Commands.Command
    {
        public override string EnglishName => Name;

        public static string Name => "ZALVARENSettingsAnalysisSolver";
        protected override string CommandContextHelpUrl
        {
            get { return ZALVAREN.Help.LocalHTML(Name); }
        }


        protected override Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            return Run(doc, mode);
        }

        public static Result Run(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            AnalysisData analysisData = ZALVARENPlugin.ZALVARENPlugin.Instance.Data.AnalysisData;
            if (analysisData == null)
                return Log.Result(Rhino.Commands.Result.Failure);

            AnalysisDataYaml.Solver systemSolver = analysisData.esProblem.systemSolver;

            // create options
            List<Option> options = new List<Option>();
            // Tolerances are bounded to 1e-18..0.1 and iterations to 1..10000; verbose is a plain
            // on/off toggle.
            Option rTol = Option.OptionDouble("rTol", systemSolver.rtol, 1e-18, 0.1, "Relative system solver tolerance");
            Option aTol = Option.OptionDouble("aTol", systemSolver.atol, 1e-18, 0.1, "Absolute system solver tolerance");
            Option maxIter = Option.OptionInt("maxIter", systemSolver.maxIter, 1, 10000, "Maximal number of system solver iterations");
            Option verbose = Option.OptionBool("verbose", systemSolver.verbose);

            options.Add(rTol);
            options.Add(aTol);
            options.Add(maxIter);
            options.Add(verbose);

            Result res = Result.Nothing;
            while (res != Result.Failure && res != Result.Cancel)
            {
                res = CommandLine.Options("Set up system solver", options);
            }

            // update options
            systemSolver.rtol = rTol.GetDouble();
            systemSolver.atol = aTol.GetDouble();
            systemSolver.maxIter = maxIter.GetInt();
            systemSolver.verbose = verbose.GetBool();


            Log.Info($"System solver settings: {analysisData.esProblem.systemSolver}");
            return Log.Result(res);
        }
    }
    public class SettingsAnalysisPostprocessing : Rhino.Commands.Command
    {
        public override string EnglishName => Name;

        public static string Name => "ZALVARENSettingsAnalysisPostprocessing";
        protected override string CommandContextHelpUrl
        {
            get { return ZALVAREN.Help.LocalHTML(Name); }
        }


        protected override Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            return Run(doc, mode);
        }

        public static Result Run(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            AnalysisData analysisData = ZALVARENPlugin.ZALVARENPlugin.Instance.Data.AnalysisData;
            if (analysisData == null)
                return Log.Result(Rhino.Commands.Result.Failure);

            AnalysisDataYaml.PostProc postProc = analysisData.esProblem.postProc;


            // create options
            List<Option> options = new List<Option>();

            Option vtk = Option.OptionBool("VTK", postProc.vtk);

            // output filename path
            string path = System.IO.Path.GetDirectoryName(postProc.outBasename);
            // The stored basename is split into a folder and a file name so the path option can
            // start in that folder; for example "D:\runs\case1" gives folder "D:\runs" and file
            // "case1".
            string file = System.IO.Path.GetFileName(postProc.outBasename);
            string extension = System.IO.Path.GetExtension(postProc.outBasename);
            // ChangeExtension gives the suggested file name a .vtk extension in place of any other
            // one, so "case1" and "case1.txt" both become "case1.vtk".
            if (!System.IO.Path.HasExtension(postProc.outBasename) || extension != "vtk")
                file = System.IO.Path.ChangeExtension(file, ".vtk");

            // The path option is set up as a save dialog, with VTK files as the first filter and
            // all files as the fallback.
            Option fileName = Option.OptionPath("Filename", file, path, "VTK-Files (*.vtk)|*.vtk|All files (*.*)|*.*", "Filename for solver output files", saveDialog: true);

            options.Add(vtk);
            options.Add(fileName);


            Result res = Result.Nothing;
            while (res != Result.Failure && res != Result.Cancel)
            {
                res = CommandLine.Options("Set up solver postprocessing", options);
            }
            Log.Result(res);

            // The VTK flag and the basename are written back whatever ended the prompt, as in the
            // other settings commands.
            postProc.vtk = vtk.GetBool();
            // The path is stored without extension, for example "C:\res\out" from
            // "C:\res\out.vtk".
            postProc.outBasename = System.IO.Path.ChangeExtension(fileName.GetPath(), null);

            Log.Info($"Postprocessing settings: VTK output={analysisData.esProblem.postProc.vtk}, File basename={analysisData.esProblem.postProc.outBasename}");
            return Log.Result(res);
        }
    }
}
