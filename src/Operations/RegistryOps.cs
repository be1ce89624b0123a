/*
 * Reads and writes Windows registry entries for an installer: a per-user identifier, proxy
 * settings, Add/Remove Programs uninstall entries, product-specific keys, toolbox control keys,
 * .NET assembly folder keys and script IntelliSense reference groups. Most writes are driven by
 * product XML taken from Global.ProductXml or XmlOps.GetProductNode, whose RegistryKey, Key,
 * Default, ChildKey, ControlRegistry and ToolBoxControlsInstaller elements give the hive, path,
 * value type and data. Create and remove methods come in pairs that walk the same XML nodes, such
 * as CreateProductRegistry with RemoveProductRegistry and MakeToolBoxRegistries with
 * DeleteToolBoxRegistries. Outcomes are reported through Global.AddToXmlLog or Global.AddToLog,
 * and the bool-returning create and remove methods return false at the first exception they catch.
 * On 64-bit systems (Misc.CheckIf64), machine-wide SOFTWARE paths are redirected to Wow6432Node,
 * while HKCU paths are left as they are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.IO;
using System.Xml.Linq;
using System.Management;
using Microsoft.VisualBasic;
using System.Reflection;
using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using System.Windows;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    /// <summary>
    /// Stateless helper class: the only data it holds are the two constants below, and everything
    /// else comes from the registry, Global or the product XML on each call.
    /// </summary>
    static class RegistryOps
    {

        /// <summary>
        /// Per-user key read by CheckIfProxy; its ProxyEnable value switches the proxy on and
        /// ProxyServer holds the host:port text.
        /// </summary>
        const string INTERNETSETTINGSREG = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings";
        /// <summary>
        /// GetCustomerID returns a customer id only when the decrypted XML's root TargetService
        /// attribute equals this text exactly.
        /// </summary>
        const string TargetService = "USPR";

        /// <summary>
        /// Returns true only when the key under HKCU\SOFTWARE exists and carries a UID value; on
        /// every false path UID is left as an empty string, so callers can test the result alone.
        /// </summary>
        internal static bool IsUIDPresent(out string UID)
        {
            UID = string.Empty;
            // Opened read-only, so this method never creates the key; CreateUID is the writer.
            RegistryKey regkey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\VelteNor");
            if (regkey == null)
                return false;
            object uid = regkey.GetValue("UID");
            if (uid == null)
                return false;
            UID = uid.ToString();
            return true;
        }
        /// <summary>
        /// Writes UID under the same HKCU key that IsUIDPresent reads, creating the key when it is
        /// absent; an existing UID value is overwritten.
        /// </summary>
        internal static void CreateUID(string UID)
        {
            // Opened writable because SetValue below needs write access; a key opened read-only
            // would throw on SetValue.
            RegistryKey uidKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\VelteNor", true);
            if (uidKey == null)
            {
                uidKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\VelteNor");
            }
            uidKey.SetValue("UID", UID);
        }

        /// <summary>
        /// Sets Global.LogUserData from the Logger value under the per-user key: true only when
        /// that value holds a rooted path, false otherwise.
        /// </summary>
        internal static void ResetCollectCustomerData()
        {
            try
            {
                RegistryKey logKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\VelteNor");
                if (logKey == null)
                {
                    Global.LogUserData = false;
                    return;
                }
                // A missing Logger value makes GetValue return null, so ToString throws and the
                // catch below sets false. Example: a value of C:\logs is rooted and gives true,
                // while logs alone is relative and gives false.
                if (Path.IsPathRooted(logKey.GetValue("Logger").ToString()))
                {
                    Global.LogUserData = true;
                    return;
                }
                Global.LogUserData = false;
            }
            catch
            {
                Global.LogUserData = false;
            }
        }

        /// <summary>
        /// Reads the UID value under the key named by the C1RootReg resource, decrypts it with
        /// CryptOps.Decrypt and parses the result as XML. The id is the Value attribute of the
        /// first Key element whose Name is CustomerID. Example: a root with TargetService matching
        /// the constant and a child Key Name="CustomerID" Value="42" yields 42. A missing key, a
        /// missing value, another TargetService or no CustomerID entry all yield 0, while a
        /// non-numeric Value makes int.Parse throw to the caller.
        /// </summary>
        internal static int GetCustomerID()
        {
            RegistryKey customerKey = Registry.CurrentUser.OpenSubKey(Common.GetResourceString("C1RootReg"));
            if (customerKey == null) return 0;
            object c1keyValue = customerKey.GetValue("UID");
            if (c1keyValue == null) return 0;
            // XDocument.Parse throws on text that is not well-formed XML, and this method does not
            // catch it.
            XDocument customerxml = XDocument.Parse(CryptOps.Decrypt(c1keyValue.ToString()));
            if (customerxml.Root.Attribute("TargetService").Value == null) return 0;
            if (customerxml.Root.Attribute("TargetService").Value != TargetService) return 0;
            // The null-conditional chain turns a missing CustomerID Key or a missing Value
            // attribute into null, which becomes 0 below. A Key element with no Name attribute
            // still throws inside the Where lambda.
            string customerKeyId = customerxml.Root.Descendants("Key")?.Where(k => k.Attribute("Name").Value == "CustomerID")?.FirstOrDefault()?.Attribute("Value")?.Value;
            if (customerKeyId != null)
                return int.Parse(customerKeyId);
            else return 0;
        }

        /// <summary>
        /// Reports whether the per-user proxy is switched on and splits ProxyServer on ':' into
        /// host and port. Example: host:8080 gives proxyUrl host, proxyPort 8080 and
        /// Global.ProxyUri host:8080. Returns false, with both outs still at their empty defaults,
        /// when the key is missing or the proxy is off.
        /// </summary>
        internal static bool CheckIfProxy(out string proxyUrl, out int proxyPort)
        {
            proxyUrl = "";
            proxyPort = 0;
            RegistryKey internetSettings = Registry.CurrentUser.OpenSubKey(INTERNETSETTINGSREG, false);
            if (internetSettings != null)
            {
                try
                {
                    // Convert.ToBoolean maps the DWORD 1 to true and 0 to false, and maps a
                    // missing value (null) to false.
                    if (Convert.ToBoolean(internetSettings.GetValue("ProxyEnable")))
                    {
                        // A missing ProxyServer value, text with no colon (so proxy[1] is out of
                        // range) or a non-numeric port all throw and land in the catch. By then
                        // proxyUrl may already hold the host part.
                        string[] proxy = internetSettings.GetValue("ProxyServer").ToString().Split(':');
                        proxyUrl = proxy[0];
                        proxyPort = int.Parse(proxy[1]);
                        Global.ProxyUri = string.Format("{0}:{1}", proxyUrl, proxyPort);
                        Global.AddToXmlLog("Checking if there is a default proxy", "true");
                        Global.AddToXmlLog("Proxy URL", proxyUrl, null);
                        Global.AddToXmlLog("Proxy Port", proxyPort.ToString(), null);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Global.AddToXmlLog("Checking if there is a default proxy", "false");
                    Global.AddToXmlLog("Exception", ex.Message, null);
                    return false;
                }

                // Proxy switched off: returns false without writing a log entry, unlike the
                // missing-key path below.
                return false;
            }
            else
            {
                Global.AddToXmlLog("Checking if there is a default proxy", "false");
                return false;
            }
        }

        /// <summary>
        /// Sums ten times the Size attribute of every product in Global.ProductXml whose
        /// ControlPanelEntry subkey exists under the machine Uninstall key, and returns the total
        /// as decimal text. Example: installed products with Size 100 and 250 give (100 + 250) * 10
        /// = 3500, returned as "3500". Returns "0" when the Uninstall key cannot be opened.
        /// </summary>
        private static string GetTotalInstalledSize()
        {
            long amt = 0;
            string regPath = Misc.CheckIf64() ? @"SOFTWARE\Wow6432Node" : @"SOFTWARE";
            RegistryKey UninstKey = Registry.LocalMachine.OpenSubKey(regPath + @"\Microsoft\Windows\CurrentVersion\Uninstall");
            if (UninstKey != null)
            {
                foreach (XElement product in Global.ProductXml.Root.Descendants("Product"))
                {
                    // A product element without a ControlPanelEntry attribute throws here, and the
                    // exception reaches the caller.
                    string regName = product.Attribute("ControlPanelEntry").Value;
                    using RegistryKey regValue = UninstKey.OpenSubKey(regName);
                    if (regValue != null)
                    {
                        // Only products that already have an uninstall subkey count toward the
                        // total; long.Parse throws on a non-numeric Size.
                        amt = amt + (long.Parse(product.Attribute("Size").Value) * 10);
                    }
                }
                return amt.ToString();
            }
            else return "0";
        }

        /// <summary>
        /// Builds the HKCR path from bsvalue and name, joined with a backslash by Path.Combine, and
        /// deletes that whole tree when it exists. Example: bsvalue CLSID and name X give CLSID\X.
        /// </summary>
        private static void DeleteHKCRReg(XElement regkey)
        {
            string path2reg = Path.Combine(regkey.Attribute("bsvalue").Value, regkey.Attribute("name").Value);
            if (Registry.ClassesRoot.OpenSubKey(path2reg) != null)
            {
                Registry.ClassesRoot.DeleteSubKeyTree(path2reg);
            }
        }

        /// <summary>
        /// Returns a per-machine-user id stored as the default value of
        /// HKCU\Software\&lt;WebInstallerReg resource&gt;. An existing value is returned as it is.
        /// When the default value is missing, GetValue returns null, ToString throws, and the catch
        /// stores a new GUID. When the key itself is missing, it is created and given a new GUID.
        /// Reading Application.Current.Resources needs a running WPF application.
        /// </summary>
        internal static string GetWebInstallerKey()
        {
            string key = "Software\\" + Application.Current.Resources["WebInstallerReg"].ToString();
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(key, false);
            if(rk!=null)
            {
                try
                {
                    return rk.GetValue("").ToString();
                }
                catch
                {
                    string id = Guid.NewGuid().ToString();
                    // The key was opened read-only above, so it is reopened writable before the
                    // new id is stored.
                    RegistryKey rt = Registry.CurrentUser.OpenSubKey(key, true);
                    rt.SetValue("", id);
                    return id;
                }
            }
            else
            {
                // CreateSubKey is called on a writable Software key, and the new key is then
                // reopened writable by its full path to set the default value.
                Registry.CurrentUser.OpenSubKey("Software", true).CreateSubKey(Application.Current.Resources["WebInstallerReg"].ToString());
                string id = Guid.NewGuid().ToString();
                RegistryKey rt = Registry.CurrentUser.OpenSubKey(key, true);
                rt.SetValue("", id);
                return id;
            }
            
        }

        /// <summary>
        /// Rebuilds the suite-wide uninstall entry described by the first BaseControlPanelEntry
        /// element under HKLM's Uninstall key. Any existing subkey is deleted first, so values from
        /// an earlier run do not survive. With remove set, the method stops after that delete. Each
        /// Key child becomes one value, and both success and failure are logged under the Common
        /// product node. Writing under HKLM needs elevated rights.
        /// </summary>
        internal static void MakeBaseControlPanelEntry(bool remove = false)
        {
            XDocument productXml = Global.ProductXml;
            if (productXml == null) return;
            // Product XML without a base entry leaves the registry untouched and writes no log
            // entry.
            if (!productXml.Root.Descendants("BaseControlPanelEntry").Any()) return;
            XElement baseEntry = productXml.Root.Descendants("BaseControlPanelEntry").FirstOrDefault();

            string regPath = Misc.CheckIf64() ? @"SOFTWARE\Wow6432Node" : @"SOFTWARE";
            regPath = regPath + @"\Microsoft\Windows\CurrentVersion\Uninstall";
            RegistryKey UninstKey = Registry.LocalMachine.OpenSubKey(regPath, true);
            if (UninstKey != null)
            {
                try
                {
                    string regName = baseEntry.Attribute("ControlPanelEntry").Value;
                    // The existence check is needed because DeleteSubKeyTree without the throw
                    // flag throws when the subkey is absent.
                    if (UninstKey.OpenSubKey(regName) != null)
                    {
                        UninstKey.DeleteSubKeyTree(regName);
                    }
                    if (!remove)
                    {
                        UninstKey.CreateSubKey(regName);
                        RegistryKey regValue = UninstKey.OpenSubKey(regName, true);
                        // Only the Count check decides here, because Descendants yields an empty
                        // sequence rather than null.
                        if (baseEntry.Descendants("Key") != null && baseEntry.Descendants("Key").Count() > 0)
                        {
                            foreach (XElement reg in baseEntry.Descendants("Key"))
                            {
                                string path2loc = "";
                                if (reg.Attribute("base") != null)
                                {
                                    // The base attribute picks a root folder: PgmDt maps to the
                                    // program data path and ComnFls to the common files path. Any
                                    // other value gives an empty root, so the value attribute is
                                    // stored as written.
                                    path2loc = (reg.Attribute("base").Value == "PgmDt") ? Misc.GetProgramDataPath()
                                        : (reg.Attribute("base").Value == "ComnFls") ? Misc.GetCommonFilesPath()
                                        : "";
                                }
                                // Example: base PgmDt with value Suite\setup.exe stores
                                // Path.Combine(<program data path>, "Suite\setup.exe"). Without a
                                // recognised base, the value is stored unchanged.
                                string regValueVal = (!string.IsNullOrEmpty(path2loc)) ? Path.Combine(path2loc, reg.Attribute("value").Value) : reg.Attribute("value").Value;
                                // The type picks the registry kind: string gives REG_SZ, stringx
                                // gives REG_EXPAND_SZ and word gives DWORD. Any other type writes
                                // nothing for that Key.
                                switch (reg.Attribute("type").Value)
                                {

                                    case "string":
                                        regValue.SetValue(reg.Attribute("name").Value, regValueVal, RegistryValueKind.String);
                                        break;
                                    case "stringx":
                                        // Only for ModifyPath and UninstallString, the
                                        // excluded-products list and the alternate product XML
                                        // link are appended as -x"..." and -l"..." switches, so
                                        // the stored command line carries them. Example: setup.exe
                                        // with an exclusion list A,B becomes setup.exe -x"A,B".
                                        if (reg.Attribute("name").Value == "ModifyPath" || reg.Attribute("name").Value == "UninstallString")
                                        {
                                            if (!string.IsNullOrEmpty(Global.ProductsXcludedString))
                                            {
                                                regValueVal = string.Format("{0} -x\"{1}\"", regValueVal, Global.ProductsXcludedString);
                                            }
                                            if (!string.IsNullOrEmpty(Global.AlternateProductXmlLink))
                                            {
                                                regValueVal = string.Format("{0} -l\"{1}\"", regValueVal, Global.AlternateProductXmlLink);
                                            }
                                        }
                                        regValue.SetValue(reg.Attribute("name").Value, regValueVal, RegistryValueKind.ExpandString);
                                        break;
                                    case "word":
                                        // The value text is parsed as hexadecimal: "1" gives 1 and
                                        // "ff" gives 255. Text that is not hex throws and is
                                        // logged as a failure by the catch below.
                                        regValue.SetValue(reg.Attribute("name").Value, Convert.ToInt32(regValueVal, 16), RegistryValueKind.DWord);
                                        break;
                                }
                                // EstimatedSize is written as a DWORD from GetTotalInstalledSize's
                                // text, once per Key element, so the last write wins.
                                regValue.SetValue("EstimatedSize", GetTotalInstalledSize(), RegistryValueKind.DWord);
                            }
                        }
                    }
                    Global.AddToXmlLog(remove ? "Removing From ControlPanel" : "Adding to ControlPanel", "true", Global.AddProductNodeToLog("Common"));
                }
                catch (Exception ex)
                {
                    Global.AddToXmlLog(remove ? "Removing From ControlPanel" : "Adding to ControlPanel", "false", Global.AddProductNodeToLog("Common"));
                    Global.AddToXmlLog("Exception", ex.Message, Global.AddProductNodeToLog("Common"));
                }
            }
        }

        /// <summary>
        /// For each ToolBoxControlsInstaller element of the product, maps its type to a version key
        /// under SOFTWARE (Wow6432Node on 64-bit): VS2010 to 10.0, VS2012 to 11.0, VS2013 to 12.0,
        /// VS2015 to 14.0 and VS2017 to 15.0. It then deletes each listed Control's subkey from
        /// ToolboxControlsInstaller. Each control is logged separately, and a failure does not stop
        /// the loop. Nothing is returned.
        /// </summary>
        internal static void DeleteToolBoxRegistries(ProductContainer prdct)
        {
            // The progress message is sent before any registry work, so it appears even when the
            // product lists no toolbox installers.
            Common.UpdateMessenger(prdct, Common.GetResourceString("DlToolBoxReg"));
            XElement prodInfo = XmlOps.GetProductNode(prdct.PrdName);
            if (prodInfo.Descendants("ToolBoxControlsInstaller") != null && prodInfo.Descendants("ToolBoxControlsInstaller").Count() > 0)
            {
                foreach (XElement tbinstaller in prodInfo.Descendants("ToolBoxControlsInstaller"))
                {
                    string regBase = Misc.CheckIf64() ? @"SOFTWARE\Wow6432Node" : @"SOFTWARE";
                    regBase = (tbinstaller.Attribute("type").Value == "VS2010") ? regBase + @"\Microsoft\VisualStudio\10.0" :
                        (tbinstaller.Attribute("type").Value == "VS2012") ? regBase + @"\Microsoft\VisualStudio\11.0" :
                        (tbinstaller.Attribute("type").Value == "VS2013") ? regBase + @"\Microsoft\VisualStudio\12.0" :
                        (tbinstaller.Attribute("type").Value == "VS2015") ? regBase + @"\Microsoft\VisualStudio\14.0" :
                        (tbinstaller.Attribute("type").Value == "VS2017") ? regBase + @"\Microsoft\VisualStudio\15.0" :
                        "";
                    // Opened writable because subkeys are deleted below. A version or
                    // ToolboxControlsInstaller key that is absent skips that installer silently.
                    RegistryKey regKey = Registry.LocalMachine.OpenSubKey(regBase, true);
                    if (regKey != null)
                    {
                        RegistryKey tbControl = regKey.OpenSubKey("ToolboxControlsInstaller", true);
                        if (tbControl != null)
                        {
                            foreach (XElement tbControlName in tbinstaller.Descendants("Control"))
                            {
                                try
                                {
                                    // DeleteSubKeyTree throws when the named subkey does not
                                    // exist, so a control that was never registered is logged as
                                    // false and the loop moves on.
                                    tbControl.DeleteSubKeyTree(tbControlName.Attribute("name").Value);
                                    Global.AddToXmlLog("Removing ToolBox Entries", "true", Global.AddProductNodeToLog(prdct.PrdName));
                                }
                                catch (Exception ex)
                                {
                                    Global.AddToXmlLog("Removing ToolBox Entries", "false", Global.AddProductNodeToLog(prdct.PrdName));
                                    Global.AddToXmlLog("Exception", ex.Message, Global.AddProductNodeToLog(prdct.PrdName));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart of DeleteToolBoxRegistries using the same type-to-version mapping. It makes
        /// sure ToolboxControlsInstaller exists. For each Control, it then removes existing subkeys
        /// that start with the control id and creates a subkey named after the full control name,
        /// with a default value and a Codebase DLL path. It returns false at the first exception
        /// and true otherwise, including when there is nothing to register.
        /// </summary>
        private static bool MakeToolBoxRegistries(ProductContainer prdct)
        {
            XElement logProduct = Global.AddProductNodeToLog(prdct.PrdName);
            XElement prodInfo = XmlOps.GetProductNode(prdct.PrdName);
            if (prodInfo.Descendants("ToolBoxControlsInstaller") != null && prodInfo.Descendants("ToolBoxControlsInstaller").Count() > 0)
            {
                foreach (XElement tbinstaller in prodInfo.Descendants("ToolBoxControlsInstaller"))
                {
                    string regBase = Misc.CheckIf64() ? @"SOFTWARE\Wow6432Node" : @"SOFTWARE";
                    regBase = (tbinstaller.Attribute("type").Value == "VS2010") ? regBase + @"\Microsoft\VisualStudio\10.0" :
                        (tbinstaller.Attribute("type").Value == "VS2012") ? regBase + @"\Microsoft\VisualStudio\11.0" :
                        (tbinstaller.Attribute("type").Value == "VS2013") ? regBase + @"\Microsoft\VisualStudio\12.0" :
                        (tbinstaller.Attribute("type").Value == "VS2015") ? regBase + @"\Microsoft\VisualStudio\14.0" :
                        (tbinstaller.Attribute("type").Value == "VS2017") ? regBase + @"\Microsoft\VisualStudio\15.0" :
                        "";
                    RegistryKey regKey = Registry.LocalMachine.OpenSubKey(regBase, true);
                    if (regKey != null)
                    {
                        // This read-only open only tests whether the subkey exists; it is reopened
                        // writable once it is known to exist.
                        RegistryKey tbControl = regKey.OpenSubKey("ToolboxControlsInstaller");
                        if (tbControl == null)
                        {
                            regKey.CreateSubKey("ToolboxControlsInstaller");
                        }

                        tbControl = regKey.OpenSubKey("ToolboxControlsInstaller", true);
                        foreach (XElement tbControlName in tbinstaller.Descendants("Control"))
                        {
                            try
                            {
                                string controlTBName = tbControlName.Attribute("name").Value;
                                // The id is the text before the first comma, trimmed. Example:
                                // Lib.Grid, Culture=neutral gives Lib.Grid, so every subkey whose
                                // name starts with Lib.Grid is removed before the new entry is
                                // written.
                                string controlId = controlTBName.Split(',').FirstOrDefault().Trim();
                                // GetSubKeyNames returns an array taken before the loop, so
                                // deleting subkeys inside the loop does not disturb the
                                // enumeration.
                                foreach (string name in tbControl.GetSubKeyNames())
                                {
                                    if (name.StartsWith(controlId))
                                    {
                                        tbControl.DeleteSubKeyTree(name);
                                    }
                                }
                                string valueType = tbControlName.Attribute("default").Value;
                                // base PgmFls resolves to the program files path; any other base
                                // value is used directly as the directory that the dll attribute
                                // is combined with.
                                string dllPath = tbControlName.Attribute("base").Value == "PgmFls" ? Misc.GetPgmFiles() : tbControlName.Attribute("base").Value;
                                dllPath = Path.Combine(dllPath, tbControlName.Attribute("dll").Value);
                                tbControl.CreateSubKey(controlTBName);
                                RegistryKey regtbC = tbControl.OpenSubKey(controlTBName, true);
                                // The default attribute becomes the subkey's default value, and
                                // Codebase holds the full DLL path built above.
                                regtbC.SetValue("", valueType);
                                regtbC.SetValue("Codebase", dllPath);
                            }
                            catch (Exception ex)
                            {
                                Global.AddToXmlLog("Making ToolBox Entries", "false", logProduct);
                                Global.AddToXmlLog("Exception", ex.Message, logProduct);
                                return false;
                            }
                        }
                    }
                }
            }
            Global.AddToXmlLog("Making ToolBox Entries", "true", logProduct);
            return true;
        }

        /// <summary>
        /// Works in two phases. First it takes the DisplayName from the first ControlRegistry Key
        /// named DisplayName, and for each entry in Global.GCInstalledPrds with that name it
        /// deletes the entry's RegKey from the HKCU and HKLM Uninstall keys. Second, when
        /// prd.UninstallString is set, it removes HKLM uninstall entries matched by that text as a
        /// subkey name or as a DisplayName. It also removes Windows Installer product keys whose
        /// ProductName equals the product's ControlPanelEntry. It returns false at the first caught
        /// exception and true otherwise, including when the product has no ControlRegistry.
        /// </summary>
        internal static bool RemoveUninstallRegistry(ProductContainer prd)
        {
            XElement logProduct = Global.AddProductNodeToLog(prd.PrdName);
            XElement prodInfo = XmlOps.GetProductNode(prd.PrdName);
            if (prodInfo.Descendants("ControlRegistry").Any())
            {
                var cr = prodInfo.Descendants("ControlRegistry").FirstOrDefault().Descendants("Key").Where(k => k.Attribute("name").Value == "DisplayName");
                // A ControlRegistry without a DisplayName Key makes FirstOrDefault return null, so
                // this line throws, and the exception reaches the caller because it is outside
                // every try.
                var displaynam = cr.FirstOrDefault().Attribute("value").Value;
                if (Global.GCInstalledPrds.Any(gc => gc.DisplayName == displaynam))
                {
                    foreach (GrapeCityProduct gc in Global.GCInstalledPrds.Where(k => k.DisplayName == displaynam))
                    {
                        try
                        {
                            // The per-user Uninstall key is checked for null before use. The
                            // machine key opened just after is used directly, so a failure there
                            // is caught and returns false.
                            RegistryKey unInstall = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", true);
                            if (unInstall != null)
                            {
                                // Contains on the subkey name array is an exact, case-sensitive
                                // match, while registry names themselves are case-insensitive.
                                if (unInstall.GetSubKeyNames().Contains(gc.RegKey) == true)
                                {
                                    unInstall.DeleteSubKeyTree(gc.RegKey);
                                }
                            }
                            string regPath = Misc.CheckIf64() ? @"SOFTWARE\Wow6432Node" : @"SOFTWARE";
                            regPath = regPath + @"\Microsoft\Windows\CurrentVersion\Uninstall";
                            unInstall = Registry.LocalMachine.OpenSubKey(regPath, true);
                            if (unInstall.GetSubKeyNames().Contains(gc.RegKey) == true)
                            {
                                unInstall.DeleteSubKeyTree(gc.RegKey);
                            }
                        }
                        catch (Exception ex)
                        {
                            Global.AddToXmlLog("Removing Uninstall Registry", "false", logProduct);
                            Global.AddToXmlLog("Exception", ex.Message, logProduct);
                            return false;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(prd.UninstallString))
                {
                    //Delete UnInstall Instances
                    string regPath = Misc.CheckIf64() ? @"SOFTWARE\Wow6432Node" : @"SOFTWARE";
                    regPath = regPath + @"\Microsoft\Windows\CurrentVersion\Uninstall";
                    RegistryKey UninstKey = Registry.LocalMachine.OpenSubKey(regPath, true);
                    if (UninstKey != null)
                    {
                        // UninstallString is first tried as a subkey name, then matched against
                        // each entry's DisplayName in the loop below.
                        if (UninstKey.OpenSubKey(prd.UninstallString, false) != null)
                        {
                            UninstKey.DeleteSubKeyTree(prd.UninstallString);
                        }
                        UninstKey.GetSubKeyNames();
                        // Each entry is opened read-only while its parent, which was opened
                        // writable, deletes it. The name array is a snapshot, so deleting does not
                        // break the loop.
                        foreach (string keyName in UninstKey.GetSubKeyNames())
                        {
                            using RegistryKey uninstallEntry = UninstKey.OpenSubKey(keyName);
                            try
                            {
                                // The ?. turns a missing DisplayName into null, which never equals
                                // the non-empty UninstallString, so entries without a name are
                                // kept.
                                if (uninstallEntry.GetValue("DisplayName")?.ToString() == prd.UninstallString)
                                {
                                    UninstKey.DeleteSubKeyTree(keyName);
                                }
                            }
                            catch (Exception ex)
                            {
                                Global.AddToXmlLog("Removing Uninstall Registry", "false", logProduct);
                                Global.AddToXmlLog("Exception", ex.Message, logProduct);
                                return false;
                            }
                        }
                    }

                    //Delete Module Instances
                    RegistryKey productsKey = Registry.ClassesRoot.OpenSubKey(@"Installer\Products", true);
                    if (productsKey != null)
                    {
                        foreach (string keyName in productsKey.GetSubKeyNames())
                        {
                            using RegistryKey moduleKey = productsKey.OpenSubKey(keyName);
                            try
                            {
                                string modulekeyproductname = moduleKey.GetValue("ProductName")?.ToString();
                                // The product's ControlPanelEntry is read again for every subkey;
                                // a product node without that attribute throws and makes the
                                // method return false.
                                string controlPanelEntry = XmlOps.GetProductNode(prd.PrdName).Attribute("ControlPanelEntry").Value;
                                if (modulekeyproductname == controlPanelEntry)
                                {
                                    productsKey.DeleteSubKeyTree(keyName);
                                }
                            }
                            catch (Exception ex)
                            {
                                Global.AddToXmlLog("Removing Uninstall Registry", "false", logProduct);
                                Global.AddToXmlLog("Exception", ex.Message, logProduct);
                                return false;
                            }
                        }
                    }
                }
            }
            Global.AddToXmlLog("Removing Uninstall Registry", "true", logProduct);
            return true;
        }

        /// <summary>
        /// Undoes CreateProductRegistry for the product's RegistryKey elements. Elements without an
        /// Update attribute have their named subkey tree deleted: under HKLM or HKCU, at the
        /// bsvalue path, or through DeleteHKCRReg for HKCR. Elements with Update only delete the
        /// named value from an HKLM key. It returns false at the first caught exception, and the
        /// log text is "Making Registry entry" for both outcomes.
        /// </summary>
        internal static bool RemoveProductRegistry(ProductContainer prd)
        {
            XElement logProduct = Global.AddProductNodeToLog(prd.PrdName);
            foreach (XElement regkey in XmlOps.GetProductNode(prd.PrdName).Descendants("RegistryKey"))
            {
                RegistryKey targetKey = null;
                string baseKey = regkey.Attribute("base").Value;
                string bsKey = regkey.Attribute("bsvalue").Value;
                // Example: on 64-bit, a bsvalue of SOFTWARE\X becomes SOFTWARE\Wow6432Node\X.
                // Replace changes every case-sensitive occurrence of SOFTWARE, and HKCU paths are
                // never redirected.
                if (baseKey != "HKCU" && Misc.CheckIf64())
                {
                    bsKey = bsKey.Replace("SOFTWARE", @"SOFTWARE\Wow6432Node");
                }

                if (regkey.Attribute("Update") == null)
                {
                    string key2name = regkey.Attribute("name").Value;
                    switch (baseKey)
                    {
                        case "HKLM":
                            try
                            {
                                // Only the HKLM open is guarded here; opening writable without
                                // access rights throws a SecurityException, which is logged and
                                // returns false.
                                targetKey = Registry.LocalMachine.OpenSubKey(bsKey, true);
                            }
                            catch (Exception ex)
                            {
                                Global.AddToXmlLog("Making Registry entry", "false", logProduct);
                                Global.AddToXmlLog("Exception", ex.Message, logProduct);
                                return false;
                            }
                            break;
                        case "HKCR":
                            // The HKCR case does its own deletion and leaves targetKey null, so
                            // the subkey deletion below is skipped for it.
                            DeleteHKCRReg(regkey);
                            break;
                        case "HKCU":
                            targetKey = Registry.CurrentUser.OpenSubKey(bsKey, true);
                            break;
                    }

                    // An empty name attribute means the element only wrote values directly into
                    // the bsvalue key; those values are not removed here.
                    if (!string.IsNullOrEmpty(key2name))
                    {
                        if (targetKey != null && targetKey.OpenSubKey(key2name, false) != null)
                        {
                            try
                            {
                                targetKey.DeleteSubKeyTree(key2name);
                            }
                            catch (Exception ex)
                            {
                                Global.AddToXmlLog("Making Registry entry", "false", logProduct);
                                Global.AddToXmlLog("Exception", ex.Message, logProduct);
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    // Update elements are only handled under HKLM; for other bases targetKey stays
                    // null and nothing is deleted.
                    if (baseKey == "HKLM")
                    {
                        targetKey = Registry.LocalMachine.OpenSubKey(bsKey, true);
                    }
                    if (targetKey != null)
                    {
                        string keyValue = regkey.Attribute("name").Value;
                        // Only an existing value is deleted, because DeleteValue without the throw
                        // flag throws when the value is missing.
                        if (targetKey.GetValue(keyValue) != null)
                        {
                            targetKey.DeleteValue(keyValue);
                        }
                    }
                }
            }
            Global.AddToXmlLog("Making Registry entry", "true", logProduct);
            return true;

        }

        /// <summary>
        /// Tests machine-wide write access by opening a fixed HKLM hardware key with write access
        /// and writing nothing. Without rights, OpenSubKey throws a SecurityException, which the
        /// catch turns into false. A null result, meaning the key is absent, also gives false.
        /// </summary>
        internal static bool IsRegistryWritable()
        {
            try
            {
                if (Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0", true) == null)
                {
                    Global.AddToXmlLog("Checking if Registry is writable ", "false");
                    return false;
                }
                else
                {
                    Global.AddToXmlLog("Checking if Registry is writable ", "true");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Global.AddToXmlLog("Checking if Registry is writable ", "false");
                Global.AddToXmlLog("Exception", ex.Message, null);
                return false;
            }
        }

        /// <summary>
        /// Recreates the HKCR key at bsvalue\name from scratch, so stale values are dropped. It
        /// then sets the key's default value from the first Default element, if there is one. An
        /// rtdir of pgmfls prefixes the program files path; any other rtdir gives an empty prefix,
        /// so the value stays as written.
        /// </summary>
        private static void CreateHKCRReg(XElement regkey)
        {
            string path2reg = Path.Combine(regkey.Attribute("bsvalue").Value, regkey.Attribute("name").Value);
            RegistryKey r = Registry.ClassesRoot.OpenSubKey(path2reg);
            if (r != null)
            {
                Registry.ClassesRoot.DeleteSubKeyTree(path2reg);
            }
            // CreateSubKey's returned key is not used; the new key is reopened writable on the
            // next line for SetValue.
            Registry.ClassesRoot.CreateSubKey(path2reg);
            r = Registry.ClassesRoot.OpenSubKey(path2reg, true);
            if (regkey.Descendants("Default") != null && regkey.Descendants("Default").Count() > 0)
            {
                XElement defvalue = regkey.Descendants("Default").FirstOrDefault();
                string defvaluedata = "";
                if (defvalue.Attribute("rtdir") != null)
                {
                    defvaluedata = defvalue.Attribute("rtdir").Value == "pgmfls" ? Misc.GetPgmFiles() : "";
                    defvaluedata = Path.Combine(defvaluedata, defvalue.Attribute("value").Value);
                }
                else
                {
                    defvaluedata = defvalue.Attribute("value").Value;
                }
                r.SetValue("", defvaluedata);
            }
        }

        /// <summary>
        /// Writes every RegistryKey element of the product. Without Update and with a name, it
        /// recreates the named subkey under bsvalue and fills in its Default value, its Key values
        /// and its ChildKey subkeys. Without Update and with an empty name, it writes the Key
        /// values straight into the bsvalue key. With Update, only under HKLM, it sets a value from
        /// the program files path. It returns false at the first caught exception and true
        /// otherwise.
        /// </summary>
        internal static bool CreateProductRegistry(ProductContainer prd)
        {
            XElement logProduct = Global.AddProductNodeToLog(prd.PrdName);
            var registryKeys = XmlOps.GetProductNode(prd.PrdName).Descendants("RegistryKey");
            if (registryKeys != null && registryKeys.Count() > 0)
            {
                foreach (XElement regkey in registryKeys)
                {
                    RegistryKey targetKey = null;
                    string baseKey = regkey.Attribute("base").Value;
                    string bsKey = regkey.Attribute("bsvalue").Value;
                    if (baseKey != "HKCU" && Misc.CheckIf64())
                    {
                        bsKey = bsKey.Replace("SOFTWARE", @"SOFTWARE\Wow6432Node");
                    }

                    // The Update attribute's presence, not its value, picks the branch.
                    if (regkey.Attribute("Update") == null)
                    {
                        string key2name = regkey.Attribute("name").Value;
                        // HKCR elements are written by CreateHKCRReg and leave targetKey null, so
                        // the rest of this branch is skipped. A bsvalue path that does not exist
                        // also gives null, and that element is skipped without a log entry.
                        switch (baseKey)
                        {
                            case "HKLM":
                                targetKey = Registry.LocalMachine.OpenSubKey(bsKey, true);
                                break;
                            case "HKCR":
                                CreateHKCRReg(regkey);
                                break;
                            case "HKCU":
                                targetKey = Registry.CurrentUser.OpenSubKey(bsKey, true);
                                break;
                        }

                        if (targetKey != null)
                        {
                            if (!string.IsNullOrEmpty(key2name))
                            {
                                RegistryKey keyChecker = targetKey.OpenSubKey(key2name, false);
                                // The existing subkey is deleted before being recreated, so values
                                // that the XML no longer lists do not linger.
                                if (keyChecker != null)
                                {
                                    targetKey.DeleteSubKeyTree(key2name);
                                }
                                targetKey.CreateSubKey(key2name);
                                RegistryKey targetKey1 = targetKey.OpenSubKey(key2name, true);

                                //Create reg key default value
                                if (regkey.Descendants("Default") != null && regkey.Descendants("Default").Count() > 0)
                                {
                                    XElement defvalue = regkey.Descendants("Default").FirstOrDefault();
                                    string defvaluedata = "";
                                    if (defvalue.Attribute("rtdir") != null)
                                    {
                                        defvaluedata = defvalue.Attribute("rtdir").Value == "pgmfls" ? Misc.GetPgmFiles() : "";
                                    }
                                    // With no rtdir the prefix is empty, and Path.Combine("",
                                    // value) returns value unchanged.
                                    defvaluedata = Path.Combine(defvaluedata, defvalue.Attribute("value").Value);
                                    targetKey1.SetValue("", defvaluedata);

                                }

                                //Create Child keys
                                if (regkey.Descendants("Key") != null && regkey.Descendants("Key").Count() > 0)
                                {
                                    foreach (XElement regvalue in regkey.Descendants("Key"))
                                    {
                                        string path2loc = "";
                                        if (regvalue.Attribute("base") != null)
                                        {
                                            // Here four roots are recognised, PgmDt, ComnFls,
                                            // PgmFls and SystemFolder, which is more than the base
                                            // control panel entry handles; an unrecognised base
                                            // leaves the value as written.
                                            path2loc = (regvalue.Attribute("base").Value == "PgmDt") ? Misc.GetProgramDataPath()
                                                : (regvalue.Attribute("base").Value == "ComnFls") ? Misc.GetCommonFilesPath()
                                                : (regvalue.Attribute("base").Value == "PgmFls") ? Misc.GetPgmFiles()
                                                : (regvalue.Attribute("base").Value == "SystemFolder") ? Misc.GetSysFolder()
                                                : "";
                                        }
                                        string regValue = (!string.IsNullOrEmpty(path2loc)) ? Path.Combine(path2loc, regvalue.Attribute("value").Value) : regvalue.Attribute("value").Value;
                                        try
                                        {
                                            switch (regvalue.Attribute("type").Value)
                                            {
                                                case "string":
                                                    targetKey1.SetValue(regvalue.Attribute("name").Value, regValue, RegistryValueKind.String);
                                                    break;
                                                case "stringx":
                                                    targetKey1.SetValue(regvalue.Attribute("name").Value, regValue, RegistryValueKind.ExpandString);
                                                    break;
                                                case "word":
                                                    // The value text is parsed as hex, for example "10"
                                                    // gives 16, and non-hex text throws into the catch
                                                    // below, which returns false.
                                                    targetKey1.SetValue(regvalue.Attribute("name").Value, Convert.ToInt32(regValue, 16), RegistryValueKind.DWord);
                                                    break;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Global.AddToXmlLog("Making Registry Entries", "false", logProduct);
                                            Global.AddToXmlLog("Exception", ex.Message, logProduct);
                                            return false;
                                        }
                                    }
                                }

                                //check for mass reg value creation
                                if (regkey.Descendants("ChildKey") != null && regkey.Descendants("ChildKey").Count() > 0)
                                {
                                    // Each ChildKey becomes a subkey of the recreated key, and
                                    // each of its str elements becomes a string value.
                                    // CreateSubKey keeps a ChildKey subkey that already exists
                                    // rather than replacing it.
                                    foreach (XElement keys2reg in regkey.Descendants("ChildKey"))
                                    {
                                        string key2reg = keys2reg.Attribute("name").Value;
                                        targetKey1.CreateSubKey(key2reg);
                                        RegistryKey keytoreg = targetKey1.OpenSubKey(key2reg, true);
                                        try
                                        {
                                            foreach (XElement regvalue in keys2reg.Descendants("str"))
                                            {
                                                string path2loc = "";
                                                if (regvalue.Attribute("rtdir") != null)
                                                {
                                                    path2loc = regvalue.Attribute("rtdir").Value == "pgmfls" ? Misc.GetPgmFiles() : "";
                                                }
                                                string regValue = Path.Combine(path2loc, regvalue.Attribute("value").Value);
                                                // The literal value dttm stands for the current
                                                // local date and time as text. It only matches when
                                                // no rtdir prefix was combined in, because a
                                                // combined path never equals dttm.
                                                if (regValue == "dttm")
                                                {
                                                    regValue = DateTime.Now.ToString();
                                                }
                                                string regName = regvalue.Attribute("name").Value;
                                                // SetValue without a kind stores a string as REG_SZ.
                                                keytoreg.SetValue(regName, regValue);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Global.AddToXmlLog("Making Registry Entries", "false", logProduct);
                                            Global.AddToXmlLog("Exception", ex.Message, logProduct);
                                            return false;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //then add values to targetkey.
                                if (regkey.Descendants("Key") != null && regkey.Descendants("Key").Count() > 0)
                                {
                                    foreach (XElement regvalue in regkey.Descendants("Key"))
                                    {
                                        string path2loc = "";
                                        if (regvalue.Attribute("base") != null)
                                        {
                                            path2loc = (regvalue.Attribute("base").Value == "PgmDt") ? Misc.GetProgramDataPath()
                                                   : (regvalue.Attribute("base").Value == "ComnFls") ? Misc.GetCommonFilesPath()
                                                   : (regvalue.Attribute("base").Value == "PgmFls") ? Misc.GetPgmFiles()
                                                   : (regvalue.Attribute("base").Value == "SystemFolder") ? Misc.GetSysFolder()
                                                   : "";
                                        }
                                        string regValue = (!string.IsNullOrEmpty(path2loc)) ? Path.Combine(path2loc, regvalue.Attribute("value").Value) : regvalue.Attribute("value").Value;
                                        try
                                        {
                                            switch (regvalue.Attribute("type").Value)
                                            {
                                                case "string":
                                                    targetKey.SetValue(regvalue.Attribute("name").Value, regValue, RegistryValueKind.String);
                                                    break;
                                                case "stringx":
                                                    targetKey.SetValue(regvalue.Attribute("name").Value, regValue, RegistryValueKind.ExpandString);
                                                    break;
                                                case "word":
                                                    targetKey.SetValue(regvalue.Attribute("name").Value, Convert.ToInt32(regValue, 16), RegistryValueKind.DWord);
                                                    break;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Global.AddToXmlLog("Making Registry Entries", "false", logProduct);
                                            Global.AddToXmlLog("Exception", ex.Message, logProduct);
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        //update
                        if (baseKey == "HKLM")
                        {
                            // Update elements only act under HKLM; other bases leave targetKey
                            // null and the element is skipped.
                            targetKey = Registry.LocalMachine.OpenSubKey(bsKey, true);
                        }
                        if (targetKey != null)
                        {
                            try
                            {
                                string keyValue = regkey.Attribute("name").Value;
                                XElement regvalue = regkey.Descendants("Default").FirstOrDefault();
                                // A Default element without an rtdir attribute makes this line
                                // throw, which is caught and returns false.
                                string path2loc = regvalue.Attribute("rtdir").Value == "pgmfls" ? Misc.GetPgmFiles() : "";
                                // continue moves on to the next RegistryKey element, so an Update
                                // entry whose rtdir is not pgmfls writes nothing and is not logged
                                // as a failure.
                                if (string.IsNullOrEmpty(path2loc)) continue;

                                object setThisValue = Path.Combine(path2loc, regvalue.Attribute("value").Value);
                                targetKey.SetValue(keyValue, setThisValue, RegistryValueKind.String);
                            }
                            catch (Exception ex)
                            {
                                Global.AddToXmlLog("Making Registry Entries", "false", logProduct);
                                Global.AddToXmlLog("Exception", ex.Message, logProduct);
                                return false;
                            }
                        }
                    }
                }
            }
            Global.AddToXmlLog("Making Registry Entries", "true", logProduct);
            return true;
        }

        /// <summary>
        /// Public entry point for toolbox registration; all of the work and logging happen in
        /// MakeToolBoxRegistries.
        /// </summary>
        internal static bool CreateToolBoxRegistry(ProductContainer prd)
        {
            return MakeToolBoxRegistries(prd);
        }

        /// <summary>
        /// Writes the Key values of the product's first ControlRegistry element into HKLM
        /// Uninstall\&lt;ControlPanelEntry&gt;, with Wow6432Node on 64-bit. CreateSubKey keeps an
        /// existing entry, so only the listed values are overwritten. Unlike the base entry, values
        /// are stored exactly as written, with no root folder prefix. It returns true when the
        /// product has no ControlRegistry or the Uninstall key cannot be opened.
        /// </summary>
        internal static bool CreateUninstallRegistry(ProductContainer prd)
        {
            XElement logProduct = Global.AddProductNodeToLog(prd.PrdName);
            XElement prodInfo = XmlOps.GetProductNode(prd.PrdName);
            var cr = prodInfo.Descendants("ControlRegistry");
            try
            {
                if (cr != null && cr.Count() > 0)
                {
                    XElement regValue = cr.FirstOrDefault();
                    string regPath = Misc.CheckIf64() ? @"SOFTWARE\Wow6432Node" : @"SOFTWARE";
                    regPath += @"\Microsoft\Windows\CurrentVersion\Uninstall";
                    RegistryKey UninstKey = Registry.LocalMachine.OpenSubKey(regPath, true);
                    if (UninstKey != null)
                    {
                        string displayName = prodInfo.Attribute("ControlPanelEntry").Value;
                        UninstKey.CreateSubKey(displayName);
                        RegistryKey displayKey = UninstKey.OpenSubKey(displayName, true);
                        if (regValue.Descendants("Key") != null && regValue.Descendants("Key").Count() > 0)
                        {
                            foreach (XElement key in regValue.Descendants("Key"))
                            {
                                switch (key.Attribute("type").Value)
                                {

                                    case "string":
                                        displayKey.SetValue(key.Attribute("name").Value, key.Attribute("value").Value, RegistryValueKind.String);
                                        break;

                                    case "stringx":
                                        displayKey.SetValue(key.Attribute("name").Value, key.Attribute("value").Value, RegistryValueKind.ExpandString);
                                        break;

                                    case "word":
                                        // The value text is parsed as hexadecimal, for example
                                        // "ff" gives 255; bad text throws and is logged as a
                                        // failure.
                                        displayKey.SetValue(key.Attribute("name").Value, Convert.ToInt32(key.Attribute("value").Value, 16), RegistryValueKind.DWord);
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.AddToXmlLog("Creating Uninstall registry ", "false", logProduct);
                Global.AddToXmlLog("Exception", ex.Message, logProduct);
                return false;
            }
            Global.AddToXmlLog("Creating Uninstall registry ", "true", logProduct);
            return true;
        }

        /// <summary>
        /// Scans every machine uninstall entry and returns false as soon as one has either of two
        /// specific DisplayName values. It returns true when none match, or when the Uninstall key
        /// cannot be opened.
        /// </summary>
        internal static bool IsNugetFeedDeletable()
        {
            string regPath = Misc.CheckIf64() ? @"SOFTWARE\Wow6432Node" : @"SOFTWARE";
            RegistryKey UninstKey = Registry.LocalMachine.OpenSubKey(regPath + @"\Microsoft\Windows\CurrentVersion\Uninstall");
            if (UninstKey == null)
            {
                return true;
            }
            else
            {
                foreach (string keyname in UninstKey.GetSubKeyNames())
                {
                    try
                    {
                        RegistryKey regValue = UninstKey.OpenSubKey(keyname);
                        // Entries without a DisplayName are skipped; any entry that fails to open
                        // or read is skipped silently by the empty catch below.
                        if (regValue.GetValue("DisplayName") == null)
                            continue;

                        // as string gives null for a non-string DisplayName, which matches neither
                        // name.
                        string displayname = regValue.GetValue("DisplayName") as string;
                        if (displayname == "Xuni" || displayname == "VelteNor Web API")
                        {
                            return false;
                        }
                    }
                    catch { }
                }
            }
            return true;
        }

        /// <summary>
        /// Same scan as IsNugetFeedDeletable with a different pair of display names, but a missing
        /// Uninstall key gives false here instead of true.
        /// </summary>
        internal static bool IsApiPackageDeletable()
        {
            string regPath = Misc.CheckIf64() ? @"SOFTWARE\Wow6432Node" : @"SOFTWARE";
            RegistryKey UninstKey = Registry.LocalMachine.OpenSubKey(regPath + @"\Microsoft\Windows\CurrentVersion\Uninstall");
            if (UninstKey == null)
            {
                return false;
            }

            foreach (string keyname in UninstKey.GetSubKeyNames())
            {
                try
                {
                    RegistryKey regValue = UninstKey.OpenSubKey(keyname);
                    if (regValue.GetValue("DisplayName") == null)
                        continue;

                    string displayname = regValue.GetValue("DisplayName") as string;
                    if (displayname == "VelteNor Studio for MVC" || displayname == "VelteNor Web API")
                    {
                        return false;
                    }
                }
                catch { }
            }
            return true;
        }

        /// <summary>
        /// Removes a specific named value from HKLM, but only when IsApiPackageDeletable finds
        /// neither blocking product installed. The value name and path come from Update RegistryKey
        /// elements with the literal name below. All registry failures are swallowed, and the
        /// method does not log.
        /// </summary>
        internal static void DeleteApiPackagesReg()
        {
            if (!IsApiPackageDeletable())
            {
                return;
            }

            XDocument product = Global.ProductXml;
            if (product == null) return;
            var reg = product.Root.Descendants("RegistryKey").Where(r => r.Attribute("Update") != null);
            if (!reg.Any()) return;
            var apiPkgReg = reg.Where(r => r.Attribute("name").Value == "VelteNor WebAPI");
            if (!apiPkgReg.Any()) return;

            RegistryKey targetKey = null;
            foreach (XElement regkey in apiPkgReg)
            {
                string baseKey = regkey.Attribute("base").Value;
                string bsKey = regkey.Attribute("bsvalue").Value;
                // Unlike RemoveProductRegistry, the Wow6432Node redirect here is applied whatever
                // the base attribute is.
                if (Misc.CheckIf64())
                {
                    bsKey = bsKey.Replace("SOFTWARE", @"SOFTWARE\Wow6432Node");
                }

                if (baseKey == "HKLM")
                {
                    targetKey = Registry.LocalMachine.OpenSubKey(bsKey, true);
                }

                if (targetKey != null)
                {
                    string keyValue = regkey.Attribute("name").Value;
                    try
                    {
                        // GetValueNames is an exact, case-sensitive match, so the value is deleted
                        // only when its stored name matches the XML name exactly.
                        if (targetKey.GetValueNames().Contains(keyValue))
                        {
                            targetKey.DeleteValue(keyValue);
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Edits the semicolon-separated ReferenceGroups value under the per-user
        /// JavaScriptLanguageService key for the given version. In the group starting Implicit
        /// (Web)|, every pipe-separated path whose file name is c1.intellisense.js is dropped, and
        /// with install set jsFile is appended. Example: Implicit
        /// (Web)|a.js|x\c1.intellisense.js;Other|b.js with jsFile y\c1.intellisense.js becomes
        /// Implicit (Web)|a.js|y\c1.intellisense.js;Other|b.js. A missing key returns quietly, and
        /// exceptions are logged.
        /// </summary>
        internal static void UpdateJsIntelliSense(string jsFile, string vsVersion, bool install = true)
        {

            Global.AddToLog(Common.GetResourceString("JSINTELLUPDATE"), vsVersion);
            string key = string.Format("SOFTWARE\\Microsoft\\VisualStudio\\{0}\\JavaScriptLanguageService", vsVersion);
            try
            {
                RegistryKey rKey = Registry.CurrentUser.OpenSubKey(key, true);
                if (rKey == null) return;
                // A missing ReferenceGroups value gives null, so Split throws and the catch below
                // logs the error without writing anything.
                string[] keyValue = (rKey.GetValue("ReferenceGroups") as string).Split(new[] { ';' }, StringSplitOptions.None);
                List<string> groups = new List<string>();
                foreach (string val in keyValue)
                {
                    // The prefix test runs on trimmed text, but the other groups are added back
                    // untrimmed, so their original spacing is kept.
                    if (!val.Trim().StartsWith("Implicit (Web)|"))
                    {
                        groups.Add(val);
                    }
                    else
                    {
                        var paths = val.Replace("Implicit (Web)|", "").Trim().Split(new[] { '|' }, StringSplitOptions.None);
                        string value = "Implicit (Web)";
                        foreach (var path in paths)
                        {
                            // Matching by file name removes an earlier copy of the script from any
                            // folder, so reinstalling never leaves two entries, and uninstalling
                            // removes every one.
                            if (Path.GetFileName(path) != "c1.intellisense.js")
                                value = value + "|" + path;
                        }
                        if (install)
                            value = value + "|" + jsFile;

                        groups.Add(value);
                    }
                }
                string value2set = string.Empty;
                int index = 0;
                foreach (var data in groups)
                {
                    // Adds a semicolon after every group except the last, which gives the same
                    // result as joining the groups with ';'.
                    var vl = index < (groups.Count - 1) ? data + ";" : data;
                    value2set += vl;
                    index++;
                }
                rKey.SetValue("ReferenceGroups", value2set);
            }
            catch (Exception ex)
            {
                Global.AddToLog(Common.GetResourceString("Error"), ex.Message);
            }
        }

        /// <summary>
        /// Sets the HKLM value named by the first Update RegistryKey element with the literal name
        /// below to the program files path combined with the Default element's value. It returns
        /// silently when there is no such element, the bsvalue key is missing, or rtdir is not
        /// pgmfls. Unlike DeleteApiPackagesReg, no Wow6432Node redirect is applied to the path.
        /// </summary>
        internal static void MakeWebApiNugetReg()
        {
            XElement regkey = Global.ProductXml.Root.Descendants("RegistryKey")
                .Where(r => r.Attribute("Update") != null)
                .Where(r => r.Attribute("name").Value == "VelteNor WebAPI")
                .FirstOrDefault();
            if (regkey == null) return;
            string bsKey = regkey.Attribute("bsvalue").Value;
            RegistryKey targetKey = Registry.LocalMachine.OpenSubKey(bsKey, true);
            if (targetKey == null) return;
            string keyValue = regkey.Attribute("name").Value;
            XElement regvalue = regkey.Descendants("Default").FirstOrDefault();
            // A Default element without an rtdir attribute throws here, and the exception reaches
            // the caller because this method has no try.
            string path2loc = regvalue.Attribute("rtdir").Value == "pgmfls" ? Misc.GetPgmFiles() : "";
            if (string.IsNullOrEmpty(path2loc)) return;
            object setThisValue = Path.Combine(path2loc, regvalue.Attribute("value").Value);
            targetKey.SetValue(keyValue, setThisValue, RegistryValueKind.String);
        }

        /// <summary>
        /// Makes sure an AssemblyFoldersEx subkey exists under each of the two .NET Framework
        /// runtime keys, with Wow6432Node on 64-bit. Each runtime is handled in its own try, so a
        /// failure on the first still lets the second run. A runtime key that is absent logs
        /// nothing. The log says true whenever the runtime key opened, even if the subkey already
        /// existed.
        /// </summary>
        internal static void CreateAssemblyFolderExReg()
        {
            string regPath = Misc.CheckIf64() ? @"SOFTWARE\Wow6432Node" : @"SOFTWARE";
            try
            {
                RegistryKey dotnet482 = Registry.LocalMachine.OpenSubKey(regPath + @"\Microsoft\.NETFramework\v4.0.30319", true);
                if (dotnet482 != null)
                {
                    // The subkey is created only when missing, so any folder entries it already
                    // holds stay in place.
                    if (dotnet482.OpenSubKey("AssemblyFoldersEx") == null)
                    {
                        dotnet482.CreateSubKey("AssemblyFoldersEx");
                    }
                    Global.AddToLog("Creating AssemblyFoldersEx", "true");
                }
            }
            catch
            {
                Global.AddToLog("Creating AssemblyFoldersEx", "false");
            }
            try
            {
                RegistryKey dotnet35 = Registry.LocalMachine.OpenSubKey(regPath + @"\Microsoft\.NETFramework\v2.0.50727", true);
                if (dotnet35 != null)
                {
                    if (dotnet35.OpenSubKey("AssemblyFoldersEx") == null)
                    {
                        dotnet35.CreateSubKey("AssemblyFoldersEx");
                    }
                    Global.AddToLog("Creating AssemblyFoldersEx", "true");
                }
            }
            catch
            {
                Global.AddToLog("Creating AssemblyFoldersEx", "false");
            }

        }
    }
}
