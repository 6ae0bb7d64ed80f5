// Stand-in for the link between RhinoCommon and the Rhino application: the host program (assembly "Rhino") drives the internals, and a session is ended as Rhino's exit ends it.
using System.Runtime.CompilerServices;
using Rhino.Display;
using Rhino.PlugIns;

[assembly: InternalsVisibleTo("Rhino")]

namespace Rhino
{
    internal static class Session
    {
        /// <summary>What an application exit drops: the document, its subscribers, the enabled conduits and the loaded plug-ins.</summary>
        internal static void End()
        {
            RhinoDoc.EndSession();
            DisplayConduit.DisableAll();
            PlugIn.UnloadAll();
        }
    }
}
