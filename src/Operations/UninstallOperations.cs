/*
 * Uninstalls every product in the global product list, then reports whether at least one of them
 * did not end in error. Shared resources are extracted first. Non-MSI products are each
 * uninstalled by UninstallProduct, and all MSI products are passed together to UninstallMsis,
 * which removes them one after another. Outside silent mode, each non-MSI product and the MSI
 * batch run on their own CustomThread started by StartTask, and the caller polls until all of
 * those threads have ended; in silent mode the same calls run in sequence on the caller's thread.
 * Results come back through each product's ErrorInstalled and InstallComplete flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;

using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using GrapeCity.Installers.EvteVexWebInstaller.Threading;
using GrapeCity.Installers.EvteVexWebInstaller.Containers;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    //This class is resposible to trigger threads to uninstall each product, named uninstall operations.
    class UninstallOperations
    {
        #region Declaring counters

        /// <summary>
        /// Used to number the thread names; it is incremented in StartTask on the calling thread.
        /// </summary>
        int noOfThreads;
        /// <summary>
        /// Count of threads currently running a task, changed with Interlocked because each worker
        /// updates it from its own thread.
        /// </summary>
        int NoOfThreadsOnWork;

        #endregion

        #region Triggering uninstallation
        
        /// <summary>
        /// Returns true with nothing done for an empty product list. Returns false if common
        /// resources cannot be extracted or a non-MSI thread fails to start. Otherwise it returns
        /// false only when every product has ErrorInstalled set, so for three products where one
        /// failed the result is true.
        /// </summary>
        internal bool RunUnInstallation(bool silent = false)
        {
            if (Global.ProductContainers.Count() == 0)
            {
                return true;
            }

            // Extraction happens before any removal, so a failure here stops the run before any
            // product is touched.
            if (!Xtraction.ExtractCommonResources())
            {
                return false;
            }

            //MSI check and processing during uninstall setup for C1EUI apps.
            if (!silent)
            {
                var threadList = new List<CustomThread>();

                foreach (var product in Global.ProductContainers.Where((p) => p.Ismsi == false)) // Sequetial commands to be passed separately
                {
                        // InstallComplete is cleared before the thread starts and set back to true
                        // by UninstallationComplete once the product finishes.
                        product.InstallComplete = false;
                        Global.AddToLog(Common.GetResourceString("StartUnInstallLog"), product.PrdName);

                        var thread = StartTask(UninstallProduct, product);
                        if (thread != null)
                            threadList.Add(thread);
                        else
                        {
                            // A thread that cannot be started ends the method at once; threads
                            // already started are not waited for and the MSI batch is not started.
                            return false;
                        }
                }

                List<ProductContainer> msiList = new List<ProductContainer>();
                foreach (var product in Global.ProductContainers.Where((p) => p.Ismsi == true)) // Parallel commands to be passed collectively
                {
                    msiList.Add(product);
                }

                if(msiList.Count() != 0)
                {
                    // All MSI products share one thread, so they are removed one after another
                    // while still running alongside the non-MSI threads.
                    var thread = StartTask(UninstallMsis, msiList);
                    threadList.Add(thread);
                }

                    //Allowing to wait until all installation are done.
                while (threadList.Any(t => t.ManagedThread.IsAlive))
                {
                    // Polls every five seconds until every started thread has ended.
                    Thread.Sleep(5000);
                }
            }
            else {
                // Silent mode does the same work without threads, so each product finishes before
                // the next starts and the MSI batch runs last.
                foreach (var product in Global.ProductContainers.Where((p) => p.Ismsi == false)) // Sequetial commands to be passed separately
                {
                        product.InstallComplete = false;
                        Global.AddToLog(Common.GetResourceString("StartUnInstallLog"), product.PrdName);
                        UninstallProduct(product);
                }

                List<ProductContainer> msiList = new List<ProductContainer>();
                foreach (var product in Global.ProductContainers.Where((p) => p.Ismsi == true)) // Parallel commands to be passed collectively
                {
                    msiList.Add(product);
                }

                if(msiList.Count() != 0)
                {
                    UninstallMsis(msiList);
                }
            }


            // Only when each product ended with ErrorInstalled true is the whole run reported as
            // failed.
            if (Global.ProductContainers.All((p) => p.ErrorInstalled == true))
            {
                return false;
            }
            return true;
        }

        #endregion

        //------------------------------------------------------

        private void UninstallMsis(object plist)
        {
            // The parameter is object so the method fits Action<object> for StartTask; the
            // argument must be a List<ProductContainer>.
            foreach (var prd in (List<ProductContainer>)plist)
            {
                Global.AddToLog(Common.GetResourceString("UninstallingLog"), prd.PrdName);

                Global.UIMessages.Add(new InstallationUiMessage
                {
                    ProductName = prd.PrdName,
                    Message = Common.GetResourceString("Uninstalling") + " " + prd.PrdName
                });

                // ErrorInstalled mirrors the result of the MSI removal; unlike UninstallProduct,
                // no transaction is recorded and InstallComplete is not changed here.
                prd.ErrorInstalled = !MSIOps.Uninstall(prd);
            }
        }

        //This uninstall each product.
        void UninstallProduct(object p)
        {
            var prd = (ProductContainer)p;

            Global.AddToLog(Common.GetResourceString("UninstallingLog"), prd.PrdName);

            Global.UIMessages.Add(new InstallationUiMessage
            {
                ProductName = prd.PrdName,
                Message = Common.GetResourceString("Uninstalling") + " " + prd.PrdName
            });

            // Each removal step runs only if the previous one succeeded. The first step that
            // returns false sends the product to UninstallationComplete as errored, which calls
            // the folder-rename and file steps again with true. Results of shortcut and
            // toolbox-registry deletion are not checked, and MSI products pass through with their
            // flags untouched.
            if (!prd.Ismsi)
            {
                // Backup folders are deleted before RenameFolders is called with false.
                DirectoryOps.DeleteBackUpDirs(prd);

                //When the folder has been renamed, sub-folders are to be removed.
                if (DirectoryOps.RenameFolders(prd, false))
                {
                    if (FileOps.RemoveDepositedFiles(prd, false))
                    {
                        ShortCutOps.DeleteShortCuts(prd);

                        if (GacOperations.RemoveFromGac(prd))
                        {
                            if (RegistryOps.RemoveProductRegistry(prd))
                            {
                                //For C1 only products.
                                RegistryOps.DeleteToolBoxRegistries(prd);

                                if (RegistryOps.RemoveUninstallRegistry(prd))
                                {
                                    UninstallationComplete(prd, false);
                                }
                                else
                                {
                                    UninstallationComplete(prd, true);
                                }
                            }
                            else
                            {
                                UninstallationComplete(prd, true);
                            }
                        }
                        else
                        {
                            UninstallationComplete(prd, true);
                        }
                    }
                    else
                    {
                        UninstallationComplete(prd, true);
                    }
                }
                else
                {
                    UninstallationComplete(prd, true);
                }
            }
        }

        //---------------------------------------------------------
        //This section will trigger threads for a thread pool that host each product uninstallation.
        //Method to start a thread.
        CustomThread StartTask(Action<object> task, object state)
        {
            try
            {
                // The wrapper counts the thread as working for as long as the task runs.
                var thrd = new CustomThread(new ThreadStart(() =>
                {
                    Interlocked.Increment(ref NoOfThreadsOnWork);
                    //Invoking a delegate. This delegate will be passed here to trigger each thrad from thread pool.
                    task(state);
                    Interlocked.Decrement(ref NoOfThreadsOnWork);
                }))
                {
                    //Setting threads affinity to avaialble processors in system.
                    //Convention 2^noOfProcessors-1.
                    //I.e for 8 processor system 2^8-1 -> 255 -> where binary value =1111 1111
                    //255 makes the thread accessable to all processors.
                    ProcessorAffinity = (Int32)Math.Pow(2.0, Common.GetCpus()) - 1,

                    //Setting thread name, 
                    ManagedThread =
                    {
                        Name = "thread" + ++noOfThreads,
                        Priority = ThreadPriority.Normal
                    }
                };
                //Starting the thread.
                thrd.Start();
                //Setting thread start time.
                thrd.StartTime = DateTime.Now;

                // The thread is already running when returned, and StartTime is stamped just after
                // Start.
                return thrd;
            }
            catch (Exception ex)
            {
                Global.AddToLog(Common.GetResourceString("ErrorLog"), ex.Message);
                // A null result tells the caller the thread could not be created or started.
                return null;
            }
        }

        //Adding the uninstallation status to global log.
        void UninstallationComplete(ProductContainer prd, bool errored)
        {
            // A transaction record is added for every product that reaches this method, successful
            // or not, with SKU and version looked up by product name.
            Global.Transactions.Add(new TransactionInfo
            {
                Action = "Uninstallation",
                ProductSKU = XmlOps.GetSKU(prd.PrdName),
                ProductVersion = XmlOps.GetVersion(prd.PrdName),
                Success = !errored
            });
            if (!errored)
            {
                Global.AddToLog(Common.GetResourceString("UninstallSuccessLog"), prd.PrdName);
                DirectoryOps.DeleteBackUpDirs(prd);
                prd.InstallComplete = true;
                prd.ErrorInstalled = false;
            }
            else
            {
                // On failure, the folder-rename and deposited-file calls are made with true, the
                // same calls that were made with false during removal.
                DirectoryOps.RenameFolders(prd, true);
                FileOps.RemoveDepositedFiles(prd, true);

                Global.AddToLog(Common.GetResourceString("UninstallErrorLog"), prd.PrdName);
                // InstallComplete is set in both branches, marking the product as finished
                // whatever the result.
                prd.InstallComplete = true;
                prd.ErrorInstalled = true;
            }
        }
    }
}
