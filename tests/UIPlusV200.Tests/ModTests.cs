/*
 * Checks the UI_Plus_V_2_0_0 mod against the JSON-backed UndertaleData in two ways. One test runs
 * it through ModShardLauncher.Program.Main, given the data file's path and the mod assembly's
 * location; Main must return 0 and leave exactly the mod's object in the rewritten file. The other
 * calls CreateGameObject directly on data built in memory.
 */
using System.IO;
using System.Linq;
using UndertaleModLib;
using Xunit;

namespace UIPlusV200.Tests
{
    public class ModTests
    {
        [Fact]
        public void LauncherRunsTheModAndWritesTheAddedObject()
        {
            var path = Path.GetTempFileName();
            // The data starts with sprite spr_ui and no objects, so the single object read back is
            // the one the mod added, and that object is expected to have no sprite.
            File.WriteAllText(path, "{\"Strings\":[],\"Sprites\":[\"spr_ui\"],\"GameObjects\":[]}");
            var mod = typeof(UI_Plus_V_2_0_0.UI_Plus_V_2_0_0).Assembly.Location;

            Assert.Equal(0, ModShardLauncher.Program.Main(new[] { path, mod }));

            var o = Assert.Single(UndertaleData.Read(path).GameObjects);
            Assert.Equal("obj_Lannolia_UI_GameObject", o.Name.Content);
            Assert.True(o.Persistent);
            Assert.True(o.Awake);
            Assert.Null(o.Sprite);
            Assert.Empty(o.EventHandlerFor);
            File.Delete(path);
        }

        [Fact]
        public void CreateGameObjectTakesTheDataSpriteAndReadsPersistenceText()
        {
            var data = new UndertaleData();
            data.Sprites.Add(new UndertaleModLib.Models.UndertaleSprite { Name = data.Strings.MakeString("spr_ui") });
            var mod = new UI_Plus_V_2_0_0.UI_Plus_V_2_0_0();
            mod.Data = data;

            var o = mod.CreateGameObject("obj_a", "spr_ui", "false", false, false);
            Assert.Same(data.Sprites[0], o.Sprite);
            Assert.False(o.Persistent);
            Assert.False(o.Awake);

            // TRUE in capitals gives true, an unknown sprite name gives a null sprite rather than
            // an error, and objects are appended in call order.
            var named = mod.CreateGameObject("obj_b", "spr_missing", "TRUE");
            Assert.Null(named.Sprite);
            Assert.True(named.Persistent);
            Assert.Equal(new[] { "obj_a", "obj_b" }, data.GameObjects.Select(g => g.Name.Content));
        }
    }
}
