/*
 * Finds which Visual Studio releases are installed by reading values under HKEY_LOCAL_MACHINE, and
 * keeps the results as string properties where an empty string means not found. The constructor
 * fills the properties in a fixed order. Install folders come first, then the extension
 * change-file paths and the highest-version switch, both of which read the install folders already
 * set, and finally the Express edition folders. Registry lookups that fail or throw are turned
 * into empty strings rather than exceptions. On a 64-bit system the keys are read under
 * Wow6432Node.
 */
using Microsoft.Win32;
using System.IO;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    public class VSVersions
    {
        //Visual Studio installation place.
        public string ISVS2K15 { get; set; }

        public string ISVS2K10 { get; set; }

        public string ISVS2K12 { get; set; }

        public string ISVS2K13 { get; set; }

        public string ISVS2K5 { get; set; }

        public string ISVS2K8 { get; set; }

        public string ISVS2K17 { get; set; }

        //Extension folder for each Visual Studio installed in.
        public string ExCnVS2K10 { get; set; }

        public string ExCnVS2K12 { get; set; }

        public string ExCnVS2K13 { get; set; }

        public string ExCnVS2K15 { get; set; }

        public string ExCnVS2K17 { get; set; }

        /// <summary>
        /// Command-line version switch for the newest installed release among 2010 to 2017, such as
        /// -v15, or empty when none is found.
        /// </summary>
        public string HghstVSVersion { get; set; }

        /// <summary>
        /// InstallDir of an Express edition for version 11.0, or empty when not found.
        /// </summary>
        public string ISVS2012Express { get; set; }

        public string ISVS2013Express { get; set; }

        public VSVersions()
        {
            // Misc.CheckIf64 selects the Wow6432Node branch; GetExpressVersion repeats the same
            // check for its own keys.
            var is64 = Misc.CheckIf64();

            string bse = "";

            //Registry base path.
            if (is64)
            {
                bse = @"SOFTWARE\Wow6432Node";
            }
            else
            {
                bse = @"SOFTWARE";
            }

            bse += @"\Microsoft\VisualStudio";

            //Retrieving the Vs versions.
            ISVS2K15 = GetVSVersion(bse, "14.0");
            // Each year name maps to an internal version number: 2005 is 8.0, 2008 is 9.0, 2010 is
            // 10.0, 2012 is 11.0, 2013 is 12.0, 2015 is 14.0 and 2017 is 15.0.
            ISVS2K10 = GetVSVersion(bse, "10.0");
            ISVS2K12 = GetVSVersion(bse, "11.0");
            ISVS2K13 = GetVSVersion(bse, "12.0");
            ISVS2K5 = GetVSVersion(bse, "8.0");
            ISVS2K8 = GetVSVersion(bse, "9.0");
            ISVS2K17 = GetVSVersion(bse, "15.0");

            // These must run after the install folders above are set, because GetExtensionsFile
            // builds its path from them.
            ExCnVS2K10 = GetExtensionsFile("10.0");
            ExCnVS2K12 = GetExtensionsFile("11.0");
            ExCnVS2K13 = GetExtensionsFile("12.0");
            ExCnVS2K15 = GetExtensionsFile("14.0");
            ExCnVS2K17 = GetExtensionsFile("15.0");
            // Also reads the install folders, so it must follow them.
            HghstVSVersion = GetHighestVsVersion();

            ISVS2012Express = GetExpressVersion("11.0");
            ISVS2013Express = GetExpressVersion("12.0");
        }

        //This fucntion retrive the Visual Studio versions installed in this machine.
        private string GetVSVersion(string bs, string vsver)
        {
            // Returns the InstallDir value of the version key, or an empty string when the key is
            // missing or the value cannot be read.
            string installDir = "";
            using (var key = Registry.LocalMachine.OpenSubKey(bs + @"\" + vsver, false))
            {
                if (key != null)
                {   
                    try
                    {
                        installDir = key.GetValue("InstallDir").ToString();
                    }
                    catch (System.Exception ex)
                    {
                        // A version key that exists but cannot give InstallDir yields empty,
                        // except for 15.0, which falls back to the side-by-side VS7 key.
                        if(vsver != "15.0")
                        {
                            return string.Empty;
                        }
                        else
                        {
                            installDir = GetVSVersionFromVS7(bs, vsver);
                        }
                    }
                }
            }

            //To get VS 2017 path, Cleaned up the <if> cond to use the SxS reg way, by  using VSID
            if (string.IsNullOrEmpty(installDir) && vsver == "15.0")
            {
                // Version 15.0 also falls back when its key is absent or InstallDir is empty, so a
                // 2017 install can still be found through the side-by-side key.
                installDir = GetVSVersionFromVS7(bs, vsver);
            }

            return installDir;
        }

        private string GetVSVersionFromVS7(string bs, string vsver)
        {
            string installDir = string.Empty;
            using (var key = Registry.LocalMachine.OpenSubKey(bs + @"\SxS\VS7", false))
            {
                try
                {
                    // The VS7 key holds the install root as a value named by the version, and
                    // Common7\IDE is appended to match the form of InstallDir; a root of D:\VS
                    // gives D:\VS\Common7\IDE. Any exception, including a missing key, gives
                    // empty.
                    installDir = System.IO.Path.Combine(key.GetValue(vsver).ToString(), "Common7\\IDE");
                    // The path is kept only if the folder exists on disk.
                    if(!Directory.Exists(installDir))
                    {
                        installDir = string.Empty;
                    }
                }
                catch
                {
                    installDir = string.Empty;
                }
            }
            return installDir;
        }

        //Needed for VS2013 and 2017 compatible extension support.
        private string GetExtensionsFile(string ver)
        {
            // Picks the install folder for the version and appends
            // Extensions\extensions.configurationchanged; C:\VS\IDE gives
            // C:\VS\IDE\Extensions\extensions.configurationchanged. When the folder is empty, the
            // result is the relative path Extensions\extensions.configurationchanged rather than
            // an empty string.
            return Path.Combine(Path.Combine(ver == "10.0"? ISVS2K10 : ver == "11.0"? ISVS2K12 : ver == "12.0"? ISVS2K13 : ver == "14.0"? ISVS2K15 : ver == "15.0" ? ISVS2K17 : "", "Extensions"), "extensions.configurationchanged");

        }

        private string GetHighestVsVersion()
        {
            string highestVersion = "";

            // Versions 2005 and 2008 are not considered here.
            if (string.IsNullOrEmpty(ISVS2K10) && string.IsNullOrEmpty(ISVS2K12) && string.IsNullOrEmpty(ISVS2K13) && string.IsNullOrEmpty(ISVS2K15) && string.IsNullOrEmpty(ISVS2K17))
            {
                return "";
            }

            // Checked from newest to oldest so the first installed release wins; with both 2013
            // and 2015 present the result is -v14.
            if (!string.IsNullOrEmpty(ISVS2K17))
            {
                return "-v15";
            }
            else if (!string.IsNullOrEmpty(ISVS2K15))
            {
                return "-v14";
            }
            else if (!string.IsNullOrEmpty(ISVS2K13))
            {
                return "-v12";
            }
            else if (!string.IsNullOrEmpty(ISVS2K12))
            {
                return "-v11";
            }
            else if (!string.IsNullOrEmpty(ISVS2K10))
            {
                return "-v10";
            }

            return highestVersion;
        }

        private string GetExpressVersion(string ver)
        {

            string installDir = "";

            var is64 = Misc.CheckIf64();

            string bse = "";
            //Registry base path.
            if (is64)
            {
                bse = @"SOFTWARE\Wow6432Node";
            }
            else
            {
                bse = @"SOFTWARE";
            }

            bse += @"\Microsoft";

            // Three Express registry keys are tried in this order, and the first whose InstallDir
            // can be read is returned.
            string wdBase = bse + "\\WDExpress\\" + ver;
            string vwdBase = bse + "\\VWDExpress\\" + ver;
            string vsBase = bse + "\\VSWinExpress\\" + ver;

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(wdBase))
                {
                    if (key != null)
                    {
                        try
                        {
                            installDir = key.GetValue("InstallDir").ToString();
                            return installDir;
                        }
                        catch (System.Exception ex)
                        {
                            installDir = "";
                        }
                    }
                }
            }
            catch { }

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(vwdBase))
                {
                    if (key != null)
                    {
                        try
                        {
                            installDir = key.GetValue("InstallDir").ToString();
                            return installDir;
                        }
                        catch (System.Exception ex)
                        {
                            installDir = "";
                        }
                    }
                }
            }
            catch { }

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(vsBase))
                {
                    if (key != null)
                    {
                        try
                        {
                            installDir = key.GetValue("InstallDir").ToString();
                            return installDir;
                        }
                        catch (System.Exception ex)
                        {
                            installDir = "";
                        }
                    }
                }
            }
            catch { }
            // Empty when none of the three keys gives a value.
            return installDir;
        }
    }

}
