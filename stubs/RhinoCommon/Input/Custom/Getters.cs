// Stand-in for RhinoCommon's getters (Rhino.Input.Custom GetOption, GetString, GetCancel): each takes its answer from the host's command line.
using System.Globalization;
using Rhino.Commands;

namespace Rhino.Input.Custom
{
    public class GetOption : GetBaseClass
    {
        /// <summary>Waits for an option; Enter gives Nothing when nothing is accepted, else it cancels like Esc.</summary>
        public GetResult Get()
        {
            BeginGet();
            while (true)
            {
                string word = CommandLineIO.Ask(PromptLine());
                if (CommandLineIO.IsEscape(word))
                    return result_ = GetResult.Cancel;
                if (CommandLineIO.IsEnter(word))
                    return result_ = acceptNothing_ ? GetResult.Nothing : GetResult.Cancel;
                if (TryOption(word))
                    return result_;
                CommandLineIO.WriteLine($"Unknown command option \"{word}\".");
            }
        }
    }

    public class GetString : GetBaseClass
    {
        /// <summary>Takes one typed word (quotes keep blanks); Enter keeps the default string.</summary>
        public GetResult GetLiteralString()
        {
            BeginGet();
            while (true)
            {
                string word = CommandLineIO.Ask(PromptLine(defaultString_));
                if (CommandLineIO.IsEscape(word))
                    return result_ = GetResult.Cancel;
                if (CommandLineIO.IsEnter(word))
                {
                    if (defaultString_ != null)
                    {
                        stringResult_ = defaultString_;
                        return result_ = GetResult.String;
                    }
                    if (acceptNothing_)
                        return result_ = GetResult.Nothing;
                    continue;
                }
                if (TryOption(word))
                    return result_;
                stringResult_ = word;
                return result_ = GetResult.String;
            }
        }
    }

    /// <summary>Waits for background work while showing a prompt; an Esc typed ahead on the same line stops waiting.
    /// No one can press Esc later, so work still running after <see cref="LongestWait"/> is given up as Esc gives it up.</summary>
    public class GetCancel : GetBaseClass
    {
        static readonly TimeSpan LongestWait = TimeSpan.FromMinutes(5);

        public bool ProgressReporting { get; set; }

        public Result Wait<TResult>(Task<TResult> task, RhinoDoc doc)
        {
            CommandLineIO.WriteLine(PromptLine() + " ...");
            if (!task.IsCompleted && CommandLineIO.TakeTypedEscape())
            {
                result_ = GetResult.Cancel;
                return Result.Cancel;
            }
            try
            {
                if (!task.Wait(LongestWait))
                {
                    CommandLineIO.WriteLine($"{CommandLineIO.Escape} (still running after {LongestWait.TotalMinutes} minutes)");
                    result_ = GetResult.Cancel;
                    return Result.Cancel;
                }
            }
            catch (AggregateException)
            {
            }
            if (task.IsCanceled)
            {
                result_ = GetResult.Cancel;
                return Result.Cancel;
            }
            result_ = GetResult.Nothing;
            return task.IsFaulted ? Result.Failure : Result.Success;
        }
    }
}
