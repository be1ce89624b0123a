/*
 * Creates and removes Windows .lnk shortcuts that are described by ShortCut elements in the
 * installer's product XML. Global shortcuts come from Common/ShortCuts, and product shortcuts come
 * from the node that XmlOps returns for a product. A fixed VelteNor Start Menu shortcut is handled
 * separately, only when the Windows version is 6.2 or 6.3. Each creator turns base/dir pairs for
 * the target, location, working directory and arguments into paths, then passes them to
 * CreateShortcut. CreateShortcut replaces any .lnk of the same name by driving a COM object made
 * from a CLSID through late-bound calls. Outcomes are written to the installer's XML log under a
 * product node.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using System.Xml.Linq;
using System.Reflection;
namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    /// <summary>
    ///  Provides operations to deal with Shortcuts
    /// </summary>
    static class ShortCutOps
    {
        /// <summary>
        /// Removes Global Shortcuts.
        /// </summary>
        internal static void RemoveGlobalShortCuts()
        {
            // Descendants matches ShortCut elements at any depth below the first ShortCuts element
            // inside the first Common element, so nested ShortCut elements are removed too.
            IEnumerable<XElement> globalsc = Global.ProductXml.Root.Descendants("Common").FirstOrDefault().Descendants("ShortCuts").FirstOrDefault().Descendants("ShortCut");
            foreach (XElement shrtctxElem in globalsc)
            {
                string Win8Ver = Misc.GetWindowsVersion();
                XElement shrtLctn = shrtctxElem.Descendants("Location").FirstOrDefault();
                string c1Loc = Misc.GetC1ShortCutMenuPath();
                // The path is built as base folder, then dir, then LongName plus ".lnk". For
                // example, base "DeskTop", dir "Tools" and LongName "Foo" give
                // DesktopDirectory\Tools\Foo.lnk. Any base other than the two listed yields "", so
                // the path stays relative to dir.
                string ShortCutloc = Path.Combine(
                                   Path.Combine(
                                   ((shrtLctn.Attribute("base").Value == "C1ShortCutsMenu") ? c1Loc :
                                   (shrtLctn.Attribute("base").Value == "DeskTop") ? Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) : "")
                                   , shrtLctn.Attribute("dir").Value)
                                   , shrtctxElem.Attribute("LongName").Value + ".lnk");
                // Only files that exist are deleted. A failed delete is logged with the exception
                // message, and the loop goes on to the next shortcut.
                if (File.Exists(ShortCutloc))
                {
                    Global.AddToLog(Common.GetResourceString("DeletingFileLog"), ShortCutloc);
                    try
                    {
                        //Delete the shortcutname.
                        System.IO.File.Delete(ShortCutloc);
                    }
                    catch (Exception ex)
                    {
                        Global.AddToLog(Common.GetResourceString("FileDelErrorLog"), ShortCutloc);
                        Global.AddToLog(Common.GetResourceString("ErrorLog"), ex.Message);
                    }
                }
            }
            return;
        }

        /// <summary>
        ///  Creates global shortcuts.
        /// </summary>
        public static void CreateGlobalShortCuts()
        {
            XElement globalsc = Global.ProductXml.Root.Descendants("Common").FirstOrDefault().Descendants("ShortCuts").FirstOrDefault();
            string iconPath = System.IO.Path.Combine(Misc.GetCommonFilesPath(), @"VelteNor Icons");
            // The installed-product list is refreshed before GCInstalledPrds is read, because
            // productcondition checks below match against that list.
            Global.PopulateInstalledGrapeCityProducts();
            List<GrapeCityProduct> prds = Global.GCInstalledPrds;
            foreach (XElement shrtct in globalsc.Descendants("ShortCut"))
            {
                // Starts as true, so a shortcut with neither a condition nor a productcondition
                // element is always created.
                bool condpass = true;
                if (shrtct.Descendants("condition").Any())
                {
                    string msg = "";
                    // Only the first condition element is evaluated, and the message returned by
                    // Check is discarded.
                    condpass = CheckConditions.Check(shrtct.Descendants("condition").FirstOrDefault().Value, out msg);
                }
                if (shrtct.Descendants("productcondition").Any())
                {
                    var productConditions = shrtct.Descendants("productcondition");
                    string productCondition = productConditions == null ? null : productConditions.FirstOrDefault().Value;
                    if (productCondition != null && prds != null)
                    {
                        // A productcondition passes only if at least one installed product has a
                        // DisplayName exactly equal to the element's text, compared with ordinal
                        // string equality.
                        var matches = prds.Where(p => p.DisplayName == productCondition);
                        int? count = matches == null ? null : (int?)matches.Count();
                        if (count != null)
                        {
                            // The result is ANDed with the earlier condition, so a failed
                            // condition element cannot be overridden by a matching product.
                            condpass = condpass && count > 0;
                        }
                    }
                }
                if (condpass)
                {
                    string iconloc = "";
                    string LongName = shrtct.Attribute("LongName").Value;
                    XElement trgt = shrtct.Descendants("Target").FirstOrDefault();
                    string wrkdr = "";
                    string arg = "";
                    // The target base token selects a root folder, dir is appended, and then the
                    // element's text (the file name) is added. An unrecognized base gives "",
                    // which leaves a relative path.
                    string targetFileLocation = System.IO.Path.Combine(
                    ((trgt.Attribute("base").Value == "ComnFls") ? Misc.GetCommonFilesPath()
                    : (trgt.Attribute("base").Value == "PgmFls") ? Misc.GetPgmFiles()
                    : (trgt.Attribute("base").Value == "MyDocuments") ? Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                    : (trgt.Attribute("base").Value == "Help20") ? Misc.GetHelpViewer20Path() 
                    : (trgt.Attribute("base").Value == "PgmDt") ? Misc.GetProgramDataPath() 
                    : (trgt.Attribute("base").Value == "C1ShortCutsMenu") ? Misc.GetC1ShortCutMenuPath() : ""
                    )
                    , trgt.Attribute("dir").Value);
                    targetFileLocation = Path.Combine(targetFileLocation, trgt.Value);
                    string Win8Ver = Misc.GetWindowsVersion();
                    XElement shrtLctn = shrtct.Descendants("Location").FirstOrDefault();
                    string c1Loc = Misc.GetC1ShortCutMenuPath();
                    // The location accepts only the C1ShortCutsMenu and DeskTop bases here. Any
                    // other base gives a path made from dir alone.
                    string shortcutPath = ((shrtLctn.Attribute("base").Value == "C1ShortCutsMenu") ? c1Loc :
                                           (shrtLctn.Attribute("base").Value == "DeskTop") ? Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) : "");
                    shortcutPath = System.IO.Path.Combine(shortcutPath, shrtLctn.Attribute("dir").Value);
                    if (shrtct.Descendants("WorkingDirectory").Any())
                    {
                        XElement wrkdrElem = shrtct.Descendants("WorkingDirectory").FirstOrDefault();
                        // The working directory accepts only MyDocuments and PgmFls. With any
                        // other base it becomes a relative dir, and CreateShortcut then skips it
                        // because it sets only rooted working directories.
                        wrkdr = System.IO.Path.Combine(
                        (wrkdrElem.Attribute("base").Value == "MyDocuments") ? Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                        : (wrkdrElem.Attribute("base").Value == "PgmFls") ? Misc.GetPgmFiles()
                        : "", wrkdrElem.Attribute("dir").Value);
                    }
                    if (shrtct.Descendants("arg").Any())
                    {
                        string wrktarg = "";
                        // Each arg is prefixed with a space. An untyped arg adds its raw text,
                        // while PathCombine and none args add another space plus a quoted value.
                        // For example, an untyped "-v" followed by a none arg "a b" gives " -v
                        // \"a b\"".
                        foreach (XElement argEl in shrtct.Descendants("arg"))
                        {
                            wrktarg += " ";
                            if (argEl.Attribute("type") == null)
                                wrktarg += argEl.Value;
                            else
                            {
                                if (argEl.Attribute("type").Value == "PathCombine")
                                {
                                    string path = System.IO.Path.Combine(
                                        (argEl.Attribute("base").Value == "MyDocuments") ? Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                                        : "", argEl.Attribute("dir").Value);
                                    path = System.IO.Path.Combine(path, argEl.Value);
                                    wrktarg += " \"" + path + "\"";
                                }
                                if (argEl.Attribute("type").Value == "none")
                                {
                                    wrktarg += " \"" + argEl.Value + "\"";
                                }
                            }
                        }
                        arg = wrktarg;
                    }
                    if (shrtct.Descendants("icon").Any())
                    {
                        // The icon element holds a file name that is resolved inside the VelteNor
                        // Icons folder under common files.
                        iconloc = shrtct.Descendants("icon").FirstOrDefault().Value;
                        iconloc = Path.Combine(iconPath, iconloc);
                    }
                    // The bool result is logged as the strings "True" or "False", and a failure
                    // does not stop the remaining shortcuts.
                    bool sts = CreateShortcut(LongName, shortcutPath, targetFileLocation, arg, wrkdr, iconloc);
                    XElement log = Global.AddProductNodeToLog("Common");
                    Global.AddToXmlLog("Creating shortcuts", sts.ToString(), log);
                }
            }
        }

        /// <summary>
        /// Deletes the Windows 8 shortcut
        /// </summary>
        internal static void DeleteWin8Shortcut()
        {
            string Win8Ver = Misc.GetWindowsVersion();
            // Runs only when GetWindowsVersion returns "6.2" or "6.3". On any other version, this
            // method and CreateWin8Shortcut do nothing.
            if ((Win8Ver == "6.3") || (Win8Ver == "6.2"))
            {
                string path = Path.Combine(Misc.GetProgramDataPath(),
                @"Microsoft\Windows\Start Menu\Programs");
                path = Path.Combine(path,
                @"VelteNor.lnk");
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }

        /// <summary>
        /// Create Windows 8 shortcut.
        /// </summary>
        internal static void CreateWin8Shortcut()
        {
            // The icon path is computed before the version check, although it is used only inside
            // the branch.
            string icon = System.IO.Path.Combine(Misc.GetCommonFilesPath(), @"VelteNor Icons");
            icon = System.IO.Path.Combine(icon, @"C1UniversalIcon.ico");
            string Win8Ver = Misc.GetWindowsVersion();
            if ((Win8Ver == "6.3") || (Win8Ver == "6.2"))
            {
                XElement log = Global.AddProductNodeToLog("Common");
                string shrtNm = "VelteNor";
                string shrtLoc = Path.Combine(Misc.GetProgramDataPath(),
                                   @"Microsoft\Windows\Start Menu\Programs");
                // The shortcut targets explorer.exe and passes the C1StartMenu folder under
                // program files as its argument and working directory.
                string targetFileLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe");
                string arg = Path.Combine(Misc.GetPgmFiles(), @"VelteNor\C1StartMenu\");
                string wrkdr = Path.Combine(Misc.GetPgmFiles(), @"VelteNor\C1StartMenu\");
                string oldshrt = Path.Combine(shrtLoc, @"VelteNor.lnk");
                try
                {
                    // File.Delete does not throw for a missing file, so this catch sees only real
                    // delete failures. Those are logged, and creation is still attempted, since
                    // CreateShortcut also removes an existing file first.
                    File.Delete(oldshrt);
                }
                catch (Exception ex)
                {
                    Global.AddToXmlLog("Deleting " + oldshrt, "false", log);
                    Global.AddToXmlLog("Exception", ex.Message, log);
                }
                bool sts = CreateShortcut(shrtNm, shrtLoc, targetFileLocation, arg, wrkdr, icon);
                // Both outcomes are logged to the same "Common" node, and the method returns in
                // either case.
                if (!sts)
                {
                    Global.AddToXmlLog("Creating Win8 Shorcuts", "false", log);
                    return;
                }
                Global.AddToXmlLog("Creating Win8 Shorcuts", "true", log);
                return;
            }
        }

        /// <summary>
        /// Gets the base location.
        /// </summary>
        /// <param name="bs">The set of base XElement</param>
        private static string GetBase(string bs)
        {
            // Maps a base token to a root folder, covering every token used by the global-shortcut
            // code in one place. Any unknown or empty token returns "", which callers either
            // reject or treat as a relative path.
            if (bs == "ComnFls")
                return Misc.GetCommonFilesPath();
            if (bs == "PgmFls")
                return Misc.GetPgmFiles();
            if (bs == "MyDocuments")
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (bs == "Help20")
                return Misc.GetHelpViewer20Path();
            if (bs == "PgmDt")
                return Misc.GetProgramDataPath();
            if (bs == "C1ShortCutsMenu")
                return Misc.GetC1ShortCutMenuPath();
            if (bs == "DeskTop")
                return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            return "";
        }

        /// <summary>
        /// Creates the specific shortcut.
        /// </summary>
        /// <param name="shtct">The set of shortcut XElement</param>
        /// <param name="iconpath">The path of the icon</param>
        private static bool CreateProductShortcut(XElement shtct, string iconpath, VSVersions ver)
        {
            // Resolves one product ShortCut element through GetBase and creates it. It returns
            // false without creating anything when the target's base is unrecognized, and
            // otherwise returns the CreateShortcut result.
            string iconloc = "";
            string LongName = shtct.Attribute("LongName").Value;
            XElement trgt = shtct.Descendants("Target").FirstOrDefault();
            string wrkdr = "";
            string arg = "";
            string baseLoc = GetBase(trgt.Attribute("base").Value);
            if (string.IsNullOrEmpty(baseLoc))
                return false;
            string targetFileLocation = Path.Combine(baseLoc, trgt.Attribute("dir").Value);
            targetFileLocation = Path.Combine(targetFileLocation, trgt.Value);
            string Win8Ver = Misc.GetWindowsVersion();
            XElement shrtLctn = shtct.Descendants("Location").FirstOrDefault();
            // An unknown location base is not rejected here. Path.Combine with "" returns dir
            // unchanged, so the .lnk would be written to a relative folder.
            string shortcutPath = GetBase(shrtLctn.Attribute("base").Value);
            shortcutPath = Path.Combine(shortcutPath, shrtLctn.Attribute("dir").Value);

            if (shtct.Descendants("WorkingDirectory").Any())
            {
                XElement wrkdrElem = shtct.Descendants("WorkingDirectory").FirstOrDefault();
                wrkdr = Path.Combine(GetBase(wrkdrElem.Attribute("base").Value), wrkdrElem.Attribute("dir").Value);
            }
            if (shtct.Descendants("arg").Any())
            {
                string wrktarg = "";
                foreach (XElement argEl in shtct.Descendants("arg"))
                {
                    wrktarg += " ";
                    if (argEl.Attribute("type") == null)
                        wrktarg += argEl.Value;
                    else
                    {
                        if (argEl.Attribute("type").Value == "PathCombine")
                        {
                            // Unlike the global version, a PathCombine arg here may use any base
                            // that GetBase knows.
                            string path = Path.Combine(GetBase(argEl.Attribute("base").Value), argEl.Attribute("dir").Value);
                            path = Path.Combine(path, argEl.Value);
                            wrktarg += " \"" + path + "\"";
                        }
                        if (argEl.Attribute("type").Value == "none")
                        {
                            wrktarg += " \"" + argEl.Value + "\"";
                        }
                        // A VSVersion arg adds the quoted highest Visual Studio version. When that
                        // value is empty, only the leading space is added.
                        if (argEl.Attribute("type").Value == "VSVersion" && !string.IsNullOrEmpty(ver.HghstVSVersion))
                        {
                            wrktarg += " \"" + ver.HghstVSVersion + "\"";
                        }
                    }
                }
                arg = wrktarg;
            }
            if (shtct.Descendants("icon").Any())
            {
                iconloc = shtct.Descendants("icon").FirstOrDefault().Value;
                iconloc = Path.Combine(iconpath, iconloc);
            }

            return CreateShortcut(LongName, shortcutPath, targetFileLocation, arg, wrkdr, iconloc);
        }

        /// <summary>
        /// Creates the shortcut.
        /// </summary>
        /// <param name="prdct">The product container</param>
        internal static bool CreateShortCuts(ProductContainer prdct)
        {
            XElement log = Global.AddProductNodeToLog(prdct.PrdName);
            string iconpath = System.IO.Path.Combine(Misc.GetCommonFilesPath(), @"VelteNor Icons");
            // A single VSVersions instance is shared by every shortcut of the product, so all
            // VSVersion args get the same value.
            VSVersions ver = new VSVersions();
            var shrts = XmlOps.GetProductNode(prdct.PrdName).Descendants("ShortCut");
            if (shrts != null && shrts.Count() > 0)
            {
                foreach (XElement elem in shrts)
                {
                    // The Condition element is checked only when there is exactly one. With zero
                    // or several, the shortcut is created without any check. A Condition that
                    // evaluates false skips the shortcut without counting as a failure.
                    if (elem.Descendants("Condition") != null && elem.Descendants("Condition").Count() == 1)
                    {
                        string condition = elem.Descendants("Condition").FirstOrDefault().Value;
                        string msg = "";
                        bool issuccessful = CheckConditions.Check(condition, out msg);
                        if (issuccessful)
                        {
                            bool isSuccess = CreateProductShortcut(elem, iconpath, ver);
                            if (!isSuccess)
                            {
                                Global.AddToXmlLog("Creating ShortCut " + elem.Attribute("LongName").Value, "false", log);
                                // The first failed shortcut is logged and stops the loop, so later
                                // shortcuts of the product are not attempted and the caller
                                // receives false.
                                return false;
                            }
                            Global.AddToXmlLog("Creating ShortCut " + elem.Attribute("LongName").Value, "true", log);
                        }
                    }
                    else
                    {
                        bool isSuccess = CreateProductShortcut(elem, iconpath, ver);
                        if (!isSuccess)
                        {
                            Global.AddToXmlLog("Creating ShortCut " + elem.Attribute("LongName").Value, "false", log);
                            return false;
                        }
                        Global.AddToXmlLog("Creating ShortCut " + elem.Attribute("LongName").Value, "true", log);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes the shortcuts.
        /// </summary>
        /// <param name="prdct">The product container.</param>
        internal static bool DeleteShortCuts(ProductContainer prdct)
        {
            // Each .lnk path is rebuilt from its Location and LongName exactly as creation builds
            // it, so both must resolve through the same GetBase tokens.
            var shrts = XmlOps.GetProductNode(prdct.PrdName).Descendants("ShortCut");
            if (shrts != null && shrts.Count() > 0)
            {
                foreach (XElement elem in shrts)
                {
                    string LongName = elem.Attribute("LongName").Value;
                    XElement shrtLctn = elem.Descendants("Location").FirstOrDefault();
                    string shortcutPath = GetBase(shrtLctn.Attribute("base").Value);
                    shortcutPath = System.IO.Path.Combine(shortcutPath, shrtLctn.Attribute("dir").Value);
                    // For example, base "DeskTop", dir "Tools" and LongName "Foo" give
                    // Desktop\Tools\Foo.lnk.
                    shortcutPath = System.IO.Path.Combine(shortcutPath, LongName) + ".lnk";
                    try
                    {
                        // Delete errors are swallowed, and the method returns true whatever
                        // happened, so callers cannot detect a shortcut that could not be removed.
                        if (File.Exists(shortcutPath))
                        {
                            File.Delete(shortcutPath);
                        }
                    }
                    catch { }
                }
            }
            return true;
        }

        /// <summary>
        /// Creates the shortcut.
        /// </summary>
        /// <param name="shortcutName">Name of the shortcut.</param>
        /// <param name="shortcutPath">The shortcut path.</param>
        /// <param name="targetFileLocation">The target file location.</param>
        /// <param name="args">Arguments.</param>
        /// <param name="wrkdr">Working Directory.</param>
        /// <param name="icon">Icon Data.</param>
        static bool CreateShortcut(string shortcutName, string shortcutPath, string targetFileLocation, string args, string wrkdr, string icon)
        {
            // Missing parent folders are created first, so the COM save has a directory to write
            // into.
            if (!System.IO.Directory.Exists(shortcutPath))
            {
                System.IO.Directory.CreateDirectory(shortcutPath);
            }
            // An existing .lnk of the same name is removed first. If it cannot be deleted, the
            // method returns false without touching it.
            if (System.IO.File.Exists(System.IO.Path.Combine(shortcutPath, shortcutName + ".lnk")))
            {
                try
                {
                    System.IO.File.Delete(System.IO.Path.Combine(shortcutPath, shortcutName + ".lnk"));
                }
                catch (Exception)
                {
                    return false;
                }
            }
            // The COM type is obtained from its CLSID and driven only through late-bound
            // InvokeMember calls.
            Type shell = Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"));
            Object wsh = Activator.CreateInstance(shell);
            try
            {
                // CreateShortcut on the COM object returns a shortcut object for the full .lnk
                // path. Nothing is written to disk until Save is invoked.
                Object shortcut = shell.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, wsh, new object[] { System.IO.Path.Combine(shortcutPath, (shortcutName + ".lnk")) });
                try
                {
                    shell.InvokeMember("TargetPath", BindingFlags.SetProperty, null, shortcut, new object[] { targetFileLocation });
                    // The working directory is set only when it is non-empty and rooted, so
                    // relative results from unknown bases are dropped.
                    if (!string.IsNullOrEmpty(wrkdr) && Path.IsPathRooted(wrkdr))
                    {
                        shell.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, shortcut, new object[] { wrkdr });
                    }
                    if (!string.IsNullOrEmpty(args))
                    {
                        shell.InvokeMember("Arguments", BindingFlags.SetProperty, null, shortcut, new object[] { args });
                    }
                    if (!string.IsNullOrEmpty(icon))
                    {
                        shell.InvokeMember("IconLocation", BindingFlags.SetProperty, null, shortcut, new object[] { icon });
                    }
                    // Save writes the file. If any property set or the save throws, the inner
                    // catch returns false.
                    shell.InvokeMember("Save", BindingFlags.InvokeMethod, null, shortcut, null);
                }
                catch (Exception)
                {
                    return false;
                }
                finally
                {
                    // The shortcut object is released before the outer finally releases the shell
                    // object. Both releases run on the failure paths too.
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(shortcut);
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(wsh);
            }
            // True is returned only after Save completed without an exception.
            return true;
        }
    }
}
