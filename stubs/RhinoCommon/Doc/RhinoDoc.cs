// Stand-in for RhinoCommon's Rhino.RhinoDoc and DocumentEventArgs: a model with objects, layers, groups and views, saved to and opened from the stand-in's own archive format.
using System.IO;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Geometry;

namespace Rhino
{
    public class RhinoDoc
    {
        const string FileSignature = "3DM stand-in archive";
        const int FileVersion = 1;

        public static event EventHandler<RhinoReplaceObjectEventArgs> ReplaceRhinoObject;
        public static event EventHandler<DocumentEventArgs> CloseDocument;
        public static event EventHandler<GroupTableEventArgs> GroupTableEvent;

        /// <summary>The document the host's commands work on.</summary>
        public static RhinoDoc ActiveDoc { get; private set; }

        public ObjectTable Objects { get; }
        public LayerTable Layers { get; }
        public GroupTable Groups { get; }
        public ViewTable Views { get; }
        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
        public double ModelAbsoluteTolerance { get; set; } = 0.001;

        /// <summary>File name of the document, empty while it was never saved or opened.</summary>
        public string Name => string.IsNullOrEmpty(Path) ? string.Empty : System.IO.Path.GetFileName(Path);

        internal string Path { get; private set; } = string.Empty;

        readonly MeshingParameters currentMeshing_ = new MeshingParameters();
        readonly MeshingParameters analysisMeshing_ = new MeshingParameters();

        RhinoDoc()
        {
            Objects = new ObjectTable(this);
            Layers = new LayerTable(this);
            Groups = new GroupTable(this);
            Views = new ViewTable(this);
        }

        /// <summary>Makes a new empty document the active one, closing the one before.</summary>
        internal static RhinoDoc CreateActive()
        {
            ActiveDoc?.Close();
            ActiveDoc = new RhinoDoc();
            return ActiveDoc;
        }

        internal static void EndSession()
        {
            ActiveDoc?.Close();
            ActiveDoc = null;
            ReplaceRhinoObject = null;
            CloseDocument = null;
            GroupTableEvent = null;
        }

        internal void Close()
        {
            CloseDocument?.Invoke(this, new DocumentEventArgs(this));
        }

        public ObjectAttributes CreateDefaultAttributes()
        {
            return new ObjectAttributes { LayerIndex = Layers.CurrentLayerIndex };
        }

        public MeshingParameters GetCurrentMeshingParameters() => currentMeshing_;

        /// <summary>The document's own settings for analysis meshes, apart from the render mesh settings.</summary>
        public MeshingParameters GetAnalysisMeshingParameters() => analysisMeshing_;

        internal void OnReplaceObject(RhinoObject oldObject)
        {
            ReplaceRhinoObject?.Invoke(this, new RhinoReplaceObjectEventArgs(oldObject));
        }

        internal void OnGroupTableEvent(int groupIndex)
        {
            GroupTableEvent?.Invoke(Groups, new GroupTableEventArgs(this, groupIndex));
        }

        /// <summary>
        /// Writes the document to path; the plug-ins whose ShouldCallWriteDocument agrees add their data. A
        /// geometry-only save leaves out the user data of geometry and attributes.
        /// </summary>
        internal bool WriteFile(string path, FileWriteOptions options)
        {
            using (var stream = File.Create(path))
            {
                var archive = new BinaryArchiveWriter(stream);
                archive.WriteString(FileSignature);
                archive.WriteInt(FileVersion);
                archive.WriteInt((int)ModelUnitSystem);
                archive.WriteDouble(ModelAbsoluteTolerance);
                Layers.Write(archive);
                var objects = Objects.Where(o => !options.WriteSelectedObjectsOnly || o.IsSelected).ToList();
                archive.WriteInt(objects.Count);
                foreach (var obj in objects)
                {
                    archive.WriteGuid(obj.Id);
                    var geometry = obj.Geometry;
                    if (options.WriteGeometryOnly)
                    {
                        geometry = geometry.Duplicate();
                        geometry.UserData.Purge();
                    }
                    archive.WriteGeometry(geometry);
                    obj.Attributes.Write(archive, !options.WriteGeometryOnly);
                }
                Groups.Write(archive);
                var plugIns = Rhino.PlugIns.PlugIn.Loaded.Where(p => p.CallShouldWriteDocument(options)).ToList();
                archive.WriteInt(plugIns.Count);
                foreach (var plugIn in plugIns)
                {
                    archive.WriteString(plugIn.GetType().FullName);
                    plugIn.CallWriteDocument(this, archive, options);
                }
                if (archive.WriteErrorOccured)
                    return false;
            }
            if (!options.WriteAsTemplate && !options.WriteSelectedObjectsOnly)
                Path = System.IO.Path.GetFullPath(path);
            return true;
        }

        /// <summary>Closes the active document and opens path as the new active one.</summary>
        internal static RhinoDoc OpenActive(string path)
        {
            var archive = new BinaryArchiveReader(new MemoryStream(File.ReadAllBytes(path)));
            if (archive.ReadString() != FileSignature || archive.ReadInt() != FileVersion)
                throw new BinaryArchiveException($"'{path}' is not a model file of this program");
            var doc = CreateActive();
            doc.Path = System.IO.Path.GetFullPath(path);
            doc.ModelUnitSystem = (UnitSystem)archive.ReadInt();
            doc.ModelAbsoluteTolerance = archive.ReadDouble();
            doc.Layers.Read(archive);
            int objectCount = archive.ReadInt();
            for (int i = 0; i < objectCount; i++)
            {
                Guid id = archive.ReadGuid();
                GeometryBase geometry = archive.ReadGeometry();
                var attributes = ObjectAttributes.Read(archive);
                doc.Objects.AddObject(geometry, attributes, id);
            }
            doc.Groups.Read(archive);
            int plugInCount = archive.ReadInt();
            var options = new FileReadOptions();
            for (int i = 0; i < plugInCount; i++)
            {
                string typeName = archive.ReadString();
                var plugIn = Rhino.PlugIns.PlugIn.Loaded.FirstOrDefault(p => p.GetType().FullName == typeName);
                // Plug-in data is matched by type name, and a file holding data of a plug-in that
                // is not loaded fails to open. Rhino instead identifies plug-in data by plug-in id
                // and still opens such a file.
                if (plugIn == null)
                    throw new BinaryArchiveException($"'{path}' holds data of the plug-in {typeName}, which is not loaded");
                plugIn.CallReadDocument(doc, archive, options);
            }
            return doc;
        }
    }

    public class DocumentEventArgs : EventArgs
    {
        internal DocumentEventArgs(RhinoDoc document)
        {
            Document = document;
        }

        public RhinoDoc Document { get; }
    }
}
