/*
 * Rhino command that offers four help actions on the command line: printing plugin info, opening
 * the documentation page, opening the Python examples folder in the system file browser, or
 * listing the plugin's commands sorted by name.
 */
using System.Linq;
using System.Runtime.InteropServices;
using Rhino.Commands;
using System.IO;
using Result = Rhino.Commands.Result;


namespace ZALVAREN.Commands
{
  public class Help : Command
  {
    public override string EnglishName => Name;
    public static string Name => "ZALVARENHelp";
    protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);

    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      ZALVARENPlugin.ZALVARENPlugin plugin = ZALVARENPlugin.ZALVARENPlugin.Instance;

      Log.Info("You can find inline help for ZALVAREN commands in the Rhino help panel.");


      string[] options = { "Info", "Documentation", "Examples", "Commands" };

      int index = -1;

      // The prompt's result is not checked, so any index that matches no case falls through the
      // switch and the command still returns Success.
      var result = ZALVAREN.UI.CommandLine.Option("Open", options, -1, out index);

      switch (index)
      {
      case 0:  // Info
        Log.Info(plugin.Info());
        Log.Info("");
        break;
      case 1:  // Documentation
        // Windows opens the help URL through the shell and macOS through 'open'; on other
        // platforms nothing is started.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
          System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(CommandContextHelpUrl) { UseShellExecute = true });
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
          System.Diagnostics.Process.Start("open", CommandContextHelpUrl);
        break;
      case 2:  // Examples
        string pluginPath = ZALVAREN.Help.PluginRoot();
        // The examples are in the 'Python' folder under the plugin root, opened with Explorer on
        // Windows or with 'open' on macOS.
        string pythonPath = Path.Combine(pluginPath, "Python");
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
          System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer", pythonPath));
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
          System.Diagnostics.Process.Start("open", pythonPath);
        break;
      case 3:  // Commands
        var commands = plugin.GetCommands().OrderBy(cmd => cmd.EnglishName);
        Log.Info("ZALVAREN commands:");
        foreach (var cmd in commands)
        {
          Log.Info($"  {cmd.EnglishName}");
        }
        break;
      }
      return Result.Success;
    }
  }
}
