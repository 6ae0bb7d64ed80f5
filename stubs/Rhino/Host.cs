// Stand-in for the Rhino application: loads a plug-in, registers its commands and runs the commands typed on the command line.
using System.Reflection;
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.PlugIns;

namespace RhinoStandIn
{
    public static class Host
    {
        /// <summary>
        /// One session: loads the plug-in (none if the path is null), then runs the typed commands of the
        /// script until Exit or its end. Returns 0, or 1 if the plug-in did not load.
        /// </summary>
        public static int Run(string pluginPath, TextReader script, TextWriter output)
        {
            lock (sessionLock_)
                return RunSession(pluginPath, script, output);
        }

        /// <summary>Sessions share the application's state, so one runs at a time.</summary>
        static readonly object sessionLock_ = new object();

        static int RunSession(string pluginPath, TextReader script, TextWriter output)
        {
            CommandLineIO.Attach(script, output, script == Console.In && !Console.IsInputRedirected);
            EtoPlatform.Initialize();
            RhinoDoc.CreateActive();
            var commands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);
            foreach (var command in HostCommands.All())
                commands[command.EnglishName] = command;
            try
            {
                if (pluginPath != null && !Load(pluginPath, commands))
                    return 1;
                RunCommands(commands);
                return 0;
            }
            finally
            {
                Session.End();
            }
        }

        static bool Load(string pluginPath, Dictionary<string, Command> commands)
        {
            try
            {
                return LoadPlugIn(pluginPath, commands);
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Unable to load {pluginPath}: {ex.GetType().FullName}: {ex.Message}");
                return false;
            }
        }

        /// <summary>An assembly already in the process (e.g. referenced by tests) is used as it is.</summary>
        static bool LoadPlugIn(string pluginPath, Dictionary<string, Command> commands)
        {
            string fullPath = Path.GetFullPath(pluginPath);
            string assemblyName = AssemblyName.GetAssemblyName(fullPath).Name;
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName)
                ?? Assembly.LoadFrom(fullPath);
            var plugInType = assembly.GetTypes().FirstOrDefault(t => !t.IsAbstract && typeof(PlugIn).IsAssignableFrom(t));
            if (plugInType == null)
            {
                RhinoApp.WriteLine($"{pluginPath} holds no plug-in class.");
                return false;
            }
            var plugIn = (PlugIn)Activator.CreateInstance(plugInType);
            var commandTypes = assembly.GetTypes()
                .Where(t => !t.IsAbstract && typeof(Command).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null);
            foreach (var type in commandTypes)
            {
                var command = (Command)Activator.CreateInstance(type);
                plugIn.RegisterCommand(command);
                commands[command.EnglishName] = command;
            }
            string errorMessage = string.Empty;
            var code = plugIn.CallOnLoad(ref errorMessage);
            if (code != LoadReturnCode.Success)
            {
                RhinoApp.WriteLine($"Unable to load {plugIn.Name}: {errorMessage}");
                return false;
            }
            RhinoApp.WriteLine($"Loaded plug-in {plugIn.Name} {plugIn.Version} with {plugIn.GetCommands().Length} commands.");
            return true;
        }

        /// <summary>The first word names a command (leading _ and - allowed, - meaning scripted); its prompts read the words after it.</summary>
        static void RunCommands(Dictionary<string, Command> commands)
        {
            while (true)
            {
                string word = CommandLineIO.Ask("Command");
                if (word == null)
                    return;
                // An empty entry at the Command prompt is skipped here, whereas in Rhino pressing
                // Enter there repeats the last command.
                if (CommandLineIO.IsEnter(word) || CommandLineIO.IsEscape(word))
                    continue;
                var mode = word.TrimStart('_').StartsWith('-') ? RunMode.Scripted : RunMode.Interactive;
                if (!commands.TryGetValue(CommandLineIO.StripPrefix(word), out var command))
                {
                    CommandLineIO.WriteLine($"Unknown command: {word}");
                    continue;
                }
                // Exit ends the loop before Execute, so Exit's RunCommand is never reached from
                // here and, unlike Rhino's Exit, nothing offers to save the document.
                if (command is HostCommands.Exit)
                    return;
                Result result;
                try
                {
                    result = command.Execute(RhinoDoc.ActiveDoc, mode);
                }
                catch (Exception ex)
                {
                    CommandLineIO.WriteLine($"Command {command.EnglishName} raised {ex.GetType().FullName}: {ex.Message}");
                    var frame = new System.Diagnostics.StackTrace(ex, true).GetFrames().FirstOrDefault(f => f.GetMethod() != null);
                    if (frame != null)
                        CommandLineIO.WriteLine($"  at {frame.GetMethod().DeclaringType?.FullName}.{frame.GetMethod().Name}");
                    result = Result.Failure;
                }
                CommandLineIO.WriteLine($"{command.EnglishName} result: {result}");
            }
        }
    }
}
