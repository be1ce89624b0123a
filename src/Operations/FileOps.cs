/*
 * Manages the files a product installs, driven by the product's File nodes read through XmlOps.
 * Each node's xval attribute names the target relative to a root that XmlOps.GetRoot resolves, and
 * its val attribute names the embedded resource to extract. DepositFiles moves an existing target
 * aside to a .old copy before extracting. RemoveBackedUpFiles later deletes those copies,
 * RenameBackedUpFile copies them back over the targets, and RemoveDepositedFiles deletes targets
 * or, with revert, restores their .old copies. Results go to the plain log or to the product's
 * node in the XML log, and the read-only helpers clear attributes so files can be overwritten or
 * deleted.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using GrapeCity.Installers.EvteVexWebInstaller.Containers;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    internal static class FileOps
    {
        /// <summary>
        /// Win32 call that writes the 8.3 short form of path into shortPath and returns its length,
        /// or 0 on failure; within this class it is called only through the string wrapper further
        /// down.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern int GetShortPathName([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] string path, System.Text.StringBuilder shortPath, int shortPathLength);

        /// <summary>
        /// Clears only the ReadOnly flag of a single file and keeps its other attributes. Any
        /// failure, such as a missing file or denied access, is logged and reported as false
        /// instead of thrown.
        /// </summary>
        internal static bool RemoveReadonly(string fl)
        {
            try
            {
                FileAttributes attributes = File.GetAttributes(fl);
                File.SetAttributes(fl, attributes & ~FileAttributes.ReadOnly);
                return true;
            }
            catch (Exception ex)
            {
                Global.AddToLog(Common.GetResourceString("ErrorLog"), ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Puts the .old backups made by DepositFiles back in place of the installed files, for
        /// rolling back an install. Nodes without a .old file are skipped. The try wraps the whole
        /// loop, so the first failing copy or delete ends the pass and leaves the remaining files
        /// as they are. Nothing is returned to the caller.
        /// </summary>
        internal static void RenameBackedUpFile(ProductContainer prd)
        {
            Global.AddToLog(Common.GetResourceString("RenameBackedUpfilesLog"), prd.PrdName);
            Common.UpdateMessenger(prd, Common.GetResourceString("BackUpfilesrevert"));
            var prodNode = XmlOps.GetProductNode(prd.PrdName);
            var vsVersions = new VSVersions();
            if (prodNode.Descendants("File").Any())
            {
                try
                {
                    foreach (var fl in prodNode.Descendants("File"))
                    {
                        string destroot = "";
                        // GetRoot fills destroot through the ref argument; the root node it
                        // returns is not needed here.
                        XmlOps.GetRoot(fl, ref destroot, vsVersions);
                        var fileName = Path.Combine(destroot, fl.Attribute("xval").Value);
                        var oldFileName = Path.Combine(destroot, fl.Attribute("xval").Value) + ".old";
                        if (!File.Exists(oldFileName)) continue;
                        Global.AddToLog(Common.GetResourceString("FromLog"), oldFileName);
                        Global.AddToLog(Common.GetResourceString("ToLog"), fileName);
                        // Overwrite is allowed because the target usually still exists, and the
                        // backup is deleted only after the copy has succeeded.
                        File.Copy(oldFileName, fileName, true);
                        File.Delete(oldFileName);
                    }
                }
                catch (Exception ex)
                {
                    Global.AddToLog(Common.GetResourceString("ErrorLog"), ex.Message);
                }
            }
        }

        /// <summary>
        /// Uninstalls the product's files, or with revert set restores their .old copies. A node is
        /// skipped when its root is not an absolute, existing directory or its target is missing,
        /// so revert only restores a backup while the target file itself is still present. The
        /// first failure returns false and leaves the remaining files untouched. An empty list of
        /// File nodes still logs success and returns true.
        /// </summary>
        internal static bool RemoveDepositedFiles(ProductContainer prd, bool revert = false)
        {
            Common.UpdateMessenger(prd, Common.GetResourceString("RemFiles"));
            var prodNode = XmlOps.GetProductNode(prd.PrdName);
            var vsVersions = new VSVersions();
            if (prodNode.Descendants("File").Any())
            {
                try
                {
                    foreach (var fl in prodNode.Descendants("File"))
                    {
                        string destroot = "";
                        XmlOps.GetRoot(fl, ref destroot, vsVersions);
                        if (!Path.IsPathRooted(destroot) || !Directory.Exists(destroot)) continue;
                        string fileName = Path.Combine(destroot, fl.Attribute("xval").Value);
                        if (!File.Exists(fileName)) continue;

                        string oldFileName = Path.Combine(destroot, fl.Attribute("xval").Value + ".old");
                        if (!revert)
                        {
                            try
                            {
                                // The target is copied to .old and then both are deleted, so on
                                // success neither the file nor a backup remains; if the first
                                // delete throws, the .old copy stays behind.
                                File.Copy(fileName, oldFileName, true);
                                File.Delete(fileName);
                                Global.AddToXmlLog("Deleting File " + fileName, "true", Global.AddProductNodeToLog(prd.PrdName));
                                File.Delete(oldFileName);

                                Global.AddToXmlLog("Deleting File " + oldFileName, "true", Global.AddProductNodeToLog(prd.PrdName));
                            }
                            catch (Exception ex)
                            {
                                // The failure entry always names the .old file, whichever of the
                                // copy or the two deletes threw.
                                Global.AddToXmlLog("Deleting File " + oldFileName, "false", Global.AddProductNodeToLog(prd.PrdName));
                                Global.AddToXmlLog("Exception", ex.Message, Global.AddProductNodeToLog(prd.PrdName));
                                return false;
                            }
                        }
                        else
                        {
                            if (!File.Exists(oldFileName)) continue;
                            try
                            {
                                File.Copy(oldFileName, fileName, true);
                                File.Delete(oldFileName);
                            }
                            catch (Exception ex)
                            {
                                Global.AddToXmlLog("Exception", ex.Message, Global.AddProductNodeToLog(prd.PrdName));

                                return false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Global.AddToXmlLog("Exception", ex.Message, Global.AddProductNodeToLog(prd.PrdName));
                    return false;
                }
            }


            Global.AddToXmlLog("Deleting files", "true", Global.AddProductNodeToLog(prd.PrdName));


            return true;
        }

        /// <summary>
        /// Installs each of the product's files by extracting an embedded resource into its
        /// destination. A missing destination directory is created only when the root node carries
        /// CreateDir="true"; otherwise extraction is still attempted into it. An existing target is
        /// first copied to a .old backup and deleted, which RemoveBackedUpFiles or
        /// RenameBackedUpFile later discard or restore. Returns false at the first directory,
        /// backup or extraction failure, and files deposited before that point stay in place.
        /// </summary>
        internal static bool DepositFiles(ProductContainer prd)
        {
            var productlog = Global.AddProductNodeToLog(prd.PrdName);
            var prodNode = XmlOps.GetProductNode(prd.PrdName);
            var vsVersions = new VSVersions();
            if (prodNode.Descendants("File").Any())
            {
                try
                {
                    foreach (var fl in prodNode.Descendants("File"))
                    {
                        string destpath = "";
                        // Unlike the other callers, this one keeps the root node GetRoot returns
                        // so it can read its CreateDir attribute.
                        var rootNode = XmlOps.GetRoot(fl, ref destpath, vsVersions);
                        // Nodes whose root does not resolve to an absolute path get no extraction,
                        // yet they still reach the success log line after this block.
                        if (Path.IsPathRooted(destpath))
                        {
                            if (Directory.Exists(destpath) == false)
                            {
                                if (rootNode.Attribute("CreateDir") != null && rootNode.Attribute("CreateDir").Value == "true")
                                {
                                    if (DirectoryOps.CreateDirectory(destpath) == false)
                                    {
                                        Global.AddToXmlLog("Depositing Files ", "false", productlog);
                                        Global.AddToXmlLog("Directory cannot be created ", destpath, productlog);
                                        return false;
                                    }
                                }
                            }
                            string fileName = Path.Combine(destpath, fl.Attribute("xval").Value);

                            if (File.Exists(fileName))
                            {
                                try
                                {
                                    string oldFileName = Path.Combine(destpath, fl.Attribute("xval").Value + ".old");

                                    File.Copy(fileName, oldFileName, true);
                                    File.Delete(fileName);
                                    Global.AddToXmlLog("File delete " + fileName, "true", productlog);
                                }
                                catch (Exception ex)
                                {
                                    // Rethrown to the outer handler, which logs the failure and
                                    // returns false.
                                    throw ex;
                                }
                            }
                            // Resources are looked up by the App type's namespace plus the node's
                            // val; for example, namespace N and val "a.dll" give "N.a.dll".
                            var assemblyNamespace = typeof(App).Namespace;
                            // Extraction targets the parent of the full target path. An xval with
                            // subfolders, such as "bin\x.dll" under root C:\R, therefore lands in
                            // C:\R\bin rather than in destpath itself.
                            if (!Xtraction.ExtractResourceByName(new DirectoryInfo(fileName).Parent.FullName, assemblyNamespace + "." + fl.Attribute("val").Value, "", false))
                            {
                                return false;
                            }
                        }
                        Global.AddToXmlLog("Depositing File " + fl.Attribute("val").Value, "true", productlog);
                    }
                }
                catch (Exception ex)
                {
                    Global.AddToXmlLog("Depositing Files ", "false", productlog);
                    Global.AddToXmlLog("Exception", ex.Message, productlog);
                    return false;
                }

            }


            Global.AddToXmlLog("Depositing Files ", "true", productlog);
            return true;
        }

        /// <summary>
        /// Deletes the .old backups left by DepositFiles; nodes with a non-absolute root or no
        /// backup are skipped. The first failing delete ends the loop and is logged, and no result
        /// is returned.
        /// </summary>
        internal static void RemoveBackedUpFiles(ProductContainer prd)
        {
            var productlog = Global.AddProductNodeToLog(prd.PrdName);
            var prodNode = XmlOps.GetProductNode(prd.PrdName);
            var vsVersions = new VSVersions();
            if (prodNode.Descendants("File").Any())
            {

                try
                {
                    foreach (var fl in prodNode.Descendants("File"))
                    {
                        var destpath = "";
                        XmlOps.GetRoot(fl, ref destpath, vsVersions);
                        if (!Path.IsPathRooted(destpath)) continue;
                        var oldFileName = Path.Combine(destpath, fl.Attribute("xval").Value + ".old");

                        if (File.Exists(oldFileName))
                        {
                            File.Delete(oldFileName);
                            Global.AddToXmlLog("Deleting file" + oldFileName, "true", productlog);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Global.AddToXmlLog("Deleting file", "false", productlog);
                    Global.AddToXmlLog("Exception", ex.Message, productlog);
                }
            }
        }

        /// <summary>
        /// Returns the 8.3 form of longPath, using a buffer one character longer than longPath for
        /// the terminator, or longPath itself when the Win32 call returns 0.
        /// </summary>
        private static string GetShortPathName(string longPath)
        {
            var shortPath = new System.Text.StringBuilder(longPath.Length + 1);

            return GetShortPathName(longPath, shortPath, shortPath.Capacity) == 0 ? longPath : shortPath.ToString();
        }

        private static FileAttributes RemoveAttribute(FileAttributes attributes, FileAttributes attributesToRemove)
        {
            return attributes & ~attributesToRemove;
        }

        /// <summary>
        /// Clears ReadOnly on every file under dir, recursively, so the tree can be overwritten or
        /// deleted. Shortcut (.lnk) files are left alone, and files that are already writable are
        /// not touched. A missing directory counts as success without logging. The first file that
        /// cannot be changed, or a failure while listing the tree, logs the directory and returns
        /// false.
        /// </summary>
        internal static bool RemoveReadOnly(string dir)
        {
            try
            {
                if (Directory.Exists(dir))
                {
                    Global.AddToLog(Common.GetResourceString("ReadOnlyRemoveDirLog"), dir);
                    foreach (string file in Directory.GetFiles(dir, "*.*", SearchOption.AllDirectories))
                    {
                        FileInfo fl = new FileInfo(file);
                        if (fl.Extension != ".lnk")
                        {
                            // Attribute calls use the short 8.3 form when the system provides one
                            // and fall back to the full path otherwise.
                            var filename = GetShortPathName(file);
                            var attributes = File.GetAttributes(filename);
                            if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                            {
                                attributes = RemoveAttribute(attributes, FileAttributes.ReadOnly);
                                try
                                {
                                    File.SetAttributes(filename, attributes);
                                }
                                catch (Exception ex)
                                {
                                    Global.AddToLog(Common.GetResourceString("ReadOnlyRemoveDirFailLog"), dir);
                                    Global.AddToLog(Common.GetResourceString("ErrorLog"), ex.Message);
                                    return false;
                                }
                            }
                        }
                    }
                    Global.AddToLog(Common.GetResourceString("ReadOnlyRemoveDirSuccessLog"), dir);
                }
            }
            catch (Exception ex)
            {
                Global.AddToLog(Common.GetResourceString("ReadOnlyRemoveDirFailLog"), dir);
                Global.AddToLog(Common.GetResourceString("ErrorLog"), ex.Message);
                return false;
            }
            return true;
        }
    }
}
