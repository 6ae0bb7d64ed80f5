using Rhino.Commands;

namespace ZALVAREN;

/// <summary>
/// Maps solver status codes to Rhino command results and logs a message for each; only SUCCESS
/// yields Result.Success.
/// </summary>
public class ResultStatus
{
  public static Rhino.Commands.Result Message(int status, RunMode mode)
  {
    // Any int is accepted by the cast; values with no named member fall to the default branch.
    return Message((ResultCodes.Status)status, mode);
  }

  public static Rhino.Commands.Result Message(ResultCodes.Status status, RunMode mode)
  {
    switch (status)
    {
      case ResultCodes.Status.SUCCESS:
        // Success is logged at debug level in scripted mode, so it never prompts the user whatever
        // mode the caller passed.
        Log.Debug("Result status: " + status.ToString(), "", RunMode.Scripted);
        return Rhino.Commands.Result.Success;

      case ResultCodes.Status.FAILURE:
        Log.Error("Analysis did not finish correctly. Cannot import results.",
          "ZALVAREN - Analysis Error", mode);
        return Rhino.Commands.Result.Failure;

      case ResultCodes.Status.ERROR_MEMORY:
        Log.Error("Analysis ran out of memory.",
          "ZALVAREN - Analysis Memory Error", mode);
        return Rhino.Commands.Result.Failure;

      case ResultCodes.Status.ERROR_LICENSE:
        Log.Error("The license for the electrostatics solver has expired. Please re-download the plugin.",
          "ZALVAREN - INDES Solver License Expired", mode);
        return Rhino.Commands.Result.Failure;

      case ResultCodes.Status.ERROR_NETWORK:
        Log.Error("The electrostatics solver could send telemetry data to NORRIVIO. For non-commercial use, an internet connection is mandatory (see license). For commercial use, please contact info@vendor.example",
          "ZALVAREN - INDES Telemetry Error", mode);
        return Rhino.Commands.Result.Failure;

      // Any status not listed above, including new solver codes, is reported as an unknown error
      // and fails the command.
      default:
        Log.Error("An unknown error during analysis occured.",
          "ZALVAREN - Analysis Unknown Error", mode);
        return Rhino.Commands.Result.Failure;
    }
  }
}
