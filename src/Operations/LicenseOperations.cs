/*
 * Reads the license keys reported as installed by loading an executable embedded as a manifest
 * resource and invoking its public static GetInstalledKeys through reflection. Each raw entry is
 * then cut down to the text before its semicolon.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Windows.Forms;

    internal static class LicenseOperations
    {
        /// <summary>
        /// Returns null when the resource, the type or the method is missing, or when anything
        /// throws. For example, "K1;x" becomes "K1", while "K1" or "a;b;c" is dropped. If every
        /// entry is dropped, the raw array is returned unchanged.
        /// </summary>
        internal static string[] GetLicenseKeys()
        {
            string[] licKeys = null;
            try
            {
                // The resource name must match the embedded name exactly, including its namespace
                // prefix, or the stream lookup fails.
                var licDLLContent = Common.ReadStreamToArray(Assembly.GetExecutingAssembly().GetManifestResourceStream("GrapeCity.Installers.EvteVexWebInstaller.License.C1LicenseActivation.exe"));
                if (null != licDLLContent)
                {
                    var refAssem = Assembly.Load(licDLLContent);
                    var qryLicKeys = refAssem.GetType("C1LicenseActivation.QueryKeys");
                    if (qryLicKeys != null)
                    {
                        var bindFlags = BindingFlags.Public | BindingFlags.Static;
                        var methodInfo = qryLicKeys.GetMethod("GetInstalledKeys", bindFlags);
                        if (methodInfo != null)
                        {
                            licKeys = methodInfo.Invoke(null, null) as string[];
                            if (null != licKeys)
                            {
                                List<string> fmtLicKeys = new List<string>(10);
                                foreach (var aKey in licKeys)
                                {
                                    string[] splits2 = aKey.Split(new[] { ';' });
                                    // Only entries with exactly one semicolon, and so exactly two
                                    // parts, count as formatted keys.
                                    if (2 == splits2.Length)
                                        fmtLicKeys.Add(splits2[0]);
                                }
                                if (fmtLicKeys.Count > 0)
                                    licKeys = fmtLicKeys.ToArray();
                            }
                        }
                    }
                }
            }
            catch { licKeys = null; }
            return licKeys;
        }

    }
}
