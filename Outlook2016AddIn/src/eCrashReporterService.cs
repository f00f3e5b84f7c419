/*
 * Keeps one instance, created when the type is first used, that GetInstance hands out. Start
 * subscribes the handler to AppDomain.UnhandledException and Stop removes it; IsStarted keeps
 * repeated Start calls from adding the handler twice, and repeated Stop calls from removing it
 * twice. The handler reads DumpChecker_IsEnabled at the moment of each crash, so changing the
 * setting takes effect without a restart.
 */
using ControlsLibrary.Helpers;
using Outlook2016AddIn.Utils;
using System;
using System.IO;

namespace Outlook2016AddIn
{
    /// <summary>
    /// While started, an exception that nothing handles is written as a crash report into the log folder,
    /// when crash reports are switched on in the settings (DumpChecker_IsEnabled).
    /// </summary>
    public sealed class eCrashReporterService : ICrashReporterService
    {
        private static readonly eCrashReporterService instance = new eCrashReporterService();

        private eCrashReporterService()
        {
        }

        public static ICrashReporterService GetInstance()
        {
            return instance;
        }

        public bool IsStarted { get; private set; }

        public void Start()
        {
            if (!IsStarted)
            {
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                IsStarted = true;
            }
        }

        public void Stop()
        {
            if (IsStarted)
            {
                AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
                IsStarted = false;
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (!SettingsManager.DumpChecker_IsEnabled)
            {
                return;
            }
            // The name has a precision of one second. Two reports in the same second get the same
            // name, and WriteAllText makes the later one replace the earlier.
            var path = Path.Combine(FilesHelper.GetLogDir(), $"crash_{DateTime.Now:yyyyMMdd_HHmmss}.txt");
            // ExceptionObject is an object, so the interpolation uses its ToString. For an
            // Exception this gives the type, message and stack trace.
            File.WriteAllText(path, $"{ThisAddIn.ProductName} {ThisAddIn.Version}{Environment.NewLine}{DateTime.Now:s}{Environment.NewLine}{e.ExceptionObject}");
        }
    }
}
