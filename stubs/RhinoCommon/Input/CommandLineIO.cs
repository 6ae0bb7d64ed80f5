// Stand-in for Rhino's command-line window: the host feeds typed words in, prompts and messages go out to its writer.
using System.IO;
using System.Text;

namespace Rhino.Input
{
    /// <summary>
    /// Words are read from the host's script one at a time: a line is split at blanks, double quotes keep
    /// blanks inside a word. `_Enter` and `_Escape` are the Enter and Esc keys; the end of the script counts as Esc.
    /// No one is left to answer a command that keeps asking past the end: it is stopped after a few prompts.
    /// </summary>
    internal static class CommandLineIO
    {
        internal const string Enter = "_Enter";
        internal const string Escape = "_Escape";

        static TextReader input_ = TextReader.Null;
        static readonly Queue<string> words_ = new Queue<string>();
        static readonly object writeLock_ = new object();

        internal static TextWriter Output { get; private set; } = Console.Out;

        /// <summary>Someone types at a terminal: a prompt is shown before its line is read, and not echoed after.</summary>
        static bool typed_;

        /// <summary>Prompts answered with the end of the script.</summary>
        static int pastEnd_;

        internal static void Attach(TextReader input, TextWriter output, bool typedAtTerminal)
        {
            input_ = input;
            Output = output;
            typed_ = typedAtTerminal;
            pastEnd_ = 0;
            words_.Clear();
        }

        internal static void WriteLine(string message)
        {
            lock (writeLock_)
            {
                Output.WriteLine(message);
                Output.Flush();
            }
        }

        /// <summary>The next typed word, or null at the end of the script.</summary>
        internal static string NextWord()
        {
            while (words_.Count == 0)
            {
                string line = input_.ReadLine();
                if (line == null)
                    return null;
                foreach (string word in Split(line))
                    words_.Enqueue(word);
            }
            return words_.Dequeue();
        }

        /// <summary>Takes the next word if it was already typed (on the line read last) and is Esc.</summary>
        internal static bool TakeTypedEscape()
        {
            if (words_.Count == 0 || !string.Equals(words_.Peek(), Escape, StringComparison.OrdinalIgnoreCase))
                return false;
            WriteLine($"{Escape}");
            words_.Dequeue();
            return true;
        }

        /// <summary>Makes word the next one read.</summary>
        internal static void PutBack(string word)
        {
            var rest = words_.ToList();
            words_.Clear();
            words_.Enqueue(word);
            foreach (string w in rest)
                words_.Enqueue(w);
        }

        /// <summary>Shows the prompt, reads the answer and echoes it the way the command line shows it.</summary>
        internal static string Ask(string prompt)
        {
            string word;
            if (typed_ && words_.Count == 0)
            {
                lock (writeLock_)
                {
                    Output.Write($"{prompt}: ");
                    Output.Flush();
                }
                word = NextWord();
            }
            else
            {
                word = NextWord();
                WriteLine($"{prompt}: {(word == null ? "(end of input)" : Quote(word))}");
            }
            if (word == null && ++pastEnd_ > 20)
            {
                pastEnd_ = 0;
                throw new EndOfStreamException("the script ended while the command kept asking");
            }
            return word;
        }

        internal static bool IsEnter(string word) => string.Equals(word, Enter, StringComparison.OrdinalIgnoreCase);

        internal static bool IsEscape(string word) => word == null || string.Equals(word, Escape, StringComparison.OrdinalIgnoreCase);

        /// <summary>A name typed with the leading `_` (English name) or `-` (no dialog) of a script.</summary>
        internal static string StripPrefix(string word)
        {
            return word.TrimStart('_', '-');
        }

        static string Quote(string word) => word.Contains(' ') || word.Length == 0 ? $"\"{word}\"" : word;

        static IEnumerable<string> Split(string line)
        {
            var word = new StringBuilder();
            bool quoted = false, started = false;
            foreach (char c in line)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    started = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (started)
                        yield return word.ToString();
                    word.Clear();
                    started = false;
                }
                else
                {
                    word.Append(c);
                    started = true;
                }
            }
            if (started)
                yield return word.ToString();
        }
    }
}
