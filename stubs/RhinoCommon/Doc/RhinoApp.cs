// Stand-in for RhinoCommon's Rhino.RhinoApp: the application's command line, whose lines go to the host's output.
using Rhino.Input;

namespace Rhino
{
    public static class RhinoApp
    {
        public static void WriteLine(string message)
        {
            CommandLineIO.WriteLine(message);
        }
    }
}
