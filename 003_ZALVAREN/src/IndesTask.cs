using System;
using System.Diagnostics;
using System.Threading.Tasks;
using ZALVAREN.Extensions;

namespace ZALVAREN
{    
    public class IndesTaskCreator
    {
        Task<string>? indes_;
        System.Threading.CancellationTokenSource cts_;

        /// <summary>
        /// A new token source is created only after the busy check, so a rejected call leaves the
        /// running job's cts_ in place.
        /// </summary>
        public void Analyze(AnalysisData ad, GridData gd, GlueLineData gl, GridData eval)
        {
            Indes.CallbackProgress progress =
                delegate (int step, string message) {
                    Log.Info($"[INDES #{step}] {message}");
                    // Returning true asks the native solver to stop.
                    return cts_.IsCancellationRequested;
                };

            // Only start a new analysis, if none is running at the moment.
            if (indes_ != null && !indes_.IsCompleted)
            {
                Log.Error("Analysis is already running.");
                return;
            }

            // Register new cancellation token
            cts_ = new System.Threading.CancellationTokenSource();

            if (gl != null)
            {
                // A missing glue-line set is sent as an empty string.
                indes_ = Indes.Invoke(ad.ToYAML(), gd.ToString(), gl.ToString(), eval.ToString(), progress, ad.CatchExceptions, cts_);
            }
            else
            {
                indes_ = Indes.Invoke(ad.ToYAML(), gd.ToString(), "", eval.ToString(), progress, ad.CatchExceptions, cts_);
            }

        }

        public void Evaluate(AnalysisData ad, ResultData rd, GridData gd, GridData eval)
        {
            Indes.CallbackProgress progress =
                delegate (int step, string message) {
                    Log.Info($"[INDES #{step}] {message}");
                    return cts_.IsCancellationRequested;
                };

            // Only start a new analysis, if none is running at the moment.
            if (indes_ != null && !indes_.IsCompleted)
            {
                Log.Error("Analysis is already running.");
                return;
            }

            // Register new cancellation token
            cts_ = new System.Threading.CancellationTokenSource();

            indes_ = Indes.Evaluate(ad.ToYAML(), rd.ToYAML(), gd.ToString(), eval.ToString(), progress, ad.CatchExceptions, cts_);
        }

        public Task<string>? Task()
        {
            return indes_;
        }

        public void Cancel() 
        { 
            // Cancel analysis process
            cts_?.Cancel(); 
        }

        /// <summary>
        /// False before any run has been started, since cts_ is still null then.
        /// </summary>
        public bool Cancelled() { return cts_ != null && cts_.IsCancellationRequested; }
    }

    /// <summary>
    /// Wraps IndesTaskCreator so callers can poll status and copy finished results into a
    /// ResultData.
    /// </summary>
    public class IndesTask
    {
        private IndesTaskCreator AnalysisCreator { get; set; } = new IndesTaskCreator();

        public string Result { get; private set; } = string.Empty;

        public void Analyze(AnalysisData ad, GridData gd, GlueLineData gl, GridData eval)
        {
            // Insert call to parent creator
            AnalysisCreator.Analyze(ad, gd, gl, eval);
        }

        public void Evaluate(AnalysisData ad, ResultData rd, GridData gd, GridData eval)
        {
            // Insert call to parent creator
            AnalysisCreator.Evaluate(ad, rd, gd, eval);
        }

        public void Cancel()
        {
            // Insert call to parent creator
            AnalysisCreator.Cancel();

        }

        public bool Cancelled()
        {
            // Insert call to parent creator
            return AnalysisCreator.Cancelled();

        }

        public Task<string>? Task()
        {
            // Insert call to parent creator
            return AnalysisCreator.Task();

        }

        public TaskStatus Status()
        {
            if (AnalysisCreator.Task() == null)
            {
                Log.Info("No analysis has been started yet.");
                // Canceled here also means that no analysis has been started yet.
                return TaskStatus.Canceled;
            }

            // Ok, whenever you get a task completed, you must retrieve the result from it.
            TaskStatus taskStatus = AnalysisCreator.Task().Status;
            switch (taskStatus)
            {
                case TaskStatus.RanToCompletion:
                    // Nothing to do here, since I'm waiting for the done function
                    break;
                case TaskStatus.Faulted:
                    // No catch here, so we must add error reading
                    Log.Error($"Analysis failed: {AnalysisCreator.Task().Exception.InnerException.Message}");

                    break;
                default:
                    Log.Debug("Analysis is currently running...");
                    break;
            }

            return taskStatus;

        }

        /// <summary>
        /// Only a task that ran to completion changes rd and Result; other states only log.
        /// </summary>
        public TaskStatus WriteResults(ResultData rd)
        {
            if (AnalysisCreator.Task() == null)
            {
                Log.Info("No analysis has been started yet.");
                return TaskStatus.Canceled;
            }

            // Ok, whenever you get a task completed, you must retrieve the result from it.
            TaskStatus taskStatus = AnalysisCreator.Task().Status;
            switch (taskStatus)
            {
                case TaskStatus.RanToCompletion:
                    // Get result to string
                    string resultText = AnalysisCreator.Task().Result;
                    // An "[ERROR]" result string is not filtered here and is passed to the
                    // ResultData parser as is.
                    this.Result = resultText;

                    // Copy results from one data structure to another
                    ResultData tempRd = new ResultData(resultText);
                    rd.results = tempRd.results;

                    // Check return status of analysis
                    if (rd.results.info.status == (int)ResultCodes.Status.SUCCESS){
                        Log.Info("Analysis completed sucessfully");
                    } else {
                        Log.Info("Analysis failed");
                    }
                    
                    break;
                case TaskStatus.Faulted:
                    // No catch here, so we must add error reading
                    Log.Error($"Analysis failed: {AnalysisCreator.Task().Exception.InnerException.Message}");

                    break;
                default:
                    Log.Error("Analysis is currently running...");
                    break;
            }

            return taskStatus;

        }

        public async Task<TaskStatus> WaitAndWriteResults(ResultData rd)
        {
            if (AnalysisCreator.Task() == null)
            {
                Log.Info("No analysis has been started yet.");
                return TaskStatus.Canceled;
            }

            // Wait until the task has finished; a fault or cancellation is reported by the switch.
            await System.Threading.Tasks.Task.WhenAny(AnalysisCreator.Task());
            TaskStatus taskStatus = AnalysisCreator.Task().Status;
            switch (taskStatus)
            {
                case TaskStatus.RanToCompletion:
                    // Get result to string
                    string resultText = await AnalysisCreator.Task();
                    
                    // Result may have returned an error which would come as exception.
                    if (resultText.Contains("[ERROR]"))
                    {
                        string cleanResultText = resultText.Replace("[ERROR]", "");
                        Log.Error($"Analysis exited with an error: {cleanResultText}");
                        break;
                    }

                    // Analysis complete, so get results
                    this.Result = resultText;

                    // Copy results from one data structure to another
                    ResultData tempRd = new ResultData(resultText);
                    rd.results = tempRd.results;

                    // Check return status of analysis
                    if (rd.results.info.status == (int)ResultCodes.Status.SUCCESS)
                    {
                        Log.Info("Analysis completed sucessfully");
                    }
                    else
                    {
                        Log.Info("Analysis failed");
                    }

                    break;
                case TaskStatus.Faulted:
                    // No catch here, so we must add error reading
                    Log.Error($"Analysis failed: {AnalysisCreator.Task().Exception.InnerException.Message}");

                    break;
                default:
                    Log.Debug("Analysis is currently running...");
                    break;
            }

            return taskStatus;

        }

    }
}
