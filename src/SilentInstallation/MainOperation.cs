/*
 * Runs an unattended install or uninstall, chosen by Global.InstlMode, and builds
 * Global.ProductContainers from the tile list. In install mode it uses the requested product
 * names; in uninstall mode it uses every installed tile. A chain of checks comes first, and any
 * failure goes to ErrorShutDown. After that it downloads, runs the installer operations and a
 * fixed series of registry, shortcut and cleanup steps. A second thread writes the log every three
 * seconds until either shutdown method sets the shared completed flag. Both shutdown methods
 * remove the download folder, log a result and call Global.ShutdownApp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GrapeCity.Installers.EvteVexWebInstaller.Controls;
using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using System.IO;
using System.Xml.Linq;
using System.Windows.Forms;


namespace  GrapeCity.Installers.EvteVexWebInstaller.SilentInstallation
{
    /// <summary>
    /// Holds state for one silent run: the temporary folder path, and the completion flag shared
    /// with the progress thread.
    /// </summary>
    class MainOperation
    {
        /// <summary>
        /// Set by CreateTempDirectory through its out parameter, and appended to the error message
        /// when that call returns false.
        /// </summary>
        private string _xtractdir = "";
        /// <summary>
        /// Written only by the two shutdown methods and polled by UpdateProgress on another thread;
        /// the log loop ends only after one of them runs.
        /// </summary>
        private bool completed;

        #region Main Methods
        /// <summary>
        /// Handles both install and uninstall. Any other mode skips all work and goes straight to
        /// SuccessShutDown. In each branch every failed check ends in a shutdown followed by
        /// return, so later steps never run after a check fails.
        /// </summary>
        internal void PerformInUninstallation()
        {
            // The log thread starts before any work, so the log keeps being written during long
            // downloads. As a default foreground thread it loops until completed is set.
            System.Threading.Thread up =  new System.Threading.Thread(UpdateProgress);
            up.Start();

            // Runs before Global.TileProductList is filtered in either branch below.
            Common.PopulateTiles();
            
            // Each run starts with a new list, so containers from an earlier pass are not carried
            // over.
            Global.ProductContainers = new List<ProductContainer>();

            switch (Global.InstlMode)
            {
                   
                case GrapeCity.Installers.EvteVexWebInstaller.Variables.InstallMode.Install:
                    // Leaves out tiles that are missing prerequisites, already installed, or older
                    // versions (MSI or otherwise). A tile in any of those states is never
                    // installed silently, even if it was requested by name.
                    var installableproducts = Global.TileProductList.Where(p => p.TileType != TileTypeEnum.MissingPrerequisites && p.TileType != TileTypeEnum.Installed && p.TileType != TileTypeEnum.OlderMSIVersion && p.TileType != TileTypeEnum.OlderVersion).ToList();

                    // Each requested name is upper-cased and compared with the product's
                    // slntdsplynm attribute, so "mvc" matches an attribute value of "MVC". Names
                    // that match nothing are skipped without any error, and a name listed twice
                    // adds two containers.
                    foreach (var prdn in Global.ProductsToInstallSilently)
                    {
                        if (installableproducts.Any(p => XmlOps.GetProductNode(p.ProductTitleString).Attribute(XName.Get("slntdsplynm")).Value == prdn.ToUpper()))
                        {

                            // When several tiles share the attribute value, only the first match
                            // is used.
                            var pr = installableproducts.Where(p => XmlOps.GetProductNode(p.ProductTitleString).Attribute(XName.Get("slntdsplynm")).Value == prdn.ToUpper()).FirstOrDefault();
                            // PrdName holds the tile text, and later lookups such as
                            // XmlOps.GetProductNode(pr.PrdName) use it as the key. Every status
                            // flag starts out false.
                            Global.ProductContainers.Add(new ProductContainer()
                            {
                                ErrorInstalled = false,
                                InstallComplete = false,
                                PrdName = pr.TileText,
                                ToBeInstalled = true,
                                UninstallString = "",
                                ZipContainers = null,
                                Ismsi = XmlOps.ISProductMSI(pr.TileText),
                                ErrorDownloaded =  false
                            });
                        }
                    }

                    // When no requested name matched, the run ends with NoProductSelected before
                    // any system change.
                    if (Global.ProductContainers.Count() > 0)
                    {
                        // Written before the environment checks, so this registry entry exists
                        // even if a later check stops the run.
                        RegistryOps.CreateAssemblyFolderExReg();

                        if (Common.IsvsClosed())
                        {

                            if (Common.IsMsiNotRunning())
                            {

                                // Adds up the Size attribute of every selected product. For
                                // example, products of 300 and 500 give 800. Int64.Parse throws if
                                // an attribute is missing or not numeric.
                                long sizecheck = 0;
                                foreach (var pr in Global.ProductContainers)
                                {

                                    sizecheck += Int64.Parse(XmlOps.GetProductNode(pr.PrdName).Attribute(XName.Get("Size")).Value);
                                }

                                if (MiscOps.CheckIfSpaceAvailable(sizecheck))
                                {
                                    if (MiscOps.CheckIfRamAvailable())
                                    {
                                        // Extracts the embedded resource into the folder of the
                                        // running assembly. If that fails, the run stops with
                                        // Noresource and the file name.
                                        if (Xtraction.ExtractResourceByName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "GrapeCity.Installers.EvteVexWebInstaller.dll.Interop.SHDocVw.dll", "Interop.SHDocVw.dll", false))
                                        {
                                            // Explorer processes are killed before the temporary
                                            // folder is created.
                                            DirectoryOps.KillExplorerProcesses();

                                            if (DirectoryOps.CreateTempDirectory(out _xtractdir))
                                            {
                                                // A failure to get common resources stops everything
                                                // before any product is downloaded.
                                                if (!WebOperations.DownloadCommonResources(true))
                                                {
                                                    ErrorShutDown("ErrorDescInstall");
                                                    return;
                                                }

                                                if (!WebOperations.GetCommonMsiSilent())
                                                {
                                                    ErrorShutDown("ErrorDescInstall");
                                                }

                                                // A failed product download does not stop the run.
                                                // The product is logged and flagged with
                                                // ErrorDownloaded, and the loop goes on to the next
                                                // one.
                                                foreach (ProductContainer product in Global.ProductContainers)
                                                {
                                                    if (!WebOperations.DownloadProductResources(product, true))
                                                    {
                                                        Global.AddToLog(Common.GetResourceString("ErrorDownloadingProductResourcesLog"), product.PrdName);
                                                        product.ErrorDownloaded = true;
                                                    }
                                                }

                                                InstallationOperations iop = new InstallationOperations();
                                                // Only an overall false from RunInstallation stops
                                                // the run here. Failures in single products show up
                                                // later through ErrorInstalled.
                                                if (!iop.RunInstallation(true))
                                                {
                                                    ErrorShutDown("ErrorDescInstall");
                                                    return;
                                                }

                                                // Unpacks the first common container with 7za.exe
                                                // taken from the download folder.
                                                UnZip.UnZipFiles(Global.CommonProductContainers.FirstOrDefault(), Path.Combine(Global.DownloadLoc, "7za.exe"), true);

                                                ShortCutOps.CreateWin8Shortcut();
                                                // The empty catch keeps a failed delete from
                                                // stopping the run. File.Delete does not throw when
                                                // the shortcut is missing.
                                                try
                                                {
                                                    File.Delete(@"C:\Users\Public\Desktop\Component One.lnk");
                                                }
                                                catch
                                                {
                                                }

                                                // The JS IntelliSense registry entries are written
                                                // only when the "ASP.NET MVC" container reports
                                                // InstallComplete. The result goes to the XML log
                                                // under the Common node, and any exception is logged
                                                // and swallowed.
                                                if (Global.ProductContainers.Any(p => p.PrdName == "ASP.NET MVC"))
                                                {
                                                    if (Global.ProductContainers.Where(p => p.PrdName == "ASP.NET MVC").FirstOrDefault().InstallComplete)
                                                    {
                                                        try
                                                        {
                                                            var targetval = Path.Combine(Misc.GetPgmFiles(), @"ComponentOne\ASP.NET MVC Edition\JsIntellisense\c1.intellisense.js");

                                                            RegistryOps.UpdateJsIntelliSense(targetval, "11.0", install: true);
                                                            RegistryOps.UpdateJsIntelliSense(targetval, "12.0", install: true);
                                                            RegistryOps.UpdateJsIntelliSense(targetval, "14.0", install: true);

                                                            Global.AddToXmlLog("Updating JSIntellisense", "true", Global.AddProductNodeToLog("Common"));

                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            Global.AddToXmlLog("Updating JSIntellisense", "false", Global.AddProductNodeToLog("Common"));
                                                            Global.AddToXmlLog("Exception", ex.Message, Global.AddProductNodeToLog("Common"));



                                                        }
                                                    }
                                                }
                                                // Sets the flag to false here, whatever value it had
                                                // before.
                                                Global.LogUserData = false;
                                                if (!MSIOps.InstallCommonMsi())
                                                {
                                                    ErrorShutDown("ErrorSomeInstall");

                                                }

                                                // These post-install steps run even when some
                                                // products failed; the failure check comes only
                                                // after all of them.
                                                OtherOps.DeleteAspNETLICX();
                                                OtherOps.TouchVS();
                                                ShortCutOps.CreateGlobalShortCuts();
                                                // AddNugetFeed is called once with true and once
                                                // with the default argument.
                                                OtherOps.AddNugetFeed(true);
                                                OtherOps.AddNugetFeed();
                                                try
                                                {
                                                    // UpdateNugetPath runs only when a "WebApi"
                                                    // container was selected, and any exception it
                                                    // throws is ignored.
                                                    if (Global.ProductContainers.Any(p => p.PrdName == "WebApi"))
                                                    {
                                                        OtherOps.UpdateNugetPath();
                                                    }
                                                }
                                                catch { }

                                                OtherOps.ModifyC1ReportsDataPath();

                                                OtherOps.CreateLicense();
                                                RegistryOps.MakeBaseControlPanelEntry();

                                                OtherOps.CopyExe();

                                                // If any product reported ErrorInstalled, the run
                                                // ends with ErrorSomeInstall rather than success,
                                                // even though every common step above has already
                                                // run.
                                                if (Global.ProductContainers.Any(p => p.ErrorInstalled == true))
                                                {
                                                    ErrorShutDown("ErrorSomeInstall");
                                                    return;
                                                }

                                                SuccessShutDown();


                                            }
                                            else
                                            {
                                                ErrorShutDown("CreateDirectoryError", _xtractdir);
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            ErrorShutDown("Noresource", "Interop.SHDocVw.dll");
                                            return;


                                        }


                                    }
                                    else
                                    {
                                        ErrorShutDown("RAMUnavailable");
                                        return;
                                    }

                                }
                                else
                                {
                                    ErrorShutDown("SpaceUnavailable");
                                    return;
                                }

                            }
                            else
                            {
                                ErrorShutDown("MSIRunningDesc");
                                return;
                            }

                        }
                        else
                        {
                            ErrorShutDown("Vsclose");
                            return;

                        }
                    }
                    else
                    {
                        ErrorShutDown("NoProductSelected");
                        return;
                    }
                    // Every failure path above returns early, so this break is reached only after
                    // SuccessShutDown.
                    break;

                case GrapeCity.Installers.EvteVexWebInstaller.Variables.InstallMode.Uninstall:

                    // Uninstall ignores ProductsToInstallSilently and takes every Installed or
                    // OlderVersion tile.
                    var uninstallableproducts = Global.TileProductList.Where(p => p.TileType == TileTypeEnum.Installed || p.TileType == TileTypeEnum.OlderVersion);

                    foreach (var pr in uninstallableproducts)
                    {
                        // The containers use the same shape as in install mode, including
                        // ToBeInstalled set to true.
                        Global.ProductContainers.Add(new ProductContainer()
                        {
                            ErrorInstalled = false,
                            InstallComplete = false,
                            PrdName = pr.TileText,
                            ToBeInstalled = true,
                            UninstallString= "",
                            ZipContainers =null,
                            Ismsi= XmlOps.ISProductMSI(pr.TileText),
                            ErrorDownloaded = false
                        });
                    }

                    // When nothing is installed, the run ends with NoProductsInstalled.
                    if (Global.ProductContainers.Count() > 0)
                    {
                        // The same checks as install mode, except that disk space and RAM are not
                        // checked here.
                        if (Common.IsvsClosed())
                        {
                            if (Common.IsMsiNotRunning())
                            {
                                if (Xtraction.ExtractResourceByName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "GrapeCity.Installers.EvteVexWebInstaller.dll.Interop.SHDocVw.dll", "Interop.SHDocVw.dll", false))
                                {
                                    DirectoryOps.KillExplorerProcesses();

                                    if (DirectoryOps.CreateTempDirectory(out _xtractdir))
                                    {

                                        UninstallOperations uo = new UninstallOperations();
                                        // A false result from RunUnInstallation stops the run
                                        // before any shared cleanup.
                                        if (!uo.RunUnInstallation(true))
                                        {
                                            ErrorShutDown("ErrorDescUnInstall");
                                            return;
                                        }

                                        if (!MSIOps.UninstallCommonMsi())
                                        {
                                            ErrorShutDown("ErrorDescUnInstall");
                                        }

                                        ShortCutOps.RemoveGlobalShortCuts();
                                        DirectoryOps.DeleteC1RootFolders();
                                        // Unlike install mode, the AddNugetFeed(true) call here
                                        // runs only when IsNugetFeedDeletable allows it.
                                        if (RegistryOps.IsNugetFeedDeletable())
                                        {
                                            OtherOps.AddNugetFeed(true);
                                        }

                                        // Here UpdateNugetPath runs every time, with true, while
                                        // in install mode it runs only when WebApi was selected.
                                        OtherOps.UpdateNugetPath(true);
                                        RegistryOps.DeleteApiPackagesReg();
                                        RegistryOps.MakeBaseControlPanelEntry(true);

                                        ShortCutOps.DeleteWin8Shortcut();

                                        OtherOps.TouchVS();
                                        // ErrorInstalled also marks uninstall failures; any
                                        // flagged product gives ErrorSomeUninstall.
                                        if (Global.ProductContainers.Any(p => p.ErrorInstalled == true))
                                        {
                                            ErrorShutDown("ErrorSomeUninstall");
                                            return;
                                        }
                                        SuccessShutDown(true);
                                    }
                                    else
                                    {
                                        ErrorShutDown("CreateDirectoryError", _xtractdir);
                                        return;
                                    }
                                }
                                else
                                {
                                    ErrorShutDown("Noresource", "Interop.SHDocVw.dll");
                                    return;
                                }
                            }
                            else
                            {

                                ErrorShutDown("MSIRunningDesc");
                                return;
                            }
                        }
                        else
                        {
                            ErrorShutDown("Vsclose");
                            return;

                        }

                    }
                    else
                    {
                        ErrorShutDown("NoProductsInstalled");
                        return;
                    }


                    break;


                default:
                    SuccessShutDown();
                    break;

            }

        }


        /// <summary>
        /// Writes the log, then sleeps 3000 ms, so it notices the completed flag up to about three
        /// seconds after it is set.
        /// </summary>
        private void UpdateProgress()
        {
            while (!completed)
            {
                Global.WriteLog();
                System.Threading.Thread.Sleep(3000);
            }
        }

        #endregion


        #region Shutdown Methods


        /// <summary>
        /// Sends machine info first, then stops the log loop, removes the download folder and logs
        /// the success message for install or uninstall before shutting down.
        /// </summary>
        internal void SuccessShutDown(bool uninstall = false)
        {

            Operations.OtherOps.SendMachineInfoToServer();
            completed = true;
            DirectoryOps.DeleteDir(Global.DownloadLoc);
            if (!uninstall)
            {
                Global.AddToLog(Common.GetResourceString("InstallSuccessLog"), "EvteVex");
            }
            else
            {
                Global.AddToLog(Common.GetResourceString("SuccessUninstallAllLog"), "EvteVex");


            }
            Global.ShutdownApp(false);
        }

        /// <summary>
        /// The message is the resource string for msg with addedmsg appended directly, with no
        /// separator; for example Noresource is followed by Interop.SHDocVw.dll. Unlike
        /// SuccessShutDown, it sends no machine info.
        /// </summary>
        internal void ErrorShutDown(string msg, string addedmsg = "")
        {

            completed = true;
            DirectoryOps.DeleteDir(Global.DownloadLoc);
            Global.AddToLog(Common.GetResourceString("ErrorLog"), Common.GetResourceString(msg) + addedmsg);
            Global.ShutdownApp( false);
        }
        #endregion


    }
}
