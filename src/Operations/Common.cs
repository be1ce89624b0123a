/*
 * Shared helpers: the installer's texts (Properties/Strings.resx), its message boxes, the product
 * catalog (embedded ProductCatalog.xml, or the -l link), the start of the installer, the product
 * tiles and a few checks run before installing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Resources;
using System.Security.AccessControl;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Xml.Linq;
using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using GrapeCity.Installers.EvteVexWebInstaller.Controls;
using GrapeCity.Installers.EvteVexWebInstaller.Pages;
using GrapeCity.Installers.EvteVexWebInstaller.SilentInstallation;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    internal static class Common
    {
        private static readonly ResourceManager Strings = new ResourceManager("GrapeCity.Installers.EvteVexWebInstaller.Properties.Strings", typeof(Common).Assembly);

        private static readonly object ProductXmlLock = new object();

        /// <summary>
        /// The text for the key; ResourceManager is thread safe, so workers and silent mode may call it.
        /// </summary>
        internal static string GetResourceString(string key)
        {
            return Strings.GetString(key);
        }

        /// <summary>
        /// Shows a modal message: the first two arguments are keys, extraText is appended as it is.
        /// </summary>
        internal static void ShowOk(string headerKey, string messageKey, bool scrollable = false, string extraText = "", bool override8Lines = false, bool topmost = false)
        {
            new DtiMessageBoxWithScrollBar(GetResourceString(headerKey), MessageText(messageKey, extraText), MessageBoxButton.OK, scrollable, override8Lines) { Topmost = topmost }.ShowDialog();
        }

        internal static bool ShowYesNo(string headerKey, string messageKey, bool scrollable = false, string extraText = "")
        {
            return new DtiMessageBoxWithScrollBar(GetResourceString(headerKey), MessageText(messageKey, extraText), MessageBoxButton.YesNo, scrollable, false).ShowDialog() == true;
        }

        private static string MessageText(string messageKey, string extraText)
        {
            return (string.IsNullOrEmpty(messageKey) ? "" : GetResourceString(messageKey)) + extraText;
        }

        /// <summary>
        /// The proxy given with -nu/-nn/-np (or found in the registry), else the system's.
        /// </summary>
        internal static IWebProxy GetProxy()
        {
            if (string.IsNullOrEmpty(Global.ProxyUri))
                return WebRequest.DefaultWebProxy;
            return new WebProxy(Global.ProxyUri, true) { Credentials = new NetworkCredential(Global.DomainUser, Global.DomainUserPassword) };
        }

        /// <summary>
        /// Loads Global.ProductXml once: from the -l link (a URL or a file path) when one was given, else
        /// from the catalog embedded in the exe.
        /// </summary>
        internal static void GetProductXml()
        {
            lock (ProductXmlLock)
            {
                if (Global.ProductXml != null)
                    return;
                var link = Global.AlternateProductXmlLink;
                if (string.IsNullOrEmpty(link))
                {
                    using (var stream = typeof(Common).Assembly.GetManifestResourceStream(typeof(App).Namespace + ".ProductCatalog.xml"))
                        Global.ProductXml = XDocument.Load(stream);
                }
                else if (link.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    using (var client = new WebClient { Proxy = GetProxy() })
                        Global.ProductXml = XDocument.Parse(client.DownloadString(link));
                }
                else
                {
                    Global.ProductXml = XDocument.Load(link);
                }
            }
        }

        /// <summary>
        /// With true (from App): shows the splash (not in silent mode), loads the catalog and the installed
        /// products, then runs the silent flow or opens HomeWindow; InternetErrorWindow when the catalog
        /// can't be loaded, or in silent mode the failure is logged and the installer ends.
        /// With false (from InternetErrorInfoPage, after new proxy settings): loads again and navigates
        /// the given service to the page HomeWindow would open, or says that the catalog still can't be loaded.
        /// </summary>
        internal static void StartInstallation(bool firstStart, NavigationService navigationService = null)
        {
            if (firstStart && Global.InstlUiMode != InstallUiMode.Silent)
                Global.GlobalSplash.Show(true);
            Global.ProductXml = null;
            try
            {
                GetProductXml();
            }
            catch (Exception ex)
            {
                Global.AddToXmlLog("Loading products", "false");
                Global.AddToXmlLog("Exception", ex.Message);
                if (Global.InstlUiMode == InstallUiMode.Silent)
                    new MainOperation().ErrorShutDown("ProductCatalogLoadError");
                else if (firstStart)
                    new InternetErrorWindow().Show();
                else
                    ShowOk("Error", "ProductCatalogLoadError");
                return;
            }
            Global.PopulateInstalledGrapeCityProducts();
            Global.TileProductList = new List<DtiTileControl>();
            if (Global.InstlUiMode == InstallUiMode.Silent)
                new MainOperation().PerformInUninstallation();
            else if (firstStart)
                new HomeWindow().Show();
            else if (Global.InstlMode == InstallMode.Install)
                navigationService.Navigate(new ProductSelectionPage());
            else
                navigationService.Navigate(new ModifyOptionPage());
        }

        /// <summary>
        /// Rebuilds Global.TileProductList: one tile per catalog product, typed from the installed
        /// products and the product's prerequisite Condition.
        /// </summary>
        internal static void PopulateTiles()
        {
            GetProductXml();
            Global.TileProductList = new List<DtiTileControl>();
            foreach (var product in Global.ProductXml.Root.Descendants("Product"))
            {
                var name = product.Attribute("displnm").Value;
                var tile = new DtiTileControl
                {
                    TileText = name,
                    ProductTitleString = name,
                    ProductVersionString = XmlOps.GetVersion(name),
                    Description = (string)product.Attribute("Description"),
                    TileImage = new BitmapImage(XmlOps.GetProductImage(name))
                };
                var installed = Global.GCInstalledPrds?.FirstOrDefault(p => p.DisplayName == product.Attribute("ControlPanelEntry").Value);
                string missing;
                if (installed != null)
                {
                    Version have, offered;
                    if (Version.TryParse(installed.DisplayVersion, out have) && Version.TryParse(tile.ProductVersionString, out offered) && have < offered)
                        tile.TileType = XmlOps.ISProductMSI(name) ? TileTypeEnum.OlderMSIVersion : TileTypeEnum.OlderVersion;
                    else
                        tile.TileType = Global.InstlMode == InstallMode.Modify ? TileTypeEnum.ModifyInstalled : TileTypeEnum.Installed;
                }
                else if (product.Element("Condition") != null && !CheckConditions.Check(product.Element("Condition").Value, out missing))
                {
                    tile.MissingPrerequisitesString = missing;
                    tile.TileType = TileTypeEnum.MissingPrerequisites;
                }
                Global.TileProductList.Add(tile);
            }
        }

        /// <summary>
        /// Fills Global.ProductContainers with the catalog products that are installed; true when there is any.
        /// </summary>
        internal static bool PopulateProductsForUninstall()
        {
            GetProductXml();
            Global.ProductContainers = (from product in Global.ProductXml.Root.Descendants("Product")
                                        where Global.GCInstalledPrds != null && Global.GCInstalledPrds.Any(p => p.DisplayName == product.Attribute("ControlPanelEntry").Value)
                                        let name = product.Attribute("displnm").Value
                                        select new ProductContainer { PrdName = name, Ismsi = XmlOps.ISProductMSI(name), ToBeInstalled = true, UninstallString = "" }).ToList();
            return Global.ProductContainers.Any();
        }

        /// <summary>
        /// True when no Visual Studio is running.
        /// </summary>
        internal static bool IsvsClosed()
        {
            return Process.GetProcessesByName("devenv").Length == 0;
        }

        /// <summary>
        /// True when no Windows Installer transaction is running (Windows Installer holds the
        /// Global\_MSIExecute mutex while it runs one). Only Synchronize is asked for: opening it
        /// with the default rights can be refused and would throw.
        /// </summary>
        internal static bool IsMsiNotRunning()
        {
            Mutex msiMutex;
            if (!Mutex.TryOpenExisting(@"Global\_MSIExecute", MutexRights.Synchronize, out msiMutex))
                return true;
            msiMutex.Dispose();
            return false;
        }

        /// <summary>
        /// A file:// name is live when the exe embeds that resource.
        /// </summary>
        internal static bool CheckIfLinkLive(string url)
        {
            return typeof(Common).Assembly.GetManifestResourceInfo(url.Replace("file://", "").Trim()) != null;
        }

        /// <summary>
        /// Sets the product's status line in Global.UIMessages, which its progress control shows.
        /// </summary>
        internal static void UpdateMessenger(ProductContainer prd, string message)
        {
            lock (Global.UIMessages)
            {
                var uiMessage = Global.UIMessages.FirstOrDefault(m => m.ProductName == prd.PrdName);
                if (uiMessage == null)
                    Global.UIMessages.Add(new InstallationUiMessage { ProductName = prd.PrdName, Message = message });
                else
                    uiMessage.Message = message;
            }
        }

        internal static byte[] ReadStreamToArray(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        internal static int GetCpus()
        {
            return Environment.ProcessorCount;
        }
    }
}
