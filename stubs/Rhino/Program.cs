// Stand-in for the Rhino application's start: `Rhino <plug-in assembly> [script]`, reading standard input without a script.
namespace RhinoStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2)
            {
                Console.Error.WriteLine("usage: Rhino <plug-in assembly> [script]");
                return 2;
            }
            if (args.Length == 1)
                return Host.Run(args[0], Console.In, Console.Out);
            using (var script = new StreamReader(args[1]))
                return Host.Run(args[0], script, Console.Out);
        }
    }
}
