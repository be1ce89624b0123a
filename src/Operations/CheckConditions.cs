/*
 * Evaluates installer condition expressions against what is installed on the machine and reports
 * localized messages for prerequisites that are missing. Check first scans the condition text for
 * known tokens whose probe returns an empty string and appends one message per failure. It then
 * swaps each token for its probe result and has DataTable.Compute evaluate the text as a boolean
 * expression. HighestVsAvailable turns the presence of three Visual Studio versions into a version
 * number string, and GetExpressExecutables returns executable name lists for an install type.
 */
using System;
using System.Data;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    internal static class CheckConditions
    {
        /// <summary>
        /// The message in errormsg is built apart from the returned value. A condition such as
        /// "AnyVSInstalled OR ISNET35" can return true while still carrying the VS message.
        /// </summary>
        internal static bool Check(string cnd, out string errormsg)
        {
            errormsg = "";
            var vSVersions = new VSVersions();
            var dataTable = new DataTable();
            // This error test looks at the five VSVersions properties, while the substitution
            // below uses Misc.CheckAnyVSInstalled for the same token.
            if (cnd.Contains("AnyVSInstalled") && string.IsNullOrEmpty(vSVersions.ISVS2K10) && string.IsNullOrEmpty(vSVersions.ISVS2K12) 
                    && string.IsNullOrEmpty(vSVersions.ISVS2K13) && string.IsNullOrEmpty(vSVersions.ISVS2K15) && string.IsNullOrEmpty(vSVersions.ISVS2K17))
            {
                // Messages are joined with a newline, and the first one gets no leading separator.
                errormsg += string.IsNullOrEmpty(errormsg) ? Common.GetResourceString("VS2010Error") : Environment.NewLine + Common.GetResourceString("VS2010Error");
            }
            if (cnd.Contains("AnyFrameWork") && string.IsNullOrEmpty(Misc.CheckAnyFrameworkInstalled()))
            {
                errormsg += string.IsNullOrEmpty(errormsg) ? Common.GetResourceString("Net35AboveError") : Environment.NewLine + $"{Common.GetResourceString("Net35AboveError")}";
            }
            if (cnd.Contains("VS2K15Installed") && string.IsNullOrEmpty(vSVersions.ISVS2K15))
            {
                errormsg += string.IsNullOrEmpty(errormsg) ? Common.GetResourceString("VS2015Error") : Environment.NewLine + Common.GetResourceString("VS2015Error");
            }
            if (cnd.Contains("ISSL50INSTALLED") && string.IsNullOrEmpty(Misc.GetIfSlv5()))
            {
                errormsg += string.IsNullOrEmpty(errormsg) ? Common.GetResourceString("SLVError") : Environment.NewLine + Common.GetResourceString("SLVError");
            }
            if (cnd.Contains("ISWIN81") && string.IsNullOrEmpty(Misc.CheckIfWindow81()) )
            {
                errormsg += string.IsNullOrEmpty(errormsg) ? Common.GetResourceString("Win81Error") : Environment.NewLine + Common.GetResourceString("Win81Error");
            }
            if (cnd.Contains("ISWIN10") && string.IsNullOrEmpty(Misc.CheckIfWindows10()) )
            {
                errormsg += string.IsNullOrEmpty(errormsg) ? Common.GetResourceString("Win10Error") : Environment.NewLine + Common.GetResourceString("Win10Error");
            }
            if (cnd.Contains("ISWINTENSDK") && string.IsNullOrEmpty(Misc.CheckIfWin10SDKExists()) )
            {
                errormsg += string.IsNullOrEmpty(errormsg) ? Common.GetResourceString("Win10SDKError") : Environment.NewLine + Common.GetResourceString("Win10SDKError");
            }
            if (cnd.Contains("VS2K15ORAboveInstalled") && string.IsNullOrEmpty(Misc.CheckIfVS2015OrAboveInstalled()) )
            {
                errormsg += string.IsNullOrEmpty(errormsg) ? Common.GetResourceString("VS2K15ORAboveError") : Environment.NewLine + Common.GetResourceString("VS2K15ORAboveError");
            }
            // The order of replacements matters. "HelpViewer20LS" and "HelpViewer10LS" must be
            // replaced before "HelpViewer20" and "HelpViewer10". Otherwise the shorter token would
            // match the prefix and leave a stray "LS" in the expression.
            var text = cnd.Replace("VS2K10Installed", vSVersions.ISVS2K10)
                .Replace("AnyVSInstalled", Misc.CheckAnyVSInstalled())
                .Replace("VS2K15ORAboveInstalled", Misc.CheckIfVS2015OrAboveInstalled())
                .Replace("VS2K12Installed", vSVersions.ISVS2K12)
                .Replace("VS2K13Installed", vSVersions.ISVS2K13)
                .Replace("VS2K15Installed", vSVersions.ISVS2K15)
                .Replace("ISSL50INSTALLED", Misc.GetIfSlv5())
                .Replace("ISWIN81", Misc.CheckIfWindow81())
                .Replace("HelpViewer20LS", Misc.GetHelpViewer20LocalStorePath())
                .Replace("HelpViewer10LS", Misc.GetHelpViewer10LocalStorePath())
                .Replace("HelpViewer20", Misc.GetHelpViewer20Path())
                .Replace("HelpViewer10", Misc.GetHelpViewer10Path())
                .Replace("ISNET35", Misc.CheckIfNET35Installed())
                .Replace("ISNET40", Misc.CheckIfNET40Installed())
                .Replace("ISNET45", Misc.CheckIfNET45OrLaterInstalled())
                .Replace("ISWIN10", Misc.CheckIfWindows10())
                .Replace("ISWINTENSDK", Misc.CheckIfWin10SDKExists())
                .Replace("AnyFrameWork", Misc.CheckAnyFrameworkInstalled());
            // The empty string means no row filter, so Compute only evaluates the expression. An
            // invalid expression makes Compute throw, and a result that cannot be read as a
            // boolean makes Convert.ToBoolean throw.
            return Convert.ToBoolean(dataTable.Compute(text, ""));
        }

        /// <summary>
        /// Only the 2010, 2012 and 2013 properties are consulted. For example, only 2010 gives
        /// "10", 2012 without 2013 gives "11", and 2013 together with either other version gives
        /// "12".
        /// </summary>
        internal static string HighestVsAvailable()
        {
            var vSVersions = new VSVersions();
            var vs2010 = vSVersions.ISVS2K10;
            var vs2012 = vSVersions.ISVS2K12;
            var vs2013 = vSVersions.ISVS2K13;
            if (string.IsNullOrEmpty(vs2010) && string.IsNullOrEmpty(vs2012) && string.IsNullOrEmpty(vs2013))
            {
                return "";
            }
            if (!string.IsNullOrEmpty(vs2010) && string.IsNullOrEmpty(vs2012) && string.IsNullOrEmpty(vs2013))
            {
                return "10";
            }
            if (!string.IsNullOrEmpty(vs2010) && !string.IsNullOrEmpty(vs2012) && string.IsNullOrEmpty(vs2013))
            {
                return "11";
            }
            if (string.IsNullOrEmpty(vs2010) && !string.IsNullOrEmpty(vs2012) && string.IsNullOrEmpty(vs2013))
            {
                return "11";
            }
            if (!string.IsNullOrEmpty(vs2010) && string.IsNullOrEmpty(vs2012) && !string.IsNullOrEmpty(vs2013))
            {
                return "12";
            }
            if (!string.IsNullOrEmpty(vs2010) && !string.IsNullOrEmpty(vs2012) && !string.IsNullOrEmpty(vs2013))
            {
                return "12";
            }
            // This covers 2012 with 2013 but without 2010, giving "12". The one remaining case,
            // 2013 alone, reaches the false branch and returns "".
            return string.IsNullOrEmpty(vs2010) && !string.IsNullOrEmpty(vs2012) && !string.IsNullOrEmpty(vs2013) ? "12" : "";
        }

        /// <summary>
        /// Returns a comma-separated list of executable names. Any type other than "desktop" or
        /// "web", null included, yields "".
        /// </summary>
        internal static string GetExpressExecutables(string type)
        {
            var result = "";
            if (type == "desktop")
            {
                result = "VCSExpress.exe,VBExpress.exe,VWDExpress.exe";
            }
            if (type == "web")
            {
                result = "VWDExpress.exe";
            }
            return result;
        }
    }
}
