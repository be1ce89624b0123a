using System;
using System.IO;
using Microsoft.VisualBasic.Devices;
using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    internal static class MiscOps
    {
        /// <summary>
        /// Internal method which check if email address is valid
        /// </summary>
        /// <param name="email">email address</param>
        /// <returns>If Email is valid or not</returns>
        internal static bool IsEmailValid(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                var parts = email.Split('@');
                if (!parts[1].Contains(".") || parts[1].EndsWith(".")) throw new Exception();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Internal method which computes if the machine has the correct amount of ram
        /// </summary>
        /// <returns>True or False</returns>
        internal static bool CheckIfRamAvailable()
        {

            var computerInfo = new ComputerInfo();

            var totalMemoryMb = (Convert.ToDouble(computerInfo.TotalPhysicalMemory) / 1048576.000000);

            if (totalMemoryMb >= 1842d)
            {
                Global.AddToXmlLog("RAM available", "true");
                return true;
            }
            Global.AddToXmlLog("RAM available", "false");
            return false;
        }

        /// <summary>
        /// Internal method which computes if the machine has the correct amount of disk space
        /// </summary>
        /// <param name="totalinstall">Calculated disk space</param>
        /// <returns>True or False</returns>
        internal static bool CheckIfSpaceAvailable(long totalinstall)
        {
            if (GetDriveFreeSize(@"C:") > totalinstall)
            {
                Global.AddToXmlLog("Space available for install/modify", "true");
                return true;
            }
            Global.AddToXmlLog("Space available for install/modify", "false");
            return false;
        }

        /// <summary>
        /// Internal method which gets the free disk space
        /// </summary>
        /// <param name="drv">The drive letter</param>
        /// <returns>The calculated disk space</returns>
        private static long GetDriveFreeSize(string drv)
        {
            DriveInfo.GetDrives();
            foreach (var d in DriveInfo.GetDrives())
                if (d.Name.StartsWith(drv))
                    return d.AvailableFreeSpace;
            return 0;
        }

        /// <summary>
        /// The GetinMBS function gets space in terms of MBS byt adding 3200 (3GB space padding)
        /// </summary>
        /// <param name="totalInstall">Total install size that needs to be added to</param>
        /// <returns>A string which gets added to the UI</returns>
        internal static string GetinMBS(long totalInstall)
        {
            totalInstall += 3200;
            totalInstall *= 10000;
            if (totalInstall > 1000000000)
            {
                var gigabytes = (double)totalInstall / 1000000000;
                return gigabytes.ToString("0.00") + @" GB";
            }
            return ((double)totalInstall / 1000000).ToString("0.00") + @" MB";
        }

        /// <summary>
        /// Internal method which sets the background of the UI
        /// </summary>
        /// <param name="source">The link to the image</param>
        /// <returns>The image sent to this function</returns>
        internal static Uri GetBackGround(string source)
        {
            return GetWinBackGround(source);
        }

        /// <summary>
        /// Internal method which sets the background of the UI
        /// </summary>
        /// <param name="source">The image link</param>
        /// <returns>The URI link to the image</returns>
        internal static Uri GetWinBackGround(string source)
        {

            return new Uri(@"..\" + source, UriKind.Relative);
        }
    }
}
