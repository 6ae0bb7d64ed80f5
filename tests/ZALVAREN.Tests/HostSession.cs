using Rhino;
using ZALVAREN.Extensions;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ZALVAREN.Tests;

/// <summary>
/// Runs a script through the Rhino stand-in host with the ZALVAREN plug-in, keeping what it printed, the document
/// open when the session ended and that document's plug-in data (the plug-in resets it on close).
/// A line made by <see cref="Seen"/> types nothing but waits until the output written since the line before shows
/// its text, as a user would (the solver runs in the background, so a command typed at once may find it not yet
/// started or already done).
/// </summary>
sealed class HostSession
{
    const string Wait = "\u0001";

    public string Output { get; }
    public RhinoDoc Doc { get; private set; }
    public PluginData Data { get; private set; }

    /// <summary>A script line that types nothing but waits until the output shows text.</summary>
    public static string Seen(string text) => Wait + text;

    /// <summary>Box A (10 mm cube) registered as the closed group BoxA, regions 1-6, every face Outward.</summary>
    public static readonly string[] BoxA =
    {
        "Box A 0,0,0 10,10,10",
        "ZALVARENAddClosedGroup A-* _Enter _Enter _Enter _Enter _Enter _Enter _Enter BoxA",
    };

    public HostSession(params string[] lines)
    {
        var screen = new Screen();
        // Subscribed before the plug-in loads, so it runs before the plug-in's own reset on close.
        RhinoDoc.CloseDocument += Keep;
        try
        {
            RhinoStandIn.Host.Run(typeof(ZALVARENPlugin.ZALVARENPlugin).Assembly.Location, new Typist(lines, screen), screen);
        }
        finally
        {
            RhinoDoc.CloseDocument -= Keep;
        }
        Output = screen.ToString().Replace("\r\n", "\n");
    }

    void Keep(object sender, DocumentEventArgs e)
    {
        (Doc, Data) = (e.Document, ZALVARENPlugin.ZALVARENPlugin.Instance.Data);
    }

    /// <summary>The printed result line of the n-th run of the command.</summary>
    public string ResultOf(string command, int n = 0)
    {
        return Output.Split('\n').Where(l => l.StartsWith(command + " result: ")).ElementAt(n)[(command.Length + 9)..];
    }

    /// <summary>The enhanced brep data on the named surface, null if it has none.</summary>
    public EBrep EBrep(string name) => Doc.Objects.Single(o => o.Attributes.Name == name).Geometry.UserData.ZALVARENBrep()?.EBrep;

    /// <summary>The output; the solver's thread writes to it too, so every access takes its lock.</summary>
    sealed class Screen : StringWriter
    {
        public override void WriteLine(string value)
        {
            lock (this)
            {
                base.WriteLine(value);
                Monitor.PulseAll(this);
            }
        }

        public int Length
        {
            get { lock (this) return GetStringBuilder().Length; }
        }

        public void WaitFor(string text, int from)
        {
            var until = DateTime.UtcNow.AddSeconds(30);
            lock (this)
            {
                while (GetStringBuilder().ToString(from, GetStringBuilder().Length - from).IndexOf(text, StringComparison.Ordinal) < 0)
                {
                    var left = until - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        throw new TimeoutException($"The output did not show '{text}'.");
                    Monitor.Wait(this, left);
                }
            }
        }
    }

    sealed class Typist(string[] lines, Screen screen) : TextReader
    {
        int next_, typedAt_;

        public override string ReadLine()
        {
            for (; next_ < lines.Length && lines[next_].StartsWith(Wait, StringComparison.Ordinal); next_++)
                screen.WaitFor(lines[next_][Wait.Length..], typedAt_);
            typedAt_ = screen.Length;
            return next_ < lines.Length ? lines[next_++] : null;
        }
    }
}
