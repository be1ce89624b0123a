namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    #region using
    using Microsoft.Win32;
    using System;
    using GrapeCity.Installers.EvteVexWebInstaller.Variables;
    using System.IO;
    #endregion
    public static class Misc
    {
        /// <summary>
        /// Sets a value to unknown if a value cannot be found in the registry/files
        /// </summary>
        /// <param name="val">The value to set</param>
        /// <returns>The created value</returns>
        internal static string SetUnknown(string val)
        {
            if (!string.IsNullOrEmpty(val)) return val.Trim();
            return Common.GetResourceString("UNKN"); //"Unknown";
        }

        /// <summary>
        /// Internal method which returns true if any version of the .net frameworks is installed, and false if none is installed
        /// </summary>
        /// <returns>True or False</returns>
        internal static string CheckAnyFrameworkInstalled()
        {
            var result = "";
            if (!string.IsNullOrEmpty(CheckIfNET35Installed()) || !string.IsNullOrEmpty(CheckIfNET40Installed()) || !string.IsNullOrEmpty(CheckIfNET45OrLaterInstalled()))
                result = "true";
            return result;
        }

        /// <summary>
        /// Internal method which returns true if any version of visual studio is installed, and false if none is installed
        /// </summary>
        /// <returns>True or False</returns>
        internal static string CheckAnyVSInstalled()
        {
            var result = "";
            var VS = new VSVersions();
            if (!string.IsNullOrEmpty(VS.ISVS2K10) || !string.IsNullOrEmpty(VS.ISVS2K12) ||
                !string.IsNullOrEmpty(VS.ISVS2K13) || !string.IsNullOrEmpty(VS.ISVS2K15) || !string.IsNullOrEmpty(VS.ISVS2012Express) || !string.IsNullOrEmpty(VS.ISVS2013Express) ||
                              !string.IsNullOrEmpty(VS.ISVS2K17))
                result = "true";
            return result;
        }
        /// <summary>
        /// Internal method which returns true if visual studio 2015 or above is installed, and false if not installed
        /// </summary>
        /// <returns>True or False</returns>
        internal static string CheckIfVS2015OrAboveInstalled()
        {
            var VS = new VSVersions();
            if (!string.IsNullOrEmpty(VS.ISVS2K15) || !string.IsNullOrEmpty(VS.ISVS2K17))
                return "true";
            return string.Empty;
        }

        /// <summary>
        /// Internal method which returns true if Windows 10 SDK is installed, and false if not installed
        /// </summary>
        /// <returns>True or False</returns>
        internal static string CheckIfWin10SDKExists()
        {
            var result = "";
            if (Directory.Exists(Path.Combine(GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs")))
                result = "true";
            return result;
        }

        /// <summary>
        /// Public method which returns true if the OS is Windows 10, and false if the OS is not
        /// </summary>
        /// <returns>True or False</returns>
        public static string CheckIfWindows10()
        {
            var result = "";
            using (var key = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ""))
            {
                using (var registryKey = key.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    if (
                    registryKey.GetValue("ProductName").ToString().Trim().StartsWith("Windows 10") || registryKey.GetValue("ProductName").ToString().Trim().StartsWith("Windows Server 2012") || registryKey.GetValue("ProductName").ToString().Trim().StartsWith("Windows Server 2016"))
                        result = "true";
                }
            }
            return result;
        }

        /// <summary>
        /// Internal method which gets the Win 10 SDK Path
        /// </summary>
        /// <returns>Win 10 SDK Path</returns>
        internal static string GetWin10SDKPath()
        {
            var result = "";
            var path = Path.Combine(GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs");
            if (Directory.Exists(path))
                result = path;
            return result;
        }

        /// <summary>
        /// Internal method which returns true if .net 4.x is installed
        /// </summary>
        /// <returns>True or False</returns>
        internal static bool IsNet4x()
        {
            const string net4Key = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
            var ndpKey = Registry.LocalMachine.OpenSubKey(net4Key, false);
            var is4 = false;
            if (ndpKey != null)
            {
                var version = ndpKey.GetValue("Version", "") as string;
                var installPath = ndpKey.GetValue("InstallPath", "") as string;
                if (version != null)
                    if (version.StartsWith("4.") && installPath != null)
                        is4 = true;
                ndpKey.Close();
            }
            Global.AddToXmlLog("Is the machine 4.0", is4.ToString());
            return is4;
        }


        /// <summary>
        /// Public method which checks if the OS is 64 bit
        /// </summary>
        /// <returns>True or False</returns>
        public static bool CheckIf64()
        {
            var result = false;
            using (var key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0", false))
            {
                if (key.GetValue("Identifier").ToString().Contains("x86"))
                    result = false;
                else
                    result = true;
            }
            return result;
        }

        /// <summary>
        /// Public method which gets Version Of SLV 5
        /// </summary>
        /// <returns>The Version</returns>
        public static string GetIfSlv5()
        {
            var mode = CheckIf64();
            var version = "";
            var regAddress = "";
            if (mode)
                regAddress = @"SOFTWARE\Wow6432Node";
            else
                regAddress = @"SOFTWARE";
            regAddress += @"\Microsoft\Microsoft SDKs\Silverlight\v5.0";
            using var key = Registry.LocalMachine.OpenSubKey(regAddress, false);
            if (key != null)
                try
                {
                    version = key.GetValue("Version").ToString();
                }
                catch (Exception)
                {
                    version = "";
                }
            return version;
        }

        /// <summary>
        /// Public method which checks if the OS is Windows 8.1
        /// </summary>
        /// <returns>True or False</returns>
        public static string CheckIfWindow81()
        {
            var result = "";
            using (var key = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ""))
            {
                using (var registryKey = key.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    if (registryKey.GetValue("CurrentVersion").ToString() == "6.3" && registryKey.GetValue("CurrentMajorVersionNumber") == null)
                        result = "6.3";
                }
            }
            return result;
        }

        /// <summary>
        /// Public method which gets the Current OS version
        /// </summary>
        /// <returns>The OS version</returns>
        public static string GetWindowsVersion()
        {
            var result = "";
            using (var key = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ""))
            {
                using (var registryKey = key.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    result = registryKey.GetValue("CurrentVersion").ToString();
                }
            }
            return result;
        }

        /// <summary>
        /// Public method which gets the Common folder path which is always a 32 bit file
        /// </summary>
        /// <returns>The folder path</returns>
        public static string GetCommonFilesPath()
        {
            return Path.Combine(GetPgmFiles(), "Common Files");
        }

        /// <summary>
        /// Public method which gets the Program files folder
        /// </summary>
        /// <returns>The Program files folder path</returns>
        public static string GetPgmFiles()
        {
            if (CheckIf64())
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            return Environment.GetEnvironmentVariable("ProgramFiles");
        }
        
        /// <summary>
        /// Public method which gets the Windows 8.1 Xtensions SDK Path
        /// </summary>
        /// <returns>The Extensions SDk path</returns>
        public static string GetWin81XtensionsPath()
        {
            var result = "";
            var path = Path.Combine(GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs");
            if (Directory.Exists(path))
                result = path;
            return result;
        }

        /// <summary>
        /// Public method which gets the Windows Phone 8.1 Xtensions SDK Path
        /// </summary>
        /// <returns>The Extensions SDk path</returns>
        public static string GetPhn81XtensionsPath()
        {
            var result = "";
            var path = Path.Combine(GetPgmFiles(), @"Microsoft SDKs\WindowsPhoneApp\v8.1\ExtensionSDKs");
            if (Directory.Exists(path))
                result = path;
            return result;
        }

        /// <summary>
        /// Public method which gets the Program Data folder
        /// </summary>
        /// <returns>The folder path</returns>
        public static string GetProgramDataPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }

        /// <summary>
        /// Public method which gets the windows directory path
        /// </summary>
        /// <returns>The folder path</returns>
        public static string GetWinDirPath()
        {
            return Environment.GetEnvironmentVariable("windir");
        }

        /// <summary>
        /// Public method which gets the System folder
        /// </summary>
        /// <returns>The System folder</returns>
        public static string GetSysFolder()
        {
            return CheckIf64() ? Path.Combine(GetWinDirPath(), "SysWOW64") : Path.Combine(GetWinDirPath(), "System32");
        }

        /// <summary>
        /// Public method which gets the help viewer 2.0 path
        /// </summary>
        /// <returns>The folder path</returns>
        public static string GetHelpViewer20Path()
        {
            var result = "";
            var regAddress = CheckIf64()
                                 ? @"SOFTWARE\Wow6432Node\Microsoft\Help\v2.0"
                                 : @"SOFTWARE\Microsoft\Help\v2.0";
            using var key = Registry.LocalMachine.OpenSubKey(regAddress, false);
            if (key != null)
                try
                {
                    result = key.GetValue("AppRoot").ToString();
                }
                catch (Exception)
                {
                    result = "";
                }
            return result;
        }


        /// <summary>
        /// Public method which gets the help viewer 1.0 path
        /// </summary>
        /// <returns>The folder path</returns>
        public static string GetHelpViewer10Path()
        {
            var result = "";
            var regAddress = CheckIf64()
                                 ? @"SOFTWARE\Wow6432Node\Microsoft\Help\v1.0"
                                 : @"SOFTWARE\Microsoft\Help\v1.0";
            using var key = Registry.LocalMachine.OpenSubKey(regAddress, false);
            if (key != null)
                try
                {
                    result = key.GetValue("AppRoot").ToString();
                }
                catch (Exception)
                {
                    result = "";
                }
            return result;
        }

        /// <summary>
        /// Public method which gets the help viewer 1.0 local store path
        /// </summary>
        /// <returns>The folder path</returns>
        public static string GetHelpViewer10LocalStorePath()
        {
            var result = "";
            var regAddress = CheckIf64()
                                 ? @"SOFTWARE\Wow6432Node\Microsoft\Help\v1.0"
                                 : @"SOFTWARE\Microsoft\Help\v1.0";
            using var key = Registry.LocalMachine.OpenSubKey(regAddress, false);
            if (key != null)
                try
                {
                    result = key.GetValue("LocalStore").ToString();
                }
                catch (Exception)
                {
                    result = "";
                }
            return result;
        }

        /// <summary>
        /// Public method which gets the help view 2.0 local store path
        /// </summary>
        /// <returns>The folder path</returns>
        public static string GetHelpViewer20LocalStorePath()
        {
            var result = "";
            var regAddress = CheckIf64()
                                 ? @"SOFTWARE\Wow6432Node\Microsoft\Help\v2.0"
                                 : @"SOFTWARE\Microsoft\Help\v2.0";
            using var key = Registry.LocalMachine.OpenSubKey(regAddress, false);
            if (key != null)
                try
                {
                    result = key.GetValue("LocalStore").ToString();
                }
                catch (Exception)
                {
                    result = "";
                }
            return result;
        }

        /// <summary>
        /// Public method which gets the C1StartMenu directory
        /// </summary>
        /// <returns>The folder path</returns>
        public static string GetC1ShortCutMenuPath()
        {
            if (GetWindowsVersion() == "6.3" || GetWindowsVersion() == "6.2")
                return Path.Combine(GetPgmFiles(), "VelteNor", "C1StartMenu");
            if (GetWindowsVersion() == "5.1" || GetWindowsVersion() == "5.2")
                return @"C:\Documents and Settings\All Users\Start Menu\Programs\VelteNor";
            return @"C:\ProgramData\Microsoft\Windows\Start Menu\Programs\VelteNor";
        }

        /// <summary>
        /// Public method which gets the folder path for a folder key
        /// </summary>
        /// <param name="bsval">The folder key</param>
        /// <returns>The folder path</returns>
        public static string GetDecodedBase(string bsval)
        {
            var VS = new VSVersions();
            switch (bsval)
            {
                case "MyDocuments": 
                    return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                case "PgmFls":
                    return GetPgmFiles();
                case "C1ShortCutsMenu":
                    return GetC1ShortCutMenuPath();
                case "CmnFls":
                    return GetCommonFilesPath();
                case "WinV81Extensions":
                    return Path.Combine(GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs");
                case "PhnV81Extensions":
                    return Path.Combine(GetPgmFiles(), @"Microsoft SDKs\WindowsPhoneApp\v8.1\ExtensionSDKs");
                case "VS2K12Extensions":
                    return Path.Combine(VS.ISVS2K12, "Extensions");
                case "VS2K13Extensions":
                    return Path.Combine(VS.ISVS2K13, "Extensions");
                case "VS2K10Extensions":
                    return Path.Combine(VS.ISVS2K10, "Extensions");
                case "VS2K15Extensions":
                    return Path.Combine(VS.ISVS2K15, "Extensions");
                case "VS2K17Extensions":
                    return Path.Combine(VS.ISVS2K17, "Extensions");
                case "Win10SDKDir":
                    return GetWin10SDKPath();
                default:
                    return "";
            }
        }

        /// <summary>
        /// Public method which checks if .net 3.5 is installed or not
        /// </summary>
        /// <returns>Installed or empty</returns>
        public static string CheckIfNET35Installed()
        {
            var result = "";
            using (var baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ""))
            using (var versions = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
            {
                var versionNames = versions.GetSubKeyNames();
                foreach (var versionName in versionNames)
                    if (versionName.StartsWith("v3.5"))
                        using (var version = versions.OpenSubKey(versionName))
                            if (version.GetValue("Install", "").ToString() == "1")
                            {
                                result = "Installed";
                                break;
                            }
            }
            return result;
        }

        /// <summary>
        /// Public method which checks if .net 4.0 is installed or not
        /// </summary>
        /// <returns>Installed or empty</returns>
        public static string CheckIfNET40Installed()
        {
            var result = "";
            using (var baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ""))
            using (var versions = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
            {
                var versionNames = versions.GetSubKeyNames();
                foreach (var versionName in versionNames)
                    if (versionName.StartsWith("v4"))
                        using (var version = versions.OpenSubKey(versionName + @"\Full") ?? versions.OpenSubKey(versionName + @"\Client"))
                            if (version?.GetValue("Install", "").ToString() == "1")
                            {
                                result = "Installed";
                                break;
                            }
            }
            return result;
        }

        /// <summary>
        /// Public method which checks if .net 4.5 or later versions are installed or not
        /// </summary>
        /// <returns>Installed or empty</returns>
        public static string CheckIfNET45OrLaterInstalled()
        {
            var result = "";
            using (var baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ""))
            using (var versions = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
            {
                var versionNames = versions.GetSubKeyNames();
                foreach (var versionName in versionNames)
                    if (versionName.StartsWith("v4"))
                    {
                        using var value = versions.OpenSubKey(versionName);
                        var valueNames = value.GetSubKeyNames();
                        foreach (var valueName in valueNames)
                        {
                            if (valueName != "Full")
                                continue;
                            using var full = value.OpenSubKey(valueName);
                            if (full == null || string.IsNullOrEmpty(full.GetValue("Release", "").ToString()))
                                continue;
                            result = "Installed";
                            break;
                        }
                    }
            }
            return result;
        }
    }
}
