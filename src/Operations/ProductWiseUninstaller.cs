/*
 * Runs one product's uninstall and reports progress through two events. A non-MSI product goes
 * through a fixed sequence of directory, shortcut, file, GAC and registry removals, and stops at
 * the first checked step that returns false. An MSI product is handed to MSIOps.Uninstall. Every
 * path ends in UninstallationCompleted, which sets the product's error flag, logs the result,
 * queues a transaction and raises UninstallCompleted. Handlers read CurrentStatus and Success from
 * the sender.
 */
using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using System;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    internal class ProductWiseUninstaller
    {
        private ProductContainer _prd;
        internal event StateChangedEventHandler StateChanged;
        internal event UninstallCompletedEventHandler UninstallCompleted;

        internal delegate void StateChangedEventHandler(object sender, EventArgs e);
        internal delegate void UninstallCompletedEventHandler(object sender, EventArgs e);

        internal bool Success { get; set; }
        internal string CurrentStatus { get; set; }

        /// <summary>
        /// prd must not be null, and it is stored before any completion call because
        /// UninstallationCompleted reads _prd.
        /// </summary>
        internal void UnInstall(ProductContainer prd)
        {
            _prd = prd;
            // As in the installer, only the non-MSI branch writes the start time to the product's
            // log node.
            if (!prd.Ismsi)
            {
                Global.AddToXmlLog("Uninstalling", DateTime.Now.ToString(), Global.AddProductNodeToLog(prd.PrdName));
                UnInstallerStateChanged(Common.GetResourceString("BackupDirDelete"));
                if (!DirectoryOps.DeleteBackUpDirs(prd))
                {
                    UninstallationCompleted(false);
                    return;
                }
                UnInstallerStateChanged(Common.GetResourceString("BackingUpDirs"));
                // A failure here or in any later checked step ends the uninstall, and earlier
                // removals are not restored.
                if (!DirectoryOps.RenameFolders(prd, false))
                {
                    UninstallationCompleted(false);
                    return;
                }
                // DeleteBackUpDirs runs a second time here, after RenameFolders, and again a false
                // result aborts the uninstall.
                UnInstallerStateChanged(Common.GetResourceString("BackupDirDelete"));
                if (!DirectoryOps.DeleteBackUpDirs(prd))
                {
                    UninstallationCompleted(false);
                    return;
                }
                // The shortcut deletion has no status message and its result is not checked, so it
                // cannot stop the uninstall.
                ShortCutOps.DeleteShortCuts(prd);
                UnInstallerStateChanged(Common.GetResourceString("RemFiles"));
                if (!FileOps.RemoveDepositedFiles(prd, false))
                {
                    UninstallationCompleted(false);
                    return;
                }
                UnInstallerStateChanged(Common.GetResourceString("UnGacing"));
                if (!GacOperations.RemoveFromGac(prd))
                {
                    UninstallationCompleted(false);
                    return;
                }
                UnInstallerStateChanged(Common.GetResourceString("RemoveProductRegistry"));
                if (!RegistryOps.RemoveProductRegistry(prd))
                {
                    UninstallationCompleted(false);
                    return;
                }
                // Like the shortcut deletion, toolbox registry removal is unchecked and raises no
                // state event.
                RegistryOps.DeleteToolBoxRegistries(prd);
                UnInstallerStateChanged(Common.GetResourceString("RemoveUninstallRegistry"));
                if (!RegistryOps.RemoveUninstallRegistry(prd))
                {
                    UninstallationCompleted(false);
                    return;
                }
                UninstallationCompleted(true);
                return;
            }
            // The MSI outcome alone decides success for this branch.
            UnInstallerStateChanged(Common.GetResourceString("UninstallingText"));
            if (!MSIOps.Uninstall(prd))
            {
                UninstallationCompleted(false);
                return;
            }
            UninstallationCompleted(true);
        }

        private void UninstallationCompleted(bool result)
        {
            // Clears ErrorInstalled on success, so the same flag is used for both install and
            // uninstall outcomes.
            _prd.ErrorInstalled = !result;
            CurrentStatus = result ? Common.GetResourceString("UnInstallationComplete") : Common.GetResourceString("UnInstallationErrored");
            Success = result;
            Global.AddToXmlLog("Uninstalling", result.ToString(), Global.AddProductNodeToLog(_prd.PrdName));
            SendInstallInfoToServer(result);
            OnUninstallCompleted(EventArgs.Empty);
        }

        private void SendInstallInfoToServer(bool success)
        {
            // Same record shape as the installer's, told apart by the Action value
            // "Uninstallation".
            Global.Transactions.Add(new TransactionInfo()
            {
                Action = "Uninstallation",
                ProductSKU = XmlOps.GetSKU(_prd.PrdName),
                ProductVersion = XmlOps.GetVersion(_prd.PrdName),
                Success = success
            });
        }

        private void UnInstallerStateChanged(string message)
        {
            CurrentStatus = message;
            OnStateChanged(EventArgs.Empty);
        }

        protected virtual void OnStateChanged(EventArgs e)
        {
            StateChanged?.Invoke(this, e);
        }

        protected virtual void OnUninstallCompleted(EventArgs e)
        {
            UninstallCompleted?.Invoke(this, e);
        }
    }
}
