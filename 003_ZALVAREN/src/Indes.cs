/*
 * Binds the native INDES solver library through platform invoke and wraps its calls.
 * IndesAvailable and CppRedistributableInstalled are probes a caller can run before a solve: one
 * loads and releases the library, the other reads a registry flag. Invoke and Evaluate pass
 * string-encoded inputs to the native entry points on a thread-pool task and return the native
 * result string. Whenever a callback is given, they call the progress variant. Exceptions inside
 * those tasks are turned into strings prefixed with "[ERROR] ", so a failure usually shows as a
 * completed task rather than a faulted one.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace ZALVAREN
{
    internal static class Indes
    {
        /// <summary>
        /// Used both as the DllImport target and as the file name probed by IndesAvailable, so both
        /// resolve the library by the same name.
        /// </summary>
        public const string Name = "libindes.dll";
        public const string Path = "";

        /// <summary>
        /// SetLastError is set so that Marshal.GetLastWin32Error in IndesAvailable reads the error
        /// left by a failed LoadLibrary.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", SetLastError = true)]
        private static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll", EntryPoint = "GetLastError")]
        private static extern int GetLastError();

        [DllImport(Name, EntryPoint = "indes_info", CallingConvention = CallingConvention.StdCall)]
        internal static extern string indes_info();

        [DllImport(Name, EntryPoint = "indes_invoke", CallingConvention = CallingConvention.StdCall)]
        private static extern string indes_invoke(string settings, string mesh, string glue, string eval, bool noExcept);

        [DllImport(Name, EntryPoint = "indes_invoke_progress", CallingConvention = CallingConvention.StdCall)]
        private static extern string indes_invoke_progress(string settings, string mesh, string glue, string eval, CallbackProgress progress, bool noExcept);

        [DllImport(Name, EntryPoint = "indes_evaluate", CallingConvention = CallingConvention.StdCall)]
        private static extern string indes_evaluate(string settings, string results, string mesh, string eval, bool noExcept);

        [DllImport(Name, EntryPoint = "indes_evaluate_progress", CallingConvention = CallingConvention.StdCall)]
        private static extern string indes_evaluate_progress(string settings, string results, string mesh, string eval, CallbackProgress progress, bool noExcept);

        [DllImport(Name, EntryPoint = "indes_mesh_to_vtk", CallingConvention = CallingConvention.StdCall)]
        public static extern string indes_mesh_to_vtk(string filename, string mesh);

        [DllImport(Name, EntryPoint = "indes_results_to_vtk", CallingConvention = CallingConvention.StdCall)]
        public static extern string indes_results_to_vtk(string filename, string mesh, string results);

        public static bool IndesAvailable(out string log)
        {
            bool available = false;
            try
            {
                // Try to load the solver library
                IntPtr handle = LoadLibrary(Name);
                available = handle != IntPtr.Zero;

                if (available)
                {
                    // The handle only proves the library can be loaded, so it is released here;
                    // the extern entry points load the library on their own first call.
                    FreeLibrary(handle);
                    log = "INDES is available (libindes.dll)";
                }
                else
                {
                    int error = Marshal.GetLastWin32Error();
                    string message = new Win32Exception(error).Message;
                    log = $"INDES is not available ({Name}, error {error}: {message})";
                }
            }
            catch (Exception ex)
            {
                log = $"INDES is not available ({Name}, exception: {ex.Message})";
                available = false;
            }

            return available;
        }

        public static bool CppRedistributableInstalled(string version, string arch)
        {
            // For example, version "14.0" and arch "x64" give
            // SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\x64 under HKEY_LOCAL_MACHINE.
            string keyPath = "SOFTWARE\\Microsoft\\VisualStudio\\" + version + "\\VC\\Runtimes\\" + arch;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                if (key != null)
                {
                    object installed = key.GetValue("Installed");
                    // A missing key, a missing value or any value other than "1" yields false.
                    if (installed != null && installed.ToString() == "1")
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// cts must not be null, because its token is read while the task is created. The token
        /// only stops a task that has not started yet; once the native call runs, cancellation can
        /// reach it only through the progress callback.
        /// </summary>
        public static Task<string> Invoke(string settings, string mesh, string glue, string eval, CallbackProgress progress, bool noExcept, CancellationTokenSource cts)
        {
            if (progress != null)
            {
                return Task.Run(() =>
                {
                    try
                    {
                        Log.Debug("Call INDES non-conforming solver with callback log");
                        return indes_invoke_progress(settings, mesh, glue, eval, progress, noExcept);
                    }
                    catch (Exception ex)
                    {
                        // Turning the exception into a string keeps the task from faulting;
                        // callers tell this failure apart by the prefix.
                        return "[ERROR] " + ex.Message;
                    }
                }, cts.Token);
            }

            return Task.Run(() =>
            {
                try
                {
                    Log.Debug("Call INDES non-conforming solver");
                    return indes_invoke(settings, mesh, glue, eval, noExcept);
                }
                catch (Exception ex)
                {
                    return "[ERROR] " + ex.Message;
                }
            }, cts.Token);
        }

        /// <summary>
        /// Same pattern as Invoke, but passes a previous results string where Invoke passes glue
        /// data.
        /// </summary>
        public static Task<string> Evaluate(string settings, string results, string mesh, string eval, CallbackProgress progress, bool noExcept, CancellationTokenSource cts)
        {
            if (progress != null)
            {
                return Task.Run(() =>
                {
                    try
                    {
                        Log.Debug("Call INDES domain evaluation with callback log");
                        return indes_evaluate_progress(settings, results, mesh, eval, progress, noExcept);
                    }
                    catch (Exception ex)
                    {
                        return "[ERROR] " + ex.Message;
                    }
                }, cts.Token);
            }

            return Task.Run(() =>
            {
                try
                {
                    Log.Debug("Call INDES domain evaluation");
                    return indes_evaluate(settings, results, mesh, eval, noExcept);
                }
                catch (Exception ex)
                {
                    return "[ERROR] " + ex.Message;
                }
            }, cts.Token);
        }

        /// <summary>
        /// Called by the native code with a step number and a message; the returned bool is handed
        /// back to the native side.
        /// </summary>
        public delegate bool CallbackProgress(int progress, string message);
    }
}
