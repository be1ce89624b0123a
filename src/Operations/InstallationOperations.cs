using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using GrapeCity.Installers.EvteVexWebInstaller.Threading;
using GrapeCity.Installers.EvteVexWebInstaller.Containers;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    //This class triggers the installation of each product, the counterpart of UninstallOperations.
    class InstallationOperations
    {
        #region Declaring counters

        int noOfThreads;

        #endregion

        #region Triggering installation

        internal bool RunInstallation(bool silent = false)
        {
            if (!Xtraction.ExtractCommonResources())
            {
                return false;
            }

            //A product whose resources could not be had is not installed.
            foreach (var product in Global.ProductContainers.Where((p) => p.ErrorDownloaded))
            {
                product.ErrorInstalled = true;
                product.InstallComplete = true;
            }

            var productList = Global.ProductContainers.Where((p) => !p.ErrorDownloaded && !p.Ismsi).ToList();
            var msiList = Global.ProductContainers.Where((p) => !p.ErrorDownloaded && p.Ismsi).ToList();

            if (!silent)
            {
                var threadList = new List<CustomThread>();

                foreach (var product in productList) // Each product on its own thread
                {
                    var thread = StartTask(InstallProduct, product);
                    if (thread == null)
                    {
                        return false;
                    }
                    threadList.Add(thread);
                }

                if (msiList.Count != 0) // MSIs one at a time, on one thread
                {
                    var thread = StartTask(InstallMsis, msiList);
                    if (thread == null)
                    {
                        return false;
                    }
                    threadList.Add(thread);
                }

                //Allowing to wait until all installation are done.
                while (threadList.Any(t => t.ManagedThread.IsAlive))
                {
                    Thread.Sleep(5000);
                }
            }
            else
            {
                foreach (var product in productList)
                {
                    InstallProduct(product);
                }
                InstallMsis(msiList);
            }

            return Global.ProductContainers.Any((p) => !p.ErrorInstalled);
        }

        #endregion

        private void InstallMsis(object plist)
        {
            foreach (var prd in (List<ProductContainer>)plist)
            {
                InstallProduct(prd);
            }
        }

        //This installs one product; ProductWiseInstaller sets ErrorInstalled and records the transaction.
        void InstallProduct(object p)
        {
            var prd = (ProductContainer)p;
            prd.InstallComplete = false;

            Global.UIMessages.Add(new InstallationUiMessage
            {
                ProductName = prd.PrdName,
                Message = Common.GetResourceString("Installing") + " " + prd.PrdName
            });

            new ProductWiseInstaller().Install(prd);
            prd.InstallComplete = true;
        }

        //Method to start a thread.
        CustomThread StartTask(Action<object> functionName, object prms)
        {
            try
            {
                noOfThreads++;
                var thrd = new CustomThread(new ThreadStart(() => functionName(prms)))
                {
                    //2^noOfProcessors-1 lets the thread run on every processor.
                    ProcessorAffinity = (Int32)Math.Pow(2.0, Common.GetCpus()) - 1,
                    ManagedThread =
                    {
                        Name = "thread" + noOfThreads,
                        Priority = ThreadPriority.Normal
                    }
                };
                thrd.Start();
                thrd.StartTime = DateTime.Now;

                return thrd;
            }
            catch (Exception ex)
            {
                Global.AddToLog(Common.GetResourceString("ErrorLog"), ex.Message);
                return null;
            }
        }
    }
}
