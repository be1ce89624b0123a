/*
 * Starts the installer by hooking a last-chance error handler and allowing only one running copy
 * through a named mutex. It then creates the XML log root and either parses the command line into
 * Global and calls Common.StartInstallation, or relaunches itself elevated and shuts down.
 * Argument parsing only writes Global fields, so it must run before StartInstallation reads them.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Xml.Linq;
using GrapeCity.Installers.EvteVexWebInstaller.Controls;
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;

namespace GrapeCity.Installers.EvteVexWebInstaller
{
    /// <summary>
    ///     Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Held in a static field so the mutex stays referenced for the life of the process.
        /// </summary>
        private static Mutex _mutex;

        private const string MutexName = "EvteVexOnlyOneInstanceAllowed";

        public App()
        {
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // Only one instance of this exe should be running...
            bool instanceCountOne;
            // initiallyOwned is true, and instanceCountOne comes back false when another process
            // already created a mutex of this name.
            _mutex = new Mutex(true, MutexName, out instanceCountOne);
            if (!instanceCountOne)
            {
                AnotherInstaceWindow anotherInstanceWindow = new AnotherInstaceWindow();
                anotherInstanceWindow.ShowDialog();
                Environment.Exit(0);
            }
            // Gives LogDocument its root element; AddToXmlLog appends under Root and silently
            // drops entries while it is missing.
            Global.LogDocument.Add(new XElement("Logs"));
            if (IsElevated())
            {
                Global.AddToXmlLog("Assembly Running as admin", "true");

                ReadArgs(e.Args);
                Common.StartInstallation(true);
            }
            else
            {
                // Relaunches the same executable with the original command line; the runas verb
                // asks Windows for elevation and needs UseShellExecute set to true.
                string assemblyLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
                string arguments = Environment.CommandLine;
                var startInfo = new System.Diagnostics.ProcessStartInfo(assemblyLocation, arguments);
                startInfo.UseShellExecute = true;
                startInfo.Verb = "runas";

                var process = new System.Diagnostics.Process { EnableRaisingEvents = true, StartInfo = startInfo };

                // The elevated copy creates the same named mutex, so this copy gives it up first.
                _mutex.ReleaseMutex();
                _mutex.Close();
                // If the user declines the elevation prompt, Start throws and the failure is only
                // appended to the InstallMessage text.
                try
                {
                    process.Start();
                }

                catch (Exception ex)
                {
                    Global.AddToLog(Common.GetResourceString("RestartAdminFailLog"), "");
                    Global.AddToLog(Common.GetResourceString("ErrorLog"), ex.Message);
                }
                // This non-elevated copy always shuts down, whether or not the elevated copy
                // started.
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Appends the error, inner message and stack trace to InstallMessage, saves the XML log
        /// file, then kills the process so no further handling runs.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as Exception;
            Global.AddToLog(Common.GetResourceString("ErrorLog"), ex.Message);
            Global.AddToLog(Common.GetResourceString("InnerExceptionLog"), ex.InnerException?.Message);
            Global.AddToLog(Common.GetResourceString("StackTraceLog"), ex.StackTrace);
            Global.WriteLog();
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Checks the current token for the built-in Administrators role; under User Account
        /// Control a non-elevated token reports false, which triggers the relaunch.
        /// </summary>
        private bool IsElevated()
        {
            var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            var principal = new System.Security.Principal.WindowsPrincipal(identity);

            return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Every argument is tested against every flag by prefix, so later arguments override
        /// earlier ones; "-u -i" leaves InstlMode at Install. A flag's value is the rest of the
        /// same argument after its prefix.
        /// </summary>
        private void ReadArgs(string[] args)
        {
            foreach (var arg in args)
            {
                if (arg.StartsWith("-i"))
                {
                    Global.InstlMode = InstallMode.Install;
                    Global.AddToXmlLog("InstallMode", "Install");
                }
                if (arg.StartsWith("-u"))
                {
                    Global.InstlMode = InstallMode.Uninstall;
                    Global.AddToXmlLog("InstallMode", "Uninstall/Modify/Repair");
                }
                if (arg.StartsWith("-m"))
                {
                    Global.InstlMode = InstallMode.Modify;
                }
                if (arg.StartsWith("-r"))
                {
                    Global.InstlMode = InstallMode.Repair;
                }
                if (arg.StartsWith("-s"))
                {
                    Global.InstlUiMode = InstallUiMode.Silent;
                    Global.AddToXmlLog("UIMode", "Non-UI");
                }
                if (arg.StartsWith("-d"))
                {
                    Global.DisplayUnzipping = true;
                }
                if (arg.StartsWith("-l"))
                {
                    Global.AlternateProductXmlLink = arg.Substring(2).Trim();
                    Global.AddToXmlLog("Products to be fetched from", Global.AlternateProductXmlLink);
                }
                if (arg.StartsWith("-p"))
                {
                    // Lower-cased and split on commas without trimming: "-pA,B" yields "a" and
                    // "b".
                    Global.ProductsToInstallSilently = arg.Substring(2).ToLower().Split(',').ToList();
                }
                if (arg.StartsWith("-nu"))
                {
                    Global.ProxyUri = arg.Substring(3).Trim();
                }
                if (arg.StartsWith("-nn"))
                {
                    Global.DomainUser = arg.Substring(3);
                }
                if (arg.StartsWith("-np"))
                {
                    Global.DomainUserPassword = arg.Substring(3);
                }
                if (arg.StartsWith("-x"))
                {
                    Global.ProductsXcludedString = arg.Substring(2).Trim();
                    // Unlike the -p list this one keeps its case; the trimmed text is stored whole
                    // and also split on commas into ProductsXcluded, which the registry scan
                    // compares exactly.
                    Global.ProductsXcluded = arg.Substring(2).Trim().Split(',').ToList();
                }
            }
        }
    }
}
