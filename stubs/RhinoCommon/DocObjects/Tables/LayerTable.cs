// Stand-in for RhinoCommon's Rhino.DocObjects.Tables.LayerTable: the layers of a document, starting with "Default".
using System.Drawing;
using Rhino.FileIO;

namespace Rhino.DocObjects.Tables
{
    public class LayerTable
    {
        readonly List<Layer> layers_ = new List<Layer>();

        internal LayerTable(RhinoDoc doc)
        {
            Add("Default", Color.Black);
        }

        internal int CurrentLayerIndex { get; set; }

        internal IReadOnlyList<Layer> All => layers_;

        public Layer FindName(string layerName)
        {
            return layers_.FirstOrDefault(l => string.Equals(l.Name, layerName, StringComparison.OrdinalIgnoreCase));
        }

        public Layer FindIndex(int index) => index >= 0 && index < layers_.Count ? layers_[index] : null;

        /// <summary>Returns the new layer's index, -1 if the name is empty or taken.</summary>
        public int Add(string layerName, Color layerColor)
        {
            if (string.IsNullOrWhiteSpace(layerName) || FindName(layerName) != null)
                return -1;
            var layer = new Layer { Name = layerName, Color = layerColor, Index = layers_.Count };
            layers_.Add(layer);
            return layer.Index;
        }

        internal void Write(BinaryArchiveWriter archive)
        {
            archive.WriteInt(layers_.Count);
            foreach (var layer in layers_)
            {
                archive.WriteGuid(layer.Id);
                archive.WriteString(layer.Name);
                archive.WriteInt(layer.Color.ToArgb());
            }
            archive.WriteInt(CurrentLayerIndex);
        }

        internal void Read(BinaryArchiveReader archive)
        {
            layers_.Clear();
            int count = archive.ReadInt();
            for (int i = 0; i < count; i++)
            {
                var layer = new Layer { Id = archive.ReadGuid(), Name = archive.ReadString(), Index = i };
                layer.Color = Color.FromArgb(archive.ReadInt());
                layers_.Add(layer);
            }
            CurrentLayerIndex = archive.ReadInt();
        }
    }
}
