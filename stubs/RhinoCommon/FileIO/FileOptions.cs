// Stand-in for RhinoCommon's Rhino.FileIO.FileWriteOptions and FileReadOptions: how a document is saved or opened.
namespace Rhino.FileIO
{
    public class FileWriteOptions
    {
        public bool WriteAsTemplate { get; set; }

        public bool WriteGeometryOnly { get; set; }

        public bool WriteSelectedObjectsOnly { get; set; }
    }

    public class FileReadOptions
    {
    }
}
