// Stand-in for ModShardLauncher, the host program: loads a game-data file, runs the mods of an assembly on it, writes it back.
using System;
using System.Linq;
using System.Reflection;
using ModShardLauncher.Mods;
using UndertaleModLib;

namespace ModShardLauncher
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: ModShardLauncher <game data .json> <mod assembly .dll>");
                return 1;
            }
            // The game data comes from a JSON file named on the command line and is overwritten in
            // place after patching.
            var data = UndertaleData.Read(args[0]);
            var before = data.GameObjects.Count;
            var mods = Assembly.LoadFrom(args[1]).GetTypes()
                .Where(t => t.IsSubclassOf(typeof(Mod)) && !t.IsAbstract)
                .Select(t => (Mod)Activator.CreateInstance(t)).ToList();
            foreach (var mod in mods)
            {
                Console.WriteLine($"{mod.Name} {mod.Version} by {mod.Author}");
                mod.Data = data;
                mod.PatchMod();
            }
            data.Write(args[0]);
            foreach (var o in data.GameObjects.Skip(before))
                Console.WriteLine($"added {o.Name} sprite={o.Sprite?.Name?.Content ?? "none"} persistent={o.Persistent} awake={o.Awake} events={o.EventHandlerFor.Count}");
            return 0;
        }
    }
}
