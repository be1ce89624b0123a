/*
 * Static installer helpers that collect machine details and report them to a web service, decide
 * whether a license-generator extension should be removed or extracted, run external tools, edit
 * registry values, copy the running executable into a package cache, and build a JSON catalog of
 * sample projects. Most operations record a true or false outcome, plus the exception message on
 * failure, in the shared XML log under a "Common" product node, and swallow the exception so the
 * caller carries on. External tools are started synchronously: each helper starts the process and
 * blocks in WaitForExit, hiding the window unless Global.DisplayUnzipping is set. The catalog
 * builder is the only multithreaded part: it starts one thread per top-level samples folder and
 * joins them with wait handles before writing the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using System.Reflection;
using Microsoft.Win32;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    /// <summary>
    /// Holds no fields of its own; every member is static and reads or writes shared installer
    /// state through Global, the registry and the file system.
    /// </summary>
    internal static class OtherOps
    {
        #region Other MSI Operations

        /// <summary>
        /// Builds a MachineInfo record and hands it to ServiceInteractionOps.UpdateMachineInfo;
        /// nothing is returned. Repair mode returns before any work is done.
        /// </summary>
        internal static void SendMachineInfoToServer()
        {
            if (Global.InstlMode == InstallMode.Repair)  return;

            // Fill machine details
            
            var minfo = new MachineInfo { MachineID = RegistryOps.GetWebInstallerKey() };

            // os and vs stay empty unless Global.SendVSOSDetails is set or when their lookups
            // throw; the record is still sent with the empty fields.
            var os = string.Empty;
            var vs = string.Empty;
            if (Global.SendVSOSDetails)
            {
                try
                {
                    // ComputerInfo comes from the Microsoft.VisualBasic assembly; any failure here
                    // leaves os empty and does not stop the version scan.
                    os = new Microsoft.VisualBasic.Devices.ComputerInfo().OSFullName;
                }
                catch
                {
                }
                try
                {
                    // On a 64-bit system the 32-bit view under Wow6432Node is read, giving e.g.
                    // "SOFTWARE\Wow6432Node\Microsoft\VisualStudio\" with each version appended.
                    var baseRegistryKey = @"SOFTWARE" + (Misc.CheckIf64() ? @"\Wow6432Node" : "") + @"\Microsoft\VisualStudio\";
                    // Fixed list of version subkeys; each one present is appended to a
                    // comma-separated string in list order.
                    var vsVersions = "7.0,7.1,8.0,9.0,10.0,11.0,12.0,13.0,14.0".Split(',');

                    string uploadString = string.Empty;

                    foreach (var ver in vsVersions)
                    {
                        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(baseRegistryKey + ver))
                        {
                            // A version counts only when both the subkey and its InstallDir value
                            // exist; e.g. hits on 9.0 and 12.0 give "9.0,12.0" with no leading
                            // comma.
                            if (key != null && key.GetValue("InstallDir") != null)
                                uploadString = uploadString + (uploadString == string.Empty ? "" : ",") + ver;
                        }
                    }

                    // One more version is detected another way, through a non-empty
                    // VSVersions.ISVS2K17, and appended as "15.0"; the example above becomes
                    // "9.0,12.0,15.0", or just "15.0" when the loop found nothing.
                    VSVersions instVs = new VSVersions();
                    if(!string.IsNullOrEmpty(instVs.ISVS2K17))
                        uploadString = uploadString + (uploadString == string.Empty ? "" : ",") + "15.0";
                    
                    // vs is assigned only after the whole scan, so an exception partway through
                    // discards the versions gathered so far and vs stays empty.
                    vs = uploadString;
                }
                catch
                {
                }

            }

            minfo.OS = os;
            minfo.VS = vs;

            var sn = String.Empty;

            // License keys are joined with commas in array order, e.g. ["A","B","C"] gives
            // "A,B,C"; a null or empty array leaves sn empty.
            var skeys = LicenseOperations.GetLicenseKeys();
            if (skeys != null && skeys.Length > 0)
            {
                sn = string.Empty;

                foreach (var key in skeys)
                {
                    // The first key is taken as is and each later one is prefixed with a comma.
                    sn = string.IsNullOrEmpty(sn) ? key : string.Format("{0},{1}", sn, key);
                }

            }

            minfo.SN = sn;

            // Only the file name of the running assembly is sent, not its full path.
            minfo.Source = Path.GetFileName(Assembly.GetExecutingAssembly().Location);

            minfo.Transactions = Global.Transactions;
            // Mode is 1 for Install and 0 for every other mode that reaches this point, since
            // Repair has already returned.
            minfo.Mode = Global.InstlMode == InstallMode.Install ? 1 : 0;
            minfo.AddInfo = String.Empty;
            minfo.CustomerId = RegistryOps.GetCustomerID();
            minfo.LogUsageData = Global.LogUserData;

            // Any exception from the service call is not caught here and reaches the caller.
            ServiceInteractionOps.UpdateMachineInfo(minfo);

        }

        #endregion

        #region ASP.Net LICX Operations

        /// <summary>
        /// Removes two extension folders below the ISVS2K15 path. Both deletes share one try block,
        /// so if the first throws the second is not attempted and a single failure is logged; a
        /// null ISVS2K15 makes Path.Combine throw, which is logged the same way.
        /// </summary>
        internal static void DeleteAspNETLICX()
        {
            var grpnode = Global.AddProductNodeToLog("Common");
            try
            {
                VSVersions vsversions = new VSVersions();
                DirectoryOps.DeleteDir(Path.Combine(vsversions.ISVS2K15,
                    @"Extensions\Componentone\AspNet5LicenseGenerator"));
                DirectoryOps.DeleteDir(Path.Combine(vsversions.ISVS2K15,
                    @"Extensions\Componentone\AspNetLicenseGenerator"));
                // True is logged only after both DeleteDir calls have returned.
                Global.AddToXmlLog("Delete AspNetLicx", "true", grpnode);
            }
            catch (Exception ex)
            {
                Global.AddToXmlLog("Delete AspNetLicx", "false", grpnode);
                Global.AddToXmlLog("Exception", ex.Message, grpnode);
            }
        }

        /// <summary>
        /// Returns false when either of the two listed uninstall entries exists under the Uninstall
        /// key (32-bit view on 64-bit systems), and true otherwise, including when the Uninstall
        /// key cannot be opened.
        /// </summary>
        internal static bool LicenseManagerToBeDeleted()
        {
            var filterKey = Misc.CheckIf64() ? @"SOFTWARE\Wow6432Node" : "SOFTWARE";
            var unInstKey = Registry.LocalMachine.OpenSubKey(filterKey + @"\Microsoft\Windows\CurrentVersion\Uninstall");

            if (unInstKey != null)
            {
                // Contains on the name array is an exact, case-sensitive string comparison.
                if (unInstKey.GetSubKeyNames().Contains("ComponentOne Web API"))
                    return false;

                if (unInstKey.GetSubKeyNames().Contains("ComponentOne Studio for MVC"))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Extracts License.7z from dir into outloc using the archiver executable that sits in the
        /// same dir, blocking until it exits. Exceptions from Start, such as a missing executable,
        /// are not caught and reach the caller.
        /// </summary>
        internal static void InstallASPNETLicx(string dir, string outloc)
        {
            Process aProcess = new Process();
            aProcess.EnableRaisingEvents = true;

            var exePath = Path.Combine(dir, "7za.exe");
            var zipPath = Path.Combine(dir, "License.7z");

            ProcessStartInfo aInfo = new ProcessStartInfo();
            if (!Global.DisplayUnzipping)
            {
                aInfo.CreateNoWindow = true;
                aInfo.WindowStyle = ProcessWindowStyle.Hidden;
            }
            aInfo.FileName = exePath;
            // Example: dir "D:\dl" and outloc "E:\out" give x "D:\dl\License.7z" -o"E:\out"; the
            // quotes keep paths with spaces intact, and the -o switch takes its path with no space
            // between them.
            aInfo.Arguments = @"x """ + zipPath + @""" -o""" + outloc + @"""";
            // -aoa overwrites existing files without prompting, so a hidden window never waits for
            // input that cannot be given.
            aInfo.Arguments = aInfo.Arguments + " -aoa";

            aProcess.StartInfo = aInfo;
            aProcess.Start();
            aProcess.WaitForExit();
        }

        /// <summary>
        /// Returns false when the first listed entry exists. When only the second exists and
        /// ISVS2K15 is non-empty, it returns true only if the generator folder is not yet there.
        /// Every other case gives false, including a missing Uninstall key, neither entry present,
        /// or an empty ISVS2K15.
        /// </summary>
        internal static bool ASPNETLICXToBeInstalled()
        {
            var filterKey = Misc.CheckIf64() ? @"SOFTWARE\Wow6432Node" : "SOFTWARE";
            var unInstKey = Registry.LocalMachine.OpenSubKey(filterKey + @"\Microsoft\Windows\CurrentVersion\Uninstall");

            if (unInstKey != null)
            {
                if (unInstKey.GetSubKeyNames().Contains("ComponentOne Web API"))
                    return false;

                //Condition to Support the update from existing pkg MVC to WebAPI
                if (unInstKey.GetSubKeyNames().Contains("ComponentOne Studio for MVC"))
                {
                    VSVersions vsversions = new VSVersions();
                    if (!string.IsNullOrEmpty(vsversions.ISVS2K15))
                    {
                        // An existing generator folder gives false, so extraction is not repeated.
                        if (Directory.Exists(Path.Combine(vsversions.ISVS2K15, @"Extensions\Componentone\AspNetLicenseGenerator")))
                            return false;
                        else
                            return true;
                    }
                }
            }
            // Also reached when the second entry exists but ISVS2K15 is null or empty.
            return false;
        }

        #endregion

        #region Other Operations

        /// <summary>
        /// Builds a semicolon-separated key=value string, Base64-encodes its ASCII bytes and posts
        /// it as one "installdata" field to the address held in the TagAddress resource;
        /// install=false changes only the ins value to "uninstall". No exception is caught, so a
        /// missing product node or Version attribute makes the call throw.
        /// </summary>
        internal static void UpdateServer(string prdnm, bool install = true)
        {
            if (install) Global.AddToLog(Common.GetResourceString("SendInstallDataLog"), prdnm);
            else Global.AddToLog(Common.GetResourceString("SendUnInstallDataLog"), prdnm);

            var prdNode = XmlOps.GetProductNode(prdnm);

            var masterstring = "guid=" + RegistryOps.GetWebInstallerKey();

            var OS = Environment.OSVersion;

            // The Platform enum name and VersionString are joined with a comma. VersionString
            // itself contains spaces but no semicolons, so it does not break the key=value layout.
            var osstring = OS.Platform.ToString() + "," + OS.VersionString;

            var vsstring = "";

            #region Get VS Versions

            // Same registry scan as in SendMachineInfoToServer but without the extra "15.0" check,
            // so vs lists only versions from the fixed list.
            var baseRegistryKey = @"SOFTWARE" + (Misc.CheckIf64() ? @"\Wow6432Node" : "") + @"\Microsoft\VisualStudio\";
            var vsVersions = "7.0,7.1,8.0,9.0,10.0,11.0,12.0,13.0,14.0".Split(',');

            foreach (var ver in vsVersions)
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(baseRegistryKey + ver))
                {
                    if (key != null && key.GetValue("InstallDir") != null)
                        vsstring = vsstring + (vsstring == string.Empty ? "" : ",") + ver;
                }
            }

            #endregion

            masterstring = masterstring + ";os=" + osstring + ";vs=" + vsstring;

            var prdnmstring = prdnm;
            var verstring = prdNode.Attribute("Version").Value;
            // fn and donly are constants here, so every payload ends with "fn=;donly=false".
            var fnstring = "";
            var doonly = false;

            // Example with guid G, product P, version 1.0 and one hit on 10.0:
            // "guid=G;os=...;vs=10.0;ins=install;pn=P;pv=1.0;fn=;donly=false".
            var data = install ?
                masterstring + ";ins=install;pn=" + prdnmstring + ";pv=" + verstring + ";fn=" + fnstring + ";donly=" + (doonly ? "true" : "false") :
                masterstring + ";ins=uninstall;pn=" + prdnmstring + ";pv=" + verstring + ";fn=" + fnstring + ";donly=" + (doonly ? "true" : "false");


            // Encoding.ASCII turns any non-ASCII character, such as one in a product name, into
            // '?' before encoding.
            data = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(data));

            // The reply is not inspected.
            WebClientEx.SendRequest(Common.GetResourceString("TagAddress"), new[] { "installdata=" + data });
        }

        /// <summary>
        /// Sets the file's last write time to the current UTC time, only for rooted paths of
        /// existing files. Null, relative or missing paths are skipped without any log entry.
        /// Exceptions such as access denied are logged as false with their message.
        /// </summary>
        internal static void TouchFile(string flnm)
        {
            var grpnode = Global.AddProductNodeToLog("Common");

            try
            {
                if (Path.IsPathRooted(flnm) && File.Exists(flnm))
                {
                    // UTC is used so the stored time does not depend on the local time zone.
                    File.SetLastWriteTimeUtc(flnm, DateTime.UtcNow);
                    Global.AddToXmlLog("Touching File " + flnm, "true", grpnode);
                }
            }
            catch (Exception ex)
            {
                Global.AddToXmlLog("Touching File " + flnm, "false", grpnode);
                Global.AddToXmlLog("Exception", ex.Message, grpnode);
            }
        }

        /// <summary>
        /// Each path is handled by its own TouchFile call, which catches its own errors, so a
        /// missing or failing path does not stop the others.
        /// </summary>
        internal static void TouchVS()
        {
            VSVersions vsversions = new VSVersions();
            TouchFile(vsversions.ExCnVS2K10);
            TouchFile(vsversions.ExCnVS2K12);
            TouchFile(vsversions.ExCnVS2K13);
            TouchFile(vsversions.ExCnVS2K15);
            TouchFile(vsversions.ExCnVS2K17);
        }

        /// <summary>
        /// Copies the running assembly, under a fixed name, into a fixed folder below the
        /// program-data Package Cache, overwriting any earlier copy, then writes a config file
        /// beside it. Everything shares one try block, so a failed copy means no config is written,
        /// and one false entry with the message is logged.
        /// </summary>
        internal static void CopyExe()
        {
            try
            {
                var pth = Path.Combine(
                    Misc.GetProgramDataPath(), @"Package Cache\{4ABCDD9D-37B0-431C-82D8-EC8DA5ED9AD9}");

                if (!Directory.Exists(pth))
                {
                    // File.Copy does not create missing directories, so the folder must exist
                    // before copying.
                    Directory.CreateDirectory(pth);
                }

                var f = Path.Combine(pth, "EvteVexInstaller.exe");
                var cnf = Path.Combine(pth, "EvteVexInstaller.exe.config");

                var me = Assembly.GetExecutingAssembly().Location;

                Global.AddToLog(Common.GetResourceString("FromLog"), me);
                Global.AddToLog(Common.GetResourceString("ToLog"), f);

                // overwrite=true lets a later run replace the copy left by an earlier one.
                File.Copy(me, f, true);

                XmlOps.CreateConfigXML(cnf);

                Global.AddToXmlLog("Copying Exe", "true",
                    Global.AddProductNodeToLog("Common"));
            }
            catch (Exception ex)
            {
                Global.AddToXmlLog("Copying Exe", "false", Global.AddProductNodeToLog("Common"));
                Global.AddToXmlLog("Exception", ex.Message, Global.AddProductNodeToLog("Common"));
            }
        }

        /// <summary>
        /// Returns true without reading prd.
        /// </summary>
        internal static bool RunRegSrvr(ProductContainer prd)
        {
            return true;
        }

        /// <summary>
        /// Starts the activation tool from the shared Common Files folder, using arguments from the
        /// product XML, and waits for it. The arguments are read before the try block, so a missing
        /// Licensing or command element throws out of the method instead of being logged.
        /// </summary>
        internal static void CreateLicense()
        {
            var exe = Path.Combine(Misc.GetCommonFilesPath(), @"ComponentOne Shared\C1LicenseActivation.exe");
            // Takes the text of the first command element under the first Licensing element; e.g.
            // <Licensing><command>/a /b</command></Licensing> gives "/a /b".
            var args = Global.ProductXml.Descendants("Licensing").FirstOrDefault().Descendants("command").FirstOrDefault().Value;

            Global.AddToLog("LicenseArgs", args);

            Process aProcess = new Process();
            aProcess.EnableRaisingEvents = true;

            ProcessStartInfo aInfo = new ProcessStartInfo();
            aInfo.FileName = exe;
            aInfo.Arguments = args;
            aProcess.StartInfo = aInfo;

            try
            {
                // Only failures to start or wait, such as a missing executable, reach the catch
                // and are logged as false.
                aProcess.Start();
                aProcess.WaitForExit();

                Global.AddToXmlLog("Creating Licenses", "true",
                    Global.AddProductNodeToLog("Common"));
            }
            catch (Exception ex)
            {
                Global.AddToXmlLog("Creating Licenses", "false", Global.AddProductNodeToLog("Common"));
                Global.AddToXmlLog("Exception", ex.Message, Global.AddProductNodeToLog("Common"));
            }
        }

        /// <summary>
        /// Runs only when a selected product container is named "WinForms". It then starts the
        /// database-path tool from the download location against the report samples folder under
        /// the user's Documents folder.
        /// </summary>
        internal static void ModifyC1ReportsDataPath()
        {
            if (Global.ProductContainers.Any(p => p.PrdName == "WinForms"))
            {
                var fixPath = Path.Combine(Global.DownloadLoc, Common.GetResourceString("FixDbExe"));
                var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"ComponentOne Samples\WinForms\C1Report");
                var newpath = @"ComponentOne Samples\Common";

                Process aProcess = new Process();
                aProcess.EnableRaisingEvents = true;

                ProcessStartInfo aInfo = new ProcessStartInfo();
                if (!Global.DisplayUnzipping)
                {
                    aInfo.CreateNoWindow = true;
                    aInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }
                aInfo.FileName = fixPath;

                // The final command line is -dir "<Documents>\...\" -dbfile "<database file>"
                // -mydoc -newpath "...\Common"; each path is quoted because Documents paths can
                // contain spaces.
                aInfo.Arguments = @"-dir """ + dir + @"""";
                aInfo.Arguments = aInfo.Arguments + " -dbfile \"c1nwind.mdb\"";
                aInfo.Arguments = aInfo.Arguments + " -mydoc";
                aInfo.Arguments = aInfo.Arguments + @" -newpath """ + newpath + @"""";

                aProcess.StartInfo = aInfo;
                try
                {
                    aProcess.Start();
                    aProcess.WaitForExit();

                    Global.AddToXmlLog(Common.GetResourceString("FixDbLog"), "true", Global.AddProductNodeToLog("Common"));
                }
                catch (Exception ex)
                {
                    Global.AddToXmlLog(Common.GetResourceString("FixDbLog"), "false", Global.AddProductNodeToLog("Common"));
                    Global.AddToXmlLog("Exception", ex.Message, Global.AddProductNodeToLog("Common"));
                }
            }
        }

        /// <summary>
        /// Writes or removes one string value under HKLM's NuGet Repository key, using the 32-bit
        /// view on 64-bit systems; on install the value points to a Packages folder below Program
        /// Files. Success is not logged; any failure is logged as false with its message.
        /// </summary>
        internal static void UpdateNugetPath(bool uninstall=false)
        {
            string keyPath = @"SOFTWARE\NuGet\Repository";
            // Replace inserts the node after SOFTWARE, giving
            // "SOFTWARE\WOW6432Node\NuGet\Repository".
            string rootPath = Misc.CheckIf64() ? keyPath.Replace("SOFTWARE", @"SOFTWARE\WOW6432Node") : keyPath;

            try
            {
                // Opened writable (second argument true); if the key is absent OpenSubKey returns
                // null and the next call's exception lands in the catch.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(rootPath, true);

                if (!uninstall)               
                    key.SetValue("ComponentOne WebAPI", System.IO.Path.Combine(Misc.GetPgmFiles(),@"ComponentOne\Packages"), RegistryValueKind.String);             
                else                
                    key.DeleteValue("ComponentOne WebAPI");                
            }
            catch (Exception e)
            {
                Global.AddToXmlLog((uninstall ? "Uninstalling nuget repository" : "Installing nuget repository"), "false", Global.AddProductNodeToLog("Common"));
                Global.AddToXmlLog("Exception", e.Message, Global.AddProductNodeToLog("Common"));
            }
        }
        /// <summary>
        /// Runs the NuGet executable from the download location to add or remove a package source
        /// whose name and URL come from resources, blocking until it exits.
        /// </summary>
        internal static void AddNugetFeed(bool uninstall = false)
        {
            string exePath = Path.Combine(Global.DownloadLoc, Common.GetResourceString("NuGetexe"));


            Process aProcess = new Process();
            aProcess.EnableRaisingEvents = true;

            ProcessStartInfo aInfo = new ProcessStartInfo();
            if (!Global.DisplayUnzipping)
            {
                aInfo.CreateNoWindow = true;
                aInfo.WindowStyle = ProcessWindowStyle.Hidden;
            }
            aInfo.FileName = exePath;

            string arg = "";
            // Example with name N and URL U: sources add -name N -Source "U"; on uninstall:
            // sources remove -name N. Only the URL is quoted.
            if (!uninstall)            
                arg = string.Format("sources add -name {0} -Source \"{1}\"", Common.GetResourceString("NuGetFeedName"), Common.GetResourceString("NuGetFeedUrl"));           
            else            
                arg = string.Format("sources remove -name {0}", Common.GetResourceString("NuGetFeedName"));
            
            aInfo.Arguments = arg;
            aProcess.StartInfo = aInfo;
            try
            {
                aProcess.Start();
                aProcess.WaitForExit();

                // True is logged once the process has exited.
                Global.AddToXmlLog((uninstall ? "Removing NuGet" : "Adding Nuget"), "true", Global.AddProductNodeToLog("Common"));
            }
            catch (Exception ex)
            {
                Global.AddToXmlLog((uninstall ? "Removing NuGet" : "Adding Nuget"), "false", Global.AddProductNodeToLog("Common"));
                Global.AddToXmlLog("Exception", ex.Message, Global.AddProductNodeToLog("Common"));
            }
        }
        /// <summary>
        /// Rebuilds Samples.json in the user's samples folder. It starts one thread per top-level
        /// edition folder; each thread finds readme.txt files beside project files, parses them
        /// into Sample entries and adds an EditionSamples to a shared list under a lock. After
        /// every thread signals, the list is sorted and serialized. All exceptions are swallowed,
        /// both in the threads and here.
        /// </summary>
        internal static void CreateSamplesJsonFile()
        {
            try
            {
                var sampleLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ComponentOne Samples");
                var sampleSolutions = Path.Combine(sampleLocation, "Samples.json");
                // The old file is deleted first, so any early return or failure below leaves no
                // Samples.json rather than an outdated one.
                if (File.Exists(sampleSolutions)) File.Delete(sampleSolutions);

                // A missing samples folder makes GetDirectories throw, which ends the method
                // through the outer catch.
                var sampleFolders = Directory.GetDirectories(sampleLocation, "*.*", SearchOption.TopDirectoryOnly)?.ToList();
                if (sampleFolders == null || sampleFolders.Count() == 0) return;

                // One handle slot per top-level folder; both branches fill slot i and then
                // increment it, so every slot is set before WaitAll.
                WaitHandle[] waitHandles = new WaitHandle[sampleFolders.Count()];
                int i = 0;
                var c1Samples = new List<EditionSamples>();
                // Guards c1Samples, the only state the threads write to in common.
                var samplesLock = new object();

                foreach (var folder in sampleFolders)
                {
                    var direc = new DirectoryInfo(folder).Name;

                    // ManualReset keeps the signal set even when a thread finishes before WaitAll
                    // starts waiting.
                    var doneEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
                    // Folders whose names begin with the tested prefix (case-insensitive) take the
                    // second branch; all others are scanned for CS samples.
                    if (!direc.ToLower().StartsWith("wijmo"))
                    {
                        Thread thread = new Thread(() =>
                        {
                            try
                            {
                                var editionSamples = new EditionSamples();
                                editionSamples.Edition = direc;
                                // Keeps only readmes with a path segment exactly equal to "CS",
                                // e.g. ...\Edition\CS\Grid\readme.txt.
                                var csSamples = Directory.GetFiles(folder, "readme.txt", SearchOption.AllDirectories).Where(f => f.Split(Path.DirectorySeparatorChar).Contains("CS"))?.ToList();
                                if (csSamples != null && csSamples.Count() > 0)
                                {
                                    var samples = new List<Sample>();
                                    foreach (var readme in csSamples)
                                    {
                                        string sampleName, descriptionText, detailedDescription;
                                        var pathsegments = readme.Split(Path.DirectorySeparatorChar);
                                        // Readmes anywhere under a "packages" or "Common" segment
                                        // are skipped.
                                        if (!pathsegments.Contains("packages") && !pathsegments.Contains("Common"))
                                        {
                                            var spdir = new FileInfo(readme).Directory.FullName;
                                            var solutionFilesCnt = Directory.GetFiles(spdir, "*.sln", SearchOption.TopDirectoryOnly)?.Count();
                                            var projectFilesCnt = Directory.GetFiles(spdir, "*.*proj", SearchOption.TopDirectoryOnly)?.Count();
                                            // A readme qualifies only when its own folder directly
                                            // holds a .sln file or a file matching *.*proj
                                            // (csproj, vbproj and the like); a readme in a folder
                                            // without such files is skipped.
                                            if (solutionFilesCnt > 0 || projectFilesCnt > 0)
                                            {
                                                var sample = new Sample();
                                                GetSampleDetails(readme, out sampleName, out descriptionText, out detailedDescription);
                                                // Rejects names that are empty, which includes
                                                // readmes whose second line does not start with '-',
                                                // and names that begin with "--".
                                                if (!sampleName.StartsWith("--") && !string.IsNullOrEmpty(sampleName))
                                                {
                                                    // Duplicate naming: an earlier sample whose name
                                                    // starts with the new one (case-insensitive) makes
                                                    // the new sample take the next free number.
                                                    var existing = samples.Where(s => s.SampleName.ToLower().StartsWith(sampleName.ToLower()))?.ToList();
                                                    if (existing != null && existing.Count() > 0)
                                                    {
                                                        List<int> ordersAdded = new List<int>();
                                                        foreach (var item in existing)
                                                        {
                                                            var name = item.SampleName;
                                                            // Example: existing "Grid", "Grid2" and "GridView"
                                                            // with new "Grid" leave "", "2" and "View", giving 0
                                                            // and 2 (View does not parse); the maximum is 2, so
                                                            // the new name becomes "Grid3".
                                                            name = name.Replace(sampleName, "").Trim();
                                                            if (name == "")
                                                            {
                                                                ordersAdded.Add(0);
                                                                continue;
                                                            }
                                                            else
                                                            {
                                                                int val = 0;
                                                                bool parsed = Int32.TryParse(name, out val);
                                                                if (parsed) ordersAdded.Add(val);
                                                            }
                                                        }
                                                        // When no remainder parses, e.g. only "GridView"
                                                        // exists, the name is kept unchanged.
                                                        if (ordersAdded.Count() > 0)
                                                        {
                                                            var actualorder = ordersAdded.Max();
                                                            actualorder++;
                                                            sampleName = sampleName + actualorder.ToString();
                                                        }
                                                    }
                                                    sample.SampleName = sampleName;
                                                    sample.Description = descriptionText;
                                                    sample.DetailedDescription = detailedDescription;
                                                    // GetSolutionFile may return "" when no solution or
                                                    // project file is found.
                                                    sample.CSSolution = GetSolutionFile(spdir);
                                                    sample.ReadMe = readme;
                                                    // A preview is set only when a screenshot.png sits
                                                    // next to the readme.
                                                    var previewImage = readme.Replace("readme.txt", "screenshot.png");
                                                    if (File.Exists(previewImage)) sample.PreviewImage = previewImage;
                                                    // Every "CS" segment is replaced by "VB". Splitting
                                                    // drops the separator after the drive colon, and
                                                    // Path.Combine("C:", "x") would give the
                                                    // drive-relative "C:x", so ":" is followed by a
                                                    // separator again; "C:\S\Ed\CS\Grid" maps to a path
                                                    // of the form C:\S\Ed\VB\Grid.
                                                    var splitted = spdir.Split(Path.DirectorySeparatorChar);
                                                    var vbdir = "";
                                                    foreach (var seg in splitted)
                                                    {
                                                        if (seg == "CS")
                                                            vbdir = Path.Combine(vbdir, "VB");
                                                        else
                                                            vbdir = Path.Combine(vbdir, seg).Replace(":", ":\\");
                                                    }
                                                    // VBSolution is set only when the mirrored folder
                                                    // exists.
                                                    if (Directory.Exists(vbdir)) sample.VBSolution = GetSolutionFile(vbdir);
                                                    samples.Add(sample);
                                                }
                                            }
                                        }
                                    }
                                    // Editions with no qualifying samples are not added to the
                                    // list.
                                    if (samples.Count() > 0)
                                    {
                                        editionSamples.Samples = samples;
                                        lock (samplesLock)
                                        {
                                            c1Samples.Add(editionSamples);
                                        }
                                    }
                                }
                            }
                            catch
                            {

                            }
                            // Set sits outside the try block, so the handle is signalled even when
                            // scanning throws; otherwise WaitAll would never return.
                            doneEvent.Set();
                        });
                        waitHandles[i] = doneEvent;
                        thread.Start();
                        ++i;
                    }
                    else
                    {
                        // Every folder taking this branch gets the same fixed Edition label set
                        // below, so two matching folders would produce two entries with the same
                        // Edition.
                        Thread thread = new Thread(() =>
                        {
                            try
                            {
                                var folders = System.IO.Directory.GetDirectories(folder, "*.*", SearchOption.TopDirectoryOnly)?.ToList();
                                if (folders != null)
                                {
                                    var editionSamples = new EditionSamples();
                                    editionSamples.Edition = "Wijmo";
                                    List<Sample> samples = new List<Sample>();
                                    foreach (var itemfol in folders)
                                    {
                                        var dir = new DirectoryInfo(itemfol).Name;
                                        // Only subfolders with the two tested names
                                        // (case-insensitive) are processed; other subfolders are
                                        // ignored.
                                        if (dir.ToLower() == "wijmo5")
                                        {
                                            // The search runs over the whole top-level folder, not
                                            // only the matched subfolder, and keeps readmes that
                                            // have a "JS" path segment.
                                            var jsSamples = Directory.GetFiles(folder, "readme.txt", SearchOption.AllDirectories).Where(f => f.Split(Path.DirectorySeparatorChar).Contains("JS"))?.ToList();
                                            if (jsSamples != null && jsSamples.Count() > 0)
                                            {
                                                foreach (var readme in jsSamples)
                                                {
                                                    string sampleName;
                                                    if (!readme.Split(Path.DirectorySeparatorChar).Contains("packages"))
                                                    {
                                                        var spdir = new FileInfo(readme).Directory.FullName;
                                                        var sample = new Sample();
                                                        string descriptionText, detailedDescription;
                                                        GetSampleDetails(readme, out sampleName, out descriptionText, out detailedDescription);
                                                        if (!sampleName.StartsWith("--") && !string.IsNullOrEmpty(sampleName))
                                                        {
                                                            var existing = samples.Where(s => s.SampleName.ToLower().StartsWith(sampleName.ToLower()))?.ToList();
                                                            if (existing != null && existing.Count() > 0)
                                                            {
                                                                List<int> ordersAdded = new List<int>();
                                                                foreach (var item in existing)
                                                                {
                                                                    var name = item.SampleName;
                                                                    name = name.Replace(sampleName, "").Trim();
                                                                    if (name == "")
                                                                    {
                                                                        ordersAdded.Add(0);
                                                                        continue;
                                                                    }
                                                                    else
                                                                    {
                                                                        int val = 0;
                                                                        bool parsed = Int32.TryParse(name, out val);
                                                                        if (parsed) ordersAdded.Add(val);
                                                                    }
                                                                }
                                                                if (ordersAdded.Count() > 0)
                                                                {
                                                                    var actualorder = ordersAdded.Max();
                                                                    actualorder++;
                                                                    sampleName = sampleName + actualorder.ToString();
                                                                }
                                                            }
                                                            sample.SampleName = sampleName;
                                                            sample.Description = descriptionText;
                                                            sample.DetailedDescription = detailedDescription;
                                                            // When no solution or project file is found, the
                                                            // sample's folder is recorded instead, so the entry
                                                            // still has a location.
                                                            if (!string.IsNullOrEmpty(GetSolutionFile(spdir)))
                                                                sample.JSSolution = GetSolutionFile(spdir);
                                                            else sample.SampleDir = spdir;
                                                            sample.ReadMe = readme;
                                                            var previewImage = readme.Replace("readme.txt", "screenshot.png");
                                                            if (File.Exists(previewImage)) sample.PreviewImage = previewImage;
                                                            // Here the whole readme path is mirrored with "JS"
                                                            // replaced by "TS", so tsdir names a readme in the
                                                            // TS tree; if that file exists, the solution is
                                                            // looked up in its folder.
                                                            var splitted = readme.Split(Path.DirectorySeparatorChar);
                                                            var tsdir = "";
                                                            foreach (var seg in splitted)
                                                            {
                                                                if (seg == "JS")
                                                                    tsdir = Path.Combine(tsdir, "TS");
                                                                else
                                                                    tsdir = Path.Combine(tsdir, seg).Replace(":", ":\\");
                                                            }
                                                            if (File.Exists(tsdir)) sample.TSSolution = GetSolutionFile(new FileInfo(tsdir).Directory.FullName);
                                                            samples.Add(sample);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        if (dir.ToLower() == "wijmo3")
                                        {
                                            // This branch takes every readme under the top-level
                                            // folder with no segment filter, except those under a
                                            // "packages" segment.
                                            var jsSamples = Directory.GetFiles(folder, "readme.txt", SearchOption.AllDirectories)?.ToList();
                                            if (jsSamples != null && jsSamples.Count() > 0)
                                            {
                                                foreach (var readme in jsSamples)
                                                {
                                                    string sampleName;
                                                    if (!readme.Split(Path.DirectorySeparatorChar).Contains("packages"))
                                                    {
                                                        var spdir = new FileInfo(readme).Directory.FullName;
                                                        var sample = new Sample();
                                                        string descriptionText, detailedDescription;
                                                        GetSampleDetails(readme, out sampleName, out descriptionText, out detailedDescription);
                                                        if (!sampleName.StartsWith("--") && !string.IsNullOrEmpty(sampleName))
                                                        {
                                                            var existing = samples.Where(s => s.SampleName.ToLower().StartsWith(sampleName.ToLower()))?.ToList();
                                                            if (existing != null && existing.Count() > 0)
                                                            {
                                                                List<int> ordersAdded = new List<int>();
                                                                foreach (var item in existing)
                                                                {
                                                                    var name = item.SampleName;
                                                                    name = name.Replace(sampleName, "").Trim();
                                                                    if (name == "")
                                                                    {
                                                                        ordersAdded.Add(0);
                                                                        continue;
                                                                    }
                                                                    else
                                                                    {
                                                                        int val = 0;
                                                                        bool parsed = Int32.TryParse(name, out val);
                                                                        if (parsed) ordersAdded.Add(val);
                                                                    }
                                                                }
                                                                if (ordersAdded.Count() > 0)
                                                                {
                                                                    var actualorder = ordersAdded.Max();
                                                                    actualorder++;
                                                                    sampleName = sampleName + actualorder.ToString();
                                                                }
                                                            }
                                                            sample.SampleName = sampleName;
                                                            sample.Description = descriptionText;
                                                            sample.DetailedDescription = detailedDescription;
                                                            if (!string.IsNullOrEmpty(GetSolutionFile(spdir)))
                                                                sample.JSSolution = GetSolutionFile(spdir);
                                                            else sample.SampleDir = spdir;
                                                            sample.ReadMe = readme;
                                                            var previewImage = readme.Replace("readme.txt", "screenshot.png");
                                                            if (File.Exists(previewImage)) sample.PreviewImage = previewImage;
                                                            samples.Add(sample);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // As above, an edition with no samples is left out.
                                    if (samples.Count() > 0)
                                    {
                                        editionSamples.Samples = samples;
                                        lock (samplesLock)
                                        {
                                            c1Samples.Add(editionSamples);
                                        }
                                    }
                                }
                            }
                            catch
                            {

                            }
                            // Signalled outside the try for the same reason as in the first
                            // branch.
                            doneEvent.Set();
                        });
                        waitHandles[i] = doneEvent;
                        thread.Start();
                        ++i;
                        continue;
                    }
                }
                // Blocks until every started thread has signalled.
                WaitHandle.WaitAll(waitHandles);
                if (c1Samples.Count() > 0)
                {
                    // Sorting by Edition makes the output order independent of the order in which
                    // the threads finished.
                    c1Samples = c1Samples.AsEnumerable().OrderBy(x => x.Edition).ToList();
                    // The file is written only when serialization returns text; Encoding.UTF8 also
                    // writes a byte-order mark.
                    var converted = JsonConvertOps.GetWritableSamples(new C1Samples { Samples = c1Samples });
                    if (!string.IsNullOrEmpty(converted))
                    {
                        File.WriteAllText(sampleSolutions, converted, Encoding.UTF8);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns the first match in this order: .sln in the folder, .sln in its parent, .csproj
        /// in the folder, .csproj in its parent; "" if none. For example, a Grid folder holding
        /// only Grid.csproj, whose parent holds All.sln, returns the parent's All.sln.
        /// </summary>
        private static string GetSolutionFile(string directory)
        {
            var solutionFiles = Directory.GetFiles(directory, "*.sln", SearchOption.TopDirectoryOnly);
            if (solutionFiles != null && solutionFiles.Count() > 0)
                return solutionFiles.FirstOrDefault();
            else
            {
                // The parent lookup covers samples whose solution sits one level above the
                // readme's folder.
                solutionFiles = Directory.GetFiles(new DirectoryInfo(directory).Parent.FullName, "*.sln", SearchOption.TopDirectoryOnly);
                if (solutionFiles != null && solutionFiles.Count() > 0)
                    return solutionFiles.FirstOrDefault();
            }
            var projectFiles = Directory.GetFiles(directory, "*.csproj", SearchOption.TopDirectoryOnly);
            if (projectFiles != null && projectFiles.Count() > 0)
                return projectFiles.FirstOrDefault();
            else
            {
                projectFiles = Directory.GetFiles(new DirectoryInfo(directory).Parent.FullName, "*.csproj", SearchOption.TopDirectoryOnly);
                if (projectFiles != null && projectFiles.Count() > 0)
                    return projectFiles.FirstOrDefault();
            }
            return "";
        }
        private static void GetSampleDetails(string readmeFile, out string sampleName, out string sampleDescription, out string sampleDetailedDescription)
        {
            sampleName = sampleDescription = sampleDetailedDescription = string.Empty;
            var lines = File.ReadAllLines(readmeFile, Encoding.UTF8);
            try
            {
                // With fewer than two lines the index throws and the exception is swallowed, so
                // parsing continues and a one-line file yields just its name.
                if (!lines[1].StartsWith("-")) return;
            }
            catch
            { }
            if (lines.Length > 0) sampleName = lines[0].Trim();
            if (lines.Length > 2) sampleDescription = lines[2];
            if (lines.Length > 3)
                for (int i = 4; i < lines.Length; i++)
                {
                    // Lines are joined with newlines, but blank lines before the first text are
                    // dropped: "", "A", "", "B" gives "A", a newline, an empty line, then "B".
                    sampleDetailedDescription = sampleDetailedDescription + (string.IsNullOrEmpty(sampleDetailedDescription) ? lines[i] : Environment.NewLine + lines[i]);
                }
        }
        #endregion
    }
}
