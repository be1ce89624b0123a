/*
 * Manages the installer's folders on disk. It creates a random work folder under the temp path and
 * the product folders resolved from the catalog's Dir elements through XmlOps.GetRoot. It also
 * keeps ".old" backups, which RenameFolders(prd, false) makes and which stay until
 * RenameFolders(prd, true) restores them or DeleteBackUpDirs removes them. Empty root folders are
 * cleared, and Explorer windows showing product folders can be found or closed. Failures are
 * caught and written to the XML log as a "false" entry plus the exception message, and the bool
 * methods then return false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    internal static class DirectoryOps
    {
        /// <summary>
        /// Creates a fresh work folder under the temp path and makes it Global.DownloadLoc.
        /// </summary>
        internal static bool CreateTempDirectory(out string dir)
        {
            // GetRandomFileName only makes a name and creates nothing. Global.DownloadLoc changes
            // only after the folder exists, so a failure keeps the previous value.
            dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            if (!CreateDirectory(dir)) return false;
            Global.DownloadLoc = dir;
            return true;
        }

        /// <summary>
        /// Also returns true when the folder already exists, since Directory.CreateDirectory does
        /// nothing then.
        /// </summary>
        internal static bool CreateDirectory(string dir)
        {
            try
            {
                Directory.CreateDirectory(dir);
                return true;
            }
            catch (Exception ex)
            {
                Global.AddToXmlLog("Creating directory " + dir, "false");
                Global.AddToXmlLog("Exception", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A missing folder is skipped by RemoveTree; other errors are logged and swallowed, so
        /// callers carry on.
        /// </summary>
        internal static void DeleteDir(string dir)
        {
            try
            {
                RemoveTree(dir);
            }
            catch (Exception ex)
            {
                Global.AddToXmlLog("Deleting directory " + dir, "false");
                Global.AddToXmlLog("Exception", ex.Message);
            }
        }

        /// <summary>
        /// Creates the product's folders whose Dir element or root element is marked CreateDir="true".
        /// </summary>
        internal static bool CreateRootDirectories(ProductContainer prd)
        {
            // The log node for this product; every entry below is written under it.
            var productlog = Global.AddProductNodeToLog(prd.PrdName);
            try
            {
                var vsVersions = new VSVersions();
                foreach (var dir in XmlOps.GetProductNode(prd.PrdName).Descendants("Dir"))
                {
                    string path = "";
                    // GetRoot fills path with the resolved folder and returns the root element of
                    // the Dir tree, so CreateDir="true" on a root creates every Dir beneath it.
                    var root = XmlOps.GetRoot(dir, ref path, vsVersions);
                    // Paths that don't resolve to an absolute folder are skipped. The first
                    // exception ends the loop, so the later folders are not created.
                    if (Path.IsPathRooted(path) && (IsTrue(dir, "CreateDir") || IsTrue(root, "CreateDir")))
                        Directory.CreateDirectory(path);
                }
            }
            catch (Exception ex)
            {
                Global.AddToXmlLog("Creating directories", "false", productlog);
                Global.AddToXmlLog("Exception", ex.Message, productlog);
                return false;
            }
            Global.AddToXmlLog("Creating directories", "true", productlog);
            return true;
        }

        /// <summary>
        /// Moves the product's own folders (Dir nosubdirs="true") to "folder.old" backups,
        /// or, when revert is true, puts the backups back in place.
        /// </summary>
        internal static bool RenameFolders(ProductContainer prd, bool revert)
        {
            var productlog = Global.AddProductNodeToLog(prd.PrdName);
            try
            {
                foreach (var dir in GetProductDirs(prd))
                {
                    // For example, C:\X\Bin is moved to C:\X\Bin.old.
                    var backup = dir + ".old";
                    if (!revert && Directory.Exists(dir))
                    {
                        // Any older backup is removed first, because Directory.Move fails when the
                        // target already exists.
                        RemoveTree(backup);
                        Directory.Move(dir, backup);
                        Global.AddToXmlLog("Backing up directory " + dir, "true", productlog);
                    }
                    else if (revert && Directory.Exists(backup))
                    {
                        // Likewise, the current folder is removed so the backup can take its name;
                        // whatever is in it is lost.
                        RemoveTree(dir);
                        Directory.Move(backup, dir);
                        Global.AddToXmlLog("Restoring directory " + dir, "true", productlog);
                    }
                }
            }
            catch (Exception ex)
            {
                // The first failing folder stops the loop, so the folders before it have already
                // been moved.
                Global.AddToXmlLog(revert ? "Restoring directories" : "Backing up directories", "false", productlog);
                Global.AddToXmlLog("Exception", ex.Message, productlog);
                return false;
            }
            return true;
        }

        internal static bool DeleteBackUpDirs(ProductContainer prd)
        {
            var productlog = Global.AddProductNodeToLog(prd.PrdName);
            try
            {
                // RemoveTree skips backups that don't exist.
                foreach (var dir in GetProductDirs(prd))
                    RemoveTree(dir + ".old");
            }
            catch (Exception ex)
            {
                Global.AddToXmlLog("Deleting backup directories", "false", productlog);
                Global.AddToXmlLog("Exception", ex.Message, productlog);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes the catalog's root folders that hold no files any more.
        /// </summary>
        internal static void DeleteC1RootFolders()
        {
            // Each root has its own try, so one locked folder doesn't stop the rest.
            foreach (var root in GetRootFolders())
            {
                try
                {
                    // Any file at any depth counts; a root holding only empty subfolders is
                    // deleted along with them.
                    if (Directory.Exists(root) && !Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories).Any())
                    {
                        Directory.Delete(root, true);
                        Global.AddToXmlLog("Deleting root directory " + root, "true");
                    }
                }
                catch (Exception ex)
                {
                    Global.AddToXmlLog("Deleting root directory " + root, "false");
                    Global.AddToXmlLog("Exception", ex.Message);
                }
            }
        }

        /// <summary>
        /// True when an Explorer window shows a product folder. Needs Interop.SHDocVw.dll beside the exe.
        /// </summary>
        internal static bool CheckIfC1WindowsOpen()
        {
            try
            {
                return FindProductWindows(false);
            }
            catch (Exception ex)
            {
                Global.AddToXmlLog("Exception", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Closes the Explorer windows that show product folders. Needs Interop.SHDocVw.dll beside the exe.
        /// </summary>
        internal static void KillExplorerProcesses()
        {
            try
            {
                FindProductWindows(true);
            }
            catch (Exception ex)
            {
                Global.AddToXmlLog("Exception", ex.Message);
            }
        }

        private static bool FindProductWindows(bool close)
        {
            var roots = GetRootFolders();
            var found = false;
            var windows = (SHDocVw.IShellWindows)new SHDocVw.ShellWindows();
            // Walks backward so that closing a window doesn't shift the indexes still to visit.
            for (int i = windows.Count - 1; i >= 0; i--)
            {
                // Items that aren't browser windows come back null from the cast and are skipped.
                var window = windows.Item(i) as SHDocVw.IWebBrowser2;
                if (window == null) continue;
                var url = window.LocationURL;
                // Only file: locations can be product folders; web pages and windows with no URL
                // are skipped.
                if (string.IsNullOrEmpty(url) || !url.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) continue;
                var path = new Uri(url).LocalPath;
                if (!roots.Any(r => IsUnder(path, r))) continue;
                found = true;
                // When only checking, the first match is enough.
                if (!close) break;
                window.Quit();
            }
            return found;
        }

        private static List<string> GetProductDirs(ProductContainer prd)
        {
            // Relative or unresolved entries are dropped, so only absolute folders are ever moved
            // or deleted.
            return XmlOps.GetInstalledDirectories(prd.PrdName).Where(Path.IsPathRooted).ToList();
        }

        /// <summary>
        /// The folders at the roots of the catalog's Dir trees (the elements carrying base/val).
        /// </summary>
        private static List<string> GetRootFolders()
        {
            Common.GetProductXml();
            var vsVersions = new VSVersions();
            var roots = new List<string>();
            foreach (var dir in Global.ProductXml.Root.Descendants("Dir"))
            {
                // The first call returns the Dir's root element; the second resolves that root on
                // its own, so path ends as the root folder itself.
                string path = "";
                var root = XmlOps.GetRoot(dir, ref path, vsVersions);
                // Cleared so that the second call starts from empty rather than from the first
                // call's result.
                path = "";
                XmlOps.GetRoot(root, ref path, vsVersions);
                // Duplicates are dropped ignoring case, matching how Windows compares paths.
                if (Path.IsPathRooted(path) && !roots.Contains(path, StringComparer.OrdinalIgnoreCase))
                    roots.Add(path);
            }
            return roots;
        }

        private static bool IsUnder(string path, string root)
        {
            var sep = Path.DirectorySeparatorChar.ToString();
            // A separator is added to both sides, so C:\X\Apps2 doesn't count as under C:\X\Apps,
            // while C:\X\Apps and C:\X\Apps\Bin do.
            return (path.TrimEnd(Path.DirectorySeparatorChar) + sep).StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + sep, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsTrue(System.Xml.Linq.XElement element, string attribute)
        {
            // Only the exact lowercase text "true" counts; "True" does not.
            return element != null && element.Attribute(attribute) != null && element.Attribute(attribute).Value == "true";
        }

        private static void RemoveTree(string dir)
        {
            if (!Directory.Exists(dir)) return;
            // Read-only flags are cleared first because Directory.Delete fails on read-only
            // entries.
            FileOps.RemoveReadOnly(dir);
            Directory.Delete(dir, true);
        }
    }
}
