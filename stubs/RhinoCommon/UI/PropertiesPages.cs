// Stand-in for RhinoCommon's object and document properties pages (Rhino.UI ObjectPropertiesPage, ObjectPropertiesPageEventArgs, ObjectPropertiesPageCollection, OptionsDialogPage).
using Rhino.DocObjects;

namespace Rhino.UI
{
    public abstract class ObjectPropertiesPage
    {
        public abstract string EnglishPageTitle { get; }

        /// <summary>The page's control, an Eto control for the host to show.</summary>
        public abstract object PageControl { get; }

        public abstract string PageIconEmbeddedResourceString { get; }

        public virtual bool ShouldDisplay(ObjectPropertiesPageEventArgs e) => e.ObjectCount > 0;

        public virtual void UpdatePage(ObjectPropertiesPageEventArgs e)
        {
        }
    }

    public class ObjectPropertiesPageEventArgs : EventArgs
    {
        internal ObjectPropertiesPageEventArgs(RhinoObject[] objects)
        {
            Objects = objects;
        }

        public RhinoObject[] Objects { get; }

        public int ObjectCount => Objects?.Length ?? 0;
    }

    public class ObjectPropertiesPageCollection
    {
        internal readonly List<ObjectPropertiesPage> Pages = new List<ObjectPropertiesPage>();

        public void Add(ObjectPropertiesPage page) => Pages.Add(page);
    }

    /// <summary>A page of the document properties dialog.</summary>
    public abstract class OptionsDialogPage
    {
    }
}
