/*
 * Copies resources embedded in the executing assembly to disk. ExtractResourceByName opens a
 * manifest stream and skips the write when the destination already matches by SHA-1; otherwise it
 * hands the stream to ExtractResourceToFile. Failures are logged to the XML log and reported as
 * false. ExtractCommonResources extracts a fixed list of tools into Global.DownloadLoc in order,
 * chooses one of two gacutil sets by Misc.IsNet4x, and stops at the first failure.
 */
using System;
using System.Reflection;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using System.IO;
using System.Windows;
using System.Security.Cryptography;
using System.Windows.Controls;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    static class Xtraction
    {

        /// <summary>
        /// Recreates fileName and copies ms into it from the stream's current position in 8192-byte
        /// (0x2000) chunks. The loop repeats while a read fills the whole buffer.
        /// </summary>
        static private void ExtractResourceToFile(string fileName, Stream ms)
        {
            File.Delete(fileName);
            using FileStream outFile = new FileStream(fileName, FileMode.Create);
            int readCount = 0;
            const int bufSize = 0x2000;
            byte[] buffer = new byte[bufSize];
            do
            {
                readCount = ms.Read(buffer, 0, buffer.Length);
                if (readCount > 0)
                    outFile.Write(buffer, 0, readCount);
            } while (readCount == buffer.Length);
            if (outFile != null) { outFile.Close(); }
        }

        internal static bool ExtractResourceByName(string dir, string rnm, string outrnm = "", bool always = false)
        {
            bool extracted = true;
            rnm = rnm.Replace("file://", "").Trim();
            using Stream ms = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(rnm);
            string destination = string.IsNullOrEmpty(outrnm) ? System.IO.Path.Combine(dir, rnm) : System.IO.Path.Combine(dir, outrnm);

            if (ms != null)
            {
                try
                {
                    if (always && !Directory.Exists(dir))
                        Operations.DirectoryOps.CreateDirectory(dir);
                    if (Directory.Exists(dir))
                        if (File.Exists(destination))
                        {
                            try
                            {
                                byte[] fileBytes = File.ReadAllBytes(destination);
                                // The whole resource is read into memory for hashing. Matching
                                // SHA-1 hex strings return early, without a log entry.
                                byte[] resBytes = new byte[ms.Length];
                                ms.Read(resBytes, 0, resBytes.Length);
                                using (SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider())
                                {
                                    string fileBytesHash = BitConverter.ToString(sha1.ComputeHash(fileBytes)).Replace("-", string.Empty);
                                    string resBytesHash = BitConverter.ToString(sha1.ComputeHash(resBytes)).Replace("-", string.Empty);
                                    if (fileBytesHash == resBytesHash)
                                        return true;
                                    // The hashing read left the stream at its end, so it is
                                    // rewound before the copy.
                                    ms.Position = 0;
                                    ExtractResourceToFile(destination, ms);
                                }
                            }
                            catch
                            {
                                throw;
                            }
                        }
                        else
                        {
                            try
                            {
                                ExtractResourceToFile(destination, ms);
                                Variables.Global.AddToXmlLog("Extracting " + rnm + " to " + dir, "true");
                            }
                            catch (Exception ex)
                            {
                               
                                    throw ex;
                            }
                        }
                }
                catch (Exception ex)
                {
                    // Exceptions from either branch end here: they are logged with their message
                    // and become a false result instead of propagating.
                    Global.AddToXmlLog("Extracting " + rnm + " to " + dir, "false");
                    Global.AddToXmlLog("Exception", ex.Message);

                    extracted = false;
                }
            }
            else
            {
                // GetManifestResourceStream returned null because no resource has this name; this
                // is logged as a failed extraction.
                Variables.Global.AddToXmlLog("Extracting " + rnm + " to " + dir, "false");
                Global.AddToXmlLog("Exception", "The stream is null");
                extracted = false;
            }
            return extracted;
        }
          
        /// <summary>
        /// Each extraction is logged with its result, and a false result returns at once, so later
        /// tools are not extracted. The first three destination names come from resource strings.
        /// </summary>
        internal static bool ExtractCommonResources()
        {
            bool extracted = Xtraction.ExtractResourceByName(Global.DownloadLoc, "GrapeCity.Installers.EvteVexWebInstaller.Tools.7za.exe", Common.GetResourceString("UnZipper"));
            Global.AddToXmlLog("Extracting 7z", extracted.ToString());
            if (!extracted) return false;
            
            extracted = Xtraction.ExtractResourceByName(Global.DownloadLoc, "GrapeCity.Installers.EvteVexWebInstaller.Tools.NuGet.exe", Common.GetResourceString("NuGetexe"));
            Global.AddToXmlLog("Extracting Nuget", extracted.ToString());
            if (!extracted) return false;
            
            extracted = Xtraction.ExtractResourceByName(Global.DownloadLoc, "GrapeCity.Installers.EvteVexWebInstaller.Tools.FixRDNW.exe", Common.GetResourceString("FixDbExe"));
            Global.AddToXmlLog("Extracting Fixdb", extracted.ToString());
            if (!extracted) return false;

            // The set chosen when Misc.IsNet4x is true adds gacutlrc.dll; the other set has only
            // the exe and its config.
            if (Misc.IsNet4x())
            {
                extracted = Xtraction.ExtractResourceByName(Global.DownloadLoc, "GrapeCity.Installers.EvteVexWebInstaller.Gac.four.gacutil.exe", "gacutil.exe");
                Global.AddToXmlLog("Extracting Gacutil", extracted.ToString());
                if (!extracted) return false;
                
                extracted = Xtraction.ExtractResourceByName(Global.DownloadLoc, "GrapeCity.Installers.EvteVexWebInstaller.Gac.four.gacutil.exe.config", "gacutil.exe.config");
                Global.AddToXmlLog("Extracting Gacutil config", extracted.ToString());
                if (!extracted) return false;
                
                extracted = Xtraction.ExtractResourceByName(Global.DownloadLoc, "GrapeCity.Installers.EvteVexWebInstaller.Gac.four.gacutlrc.dll", "gacutlrc.dll");
                Global.AddToXmlLog("Extracting Gacutil dll", extracted.ToString());
                if (!extracted) return false;

            }
            else
            {
                extracted = Xtraction.ExtractResourceByName(Global.DownloadLoc, "GrapeCity.Installers.EvteVexWebInstaller.Gac.two.gacutil.exe", "gacutil.exe");
                Global.AddToXmlLog("Extracting Gacutil", extracted.ToString());
                if (!extracted) return false;
                
                extracted = Xtraction.ExtractResourceByName(Global.DownloadLoc, "GrapeCity.Installers.EvteVexWebInstaller.Gac.two.gacutil.exe.config", "gacutil.exe.config");
                Global.AddToXmlLog("Extracting Gacutil config", extracted.ToString());
                if (!extracted) return false;

            }

            // Reached only when every file in the chosen set was extracted or already matched.
            Global.AddToXmlLog("Extracting Common resources", "true");
            return true;
        }

    }
}
