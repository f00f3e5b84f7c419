/*
 * Groups the user's display, lock, security, download, language, temp-path and crash-report
 * settings. As a struct, each assignment copies all the fields.
 */
using ControlsLibrary.Helpers;

namespace Outlook2016AddIn.Utils
{
    public struct SpSettingsInfo
    {
        public bool ShowContentInstantly { get; set; }
        public decimal IdleDurationForLock { get; set; }

        public SecureModeEnum DefaultSecurityMode { get; set; }

        public decimal Autodownload { get; set; }

        public System.Globalization.CultureInfo Localization { get; set; }

        public string TempPath { get; set; }

        public bool CrashReportGenerate { get; set; }

        public bool CrashReportSendAuto { get; set; }
    }
}
