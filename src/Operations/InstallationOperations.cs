using System.Linq;

using GrapeCity.Installers.EvteVexWebInstaller.Variables;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    //This class installs the selected products in silent mode, the counterpart of UninstallOperations.
    class InstallationOperations
    {
        #region Triggering installation

        internal bool RunInstallation(bool silent = false)
        {
            if (!Xtraction.ExtractCommonResources())
            {
                return false;
            }

            //A product whose resources could not be had is not installed; MSIs go one at a time, after the others.
            foreach (var product in Global.ProductContainers.OrderBy((p) => p.Ismsi))
            {
                if (!product.ErrorDownloaded)
                {
                    Common.UpdateMessenger(product, Common.GetResourceString("Installing") + " " + product.PrdName);
                    //ProductWiseInstaller sets ErrorInstalled and records the transaction.
                    new ProductWiseInstaller().Install(product);
                }
                else
                {
                    product.ErrorInstalled = true;
                }
                product.InstallComplete = true;
            }

            return Global.ProductContainers.Any((p) => !p.ErrorInstalled);
        }

        #endregion
    }
}
