using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;
using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    internal static class WebOperations
    {
        /// <summary>
        /// Only builds descriptors and extracts nothing. A product missing from the XML yields an
        /// empty list. A failed live check sets ErrorDownloaded but the loop keeps going, so the
        /// returned list still holds every resource that passed.
        /// </summary>
        internal static List<UrlContainer> GetProductResources(ProductContainer prd)
        {
            var urlcntrs = new List<UrlContainer>();
            var @namespace = typeof(App).Namespace;
            var prdele = XmlOps.GetProductNode(prd.PrdName);
            var PrdImage = XmlOps.GetDownloadProductImage(prd.PrdName);
            if (prdele != null)
            {
                // A single VSVersions instance is shared by all GetRoot calls in the loop.
                var vsnos = new VSVersions();
                foreach (var ele in prdele.Descendants("extract"))
                {
                    if (ele.Attribute("value") != null)
                    {
                        var ress = "file://" + @namespace + "." + ele.Attribute("value").Value;
                        if (Common.CheckIfLinkLive(ress))
                        {
                            var fl = "";
                            // When present, xval sets the local file name; otherwise the resource
                            // value is reused as the file name.
                            if (ele.Attribute("xval") != null)
                                fl = ele.Attribute("xval").Value;
                            else
                                fl = ele.Attribute("value").Value;

                            var fldl = Path.Combine(Global.DownloadLoc, fl);
                            var xpath = "";
                            // For MSI products GetRoot is skipped, so ExtractLoc stays an empty
                            // string.
                            if (!prd.Ismsi)
                                XmlOps.GetRoot(ele, ref xpath, vsnos);
                            urlcntrs.Add(new UrlContainer()
                            {
                                Destination = fldl,
                                DownloadCompleted = false,
                                Source = new Uri(ress),
                                FileName = new FileInfo(fldl).Name,
                                ExtractLoc = xpath,
                                ProductName = prd.PrdName,
                                DownloadImage = PrdImage
                            });
                        }
                        else
                        {
                            // The flag is left set even though later elements are still processed;
                            // nothing here clears it.
                            prd.ErrorDownloaded = true;
                        }
                    }
                }
            }
            return urlcntrs;
        }
        /// <summary>
        /// Depends on GetCommonMsi succeeding first, because the Source and Destination it uses are
        /// filled there. It returns false, after logging, when the resource is absent or the write
        /// throws.
        /// </summary>
        internal static bool GetCommonMsiSilent()
        {
            if (!GetCommonMsi())
                return false;
            //replace file and uri
            Global.CommonMSI.Source = Global.CommonMSI.Source.Replace("file://", "").Trim();
            using var resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(Global.CommonMSI.Source);
            if (resource == null)
            {
                Global.AddToXmlLog("Extracting " + Global.CommonMSI.Source, "false");
                return false;
            }
            try
            {
                // Any earlier file at the destination is removed before FileMode.Create opens a
                // new one.
                if (File.Exists(Global.CommonMSI.Destination))
                    File.Delete(Global.CommonMSI.Destination);
                using var fs = new FileStream(Global.CommonMSI.Destination, FileMode.Create);
                var bufferSize = 8192;
                var bytesRead = 0;
                var array = new byte[bufferSize];
                // The loop repeats only while a Read fills the whole 8192-byte array. For example,
                // a 20000-byte resource read as 8192, 8192 and then 3616 bytes ends after the
                // third write.
                do
                {
                    bytesRead = resource.Read(array, 0, array.Length);
                    if (bytesRead > 0)
                    {
                        fs.Write(array, 0, bytesRead);
                    }
                } while (bytesRead == array.Length);
                if (fs != null)
                {
                    fs.Close();
                }
                else
                    throw new Exception("File is null");
            }
            catch (Exception ex)
            {
                // The failure is logged with "false" as its value, followed by the exception
                // message as a separate entry.
                Global.AddToXmlLog("Extracting " + Global.CommonMSI.Source, "false");
                Global.AddToXmlLog("Exception", ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills Global.CommonMSI from the common MSI node. If the node is missing, the method
        /// returns false. If any of the value, xval, logfl or PGUID attributes is missing,
        /// Attribute returns null, .Value throws, and the catch returns false; fields assigned
        /// before that point keep their new values.
        /// </summary>
        internal static bool GetCommonMsi()
        {
            try
            {
                var @namespace = typeof(App).Namespace;
                var ele = XmlOps.GetCommonMsiNode();
                if (ele == null)
                    return false;
                var ress = "file://" + @namespace + "." + ele.Attribute("value").Value;
                Global.CommonMSI.Source = ress;
                Global.CommonMSI.Destination = Path.Combine(Global.DownloadLoc, ele.Attribute("xval").Value);
                Global.CommonMSI.Log = Path.Combine(Global.DownloadLoc, ele.Attribute("logfl").Value);
                Global.CommonMSI.PID = ele.Attribute("PGUID").Value;
                Global.CommonMSI.InstallLogger = Global.LogUserData;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Collects common resource descriptors without extracting them. It returns true with an
        /// empty list when there is no common node. It returns false at the first resource that
        /// fails the live check, leaving a partial list in the out parameter and registering no
        /// container. On success it appends a new "Common" container with no ZipContainers, so each
        /// call adds one more.
        /// </summary>
        internal static bool GetCommonResources(out List<UrlContainer> urlcntrs)
        {
            var @namespace = typeof(App).Namespace;
            var ele = XmlOps.GetCommonNode();
            urlcntrs = new List<UrlContainer>();
            if (ele == null) return true;

            var pcntr = new ProductContainer
            {
                PrdName = "Common",
                ErrorInstalled = false,
                InstallComplete = false,
                ToBeInstalled = true,
                UninstallString = "",
                Ismsi = false,
                ZipContainers = new List<ZipContainer>()
            };
            var vsnos = new VSVersions();
            foreach (var element in ele.Descendants("extract"))
            {
                var download = true;
                // A productcondition child makes the element conditional. Only the first such
                // child is read, and it is split on commas. The element is kept if any piece
                // exactly equals a PrdName in Global.ProductContainers; for example, "A,B" with
                // product B selected keeps it. Pieces are not trimmed, so "A, B" yields " B",
                // which does not match "B".
                if (element.Descendants("productcondition").Any())
                {
                    download = false;
                    var splts = element.Descendants("productcondition").FirstOrDefault().Value.Split(',');
                    foreach (var splt in splts)
                    {
                        if (Global.ProductContainers.Any(p => p.PrdName == splt))
                        {
                            download = true;
                            break;
                        }
                    }
                }
                if (download)
                {
                    var ress = "file://" + @namespace + "." + element.Attribute("value").Value;
                    if (Common.CheckIfLinkLive(ress))
                    {
                        var fl = "";
                        if (element.Attribute("xval") != null)
                            fl = element.Attribute("xval").Value;
                        else
                            fl = element.Attribute("value").Value;

                        var fldl = Path.Combine(Global.DownloadLoc, fl);
                        var xpath = "";
                        // Unlike the product path, the extraction root is always resolved for
                        // common resources.
                        XmlOps.GetRoot(element, ref xpath, vsnos);
                        urlcntrs.Add(new UrlContainer()
                        {
                            Destination = fldl,
                            DownloadCompleted = false,
                            Source = new Uri(ress),
                            FileName = new FileInfo(fldl).Name,
                            ExtractLoc = xpath,
                            ProductName = "Common"
                        });
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            if (Global.CommonProductContainers == null)
                Global.CommonProductContainers = new List<ProductContainer>();
            Global.CommonProductContainers.Add(pcntr);
            return true;
        }

        /// <summary>
        /// Uses the same selection rules as GetCommonResources, but also extracts each chosen
        /// resource to disk and records it as a ZipContainer with Overwrite set. It returns false
        /// when the common node is missing, a live check fails, or an extraction fails. In any of
        /// those cases the "Common" container is not added to the global list.
        /// </summary>
        internal static bool DownloadCommonResources(bool silent = false)
        {
            var @namespace = typeof(App).Namespace;
            Global.AddToLog(Common.GetResourceString("FetchingLog"), Common.GetResourceString("CommonresourcesLog"));
            var ele = XmlOps.GetCommonNode();
            var urlcntrs = new List<UrlContainer>();
            if (ele != null)
            {
                var pcntr = new ProductContainer
                {
                    PrdName = "Common",
                    ErrorInstalled = false,
                    InstallComplete = false,
                    ToBeInstalled = true,
                    UninstallString = "",
                    Ismsi = false,
                    ZipContainers = new List<ZipContainer>()
                };
                var vsnos = new VSVersions();
                foreach (var element in ele.Descendants("extract"))
                {
                    var download = true;
                    if (element.Descendants("productcondition").Any())
                    {
                        download = false;
                        var splts = element.Descendants("productcondition").FirstOrDefault().Value.Split(',');
                        foreach (var splt in splts)
                        {
                            if (Global.ProductContainers.Any(p => p.PrdName == splt))
                            {
                                download = true;
                                break;
                            }
                        }
                    }
                    // Elements without a value attribute are skipped silently instead of failing
                    // the whole call.
                    if (download && element.Attribute("value") != null)
                    {
                        var ress = "file://" + @namespace + "." + element.Attribute("value").Value;
                        if (Common.CheckIfLinkLive(ress))
                        {
                            var fl = "";
                            if (element.Attribute("xval") != null)
                                fl = element.Attribute("xval").Value;
                            else
                                fl = element.Attribute("value").Value;

                            var fldl = Path.Combine(Global.DownloadLoc, fl);
                            var xpath = "";
                            XmlOps.GetRoot(element, ref xpath, vsnos);
                            urlcntrs.Add(new UrlContainer()
                            {
                                Destination = fldl,
                                DownloadCompleted = false,
                                Source = new Uri(ress),
                                FileName = new FileInfo(fldl).Name,
                                ExtractLoc = xpath
                            });
                        }
                        else
                        {
                            return false;
                        }
                    }
                }

                if (!silent)
                {
                    // Extraction stops at the first failure. Files already written stay on disk,
                    // but the container that lists them is dropped because the method returns
                    // before it is registered.
                    foreach (var urlcntr in urlcntrs)
                    {
                        if (!Xtraction.ExtractResourceByName(Global.DownloadLoc, urlcntr.Source.OriginalString, urlcntr.Destination))
                            return false;
                        pcntr.ZipContainers.Add(new ZipContainer()
                        {
                            Completed = false,
                            Error = false,
                            Overwrite = true,
                            ZpNm = urlcntr.Destination,
                            XPath = urlcntr.ExtractLoc
                        });
                    }
                }
                else
                {
                    foreach (var urlcntr in urlcntrs)
                    {
                        if (!Xtraction.ExtractResourceByName(Global.DownloadLoc, urlcntr.Source.OriginalString, urlcntr.Destination))
                            return false;
                        pcntr.ZipContainers.Add(new ZipContainer()
                        {
                            Completed = false,
                            Error = false,
                            Overwrite = true,
                            ZpNm = urlcntr.Destination,
                            XPath = urlcntr.ExtractLoc
                        });
                    }
                }
                // The global list is created on first use; afterwards entries are only ever
                // appended.
                if (Global.CommonProductContainers == null)
                    Global.CommonProductContainers = new List<ProductContainer>();
                Global.CommonProductContainers.Add(pcntr);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Per-product counterpart of DownloadCommonResources: it logs progress, updates the UI
        /// message through Common.UpdateMessenger, builds descriptors and extracts each resource.
        /// Unlike GetProductResources, a failed live check sets ErrorDownloaded and returns false
        /// at once.
        /// </summary>
        internal static bool DownloadProductResources(ProductContainer prd, bool silent = false)
        {
            Global.AddToLog(Common.GetResourceString("FetchingLog") + " " + Common.GetResourceString("ProductresourcesLog"), prd.PrdName);
            var loadstr = $"{Common.GetResourceString("Downloading")} {Common.GetResourceString("Productresources")}";
            Common.UpdateMessenger(prd, loadstr);
            var @namespace = typeof(App).Namespace;
            var prdele = XmlOps.GetProductNode(prd.PrdName);
            if (prdele != null)
            {
                var urlcntrs = new List<UrlContainer>();
                var vsnos = new VSVersions();
                // Elements lacking a value attribute are ignored; only those that have one are
                // checked and queued.
                foreach (var ele in prdele.Descendants("extract"))
                {
                    if (ele.Attribute("value") != null)
                    {
                        var ress = "file://" + @namespace + "." + ele.Attribute("value").Value;
                        if (Common.CheckIfLinkLive(ress))
                        {
                            var fl = "";
                            if (ele.Attribute("xval") != null)
                                fl = ele.Attribute("xval").Value;
                            else
                                fl = ele.Attribute("value").Value;

                            var fldl = Path.Combine(Global.DownloadLoc, fl);
                            var xpath = "";
                            if (!prd.Ismsi)
                                XmlOps.GetRoot(ele, ref xpath, vsnos);
                            urlcntrs.Add(new UrlContainer()
                            {
                                Destination = fldl,
                                DownloadCompleted = false,
                                Source = new Uri(ress),
                                FileName = new FileInfo(fldl).Name,
                                ExtractLoc = xpath
                            });
                        }
                        else
                        {
                            prd.ErrorDownloaded = true;
                            return false;
                        }
                    }
                }

                if (!silent)
                {
                    foreach (var cntr in urlcntrs)
                    {
                        if (!Xtraction.ExtractResourceByName(Global.DownloadLoc, cntr.Source.OriginalString, cntr.Destination))
                            return false;
                        // ZipContainers is created lazily and existing entries are kept, so
                        // calling this twice for the same product appends a second set of entries.
                        if (prd.ZipContainers == null)
                            prd.ZipContainers = new List<ZipContainer>();
                        prd.ZipContainers.Add(new ZipContainer()
                        {
                            Completed = false,
                            Error = false,
                            Overwrite = true,
                            ZpNm = cntr.Destination,
                            XPath = cntr.ExtractLoc
                        });
                    }
                }
                else
                {
                    foreach (var cntr in urlcntrs)
                    {
                        if (!Xtraction.ExtractResourceByName(Global.DownloadLoc, cntr.Source.OriginalString, cntr.Destination))
                            return false;
                        if (prd.ZipContainers == null)
                            prd.ZipContainers = new List<ZipContainer>();
                        prd.ZipContainers.Add(new ZipContainer()
                        {
                            Completed = false,
                            Error = false,
                            Overwrite = true,
                            ZpNm = cntr.Destination,
                            XPath = cntr.ExtractLoc
                        });
                    }
                }

                // ErrorDownloaded is cleared only once every resource has been extracted, so any
                // earlier return leaves the previous value or the flag set at the failed check.
                prd.ErrorDownloaded = false;
                return true;
            }
            // Reached only when the product has no node in the XML configuration.
            Global.AddToLog(Common.GetResourceString("ProductNotFoundXmlLog"), prd.PrdName);
            return false;
        }

        /// <summary>
        /// Takes an async-completion event signature plus the container list, file name and
        /// product. It looks up the first UrlContainer whose FileName equals name, logs its source,
        /// marks it completed, and appends a ZipContainer for its destination and extraction root
        /// to the product. If no entry matches, it does nothing. Any exception, such as a null
        /// ZipContainers source list, is caught and discarded without logging.
        /// </summary>
        private static void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e, List<UrlContainer> cntrs, string name, ProductContainer prdcntr)
        {
            try
            {
                if (cntrs.Any(c => c.FileName == name))
                {
                    Global.AddToLog(Common.GetResourceString("DownloadedLog"), cntrs.Where(c => c.FileName == name).FirstOrDefault().Source.ToString());
                    cntrs.Where(c => c.FileName == name).FirstOrDefault().DownloadCompleted = true;
                    if (prdcntr.ZipContainers == null)
                        prdcntr.ZipContainers = new List<ZipContainer>();
                    prdcntr.ZipContainers.Add(new ZipContainer()
                    {
                        Completed = false,
                        Error = false,
                        Overwrite = true,
                        ZpNm = cntrs.Where(c => c.FileName == name).FirstOrDefault().Destination,
                        XPath = cntrs.Where(c => c.FileName == name).FirstOrDefault().ExtractLoc
                    });
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
