using Rhino;
using Rhino.Commands;

namespace ZALVAREN;

/// <summary>
/// Writes the plug-in's messages to Rhino's command line, one line each, with the title (if any) in
/// front. Error and Result hand back the command result the caller returns.
/// </summary>
public static class Log
{
  public static Rhino.Commands.Result Error(string message, string title = "", RunMode mode = RunMode.Scripted)
  {
    Write("Error: ", message, title);
    return Rhino.Commands.Result.Failure;
  }

  public static Rhino.Commands.Result Result(Rhino.Commands.Result result)
  {
    return result;
  }

  public static Rhino.Commands.Result Result(bool success)
  {
    return success ? Rhino.Commands.Result.Success : Rhino.Commands.Result.Failure;
  }

  public static void Info(string message, string title = "", RunMode mode = RunMode.Scripted)
  {
    Write("", message, title);
  }

  public static void Debug(string message, string title = "", RunMode mode = RunMode.Scripted)
  {
    Write("Debug: ", message, title);
  }

  public static void Warning(string message)
  {
    Write("Warning: ", message, "");
  }

  /// <summary>
  /// Each level indents the line by two more spaces.
  /// </summary>
  public static void Trace(string message, int level = 0)
  {
    Write(new string(' ', 2 * level) + "Trace: ", message, "");
  }

  public static void Prompt(string message)
  {
    Write("", message, "");
  }

  /// <summary>
  /// Reports a parse failure; it does not throw, the caller returns false itself.
  /// </summary>
  public static void Exception(string message)
  {
    Write("Exception: ", message, "");
  }

  private static void Write(string kind, string message, string title)
  {
    RhinoApp.WriteLine(string.IsNullOrEmpty(title) ? kind + message : $"{kind}{title}: {message}");
  }
}
