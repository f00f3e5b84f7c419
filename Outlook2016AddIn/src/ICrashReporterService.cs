/*
 * Contract for a crash reporter that can be started, stopped and checked for running.
 */
namespace Outlook2016AddIn
{
    public interface ICrashReporterService
    {
        bool IsStarted { get; }
        void Start();
        void Stop();
    }
}
