// Stand-in for Outlook as a program (not rebuilt, played for the add-in): it sets up a profile, loads the add-in through
// the VSTO lifecycle (Office.dll, namespace OutlookHost) and shows an explorer window, compose and read inspectors.
//   mono OutlookHost.exe --account alice@example.com --account bob@example.com [--addin path] [--data dir] [--profile name]
// Without arguments the settings come from OutlookHost.exe.config (appSettings accounts, addIn, dataDir, profile).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    public sealed class HostOptions
    {
        public List<string> Accounts { get; } = new List<string>();
        public string AddIn { get; set; }
        public string DataDir { get; set; }
        public string Profile { get; set; } = "Outlook";

        /// <summary>The config file's appSettings, then the command line (--account may repeat).</summary>
        public static HostOptions Parse(string[] args)
        {
            var settings = ConfigurationManager.AppSettings;
            var options = new HostOptions { AddIn = settings["addIn"], DataDir = settings["dataDir"], Profile = settings["profile"] ?? "Outlook" };
            var accounts = (settings["accounts"] ?? "").Split(';').Select(a => a.Trim()).Where(a => a.Length > 0).ToList();
            for (var i = 0; i < args.Length; i++)
            {
                var value = i + 1 < args.Length ? args[i + 1] : throw new ArgumentException("A value must follow " + args[i]);
                switch (args[i++])
                {
                    case "--account": options.Accounts.Add(value); break;
                    case "--addin": options.AddIn = value; break;
                    case "--data": options.DataDir = value; break;
                    case "--profile": options.Profile = value; break;
                    default: throw new ArgumentException("Unknown option " + args[i - 1]);
                }
            }
            if (options.Accounts.Count == 0)
                options.Accounts.AddRange(accounts);
            return options;
        }
    }

    /// <summary>
    /// The host in process: the profile's Application with its explorer, the loaded add-in, and (with windows) the explorer window.
    /// Tests may start it without windows and drive HostApplication / HostExplorer / HostMailItem directly.
    /// </summary>
    public sealed class HostSession
    {
        private HostSession(HostApplication application)
        {
            Application = application;
        }

        public HostApplication Application { get; }
        public HostExplorer Explorer { get; private set; }
        public AddInHost AddIn { get; private set; }
        public ExplorerForm ExplorerForm { get; private set; }

        public static HostSession Start(HostOptions options, bool showWindows)
        {
            var dataDir = string.IsNullOrEmpty(options.DataDir)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OutlookHost")
                : options.DataDir;
            var session = new HostSession(new HostApplication(dataDir, options.Profile, options.Accounts));
            if (showWindows)
                session.Application.WindowOpened += session.OnWindowOpened;
            session.Explorer = session.Application.OpenExplorer();

            var addIn = string.IsNullOrEmpty(options.AddIn) ? null
                : Path.IsPathRooted(options.AddIn) ? options.AddIn : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, options.AddIn);
            if (addIn != null && File.Exists(addIn))
                session.AddIn = AddInHost.Load(session.Application, addIn);
            else if (addIn != null)
                Console.Error.WriteLine($"OutlookHost: add-in {addIn} not found, running without it.");
            return session;
        }

        private void OnWindowOpened(object window)
        {
            if (window is HostExplorer explorer)
                ExplorerForm = ExplorerForm ?? new ExplorerForm(Application, explorer);
            else
                new InspectorForm(Application, (HostInspector)window).Show();
        }

        /// <summary>Outlook's exit: windows close, Quit, then the add-in's shutdown.</summary>
        public void Close()
        {
            if (AddIn != null)
                AddIn.Shutdown();
            else
                Application.Exit();
        }
    }

    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            // A handler that throws does not end Outlook: WinForms reports the exception in its dialog and goes on unless
            // Abort (Quit) is chosen, as in an interactive session, which Mono under X11 is not (it would print and exit).
            System.Windows.Forms.Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            System.Windows.Forms.Application.ThreadException += (sender, e) =>
            {
                Console.Error.WriteLine(e.Exception);
                using (var dialog = new ThreadExceptionDialog(e.Exception))
                    if (dialog.ShowDialog() == DialogResult.Abort)
                        System.Windows.Forms.Application.Exit();
            };
            HostSession session;
            try
            {
                session = HostSession.Start(HostOptions.Parse(args), true);
            }
            catch (ArgumentException ex)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine("usage: OutlookHost.exe --account a@example.com [--account b@example.com] [--addin Outlook2016AddIn.dll] [--data dir] [--profile name]");
                return 2;
            }

            System.Windows.Forms.Application.Run(session.ExplorerForm);
            session.Close();
            return 0;
        }
    }
}
