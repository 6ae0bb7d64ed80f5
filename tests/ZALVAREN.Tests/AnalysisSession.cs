using Rhino;
using Rhino.DocObjects;

namespace ZALVAREN.Tests;

/// <summary>
/// Runs a script through the Rhino stand-in host like <see cref="HostSession"/>, but types a line made by
/// <see cref="Seen"/> only as a user would: once the output written since the line before shows its text
/// (the solver runs in the background, so a command typed at once may find it not yet started or already done).
/// Keeps the document's objects and the plug-in's data as they were when the document closed.
/// </summary>
sealed class AnalysisSession
{
    const string Wait = "\u0001";

    public string Output { get; }
    public PluginData Data { get; private set; }
    public RhinoDoc Document { get; private set; }
    public List<RhinoObject> Objects { get; private set; }

    /// <summary>A script line that types nothing but waits until the output shows text.</summary>
    public static string Seen(string text) => Wait + text;

    public AnalysisSession(params string[] lines)
    {
        var screen = new Screen();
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
        Data ??= ZALVARENPlugin.ZALVARENPlugin.Instance.Data;
        Document ??= e.Document;
        Objects ??= e.Document.Objects.ToList();
    }

    /// <summary>The printed result line of the n-th run of the command.</summary>
    public string ResultOf(string command, int n = 0)
    {
        return Output.Split('\n').Where(l => l.StartsWith(command + " result: ")).ElementAt(n)[(command.Length + 9)..];
    }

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
