/*
 * Registers or unregisters a product's assemblies in the global assembly cache by running
 * gacutil.exe from the download folder once per GacDll node. Each run gets a GacContainer in a
 * shared list. CallGac starts the process without waiting, and its Exited or ErrorDataReceived
 * handler, or a start failure, marks that container Completed. RemoveFromGac and AddToGac then
 * poll the list once a second until every container is completed, and both always return true.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using GrapeCity.Installers.EvteVexWebInstaller.Containers;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    internal static class GacOperations
    {
        /// <summary>
        /// Uninstall passes the bare nm value, since gacutil /u takes an assembly name rather than
        /// a file path; one assembly name is excluded from removal.
        /// </summary>
        internal static bool RemoveFromGac(ProductContainer prd)
        {
            Global.AddToLog(Common.GetResourceString("UnGacingLog"), prd.PrdName);
            Common.UpdateMessenger(prd, Common.GetResourceString("UnGacing"));

            var gacPath = Path.Combine(Global.DownloadLoc, "gacutil.exe");
            var gacContainers = new List<GacContainer>();
            var prodNode = XmlOps.GetProductNode(prd.PrdName);

            if (!prodNode.Descendants("GacDll").Any())
            {
                return true;
            }

            foreach (var node in prodNode.Descendants("GacDll"))
            {
                string dllPath = node.Attribute("nm").Value;
                if (dllPath == "Microsoft.AnalysisServices.AdomdClient")
                {
                    continue;
                }
                gacContainers.Add(new GacContainer() { DllPath = dllPath, Completed = false });
                CallGac(gacPath, prd.PrdName, dllPath, false, ref gacContainers);
            }

            // The wait has no timeout: it ends only when every started or failed run has marked
            // its container.
            while (gacContainers.Any(g => g.Completed == false))
            {
                Thread.Sleep(1000);
            }

            return true;
        }

        /// <summary>
        /// Install needs a file path. A base of "PgmFls" maps to Misc.GetPgmFiles(), any other base
        /// is used as given, and then pth and nm plus ".dll" are appended; for example, PgmFls,
        /// "Tools\bin" and "Lib" give &lt;Program Files&gt;\Tools\bin\Lib.dll.
        /// </summary>
        internal static bool AddToGac(ProductContainer prd)
        {
            var gacPath = Path.Combine(Global.DownloadLoc, "gacutil.exe");
            var gacContainers = new List<GacContainer>();
            var prodNode = XmlOps.GetProductNode(prd.PrdName);

            if (!prodNode.Descendants("GacDll").Any())
            {
                return true;
            }

            foreach (var node in prodNode.Descendants("GacDll"))
            {
                string dllPath = Path.Combine(Path.Combine(node.Attribute("base").Value == "PgmFls" ? Misc.GetPgmFiles() : node.Attribute("base").Value, node.Attribute("pth").Value), node.Attribute("nm").Value + ".dll");
                gacContainers.Add(new GacContainer() { DllPath = dllPath, Completed = false });
                CallGac(gacPath, prd.PrdName, dllPath, true, ref gacContainers);
            }

            while (gacContainers.Any(g => g.Completed == false))
            {
                Thread.Sleep(1000);
            }

            return true;
        }

        /// <summary>
        /// Starts one gacutil run and returns at once. The container is found by DllPath, so paths
        /// must be unique per product: with a duplicate, the first match is marked and the newer
        /// container never completes. EnableRaisingEvents is required for Exited to fire.
        /// </summary>
        internal static void CallGac(string gacPath, string prdName, string dll, bool install, ref List<GacContainer> cntrs)
        {
            var productlog = Global.AddProductNodeToLog(prdName);
            var process = new Process() { EnableRaisingEvents = true };

            var cntr = cntrs.FirstOrDefault(o => o.DllPath == dll);
            process.Exited += (sender, e) => process_Exited(sender, e, ref cntr);
            process.ErrorDataReceived += (sender, e) => process_ErrorDataReceived(sender, e, ref cntr);

            var strtInfo = new ProcessStartInfo { FileName = gacPath };
            if (install)
            {
                strtInfo.Arguments = "/i \"" + dll + "\"";
            }
            else
            {
                strtInfo.Arguments = "/u \"" + dll + "\"";
            }

            if (Global.DisplayUnzipping == false)
            {
                strtInfo.CreateNoWindow = true;
                strtInfo.WindowStyle = ProcessWindowStyle.Hidden;
            }
            process.StartInfo = strtInfo;

            try
            {
                process.Start();
                // A "true" entry means only that gacutil started, not that it succeeded.
                Global.AddToXmlLog((install ? "Gacing " : "Ungacing ") + dll, "true", productlog);
                
            }
            catch (Exception ex)
            {
                Global.AddToXmlLog((install ? "Gacing " : "Ungacing ") + dll, "false", productlog);
                Global.AddToXmlLog("Exception", ex.Message, productlog);
                // Marking the container here keeps the caller's wait loop from spinning forever
                // when the process never starts.
                if (cntr != null)
                    cntr.Completed = true;
            }
        }

        private static void process_ErrorDataReceived(object sender, EventArgs e, ref GacContainer cntr)
        {
            Global.AddToLog(Common.GetResourceString("GacErrorLog"), cntr.DllPath);
            cntr.Completed = true;
        }

        /// <summary>
        /// Runs after gacutil exits; it disposes the process and marks its container so the
        /// caller's wait loop can end.
        /// </summary>
        private static void process_Exited(object sender, EventArgs e, ref GacContainer cntr)
        {
            ((Process)sender).Dispose();
            Global.AddToLog(Common.GetResourceString("GacedLog"), cntr.DllPath);
            cntr.Completed = true;
        }
    }
}
