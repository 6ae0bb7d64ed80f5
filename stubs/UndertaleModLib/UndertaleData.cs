// Stand-in for UndertaleModLib's UndertaleData: the game data, kept in a small JSON file of this stand-in's own
// ({"Strings":[...], "Sprites":[...], "GameObjects":[{"Name","Sprite","Persistent","Awake","Events"}]}).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UndertaleModLib.Models;

namespace UndertaleModLib
{
    public class UndertaleData
    {
        public StringList Strings { get; } = new StringList();
        public SpriteList Sprites { get; } = new SpriteList();
        public List<UndertaleGameObject> GameObjects { get; } = new List<UndertaleGameObject>();

        public class StringList : List<UndertaleString>
        {
            // Returns the data's string with this text, adding it the first time.
            public UndertaleString MakeString(string content)
            {
                var s = this.FirstOrDefault(x => x.Content == content);
                if (s == null)
                    Add(s = new UndertaleString(content));
                return s;
            }
        }

        public class SpriteList : List<UndertaleSprite>
        {
            public UndertaleSprite ByName(string name) => this.FirstOrDefault(s => s.Name?.Content == name);
        }

        private record GameObjectFile(string Name, string Sprite, bool Persistent, bool Awake, int Events);
        private record DataFile(List<string> Strings, List<string> Sprites, List<GameObjectFile> GameObjects);

        /// <summary>
        /// Reads this stub's own JSON layout, not a GameMaker data file as UndertaleModLib does;
        /// events come back only as that many empty actions.
        /// </summary>
        public static UndertaleData Read(string path)
        {
            var file = JsonSerializer.Deserialize<DataFile>(File.ReadAllText(path));
            var data = new UndertaleData();
            foreach (var s in file.Strings ?? new List<string>())
                data.Strings.MakeString(s);
            foreach (var s in file.Sprites ?? new List<string>())
                data.Sprites.Add(new UndertaleSprite { Name = data.Strings.MakeString(s) });
            foreach (var o in file.GameObjects ?? new List<GameObjectFile>())
                data.GameObjects.Add(new UndertaleGameObject
                {
                    Name = data.Strings.MakeString(o.Name),
                    Sprite = o.Sprite == null ? null : data.Sprites.ByName(o.Sprite),
                    Persistent = o.Persistent,
                    Awake = o.Awake,
                    EventHandlerFor = Enumerable.Range(0, o.Events).Select(_ => new UndertaleGameObject.EventAction()).ToList()
                });
            return data;
        }

        public void Write(string path)
        {
            var file = new DataFile(
                Strings.Select(s => s.Content).ToList(),
                Sprites.Select(s => s.Name?.Content).ToList(),
                GameObjects.Select(o => new GameObjectFile(o.Name?.Content, o.Sprite?.Name?.Content, o.Persistent, o.Awake,
                    o.EventHandlerFor?.Count ?? 0)).ToList());
            File.WriteAllText(path, JsonSerializer.Serialize(file, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}

// The mod imports these namespaces without using a member of them.
namespace UndertaleModLib.Scripting { internal static class NamespaceAnchor { } }
namespace UndertaleModLib.Util { internal static class NamespaceAnchor { } }
namespace UndertaleModLib.Decompiler { internal static class NamespaceAnchor { } }
