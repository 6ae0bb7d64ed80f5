// Stand-in for RhinoCommon's Rhino.PlugIns.PlugIn and LoadReturnCode: the base class of a plug-in, loaded by the host.
using System.Reflection;
using Rhino.Commands;
using Rhino.FileIO;
using Rhino.UI;

namespace Rhino.PlugIns
{
    public enum LoadReturnCode
    {
        Success = 0,
        ErrorShowDialog = 1,
    }

    public abstract class PlugIn
    {
        static readonly List<PlugIn> loaded_ = new List<PlugIn>();
        readonly List<Command> commands_ = new List<Command>();

        protected PlugIn()
        {
            loaded_.Add(this);
        }

        internal static IReadOnlyList<PlugIn> Loaded => loaded_;

        /// <summary>The assembly's title, else its name.</summary>
        public string Name
        {
            get
            {
                var assembly = GetType().Assembly;
                return assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? assembly.GetName().Name;
            }
        }

        public string Version => GetType().Assembly.GetName().Version?.ToString() ?? string.Empty;

        public Command[] GetCommands() => commands_.ToArray();

        /// <summary>Fails when an error message was already given.</summary>
        protected virtual LoadReturnCode OnLoad(ref string errorMessage)
        {
            // RhinoCommon's default OnLoad returns Success, but this stub fails with
            // ErrorShowDialog when an error message is already set.
            return string.IsNullOrEmpty(errorMessage) ? LoadReturnCode.Success : LoadReturnCode.ErrorShowDialog;
        }

        protected virtual void OnShutdown()
        {
        }

        protected virtual void DocumentPropertiesDialogPages(RhinoDoc doc, List<OptionsDialogPage> pages)
        {
        }

        protected virtual void ObjectPropertiesPages(ObjectPropertiesPageCollection collection)
        {
        }

        /// <summary>A plug-in that writes document data is asked to unless the save leaves plug-in data out.</summary>
        protected virtual bool ShouldCallWriteDocument(FileWriteOptions options)
        {
            var write = GetType().GetMethod(nameof(WriteDocument), BindingFlags.Instance | BindingFlags.NonPublic);
            // RhinoCommon's default returns false, but this stub returns true whenever a subclass
            // overrides WriteDocument and the save is neither geometry-only nor a template.
            return write.DeclaringType != typeof(PlugIn) && !options.WriteGeometryOnly && !options.WriteAsTemplate;
        }

        protected virtual void WriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options)
        {
        }

        protected virtual void ReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options)
        {
        }

        internal static void UnloadAll()
        {
            foreach (var plugIn in loaded_.ToList())
                plugIn.CallOnShutdown();
        }

        internal void RegisterCommand(Command command) => commands_.Add(command);

        internal LoadReturnCode CallOnLoad(ref string errorMessage) => OnLoad(ref errorMessage);

        internal void CallOnShutdown()
        {
            OnShutdown();
            loaded_.Remove(this);
        }

        internal void CallObjectPropertiesPages(ObjectPropertiesPageCollection collection) => ObjectPropertiesPages(collection);

        internal bool CallShouldWriteDocument(FileWriteOptions options) => ShouldCallWriteDocument(options);

        internal void CallWriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options) => WriteDocument(doc, archive, options);

        internal void CallReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options) => ReadDocument(doc, archive, options);
    }
}
