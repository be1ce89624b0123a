/*
 * Decides whether the user still has to log in by looking for stored UID data in the registry and
 * parsing it into customer details. Login is needed unless both steps succeed.
 */
namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    using System.Net.NetworkInformation;
    using System.Security.Cryptography;

    internal static class LoginOps
    {
        /// <summary>
        /// Serves callers that want only the yes-or-no answer. The customer details are read and
        /// then discarded.
        /// </summary>
        internal static bool IsLoginRequired()
        {
            int custID = 0;
            string custFN = string.Empty, custLN = string.Empty, custCN = string.Empty;
            return IsLoginRequired(out custID, out custFN, out custLN, out custCN);
        }

        /// <summary>
        /// Returns false only when RegistryOps.IsUIDPresent finds data and XmlOps.ParseUID accepts
        /// it. The name outputs are passed straight to ParseUID, so they hold whatever it wrote
        /// even when parsing fails.
        /// </summary>
        internal static bool IsLoginRequired(out int customerID, out string custFName,
                                               out string custLName, out string custCName)
        {
            string regData = "";
            customerID = 0;
            custFName = string.Empty;
            custLName = string.Empty;
            custCName = string.Empty;
            var required = true;
            // The ID is parsed into a local variable so that customerID stays 0 unless parsing
            // succeeds.
            int custID = 0;
            if (RegistryOps.IsUIDPresent(out regData))
            {
                bool isParsed = XmlOps.ParseUID(regData, out custID, out custFName, out custLName, out custCName);
                if (isParsed)
                {
                    customerID = custID;
                    required = false;
                }
            }
            return required;
        }
    }
}
