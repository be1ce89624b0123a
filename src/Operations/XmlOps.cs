/*
 * Reads the installer's product XML and builds or checks encrypted UID documents. Product lookups
 * call Common.GetProductXml, read Global.ProductXml and find a Product element by its displnm
 * attribute through GetProductNode; the getters then read single attributes from it.
 * GetInstalledDirectories hands Dir elements to GetRoot, which climbs the tree to build full
 * paths. CreateUIDDoc encrypts Key name/value pairs under a UID root stamped with TargetService,
 * and ParseUID decrypts and validates such text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using System.Xml.Linq;
using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using System.IO;
using System.Windows;
using System.Security.Cryptography;
using System.Resources;
using System.Xml.XPath;
using System.Xml;



namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    static internal class XmlOps
    {
        #region Private

        /// <summary>
        /// Written by CreateUIDDoc and required by ParseUID; a decrypted root carrying any other
        /// value is rejected.
        /// </summary>
        private const string TargetService = "USPR";

        #endregion
        #region Core
        #region Product xml     
        /// <summary>
        /// Returns true only when the decrypted root has the expected TargetService, CustomerID and
        /// LastUpdateDate parse, LastUpdateDate is at most 30 days old, and all three name keys
        /// exist. Any exception, such as a missing attribute, returns false.
        /// </summary>
        static internal bool ParseUID(string xDocText, out int custID, out string custFname, out string custLName, out string custCName)
        {
            // Out parameters must be assigned on every path, including the early false returns.
            custID = 0;
            custFname = String.Empty;
            custLName = String.Empty;
            custCName = String.Empty;
            DateTime lastUpdateDate = DateTime.Now.AddDays(-365);
            try
            {
                XDocument ixdoc = XDocument.Parse(CryptOps.Decrypt(xDocText));
                if (ixdoc.Root.Attribute("TargetService").Value == null)
                    return false;
                if (ixdoc.Root.Attribute("TargetService").Value != TargetService)
                    return false;
                if (!(ixdoc.Root.Descendants("Key").Where(k => k.Attribute("Name").Value == "CustomerID").Any() && ixdoc.Root.Descendants("Key").Where(k => k.Attribute("Name").Value == "LastUpdateDate").Any()))
                    return false;
                string custID1 = ixdoc.Root.Descendants("Key").Where(k => k.Attribute("Name").Value == "CustomerID").FirstOrDefault().Attribute("Value").Value;
                string lastUpdateDate1 = ixdoc.Root.Descendants("Key").Where(k => k.Attribute("Name").Value == "LastUpdateDate").FirstOrDefault().Attribute("Value").Value;
                // custID may already hold a parsed number when a later check fails, so callers
                // should use the outputs only on a true result.
                if (!(int.TryParse(custID1, out custID) && DateTime.TryParse(lastUpdateDate1, out lastUpdateDate)))
                    return false;
                // A LastUpdateDate 40 days back is earlier than now minus 30 days and fails; one
                // 10 days back passes.
                if (DateTime.Now.AddDays(-30) > lastUpdateDate)
                    return false;
                // The name keys are not checked with Any first, so a missing one makes
                // FirstOrDefault return null, throws, and the catch returns false.
                custFname = ixdoc.Root.Descendants("Key").Where(k => k.Attribute("Name").Value == "CustomerFName").FirstOrDefault().Attribute("Value").Value;
                custLName = ixdoc.Root.Descendants("Key").Where(k => k.Attribute("Name").Value == "CustomerLName").FirstOrDefault().Attribute("Value").Value;
                custCName = ixdoc.Root.Descendants("Key").Where(k => k.Attribute("Name").Value == "CustomerCName").FirstOrDefault().Attribute("Value").Value;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds one Key element per container, with Name and Value taken from the container, then
        /// encrypts the string form so ParseUID can read it back.
        /// </summary>
        static internal string CreateUIDDoc(List<XmlContainer> xContainers)
        {
            XDocument UIDXml = new XDocument();
            XElement UID_Node = new XElement("UID");
            UID_Node.Add(new XAttribute("TargetService", TargetService));
            foreach (var item in xContainers)
            {
                XElement Item_Node = new XElement("Key", new XAttribute("Name", item.Name), new XAttribute("Value", item.Val));
                UID_Node.Add(Item_Node);
            }
            UIDXml.Add(UID_Node);
            return CryptOps.Encrypt(UIDXml.ToString());
        }

        #endregion
     
        #endregion

        #region Xml Operations


        /// <summary>
        /// Gives an empty string when the product or its version attribute is absent; the
        /// null-conditional covers a null product node.
        /// </summary>
        internal static string GetVersion(string pname)
        {
            string version = String.Empty;
            var vers = GetProductNode(pname)?.Attribute("version");
            if (vers != null)
            {
                version = vers.Value;
            }
            return version;
        }
        internal static string GetSKU(string pname)
        {
            string SKU = string.Empty;
            var skuAttribute = GetProductNode(pname)?.Attribute("SKU");
            if (skuAttribute != null)
            {
                SKU = skuAttribute.Value;
            }
            return SKU;
        }
        
        /// <summary>
        /// Replaces flName with a runtime configuration that enables legacy v2 activation and lists
        /// v4.0 before v2.0.50727. Both the delete and the write swallow every exception, so the
        /// caller gets no signal when the file was not written.
        /// </summary>
        internal static void CreateConfigXML(string flName)
        {
            try
            {
                File.Delete(flName);
            }
            catch { }
            try
            {
                XDocument configXml = new XDocument();
                XElement configurationElem = new XElement("configuration");
                XElement startupElem = new XElement("startup", new XAttribute("useLegacyV2RuntimeActivationPolicy", @"true"));
                startupElem.Add(new XElement("supportedRuntime", new XAttribute("version", "v4.0")));
                startupElem.Add(new XElement("supportedRuntime", new XAttribute("version", "v2.0.50727")));
                configurationElem.Add(startupElem);
                configXml.Add(configurationElem);
                configXml.Save(flName);
            }
            catch { }
        }

        /// <summary>
        /// A missing product or DownloadImage attribute is caught and gives an empty string.
        /// </summary>
        internal static string GetDownloadProductImage(string pname)
        {
            string DownloadImage = "";
            try
            {
                DownloadImage = GetProductNode(pname).Attribute("DownloadImage").Value;
            }
            catch
            {

            }
            return DownloadImage;
        }
        /// <summary>
        /// Returns PGUID from the first extract element whose xval equals msiname. With no such
        /// product or element, FirstOrDefault yields null and a NullReferenceException reaches the
        /// caller.
        /// </summary>
        internal static string GetMSIGUID(string product, string msiname)
        {
            return (from p in GetProductNode(product).Descendants("extract").Where(e => e.Attribute("xval").Value == msiname) select p.Attribute("PGUID")).FirstOrDefault().Value;
        }
        internal static string GetMSILogLocation(string product, string msiname)
        {
            
            // logfl is joined under the user's Personal folder; Path.Combine returns logfl
            // unchanged when it is already rooted.
            string logloc = (from p in GetProductNode(product).Descendants("extract").Where(e => e.Attribute("xval").Value == msiname) select p.Attribute("logfl")).FirstOrDefault().Value;
            logloc = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), logloc);
            return logloc;
        }
        /// <summary>
        /// Gives one resolved path per Dir element marked nosubdirs="true". Each path starts empty
        /// and GetRoot fills it in while climbing to the nearest ancestor that has a base
        /// attribute.
        /// </summary>
        internal static List<string> GetInstalledDirectories(string name)
        {
            List<string> dirList = new List<string>();
            VSVersions vS = new VSVersions();
            foreach (var item in GetProductNode(name).Descendants("Dir").Where(d => d.Attribute("nosubdirs") != null && d.Attribute("nosubdirs").Value == "true"))
            {
                string rtpth = "";
                GetRoot(item, ref rtpth, vS);
                dirList.Add(rtpth);
            }
            return dirList;
        }
        /// <summary>
        /// Boolean.Parse throws FormatException on ISMSI text other than true or false in any case;
        /// an unknown display name returns false.
        /// </summary>
        internal static bool ISProductMSI(string dname)
        {
            Common.GetProductXml();
            XDocument xd = Global.ProductXml;
            if (xd.Root.Descendants("Product").Where(p => p.Attribute("displnm").Value == dname) != null && xd.Root.Descendants("Product").Where(p => p.Attribute("displnm").Value == dname).Count() > 0)
                return Boolean.Parse(xd.Root.Descendants("Product").Where(p => p.Attribute("displnm").Value == dname).FirstOrDefault().Attribute("ISMSI").Value);
            return false;
        }
        
        internal static Uri GetProductImage(string pname)
        {
            string pimage = GetProductNode(pname).Attribute("bckgrnd").Value;
            return MiscOps.GetWinBackGround(pimage);
        }
        internal static string GetThemeColor(string pname)
        {
            return GetProductNode(pname).Attribute("ThemeColor").Value;
        }
        /// <summary>
        /// Returns the first Product whose displnm equals dname, or null. Every Product must carry
        /// displnm, because the filter reads its Value directly.
        /// </summary>
        internal static XElement GetProductNode(string dname)
        {
            Common.GetProductXml();
            XDocument xd = Global.ProductXml;
            if (xd.Root.Descendants("Product").Where(p => p.Attribute("displnm").Value == dname) != null && xd.Root.Descendants("Product").Where(p => p.Attribute("displnm").Value == dname).Count() > 0)
                return xd.Root.Descendants("Product").Where(p => p.Attribute("displnm").Value == dname).FirstOrDefault();
            return null;
        }
        /// <summary>
        /// Reads DisplayVersion from the first BaseControlPanelEntry once and caches it in
        /// Global.VersionString for later calls. These Key elements use lowercase name and value
        /// attributes, unlike UID documents.
        /// </summary>
        internal static string GetVersion()
        {
            string version;
            if (string.IsNullOrEmpty(Global.VersionString))
            {
                Common.GetProductXml();
                try
                {
                    Global.AddToLog(Common.GetResourceString("FetchingLog"), Common.GetResourceString("VersionLog"), null);
                    version =
                        Global.VersionString =
                            Global.ProductXml.Root.Descendants("BaseControlPanelEntry")
                                .FirstOrDefault()
                                .Descendants("Key")
                                .Where(k => k.Attribute("name").Value == "DisplayVersion")
                                .FirstOrDefault()
                                .Attribute("value")
                                .Value;
                }
                catch (Exception ex)
                {
                    Global.AddToLog(
                        Common.GetResourceString("ErrorLog") + " " + Common.GetResourceString("FetchingLog") + " " +
                        Common.GetResourceString("VersionLog"), ex.Message, null);
                    // The empty result is not cached, so the next call reads the XML again and
                    // logs again if it fails.
                    version = "";
                }
            }
            else
            {
                return Global.VersionString;
            }
            return version;
        }
        #endregion

        /// <summary>
        /// Returns the first CommonMsi element anywhere in the product XML, or null; GetCommonNode
        /// does the same for Common.
        /// </summary>
        internal static XElement GetCommonMsiNode()
        {
            Common.GetProductXml();
            XDocument xd = Global.ProductXml;
            if (xd.Root.Descendants("CommonMsi").Any())
            {
                return xd.Root.Descendants("CommonMsi").FirstOrDefault();
            }
            return null;
        }
        internal static XElement GetCommonNode()
        {
            Common.GetProductXml();
            XDocument xd = Global.ProductXml;
            if (xd.Root.Descendants("Common").Any())
            {
                return xd.Root.Descendants("Common").FirstOrDefault();
            }
            return null;
        }
        /// <summary>
        /// Walks up from elem. Each element without base prepends its name attribute, if present,
        /// to rtpth; the first element with base resolves that keyword to a folder, joins val and
        /// then rtpth, and is returned. For example, Dir name="x" inside Dir name="Bin" inside Dir
        /// base="PgmFls" val="App" gives Misc.GetPgmFiles() joined with App\Bin\x. If no ancestor
        /// has base, Parent becomes null and the walk throws.
        /// </summary>
        internal static XElement GetRoot(XElement elem, ref string rtpth, VSVersions vsversion)
        {
            string basePath;
            XElement eleme = elem;
            if (eleme.Attribute("base") == null)
            {
                if (eleme.Attribute("name") != null)
                    rtpth = System.IO.Path.Combine(eleme.Attribute("name").Value, rtpth);
                eleme = GetRoot(eleme.Parent, ref rtpth, vsversion);
            }
            else
            {
                basePath = eleme.Attribute("base").Value;
                // Each known keyword selects a folder source, and the VS2K keywords use the
                // matching VSVersions property. An unrecognised keyword uses val alone as the
                // base.
                basePath = eleme.Attribute("base").Value == "MyDocuments" ? Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), eleme.Attribute("val").Value) :
                                eleme.Attribute("base").Value == "PgmFls" ? Path.Combine(Misc.GetPgmFiles(), eleme.Attribute("val").Value) :
                                eleme.Attribute("base").Value == "VS2K12IDE" ? Path.Combine(vsversion.ISVS2K12, eleme.Attribute("val").Value) :
                                eleme.Attribute("base").Value == "VS2K13IDE" ? Path.Combine(vsversion.ISVS2K13, eleme.Attribute("val").Value) :
                                eleme.Attribute("base").Value == "VS2K10IDE" ? Path.Combine(vsversion.ISVS2K10, eleme.Attribute("val").Value) :
                                eleme.Attribute("base").Value == "VS2K15IDE" ? Path.Combine(vsversion.ISVS2K15, eleme.Attribute("val").Value) :
                                eleme.Attribute("base").Value == "VS2K17IDE" ? Path.Combine(vsversion.ISVS2K17, eleme.Attribute("val").Value) :
                                eleme.Attribute("base").Value == "WinV81Extensions" ? Path.Combine(Misc.GetWin81XtensionsPath(), eleme.Attribute("val").Value) :
                                eleme.Attribute("base").Value == "PhnV81Extensions" ? Path.Combine(Misc.GetPhn81XtensionsPath(), eleme.Attribute("val").Value) :
                                eleme.Attribute("base").Value == "PgmData" ? Path.Combine(Misc.GetProgramDataPath(), eleme.Attribute("val").Value) :
                                eleme.Attribute("base").Value == "WinFolder" ? Path.Combine(Misc.GetWinDirPath(), eleme.Attribute("val").Value) :
                                eleme.Attribute("base").Value == "System32" ? Path.Combine(Misc.GetSysFolder(), eleme.Attribute("val").Value) :
                                eleme.Attribute("base").Value == "VS2K5IDE" ? Path.Combine(vsversion.ISVS2K5, eleme.Attribute("val").Value) :
                                eleme.Attribute("base").Value == "VS2K8IDE" ? Path.Combine(vsversion.ISVS2K8, eleme.Attribute("val").Value) :
                                eleme.Attribute("base").Value == "C1ShortCutsMenu" ? Path.Combine(Misc.GetC1ShortCutMenuPath(), eleme.Attribute("val").Value) :
                                eleme.Attribute("base").Value == "CmnFls" ? Path.Combine(Misc.GetCommonFilesPath(), eleme.Attribute("val").Value) :
                                eleme.Attribute("base").Value == "Win10SDKDir" ? Path.Combine(Misc.GetWin10SDKPath(), eleme.Attribute("val").Value) :
                                eleme.Attribute("val").Value;
             
                // rtpth holds the names collected below this element, so the base goes first; an
                // empty rtpth leaves basePath unchanged.
                rtpth = System.IO.Path.Combine(basePath, rtpth);
                return eleme;
            }
            return eleme;
        }
    }
}
