/*
 * Extracts each archive of a product by launching the external 7-Zip executable as a separate
 * process per archive, then polls until every archive is marked finished. UnZipFiles calls Run7Zip
 * for each archive whose target path is rooted. Run7Zip builds the command line, hooks the exit
 * and stderr events, and starts the process without waiting. The event handlers run on other
 * threads and find the matching container by archive name to set its Completed and Error flags,
 * which are the state shared with the polling loop. The result is false when any container ended
 * with Error set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    //This class help unzip the downloded zipped file.
    static class UnZip
    {
        #region Trigger 7-Zip

        //This function trigger the 7-Zip in a thread and create a new process -> 7-Zip.exe.
        internal static bool UnZipFiles(ProductContainer prd, string zpexe, bool autooverwrite = false)
        {
            // Each container is handled on its own; a container with a relative XPath is not
            // extracted but is marked complete so the wait below can end, and its Error stays
            // false.
            foreach (var zip in prd.ZipContainers)
            {
                if (Path.IsPathRooted(zip.XPath))
                {
                    Run7Zip(zip.ZpNm, prd.PrdName, zip.XPath, zpexe, prd.ZipContainers, autooverwrite);
                }
                else
                {
                    zip.Completed = true;
                }
            }

            // Polls every three seconds; the loop ends only once every container has Completed
            // set, whether by the Exited or error handler, by the start-failure path in Run7Zip,
            // or by the relative-path branch above.
            while (!prd.ZipContainers.All((c) => c.Completed))
            {
                Thread.Sleep(3000);
            }

            if (prd.ZipContainers.Any((c) => c.Error))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Starts the extractor and returns at once; completion is reported later through the
        /// Exited and ErrorDataReceived handlers, which look up the container by comparing ZpNm
        /// with zpfl, so zpfl must equal that container's ZpNm.
        /// </summary>
        public static void Run7Zip(string zpfl, string pname, string outloc, string svnzpexe, List<ZipContainer> cntrs, bool autooverwrite = false)
        {
            var productlog = Global.AddProductNodeToLog(pname); //For xml logging purpose only.
            var process = new Process();
            // Without EnableRaisingEvents the Exited event is not raised, and the container would
            // then never be marked Completed.
            process.EnableRaisingEvents = true;
            process.Exited += ((sender, e) => process_Exited(sender, e, zpfl, cntrs));
            // A null Data marks the end of the redirected stream, so only real stderr lines mark
            // the archive as failed; a single line of error output is enough.
            process.ErrorDataReceived += ((sender, e) => { if (e.Data != null) process_ErrorDataReceived(sender, e, zpfl, cntrs); });

            var startInfo = new ProcessStartInfo { UseShellExecute = false, RedirectStandardError = true };

            if (!Global.DisplayUnzipping)
            {
                startInfo.CreateNoWindow = true;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            }
            
            startInfo.FileName = svnzpexe;
            // For an archive C:\tmp\a.zip and target C:\out the arguments become x "C:\tmp\a.zip"
            // -o"C:\out", with no space after -o.
            startInfo.Arguments = "x \"" + zpfl + "\" -o\"" + outloc + "\"";

            //Extended for setting an override without asking.
            if (autooverwrite)
            {
                //aoa - Overwite without asking.
                startInfo.Arguments = startInfo.Arguments + " -aoa";
            }

            process.StartInfo = startInfo;

            try
            {
                process.Start();
                // Asynchronous reading of stderr has to begin after Start and is what makes
                // ErrorDataReceived fire.
                process.BeginErrorReadLine();

                Global.AddToXmlLog("Unzipping " + zpfl + " to " + outloc, "true", productlog);
            }
            catch (Exception e)
            {
                Global.AddToXmlLog("Unzipping " + zpfl + " to " + outloc, "false", productlog);
                Global.AddToXmlLog("Exception", e.Message, productlog);

                // When the process cannot be started no events will fire, so the container is
                // flagged here as both errored and completed to let the wait in UnZipFiles finish.
                var failed = cntrs.Where((c) => c.ZpNm == zpfl).FirstOrDefault();
                if (failed != null)
                {
                    failed.Error = true;
                    failed.Completed = true;
                }
            }
        }

        /// <summary>
        /// Runs when the process ends and disposes the Process once done.
        /// </summary>
        private static void process_Exited(object sender, EventArgs e, string zpnm, List<ZipContainer> ctrs)
        {
            using var process = (Process)sender;
            // A nonzero exit code is routed to the error handler so it is logged and flagged the
            // same way as stderr output.
            if (process.ExitCode != 0)
            {
                process_ErrorDataReceived(sender, e, zpnm, ctrs);
                return;
            }
            // After a successful extraction, read-only attributes are removed under the
            // container's target path before the container is marked complete.
            FileOps.RemoveReadOnly(ctrs.Where((c) => c.ZpNm == zpnm).FirstOrDefault().XPath);
            ctrs.Where((c) => c.ZpNm == zpnm).FirstOrDefault().Completed = true;
            Global.AddToLog(Common.GetResourceString("SuccessZipLog"), "");
            Global.AddToLog(Common.GetResourceString("FromLog"), ctrs.Where((c) => c.ZpNm == zpnm).FirstOrDefault().ZpNm);
            Global.AddToLog(Common.GetResourceString("ToLog"), ctrs.Where((c) => c.ZpNm == zpnm).FirstOrDefault().XPath);
        }

        /// <summary>
        /// Reached both for stderr lines and for a nonzero exit, so the same container may be
        /// flagged and logged as failed more than once; its flags stay true.
        /// </summary>
        private static void process_ErrorDataReceived(object sender, EventArgs e, string zpnm, List<ZipContainer> ctrs)
        {
            ctrs.Where((c) => c.ZpNm == zpnm).FirstOrDefault().Completed = true;
            ctrs.Where((c) => c.ZpNm == zpnm).FirstOrDefault().Error = true;
            Global.AddToLog(Common.GetResourceString("FailureZipLog"), "");
            Global.AddToLog(Common.GetResourceString("FromLog"), ctrs.Where((c) => c.ZpNm == zpnm).FirstOrDefault().ZpNm);
            Global.AddToLog(Common.GetResourceString("ToLog"), ctrs.Where((c) => c.ZpNm == zpnm).FirstOrDefault().XPath);
        }


        #endregion

    }
}
