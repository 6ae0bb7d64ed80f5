/*
 * Extension methods that store plugin settings in Rhino 3dm archives and read them back. Each
 * Write method has a Read partner. The partner must read the same fields in the same order the
 * writer wrote them, or every later value in the chunk is misread.
 */
using Rhino.FileIO;
using Rhino.Geometry;
using System;

namespace ZALVAREN.Extensions
{
    public static class Archive
    {
        public static Version ReadVersion(this BinaryArchiveReader archive)
        {
            // Only major and minor are stored, so a version's build and revision are lost on a
            // round trip.
            archive.Read3dmChunkVersion(out int major, out int minor);
            return new Version(major, minor);
        }
        public static void WriteVersion(this BinaryArchiveWriter archive, Version version)
        {
            archive.Write3dmChunkVersion(version.Major, version.Minor);
        }
        public static Tolerance ReadTolerance(this BinaryArchiveReader archive)
        {
            Tolerance tol = new Tolerance();
            tol.Read(archive);
            return tol;
        }
        public static void WriteTolerance(this BinaryArchiveWriter archive, Tolerance tol)
        {
            tol.Write(archive);
        }
        public static global::Rhino.Geometry.QuadRemeshParameters ReadQuadRemeshParameters(this BinaryArchiveReader archive)
        {
            // Fields are read in the order WriteQuadRemeshParameters writes them: bool, double,
            // bool, int, int.
            bool adaptiveQuadCount = archive.ReadBool();
            double adaptiveSize = archive.ReadDouble();
            bool detectHardEdges = archive.ReadBool();
            int preserveMeshArrayEdgeMode = archive.ReadInt();
            int targetQuadCount = archive.ReadInt();
            // Settings that are not stored, such as guide curve influence, symmetry axis and
            // target edge length, keep the values a new QuadRemeshParameters starts with.
            return new global::Rhino.Geometry.QuadRemeshParameters() 
            { 
                AdaptiveQuadCount = adaptiveQuadCount, 
                AdaptiveSize = adaptiveSize, 
                DetectHardEdges = detectHardEdges, 
                PreserveMeshArrayEdgesMode = preserveMeshArrayEdgeMode, 
                TargetQuadCount = targetQuadCount 
            };
        }
        public static void WriteQuadRemeshParameters(this BinaryArchiveWriter archive, global::Rhino.Geometry.QuadRemeshParameters qr)
        {
            archive.WriteBool(qr.AdaptiveQuadCount);
            archive.WriteDouble(qr.AdaptiveSize);
            archive.WriteBool(qr.DetectHardEdges);
            archive.WriteInt(qr.PreserveMeshArrayEdgesMode);
            archive.WriteInt(qr.TargetQuadCount);

        }
    }
}
