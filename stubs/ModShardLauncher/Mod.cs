// Stand-in for ModShardLauncher's Mod: the base class a mod derives from.
using UndertaleModLib;

namespace ModShardLauncher.Mods
{
    public abstract class Mod
    {
        public virtual string Author => "";
        public virtual string Name => "";
        public virtual string Description => "";
        public virtual string Version => "";
        // The game data the launcher loaded.
        public UndertaleData Data { get; set; }
        public virtual void PatchMod() { }
    }
}
