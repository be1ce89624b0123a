/*
 * Process-wide static state shared by startup code, windows and pages, plus logging, registry-scan
 * and shutdown helpers. App.ReadArgs fills the option fields before any window opens, and
 * HomeWindow then reads InstlMode. Logging has two channels: AddToLog appends plain lines to the
 * InstallMessage string, while AddToXmlLog and AddProductNodeToLog build LogDocument, which
 * WriteLog saves to a file. PopulateInstalledGrapeCityProducts rebuilds GCInstalledPrds from the
 * current-user and local-machine Uninstall keys, filtering against ProductXml and ProductsXcluded.
 * ShutdownApp is the exit path that logs, saves the log, removes helper DLLs and ends the process.
 */
using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using GrapeCity.Installers.EvteVexWebInstaller.Controls;
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using GrapeCity.Installers.EvteVexWebInstaller.Pages;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Xml.Linq;

namespace GrapeCity.Installers.EvteVexWebInstaller.Variables
{
    internal static class Global
    {
        #region Public Fields

        /// <summary>
        /// Like the other initialized fields, this is created when Global is first touched, so that
        /// first access also constructs the activation process and CommonMsi.
        /// </summary>
        internal static SplashScreen GlobalSplash = new SplashScreen("EvteVexplash.png");

        internal static string InstallMessage { get; set; }

        /// <summary>
        /// Defaults to Install, which is what HomeWindow uses when no mode flag was passed.
        /// </summary>
        internal static InstallMode InstlMode = InstallMode.Install;

        internal static InstallUiMode InstlUiMode = InstallUiMode.UserInteractioned;
        internal static XDocument ProductXml { get; set; }
        
        #endregion Public Fields

        #region Internal Properties

        internal static string DownloadLoc { get; set; }

        /// <summary>
        /// Null until PopulateInstalledGrapeCityProducts runs; that method replaces the list on
        /// every call.
        /// </summary>
        internal static List<GrapeCityProduct> GCInstalledPrds { get; set; }

        internal static List<DtiTileControl> TileProductList { get; set; }
        internal static List<ProductContainer> ProductContainers { get; set; }

        internal static List<ProductContainer> CommonProductContainers { get; set; }

        internal static List<ProductContainer> ModifyInstallProducts { get; set; }

        internal static List<ProductContainer> ModifyUninstallProducts { get; set; }

        #endregion Internal Properties

        #region Internal Other Properties

        internal static string VersionString = "";

        internal static List<InstallationUiMessage> UIMessages = new List<InstallationUiMessage>();

        internal static bool DisplayUnzipping = false;

        internal static bool OperationsCompleted = false;

        internal static bool ModifyUninstallationComplete = false;

        internal static C1LicenseActivationProcess ActivationProcess = new C1LicenseActivationProcess();

        internal static string LcnsKey2InstlUninstl = "";

        internal static string AlternateProductXmlLink = "";

        internal static string ModifyUninstallLoc = "";

        internal static List<string> ProductsToInstallSilently = new List<string>();

        internal static string ProxyUri = "";

        internal static string DomainUser = "";

        internal static string DomainUserPassword = "";

        internal static List<string> ProductsXcluded = new List<string>();

        internal static string ProductsXcludedString = "";

        internal static bool SendVSOSDetails = true;

        internal static string ClientToken = string.Empty;

        internal static string IPAddress = string.Empty;

        internal static string LoginSKU = string.Empty;

        internal static string LoginSKUVersion = string.Empty;

        internal static string ProductDescription = string.Empty;

        internal static string ProductErrorDescription = string.Empty;

        internal static bool MissingPrerequisites = false;

        internal static bool IPAddressSent = false;

        internal static bool ISModifying = false;

        internal static bool MSIRunning = false;

        /// <summary>
        /// Has no root until App startup adds the Logs element; root-level writes before that are
        /// dropped by AddToXmlLog.
        /// </summary>
        internal static XDocument LogDocument = new XDocument();

        /// <summary>
        /// Captured at type initialization, that is the first access to Global, not at process
        /// start.
        /// </summary>
        internal static DateTime TokenStartTime = DateTime.Now;

        internal static CommonMsi CommonMSI = new CommonMsi();

        internal static bool LogUserData = true;

        internal static bool InstallUninstallError = false;

        internal static List<TransactionInfo> Transactions = new List<TransactionInfo>();
        #endregion Internal Other Properties

        #region Public Methods

        /// <summary>
        /// Finds the first Product element anywhere in the log whose Name matches, creating one
        /// under the root if none exists; the recursive call then finds the new element, so it
        /// recurses at most once. Every Product element must carry a Name attribute or the lookup
        /// throws.
        /// </summary>
        internal static XElement AddProductNodeToLog(string name)
        {
            var selectedProduct = LogDocument.Root
                                            .Descendants("Product")
                                            .Where(p => p.Attribute("Name").Value == name)
                                            .FirstOrDefault();
            if (selectedProduct == null)
            {
                LogDocument.Root.Add(new XElement("Product", new XAttribute("Name", name)));
                return AddProductNodeToLog(name);
            }
            else
            {
                return selectedProduct;
            }
        }

        /// <summary>
        /// Function defines the last code hit if  the installer is closed.
        /// </summary>
        /// <param name="navigateToWeb">[if true navigates to the product web page after closing.]</param>
        internal static void ShutdownApp(bool navigateToWeb = false)
        {
            // The closing entry is added before WriteLog saves the file, and Environment.Exit
            // after Shutdown ends the process even if other foreground threads are still running.
            AddToXmlLog("Closing Application", DateTime.Now.ToString());
            WriteLog();
            DeleteDlls();
            if (navigateToWeb)
            {
                NavigateToWeb();
            }
            System.Windows.Application.Current.Shutdown();
            Environment.Exit(0);
        }

        /// <summary>
        /// Function navigates to Web while closing the app.
        /// </summary>
       internal static void NavigateToWeb()
        {
            // Runs only for a fresh install that is not a modification; explorer.exe is started
            // hidden with the WebNavLink resource string as its argument.
            if (InstlMode == InstallMode.Install && !ISModifying)
            {
                Process explorerProcess = new Process { EnableRaisingEvents = true };
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.FileName = "explorer.exe";
                startInfo.Arguments = Common.GetResourceString("WebNavLink");
                explorerProcess.StartInfo = startInfo;
                explorerProcess.Start();
            }
        }

        /// <summary>
        /// Deletes the ultility dlls.
        /// </summary>
        private static void DeleteDlls()
        {
            // The three files sit next to the running executable. Each delete has its own try so a
            // file that is locked or lacks permission does not stop the others; File.Delete does
            // not throw for an absent file.
            var shdocvwFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Interop.SHDocVw.dll");
            var credentialManagementFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "CredentialManagement.dll");
            var newtonsoftJsonFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Newtonsoft.Json.dll");
            try
            {
                File.Delete(shdocvwFile);
            }
            catch { }
            try
            {
                File.Delete(credentialManagementFile);
            }
            catch { }
            try
            {
                File.Delete(newtonsoftJsonFile);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Function writes an xml log for functions.
        /// </summary>
        /// <param name="header">[header of the log]</param>
        /// <param name="message">[message or log result].</param>
        /// <param name="product">[if given the log is added under this product node].</param>
        internal static void AddToXmlLog(string header, string message, XElement product = null)
        {
            // Builds one Log element whose Type is the header; a message equal to "true" or
            // "false" in any case becomes a Result attribute, anything else a Message attribute.
            // ("Assembly Running as admin", "true") gives Log Type="Assembly Running as admin"
            // Result="true". message must not be null, since ToLower is called on it.
            if (product==null)
            {
                XElement elem = new XElement("Log",new XAttribute("Type", header));
                if (message.ToLower()=="true"|| message.ToLower() == "false")
                {
                    elem.Add(new XAttribute("Result", message));
                }
                else
                {
                    elem.Add(new XAttribute("Message", message));
                }
                 
                // LogDocument.Root is null until App adds the Logs root, so this add can fail and
                // the entry is then dropped.
                try
                {
                    LogDocument.Root.Add(elem);
                }
                catch
                {
                    // ignored
                }
            }
            else
            {
                XElement elem = new XElement("Log", new XAttribute("Type", header));
                if (message.ToLower() == "true" || message.ToLower() == "false")
                {
                    elem.Add(new XAttribute("Result", message));
                }
                else
                {
                    elem.Add(new XAttribute("Message", message));
                }
                // Product entries nest under the given element, such as one from
                // AddProductNodeToLog; this branch has no try.
                product.Add(elem);
            }
        }

        /// <summary>
        /// Appends a line header:message to InstallMessage and never touches the XML log; the
        /// product argument is not used. The first call on a null InstallMessage still starts with
        /// a newline, so ("Installer mode", "Install") yields a new line then Installer
        /// mode:Install.
        /// </summary>
        internal static void AddToLog(string header, string message, XElement product = null)
        {
            InstallMessage = InstallMessage + Environment.NewLine + string.Format("{0}:{1}", header, message); ;
        }

        /// <summary>
        /// Function Writes the InstallLog.
        /// </summary>
        internal static void WriteLog()
        {
            try
            {
                // Writes the whole XML log to EvteVexInstaller.log in the user's Documents
                // folder as UTF-8, replacing any earlier file; I/O errors are ignored so shutdown
                // and crash paths continue.
                File.WriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "EvteVexInstaller.log"), LogDocument.ToString(), Encoding.UTF8);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Scans one Uninstall key and adds matching products to GCInstalledPrds, which must
        /// already be a list; ProductXml must be loaded. A null key or one with no subkeys counts
        /// as success. False is returned only when the outer try fails, and the outcome is logged
        /// with the key's name.
        /// </summary>
        private static bool GetAlreadyInstalledProducts(RegistryKey key)
        {
            try
            {
                if (key != null)
                {
                    if (key.SubKeyCount == 0)
                    {
                        return true;
                    }
                    foreach (var subKeyName in key.GetSubKeyNames())
                    {
                        // Any error for one subkey, such as a missing DisplayVersion value or a
                        // product entry lacking an attribute being read, skips just that subkey.
                        try
                        {
                            using var subKey = key.OpenSubKey(subKeyName);
                            // Only subkeys whose Publisher, lower-cased, starts with the fixed
                            // prefix and that have a DisplayName go further; one DisplayName,
                            // compared in lower case, is always skipped.
                            var publisher = subKey.GetValue("Publisher")?.ToString();
                            if (publisher == null) continue;
                            if (!publisher.ToLower().StartsWith("grapecity")) continue;
                            var displayName = subKey.GetValue("DisplayName")?.ToString();
                            if (displayName == null) continue;
                            if (displayName.ToLower() == "veltenor studio")
                            {
                                continue;
                            }
                            // Products that ProductXml lists by ControlPanelEntry are dropped when
                            // their slntdsplynm value is in ProductsXcluded; that comparison is
                            // exact, since the -x list keeps its case. Products not listed in
                            // ProductXml are always kept.
                            if (ProductXml.Root.Descendants("Product").Any(p => p.Attribute("ControlPanelEntry").Value==displayName))
                            {
                                var slntCode = ProductXml.Root.Descendants("Product").Where(p => p.Attribute("ControlPanelEntry").Value == displayName).FirstOrDefault().Attribute("slntdsplynm").Value;
                                if (!Global.ProductsXcluded.Contains(slntCode)) // Checking if product is excluded from install/uninstall
                                {
                                    // DisplayName deduplicates across both scanned keys, so the
                                    // first key scanned, the current-user one, supplies the
                                    // version kept.
                                    if (!GCInstalledPrds.Any(p => p.DisplayName == displayName))
                                    {
                                        GCInstalledPrds.Add(new GrapeCityProduct
                                        {
                                            DisplayName = subKey.GetValue("DisplayName").ToString(),
                                            DisplayVersion = subKey.GetValue("DisplayVersion").ToString(),
                                            RegKey = subKeyName
                                        });
                                    }
                                }

                            }
                            else
                            {

                                if (!GCInstalledPrds.Any(p => p.DisplayName == displayName))
                                {
                                    GCInstalledPrds.Add(new GrapeCityProduct
                                    {
                                        DisplayName = subKey.GetValue("DisplayName").ToString(),
                                        DisplayVersion = subKey.GetValue("DisplayVersion").ToString(),
                                        RegKey = subKeyName
                                    });
                                }
                            }
                        }
                        catch (Exception)
                        {
                            
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Global.AddToXmlLog("Checking for existing products in key" + key.ToString(), "false");
                Global.AddToXmlLog("Exception",exception.Message);
              
                return false;
            }
            Global.AddToXmlLog("Checking for existing products in key" + key.ToString(), "true");
            return true;
        }
        /// <summary>
        /// Function finds all the installed products of the publisher.
        /// </summary>
        /// <returns>[if true the GCInstalledPrds are populated].</returns>
        internal static bool PopulateInstalledGrapeCityProducts()
        {
            // Starts from an empty list on each call, then scans the current user's Uninstall key
            // followed by the local machine's.
            GCInstalledPrds = new List<GrapeCityProduct>();
            try
            {
                var key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall");
                // A missing key leaves its flag true, so false is returned only when both scans
                // fail or opening a key throws.
                bool currentUserPopulate = true;
                bool localMachinePopulate = true;
                if (key != null)
                {
                    currentUserPopulate = GetAlreadyInstalledProducts(key);
                }
                // Uses the Wow6432Node branch when Misc.CheckIf64 returns true, giving
                // SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall.
                var localMachineSoftware = $@"{(Misc.CheckIf64() ? "SOFTWARE\\Wow6432Node" : "SOFTWARE")}";
                key = Registry.LocalMachine.OpenSubKey(localMachineSoftware + "\\Microsoft\\Windows\\CurrentVersion\\Uninstall");
                if (key != null)
                {
                    localMachinePopulate = GetAlreadyInstalledProducts(key);
                }
                if (!localMachinePopulate && !currentUserPopulate)
                {
                    throw new Exception();
                }   
                               
            }
            catch (Exception)
            {
                return false;
            }
            // Each product found is logged with its DisplayVersion as the message.
            if (GCInstalledPrds != null && GCInstalledPrds.Count > 0)
            {
                foreach (var grapeCityProduct in GCInstalledPrds)
                {
                    Global.AddToXmlLog("Installed version of "+ grapeCityProduct.DisplayName,grapeCityProduct.DisplayVersion);
                }
            }
            
            return true;
        }

        #endregion Public Methods
    }
}
