/*
 * Runs msiexec silently to install or remove a product's MSI packages and a shared common MSI.
 * Each run blocks until msiexec exits, and CheckExitCode turns a failing exit code into an
 * exception that the caller catches and records in the XML log. Install handles the product's zip
 * containers in order and stops at the first failure. In Repair mode it first calls Uninstall,
 * which removes each package by the PGUID of the "extract" elements under the product's XML node.
 * On success the uninstall registry entry is created or removed and InstallComplete is set.
 * Global.MSIRunning is set true before each product run, and only Uninstall's non-repair path sets
 * it back to false.
 */
using System;
using System.Diagnostics;
using System.Xml.Linq;
using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    internal static class MSIOps
    {
        /// <summary>
        /// Internal method which installs an msi file
        /// </summary>
        /// <param name="prd">The product info (Studio, version and name)s</param>
        /// <returns>True or False</returns>
        internal static bool Install(ProductContainer prd)
        {
            // Repair is done as remove-then-reinstall; if removal fails, false returns before any
            // package runs and InstallComplete is left as it was.
            if (Global.InstlMode == InstallMode.Repair)
            {
                if (!Uninstall(prd)) return false;
            }
            var cmd = @"msiexec.exe";
            var args = "";
            var succ = true;
            // A product with no zip containers counts as installed, but it returns before the
            // registry entry is created or InstallComplete is set.
            if (prd.ZipContainers == null) return true;
            foreach (var zip in prd.ZipContainers)
            {
                // The arguments are rebuilt for every package. For C:\t\a.msi they read /i
                // "C:\t\a.msi" ADDLOCAL="ALL" /qn ARPSYSTEMCOMPONENT="1" /lvex "<log>": all
                // features, no UI, hidden from the installed-programs list, and a verbose log with
                // extra debugging and error information.
                args = "/i ";
                args += "\"" + zip.ZpNm + "\" ";
                args += "ADDLOCAL=\"ALL\" ";
                args += "/qn ";
                args += "ARPSYSTEMCOMPONENT=\"1\" ";
                // The log path comes from the product name and the package's file name without its
                // directory.
                args += "/lvex \"" + XmlOps.GetMSILogLocation(prd.PrdName, System.IO.Path.GetFileName(zip.ZpNm)) + "\"";
                Global.AddToLog(Common.GetResourceString("RunningMSILog"), zip.ZpNm);
                Global.AddToLog(Common.GetResourceString("ArgsLog"), args);
                using var msi = new Process {EnableRaisingEvents = true};
                var pinfo = new ProcessStartInfo(cmd, args) {UseShellExecute = false};
                msi.StartInfo = pinfo;
                try
                {
                    Global.MSIRunning = true;
                    msi.Start();
                    msi.WaitForExit();
                    // A failing exit code throws here, so the catch logs false and the loop stops;
                    // packages installed before it stay installed.
                    CheckExitCode(msi);
                    Global.AddToXmlLog("Installed " + zip.ZpNm, "true", Global.AddProductNodeToLog(prd.PrdName));
                }
                catch (Exception ex)
                {
                    Global.AddToXmlLog("Installed " + zip.ZpNm, "false", Global.AddProductNodeToLog(prd.PrdName));
                    Global.AddToXmlLog("Exception", ex.Message, Global.AddProductNodeToLog(prd.PrdName));
                    succ = false;
                    break;
                }
            }
            // The registry entry is created only when every package succeeded.
            if (succ)
                RegistryOps.CreateUninstallRegistry(prd);
            prd.InstallComplete = succ;
            return succ;
        }

        /// <summary>
        /// Internal method which uninstalls an msi file
        /// </summary>
        /// <param name="prd">The product info (Studio, version, name)</param>
        /// <returns>True or False</returns>
        internal static bool Uninstall(ProductContainer prd)
        {
            var cmd = @"msiexec.exe";

            var args = "";
            var succ = true;
            // Each "extract" element supplies PGUID, passed to /x, and xval, used for the log
            // name; a missing attribute throws before the try block, so the exception reaches the
            // caller instead of the XML log.
            foreach (var el in (XmlOps.GetProductNode(prd.PrdName)).Descendants("extract"))
            {
                args = "/x ";
                args += "\"" + el.Attribute("PGUID").Value + "\"";
                args += " /qn ";
                args += "/lvex \"" + XmlOps.GetMSILogLocation(prd.PrdName, el.Attribute("xval").Value) + "\"";
                XmlOps.GetMSILogLocation(prd.PrdName, el.Attribute("xval").Value);
                using var msi = new Process {EnableRaisingEvents = true};
                var pinfo = new ProcessStartInfo(cmd, args) {UseShellExecute = false};
                msi.StartInfo = pinfo;
                try
                {
                    Global.MSIRunning = true;
                    msi.Start();
                    msi.WaitForExit();
                    // With uninstall set, exit code 1605 is accepted, so a package that is already
                    // absent still counts as removed.
                    CheckExitCode(msi, true);
                    Global.AddToXmlLog("UnInstalled " + prd.PrdName, "true", Global.AddProductNodeToLog(prd.PrdName));
                }
                catch (Exception ex)
                {
                    Global.AddToXmlLog("UnInstalled " + prd.PrdName, "false", Global.AddProductNodeToLog(prd.PrdName));
                    Global.AddToXmlLog("Exception", ex.Message, Global.AddProductNodeToLog(prd.PrdName));
                    succ = false;
                    break;
                }
            }
            // In Repair mode this returns before the registry removal, the MSIRunning reset and
            // InstallComplete, leaving them for the reinstall in Install.
            if (Global.InstlMode == InstallMode.Repair) return succ;
            if (succ)
                RegistryOps.RemoveUninstallRegistry(prd);
            Global.MSIRunning = false;
            prd.InstallComplete = succ;
            return succ;
        }

        /// <summary>
        /// Internal method which uninstalls the common msi
        /// </summary>
        /// <returns>True or False</returns>
        internal static bool UninstallCommonMsi()
        {
            // Global.CommonMSI is read only after GetCommonMsi reports success; on false no
            // msiexec process is started.
            if (!WebOperations.GetCommonMsi()) return false;
            var cmd = @"msiexec.exe";
            var args = "/x ";
            args += "\"" + Global.CommonMSI.PID + "\"";
            args += " /qn ";
            args += "/lvex \"" + Global.CommonMSI.Log + "\"";
            using var msi = new Process {EnableRaisingEvents = true};
            var pinfo = new ProcessStartInfo(cmd, args) {UseShellExecute = false};
            msi.StartInfo = pinfo;
            try
            {
                msi.Start();
                msi.WaitForExit();
                CheckExitCode(msi, true);
                Global.AddToXmlLog("UnInstalled CommonMsi", "true");
            }
            catch (Exception ex)
            {
                Global.AddToXmlLog("UnInstalled CommonMsi", "false");
                Global.AddToXmlLog("Exception", ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Internal method which installs the common msi
        /// </summary>
        /// <returns>True or False</returns>
        internal static bool InstallCommonMsi()
        {
            if (Global.InstlMode == InstallMode.Repair || Global.InstlMode == InstallMode.Modify)
            {
                //Reset the RegistryOps collectcustomerinfo/usagedata value only for repair and modify as the feature selection can change
                RegistryOps.ResetCollectCustomerData();
            }
            if (Global.InstlMode == InstallMode.Repair)
            {
                // The result is ignored, so the install below runs even when the removal failed.
                UninstallCommonMsi();
            }
            var cmd = @"msiexec.exe";
            var args = "";
            args = "/i ";
            args += "\"" + Global.CommonMSI.Destination + "\" ";
            // With LogUserData false the property ends at C1I_Features"; with it true,
            // ",Logger_Features" is added inside the closing quote.
            args += "ADDLOCAL=\"SE_Features,License_Features,LA_Features,Projtype_Features,LA_Features,C1I_Features" + (Global.LogUserData ? ",Logger_Features\"" : "\"");
            args += " /qn ";
            args += "ARPSYSTEMCOMPONENT=\"1\" ";
            args += "/lvex \"" + Global.CommonMSI.Log + "\"";
            using var msi = new Process {EnableRaisingEvents = true};
            var pinfo = new ProcessStartInfo(cmd, args) {UseShellExecute = false};
            msi.StartInfo = pinfo;
            try
            {
                msi.Start();
                msi.WaitForExit();
                // Unlike the per-product install, success here writes no uninstall registry entry
                // and sets no InstallComplete.
                CheckExitCode(msi);
                Global.AddToXmlLog("Installed CommonMsi", "true");
                return true;
            }
            catch (Exception ex)
            {
                Global.AddToXmlLog("Installed CommonMsi", "false");
                Global.AddToXmlLog("Exception", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Throws when msiexec failed; 3010 and 1641 are successes that need or start a restart,
        /// and for an uninstall 1605 means the product is already gone
        /// </summary>
        /// <param name="msi">The msiexec process, after it exited</param>
        /// <param name="uninstall">True for an uninstall</param>
        private static void CheckExitCode(Process msi, bool uninstall = false)
        {
            // For example, 3010 passes; 1605 passes only when uninstall is true; 1603 throws
            // "msiexec exited with code 1603".
            if (msi.ExitCode != 0 && msi.ExitCode != 3010 && msi.ExitCode != 1641 && !(uninstall && msi.ExitCode == 1605))
                throw new Exception("msiexec exited with code " + msi.ExitCode);
        }
    }
}
