/*
 * Drives the installer's progress screen: once the page loads it makes a temporary folder, starts
 * a log writer that runs once a second, and runs the chosen install, repair, uninstall or modify
 * flow on a background thread. For install and repair, product, common and common-MSI package
 * entries are gathered into _downloadfiles. Each entry is unpacked (or, in the web variant,
 * downloaded) in parallel with one row per file, and successful packages are recorded as
 * ZipContainer entries on the shared Global product objects. When the TotalProgress count reaches
 * its maximum, StartInstallation gives each product a ProgressControl1, runs MSI products one at a
 * time through _msiProducts, and ends with a common-files step. Uninstall and modify follow the
 * same count-then-continue pattern, and a modify runs its uninstall phase before its install
 * phase. ProcessCompleted closes a run by stopping the log loop and navigating to a success or
 * failure page, chosen by whether an error message was passed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using GrapeCity.Installers.EvteVexWebInstaller.Controls;
using System.Collections;
using System.Windows.Threading;
using Microsoft.VisualBasic.FileIO;
using SearchOption = System.IO.SearchOption;
using Path = System.IO.Path;
namespace GrapeCity.Installers.EvteVexWebInstaller.Pages
{
    /// <summary>
    /// Interaction logic for ProgressPage.xaml
    /// </summary>
    public partial class ProgressPage : Page
    {
        /// <summary>
        /// Temporary directory created on load; CreateTempDirectory fills it through its out
        /// parameter, and on failure its value is passed into the error message.
        /// </summary>
        private string _xtractdir = "";
        /// <summary>
        /// Package entries to unpack or download. They are enqueued in reverse order of collection,
        /// so the common MSI entry, added last, sits at the head. ExtractFiles and DownloadFiles
        /// enumerate the queue without removing items, while Client_DownloadFileCompleted dequeues
        /// one per finished file.
        /// </summary>
        private Queue<UrlContainer> _downloadfiles = new Queue<UrlContainer>();
        /// <summary>
        /// MSI products held back from the parallel run. InstallMSI and UninstallMSI read the head
        /// without removing it, and the matching completion handler dequeues it before starting the
        /// next, so MSI packages run one after another.
        /// </summary>
        private Queue<ProductContainer> _msiProducts = new Queue<ProductContainer>();
        private bool installationStarted;

        /// <summary>
        /// Sets the version text and subscribes to Loaded; the temp folder, log thread and install
        /// flow are all started from the Loaded handler, not here.
        /// </summary>
        public ProgressPage()
        {
            InitializeComponent();
            vrsntxtblk.Text = XmlOps.GetVersion();
            GraphicOps.AnimateSize(800, 900, AnimationMode.Medium);
            Loaded += ProgressPage_Loaded;
        }

        private void ProgressPage_Loaded(object sender, RoutedEventArgs e)
        {
            (Resources["ProgressStoryboard"] as Storyboard).Begin();
            // Cleared on each load so that ProcessCompleted switches the mode back to Modify only
            // when StartModification has run in this pass.
            Global.ISModifying = false;
            // The flow stops here if the folder cannot be created: no threads start, so neither
            // the log loop nor the install flow runs and only the error dialog appears.
            var res = DirectoryOps.CreateTempDirectory(out _xtractdir);
            if (!res)
            {
                Common.ShowOk("Error", "CreateDirectoryError", true, _xtractdir, true, false);
                return;
            };
            // The log writer keeps running until ProcessCompleted sets Global.OperationsCompleted.
            Thread ProgressLoggingThread = new Thread(() => { WriteLog(); });
            ProgressLoggingThread.Start();
            // The flow runs off the UI thread because it performs resource extraction and network
            // lookups; it reaches page controls through Dispatcher.Invoke.
            Thread WinInstallationThread = new Thread(StartWinInstallation);
            WinInstallationThread.Start();
        }
        /// <summary>
        /// Entry point for the local flow. Install and Repair build the package list and hand it to
        /// ExtractFiles, while Uninstall and Modify branch to their own starters.
        /// StartModification(1) calls back into this method after switching Global.InstlMode to
        /// Install, which is how the install half of a modify reuses the package pipeline.
        /// </summary>
        private void StartWinInstallation()
        {
            // Shared resources are extracted before anything else; a failure ends the run through
            // ProcessCompleted with an error message, so the failure page for the current mode is
            // shown.
            var res = Xtraction.ExtractCommonResources();
            if (!res)
            {
                ProcessCompleted(Common.GetResourceString("ExtractingResourceFailLog"), true);
                return;
            }

            if (Global.InstlMode == InstallMode.Install || Global.InstlMode == InstallMode.Repair)
            {
                List<UrlContainer> DownloadableUrls = new List<UrlContainer>();
                // Each product contributes its own package entries; a product with none adds
                // nothing here but stays in Global.ProductContainers.
                foreach (var product in Global.ProductContainers)
                {
                    var productUrls = WebOperations.GetProductResources(product);
                    if (productUrls.Any())
                        foreach (var url in productUrls)
                            DownloadableUrls.Add(url);
                };
                    var commonUrls = new List<UrlContainer>();
                // Unlike the product lookups, a failure here is logged and ends the whole run
                // before anything is extracted.
                var gotCommonResources = WebOperations.GetCommonResources(out commonUrls);
                if (!gotCommonResources)
                {
                    Global.AddToLog(Common.GetResourceString("ErrorLog"), Common.GetResourceString("FetchingCommonLog"));
                    ProcessCompleted(Common.GetResourceString("ErrorDescInstall"), true);
                    return;
                }
                if (commonUrls.Any())
                    foreach (var url in commonUrls)
                        DownloadableUrls.Add(url);
                // Global.CommonMSI's Source and Destination are read just below, only after this
                // call reports success; on failure the run ends.
                var gotCommonMsi = WebOperations.GetCommonMsi();
                if (!gotCommonMsi)
                {
                    ProcessCompleted(Common.GetResourceString("ErrorDescInstall"), true);
                    return;
                }
                // The common MSI becomes one more package entry. Its ProductName "CommonMSI"
                // starts with "common" but is not exactly "common", which is how the completion
                // handlers tell it apart from product and common packages and set
                // Global.CommonMSI.Downloaded for it.
                DownloadableUrls.Add(new UrlContainer()
                {
                    Destination = Global.CommonMSI.Destination,
                    DownloadCompleted = false,
                    DownloadImage = "",
                    ExtractLoc = "",
                    Source = new Uri(Global.CommonMSI.Source),
                    FileName = Global.CommonMSI.Destination,
                    ProductName = "CommonMSI"
                });
                // Reversing puts the last-added entry, the common MSI, at the front of the queue.
                // Example: products A and B, common package C, then the MSI give the queue order
                // MSI, C, B, A.
                foreach (UrlContainer Container in DownloadableUrls.Reverse<UrlContainer>())
                {
                    _downloadfiles.Enqueue(Container);
                }
                // The maximum equals the number of entries, so the completion handler that brings
                // TotalProgress.Value up to it knows every package has reported. Example: 3
                // product packages, 2 common packages and the MSI give a maximum of 6.
                this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {

                    TotalProgress.Maximum = DownloadableUrls.Count();
                    DLdPrcntTxtBlk.Text = Common.GetResourceString("UnZipping");

                }));
                // ExtractFiles only starts the extraction threads and returns; StartInstallation
                // is triggered later from Xtraction_ProgressCompleted, not from here.
                ExtractFiles();
            }
            // Uninstall and Modify skip the package pipeline entirely.
            if (Global.InstlMode == InstallMode.Uninstall)
            {
                StartUninstallation();
            }
            if (Global.InstlMode == InstallMode.Modify)
            {
                // Type 0 begins with the uninstall phase of a modify; StartModification moves on
                // to type 1 by itself.
                StartModification(0);
            }
        }
        /// <summary>
        /// Web variant of StartWinInstallation: the same package list is built, but entries are
        /// downloaded through DownloadFiles instead of extracted, and products already flagged
        /// ErrorDownloaded are left out.
        /// </summary>
        private void StartWebInstallation()
        {
            var res = Xtraction.ExtractCommonResources();
            if (!res)
            {
                ProcessCompleted(Common.GetResourceString("ExtractingResourceFailLog"), true);
                return;
            }

            if (Global.InstlMode == InstallMode.Install || Global.InstlMode == InstallMode.Repair)
            {
                List<UrlContainer> DownloadableUrls = new List<UrlContainer>();
                foreach (var product in Global.ProductContainers)
                {
                    var productUrls = WebOperations.GetProductResources(product);
                    // Products flagged ErrorDownloaded contribute no entries, although
                    // GetProductResources is still called for them.
                    if (!product.ErrorDownloaded)
                        if (productUrls.Any() && !product.ErrorDownloaded)
                            foreach (var url in productUrls)
                                DownloadableUrls.Add(url);
                };
                // If every product is flagged, nothing would be installed, so the run ends here.
                // All returns true for an empty product list, so an empty list also ends the run.
                if (Global.ProductContainers.All(p => p.ErrorDownloaded == true))
                {
                    ProcessCompleted(Common.GetResourceString("ErrorDownloadingProductResources"), true);
                    return;
                }
                // From here the steps match StartWinInstallation, except that a common-resource
                // failure ends the run without the extra log entry.
                var commonUrls = new List<UrlContainer>();
                var gotCommonResources = WebOperations.GetCommonResources(out commonUrls);
                if (!gotCommonResources)
                {
                    ProcessCompleted(Common.GetResourceString("ErrorDescInstall"), true);
                    return;
                }
                if (commonUrls.Any())
                    foreach (var url in commonUrls)
                        DownloadableUrls.Add(url);
                var gotCommonMsi = WebOperations.GetCommonMsi();
                if (!gotCommonMsi)
                {
                    ProcessCompleted(Common.GetResourceString("ErrorDescInstall"), true);
                    return;
                }
                DownloadableUrls.Add(new UrlContainer()
                {
                    Destination = Global.CommonMSI.Destination,
                    DownloadCompleted = false,
                    DownloadImage = "",
                    ExtractLoc = "",
                    Source = new Uri(Global.CommonMSI.Source),
                    FileName = Global.CommonMSI.Destination,
                    ProductName = "CommonMSI"
                });
                foreach (UrlContainer Container in DownloadableUrls.Reverse<UrlContainer>())
                {
                    _downloadfiles.Enqueue(Container);
                }
                this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {

                    TotalProgress.Maximum = DownloadableUrls.Count();
                    // Passing true makes MainGrid visible and hides ProgressGrid; see
                    // showProgress.
                    showProgress(true);

                }));
                // DownloadFiles starts the downloads and returns; the completion handlers decide
                // when StartInstallation runs.
                DownloadFiles();
            }
            if (Global.InstlMode == InstallMode.Uninstall)
            {
                StartUninstallation();
            }
            if (Global.InstlMode == InstallMode.Modify)
            {
                StartModification(0);
            }
        }

        /// <summary>
        /// Starts one extraction per queued entry at once, each on its own thread. The queue is
        /// only enumerated, so the entries stay in _downloadfiles. Each row is keyed by the entry's
        /// Destination, and the progress handlers find the first row whose DownloadLoc matches it.
        /// </summary>
        private void ExtractFiles()
        {
            foreach (var url in _downloadfiles)
            {
                // Creating the row and wiring the events happen on the UI thread; only the Extract
                // call is moved to a new thread.
                this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    var d = new DownloadControl1(url.Destination);
                    ProgressPanel.Children.Add(d);
                    DownloadProgressViewer.ScrollToBottom();
                    var extraction = new ExtractionWithProgress();
                    // The anonymous handlers ignore the event arguments and read Progress and
                    // Success from the extraction object, passing the entry along so the handler
                    // knows which row and product it belongs to.
                    extraction.ProgressChanged += delegate
                    { Xtraction_ProgressChanged(null, null, url, extraction.Progress); };
                    extraction.ProgressCompleted += delegate
                    { Xtraction_ProgressCompleted(null, null, url, extraction.Success); };
                    var XtractionThread = new Thread(() =>
                    {
                        extraction.Extract(url.Source.OriginalString, url.Destination);
                    });
                    XtractionThread.Start();
                }));
            }
        }

        /// <summary>
        /// Runs once per extraction, on the UI thread. It counts the finished entry, records where
        /// a successful package belongs, and starts installation when the count reaches the maximum
        /// set in StartWinInstallation. Failed entries count too, so a failure does not hold back
        /// the count.
        /// </summary>
        private void Xtraction_ProgressCompleted(object sender, EventArgs e, UrlContainer container, bool success)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                // Incremented before the row lookup, so the entry is counted even if its row
                // cannot be found.
                TotalProgress.Value += 1;
                var dct = ProgressPanel.Children.OfType<DownloadControl1>().Where(d => d.DownloadLoc == container.Destination).FirstOrDefault();
                if (dct != null)
                {
                    if (success)
                    {
                        Global.AddToLog("Extracting " + container.Source, "true");
                        // Routing by name, after trimming and lower-casing: names not starting
                        // with "common" are product packages, exactly "common" is a common
                        // package, and any other name starting with "common", such as "CommonMSI",
                        // marks the common MSI as available.
                        if (!container.ProductName.Trim().ToLower().StartsWith("common"))
                        {
                            // Product packages attach to the product whose PrdName matches exactly
                            // and case-sensitively, with Overwrite false; with no match the
                            // package is not recorded anywhere.
                            var pr = Global.ProductContainers.Where(c => c.PrdName == container.ProductName).FirstOrDefault();
                            if (pr != null)
                            {
                                if (pr.ZipContainers == null)
                                    pr.ZipContainers = new List<ZipContainer>();
                                pr.ZipContainers.Add(new ZipContainer() { Completed = false, Error = false, Overwrite = false, XPath = container.ExtractLoc, ZpNm = container.Destination });
                            }
                        }
                        else if (container.ProductName.Trim().ToLower() == "common")
                        {
                            // Common packages are attached to the first entry of
                            // Global.CommonProductContainers, with Overwrite set to true.
                            var pr = Global.CommonProductContainers.FirstOrDefault();
                            if (pr.ZipContainers == null)
                                pr.ZipContainers = new List<ZipContainer>();
                            pr.ZipContainers.Add(new ZipContainer() { Completed = false, Error = false, Overwrite = true, XPath = container.ExtractLoc, ZpNm = container.Destination });
                        }
                        else
                            Global.CommonMSI.Downloaded = true;
                        // The label is set to 100 % directly rather than relying on the last
                        // progress event.
                        dct.DownloadProgressLabel.Content = "100 %";
                        dct.DownloadSuccess();
                    }
                    else
                    {

                        Global.AddToLog("Extracting " + container.Source, "false");
                        // On failure a common-MSI entry clears Downloaded, which later makes
                        // StartInstallation end the run. A failed product package flags the
                        // product ErrorDownloaded, so StartInstallation and InstallMSI start no
                        // installation thread for it. A failed "common" package only marks its row
                        // as failed.
                        if (container.ProductName.Trim().ToLower() == "commonmsi")
                            Global.CommonMSI.Downloaded = false;
                        else if (!container.ProductName.Trim().ToLower().StartsWith("common"))
                        {
                            var pr = Global.ProductContainers.Where(c => c.PrdName == container.ProductName).FirstOrDefault();
                            if (pr != null)
                                pr.ErrorDownloaded = true;
                        }
                        dct.DownloadFailure();
                    }
                }



                // Example: with a maximum of 6, the sixth completion, successful or not, starts
                // installation. This runs inside a UI-thread callback, so the Dispatcher.Invoke
                // calls in StartInstallation run directly on that same thread.
                if (TotalProgress.Value == TotalProgress.Maximum)
                {
                    StartInstallation();
                }
            }));
        }

        /// <summary>
        /// Shows extraction progress on the entry's row; Math.Truncate drops the fraction, so 57.9
        /// becomes "57 %".
        /// </summary>
        private void Xtraction_ProgressChanged(object sender, EventArgs e, UrlContainer container, decimal progress)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                var dct = ProgressPanel.Children.OfType<DownloadControl1>().Where(d => d.DownloadLoc == container.Destination).FirstOrDefault();
                if (dct != null)
                {
                    dct.DownloadProgressLabel.Content = Math.Truncate(progress).ToString() + " %";
                }

            }));

        }

        /// <summary>
        /// Starts every queued download at once. DownloadFile is called inside the dispatcher
        /// callback, so each DownloadWithProgress is created and started on the UI thread; its
        /// events go to DnLoad_ProgressChanged and DnLoad_ProgressCompleted.
        /// </summary>
        private void DownloadFiles()
        {
            // Raises the number of simultaneous connections ServicePointManager allows per host,
            // so parallel downloads from one server are not held to a small default.
            ServicePointManager.DefaultConnectionLimit = 10000;
            foreach (var url in _downloadfiles)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    var d = new DownloadControl1(url.Destination);
                    ProgressPanel.Children.Add(d);
                    DownloadProgressViewer.ScrollToBottom();
                    var webClient = new DownloadWithProgress();
                    webClient.ProgressChanged += DnLoad_ProgressChanged;
                    webClient.ProgressCompleted += delegate (object sender, EventArgs e)
                    { DnLoad_ProgressCompleted(sender, e, url); };
                    webClient.DownloadFile(url.Source.ToString(), url.Destination);
                }));
            }
        }

        /// <summary>
        /// Download counterpart of Xtraction_ProgressCompleted. The row and the result come from
        /// the event argument read as DownloadCompletedArg, while the entry captured in
        /// DownloadFiles supplies the product name, source and extract location.
        /// </summary>
        private void DnLoad_ProgressCompleted(object sender, EventArgs e, UrlContainer url)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {

                TotalProgress.Value = TotalProgress.Value + 1;
                // Rows are matched against the Destination reported by the download, which
                // DownloadFiles passed in from the same entry's Destination.
                var dct = ProgressPanel.Children.OfType<DownloadControl1>().Where(d => d.DownloadLoc == (e as DownloadCompletedArg).Destination).FirstOrDefault();
                if (dct != null)
                {
                    if ((e as DownloadCompletedArg).DownloadResult)
                    {
                        Global.AddToXmlLog("Downloading " + url.Source, "true");
                        // Successful packages are routed as in Xtraction_ProgressCompleted:
                        // products get Overwrite false, the "common" package gets Overwrite true,
                        // and other "common…" names set Global.CommonMSI.Downloaded.
                        if (!url.ProductName.Trim().ToLower().StartsWith("common"))
                        {
                            var pr = Global.ProductContainers.Where(c => c.PrdName == url.ProductName).FirstOrDefault();
                            if (pr != null)
                            {
                                if (pr.ZipContainers == null)
                                    pr.ZipContainers = new List<ZipContainer>();
                                pr.ZipContainers.Add(new ZipContainer() { Completed = false, Error = false, Overwrite = false, XPath = url.ExtractLoc, ZpNm = url.Destination });
                            }
                        }
                        else if (url.ProductName.Trim().ToLower() == "common")
                        {
                            var pr = Global.CommonProductContainers.FirstOrDefault();
                            if (pr.ZipContainers == null)
                                pr.ZipContainers = new List<ZipContainer>();
                            pr.ZipContainers.Add(new ZipContainer() { Completed = false, Error = false, Overwrite = true, XPath = url.ExtractLoc, ZpNm = url.Destination });
                        }
                        else
                            Global.CommonMSI.Downloaded = true;
                        dct.DownloadSuccess();
                    }
                    else
                    {

                        Global.AddToXmlLog("Downloading " + url.Source, "false");
                        // Unlike the extraction path, a failed download still adds a ZipContainer,
                        // with Error set to true, instead of flagging the product ErrorDownloaded;
                        // only the common MSI is tracked by its Downloaded flag.
                        if (!url.ProductName.Trim().ToLower().StartsWith("common"))
                        {
                            var pr = Global.ProductContainers.Where(c => c.PrdName == url.ProductName).FirstOrDefault();
                            if (pr != null)
                            {
                                if (pr.ZipContainers == null)
                                    pr.ZipContainers = new List<ZipContainer>();
                                pr.ZipContainers.Add(new ZipContainer() { Completed = false, Error = true, Overwrite = false, XPath = url.ExtractLoc, ZpNm = url.Destination });
                            }
                        }
                        else if (url.ProductName.Trim().ToLower() == "common")
                        {
                            var pr = Global.CommonProductContainers.FirstOrDefault();
                            if (pr.ZipContainers == null)
                                pr.ZipContainers = new List<ZipContainer>();
                            pr.ZipContainers.Add(new ZipContainer() { Completed = false, Error = true, Overwrite = true, XPath = url.ExtractLoc, ZpNm = url.Destination });
                        }
                        else
                            Global.CommonMSI.Downloaded = false;
                        dct.DownloadFailure();
                    }
                }



                // Every completion, failed or not, counts toward the maximum, so installation
                // starts once the last download reports back.
                if (TotalProgress.Value == TotalProgress.Maximum)
                {
                    StartInstallation();
                }
            }));
        }

        /// <summary>
        /// Progress events are handed to the thread pool and then sent to the UI thread, so the
        /// downloader's thread does not wait on the dispatcher; any exception from the update is
        /// discarded.
        /// </summary>
        private void DnLoad_ProgressChanged(object sender, EventArgs e)
        {
            ThreadPool.QueueUserWorkItem(x =>
            {
                try
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        var dct = ProgressPanel.Children.OfType<DownloadControl1>().Where(d => d.DownloadLoc == (e as DownloadProgressArg).Destination).FirstOrDefault();
                        if (dct != null)
                        {
                            dct.DownloadProgressLabel.Content = (e as DownloadProgressArg).DownloadProgress + " %";
                        }
                    }));
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Progress handler for a download that carries its entry. Example: 512 of 2048 bytes gives
        /// 25, shown as "25 %". With a total of 0 the double division yields infinity or NaN rather
        /// than an exception.
        /// </summary>
        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e, UrlContainer url)
        {
            try
            {
                var percentage = double.Parse(e.BytesReceived.ToString()) / double.Parse(e.TotalBytesToReceive.ToString()) * 100;
                // Both try blocks discard errors, so a failed calculation or update leaves the
                // label as it was.
                try
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        var dct = ProgressPanel.Children.OfType<DownloadControl1>().Where(d => d.DownloadLoc == url.Destination).FirstOrDefault();
                        if (dct != null)
                        {
                            dct.DownloadProgressLabel.Content = Math.Truncate(percentage).ToString() + " %";
                        }
                    }));
                }
                catch
                {
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Completion handler for downloading one file at a time. The return inside the dispatcher
        /// callback leaves only that callback, so after either outcome the head of _downloadfiles
        /// is dequeued. DownloadFiles then runs again on the remaining entries, or
        /// StartInstallation runs when the queue is empty.
        /// </summary>
        private void Client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e, UrlContainer url)
        {

            this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                var dct = ProgressPanel.Children.OfType<DownloadControl1>().Where(d => d.DownloadLoc == url.Destination).FirstOrDefault();
                if (dct != null)
                {
                    if (e.Error == null)
                    {
                        Global.AddToXmlLog("Downloading " + url.Source, "true");
                        // Here the common package is recognised by an exact, case-sensitive match
                        // on "Common"; any other name, including "CommonMSI", is treated as a
                        // product and looked up by PrdName.
                        if (url.ProductName != "Common")
                        {
                            var pr = Global.ProductContainers.Where(c => c.PrdName == url.ProductName).FirstOrDefault();
                            if (pr != null)
                            {
                                if (pr.ZipContainers == null)
                                    pr.ZipContainers = new List<ZipContainer>();
                                pr.ZipContainers.Add(new ZipContainer() { Completed = false, Error = false, Overwrite = false, XPath = url.ExtractLoc, ZpNm = url.Destination });
                            }
                        }
                        else
                        {
                            var pr = Global.CommonProductContainers.FirstOrDefault();
                            if (pr.ZipContainers == null)
                                pr.ZipContainers = new List<ZipContainer>();
                            pr.ZipContainers.Add(new ZipContainer() { Completed = false, Error = false, Overwrite = true, XPath = url.ExtractLoc, ZpNm = url.Destination });
                        }
                        dct.DownloadSuccess();
                        return;
                    }
                    Global.AddToXmlLog("Downloading " + url.Source, "false");
                    // On error the product with a matching name, if any, is flagged
                    // ErrorDownloaded, so later steps start no installation thread for it.
                    var failedPrd = Global.ProductContainers.Where(c => c.PrdName == url.ProductName).FirstOrDefault();
                    if (failedPrd != null)
                        failedPrd.ErrorDownloaded = true;
                    dct.DownloadFailure();
                }
            }));
            _downloadfiles.Dequeue();
            // DownloadFiles enumerates the whole remaining queue, so each call starts every entry
            // still in it, not just the next one.
            if (_downloadfiles.Any())
                DownloadFiles();
            if (!_downloadfiles.Any())
            {
                StartInstallation();
            }
        }
        /// <summary>
        /// Runs a modify in two phases selected by type. Type 0 uninstalls
        /// Global.ModifyUninstallProducts in parallel, and type 1 installs
        /// Global.ModifyInstallProducts through the normal install pipeline. Type 0 moves to type 1
        /// directly when there is nothing to uninstall; otherwise
        /// ModifyUninstallCtrl_ProgressCompleted starts type 1 after the last uninstall. Other type
        /// values do nothing.
        /// </summary>
        private void StartModification(int type)
        {
            // Marks the run as a modify so ProcessCompleted can restore InstallMode.Modify before
            // choosing the result page, after type 1 has switched the mode to Install.
            Global.ISModifying = true;
            var uninstallPrds = Global.ModifyUninstallProducts;
            var installPrds = Global.ModifyInstallProducts;
            if (type == 0)
            {
                if (uninstallPrds != null && uninstallPrds.Count > 0)
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        DLdPrcntTxtBlk.Text = Common.GetResourceString("UninstallingText");
                        try
                        {
                            ProgressPanel.Children.Clear();
                        }
                        catch { }
                        TotalProgress.Value = 0;
                        // No extra slot here: the maximum is the product count, and the last
                        // uninstall completion reaches it. Example: 2 products give a maximum of
                        // 2.
                        TotalProgress.Maximum = uninstallPrds.Count;
                        foreach (var prc in uninstallPrds)
                        {
                            var progressctrl = new ProgressControl1();
                            progressctrl.ProgressCompleted += ModifyUninstallCtrl_ProgressCompleted;
                            progressctrl.PopulateUIForUninstall(prc);
                            ProgressPanel.Children.Add(progressctrl);
                            DownloadProgressViewer.ScrollToTop();
                            // Each uninstall gets its own thread, so all products in this phase
                            // uninstall at the same time.
                            var InstallationThread = new Thread(progressctrl.StartUninstallation);
                            InstallationThread.Start();
                        }

                    }));
                }
                else
                    StartModification(1);
            }
            if (type == 1)
            {
                if (installPrds != null && installPrds.Count > 0)
                {
                    // The install phase works on the install list alone: Global.ProductContainers
                    // is replaced and the mode set to Install, so StartWinInstallation,
                    // StartInstallation and the completion handlers see only these products.
                    Global.ProductContainers = installPrds;
                    Global.InstlMode = InstallMode.Install;
                    this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        try
                        {
                            ProgressPanel.Children.Clear();
                        }
                        catch { }
                        TotalProgress.Value = 0;
                        // This maximum is temporary; StartWinInstallation sets it again to the
                        // number of package entries.
                        TotalProgress.Maximum = installPrds.Count + 1;

                    }));

                    // Called directly on the thread running this method, which on the
                    // uninstall-then-install path is the thread started by
                    // ModifyUninstallCtrl_ProgressCompleted.
                    StartWinInstallation();

                }
                else
                {
                    // With nothing to install, the samples file is written and
                    // CommonInstallCtrl_ProgressCompleted is called directly to finish the run,
                    // using the same error checks as a normal install.
                    OtherOps.CreateSamplesJsonFile();
                    CommonInstallCtrl_ProgressCompleted(null, EventArgs.Empty);
                }
            }

        }
        #region ProgressWithProgressCompleted-StartModification
        /// <summary>
        /// Counts finished modify-uninstall rows; when the count reaches the product count, the
        /// install phase starts on a new thread so the package work in StartWinInstallation does
        /// not run on the UI thread.
        /// </summary>
        private void ModifyUninstallCtrl_ProgressCompleted(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                TotalProgress.Value += 1;
                if (TotalProgress.Value == TotalProgress.Maximum)
                {
                    new Thread(() => StartModification(1)).Start();
                }
            }));
        }
        #endregion
        #region StartUninstallation
        /// <summary>
        /// Starts an uninstall in Uninstall mode only. Non-MSI products uninstall in parallel with
        /// one thread each, while MSI products are queued and uninstalled one at a time by
        /// UninstallMSI.
        /// </summary>
        private void StartUninstallation()
        {
            if (Global.InstlMode == InstallMode.Uninstall)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    DLdPrcntTxtBlk.Text = Common.GetResourceString("UninstallingText");
                    ProgressPanel.Children.Clear();
                    TotalProgress.Value = 0;
                    // One slot more than the product count: products fill all but the last, which
                    // the completion handlers treat as the signal for the common-files step.
                    // Example: 3 products give a maximum of 4, and the third completion, reaching
                    // 3, starts that step.
                    TotalProgress.Maximum = Global.ProductContainers.Count + 1;
                    foreach (var prc in Global.ProductContainers)
                    {
                        if (prc.Ismsi)
                            _msiProducts.Enqueue(prc);
                        else
                        {
                            var progressctrl = new ProgressControl1();
                            progressctrl.ProgressCompleted += UninstallCtrl_ProgressCompleted;
                            progressctrl.ErrorEntered += Progressctrl_ErrorEntered;
                            progressctrl.ErrorLeft += Progressctrl_ErrorLeft;
                            progressctrl.PopulateUIForUninstall(prc);
                            ProgressPanel.Children.Add(progressctrl);
                            DownloadProgressViewer.ScrollToTop();

                            var InstallationThread = new Thread(() =>
                            {
                                progressctrl.StartUninstallation();
                            });
                            InstallationThread.Start();
                        }
                    }
                }));
                // Called after the synchronous Invoke, so _msiProducts is already filled when
                // UninstallMSI reads it.
                UninstallMSI();
            }
        }
        #endregion

        #region ProgressWithProgressCompleted-StartUninstallation
        /// <summary>
        /// MSI completions add to the same TotalProgress value, so whichever product finishes last
        /// triggers the final step. If every product failed, the run ends with one message. If some
        /// failed, the IntelliSense cleanup and TouchVS still run before the run ends with another.
        /// If none failed, the common files are uninstalled on a new thread.
        /// </summary>
        private void UninstallCtrl_ProgressCompleted(object sender, EventArgs e)
        {

            this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                TotalProgress.Value += 1;
                if (TotalProgress.Value == TotalProgress.Maximum - 1)
                {
                    if (Global.ProductContainers.All(p => p.ErrorInstalled))
                    {
                        ProcessCompleted(Common.GetResourceString("ErrorAllUnInstall"), true);
                        return;
                    }
                    uninstallIntellisense();
                    OtherOps.TouchVS();
                    if (Global.ProductContainers.Any(p => p.ErrorInstalled))
                    {
                        ProcessCompleted(Common.GetResourceString("ErrorSomeUninstall"), true);
                        return;
                    }
                    ProgressPanel.Children.Clear();
                    var progressctrl = new ProgressControl1();
                    progressctrl.ProgressCompleted += CommonUninstallCtrl_ProgressCompleted;
                    progressctrl.PopulateCommonUI(false);
                    ProgressPanel.Children.Add(progressctrl);

                    var InstallationThread = new Thread(() =>
                    {
                        progressctrl.UninstallCommonFiles();
                    });
                    InstallationThread.Start();
                }
            }));
        }
        /// <summary>
        /// Removes the JavaScript IntelliSense registration for the "ASP.NET MVC" product when it
        /// is present and uninstalled without error; the same script path is unregistered for each
        /// of the three version strings passed below.
        /// </summary>
        private void uninstallIntellisense()
        {
            var prd = Global.ProductContainers.Where(p => p.PrdName == "ASP.NET MVC").FirstOrDefault();
            if (prd != null)
            {
                if (prd.ErrorInstalled==false)
                {
                    var jsIntellisensePath = Path.Combine(Misc.GetPgmFiles(), @"ComponentOne\ASP.NET MVC Edition\JsIntellisense\c1.intellisense.js");
                    RegistryOps.UpdateJsIntelliSense(jsIntellisensePath, "11.0", false);
                    RegistryOps.UpdateJsIntelliSense(jsIntellisensePath, "12.0", false);
                    RegistryOps.UpdateJsIntelliSense(jsIntellisensePath, "14.0", false);
                }
            }
        }

        /// <summary>
        /// Final step of an uninstall: with Global.InstallUninstallError unset, an empty message
        /// leads to the success page; otherwise the partial-failure message leads to the failure
        /// page.
        /// </summary>
        private void CommonUninstallCtrl_ProgressCompleted(object sender, EventArgs e)
        {
            if (!Global.InstallUninstallError)
            {
                ProcessCompleted("", true);
                return;

            }
            ProcessCompleted(Common.GetResourceString("ErrorSomeUninstall"), true);
        }
        #endregion

        #region StartInstallation
        /// <summary>
        /// Begins the install or repair phase once packages are ready. Without the common MSI
        /// nothing proceeds. Otherwise each non-MSI product gets a row and, unless flagged
        /// ErrorDownloaded, its own installation thread, and MSI products go to InstallMSI one at a
        /// time.
        /// </summary>
        private void StartInstallation()
        {
            installationStarted = true;
            // Downloaded is set by the completion handlers for the "CommonMSI" entry; if it is
            // false, the run ends with the install or repair variant of the all-failed message.
            if (!Global.CommonMSI.Downloaded)
            {
                var errorString = Global.InstlMode == InstallMode.Install ? Common.GetResourceString("InstallAllError") : Common.GetResourceString("RepairAllError");
                ProcessCompleted(errorString, true);
                return;
            }
            if (Global.InstlMode == InstallMode.Install)
            {
                // Registry set-up happens for a fresh install only, not for repair.
                RegistryOps.CreateAssemblyFolderExReg();
            }
            if (Global.InstlMode == InstallMode.Install || Global.InstlMode == InstallMode.Repair)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    ProgressPanel.Children.Clear();
                    DLdPrcntTxtBlk.Text = Common.GetResourceString("InstallStr");
                    TotalProgress.Value = 0;
                    // Same plus-one scheme as uninstall: CommonInstallCtrl_ProgressCompleted fills
                    // the last slot after the common files are installed.
                    TotalProgress.Maximum = Global.ProductContainers.Count + 1;
                    foreach (var prc in Global.ProductContainers)
                    {
                        if (prc.Ismsi)
                            _msiProducts.Enqueue(prc);
                        else
                        {
                            var progressctrl = new ProgressControl1();
                            progressctrl.ProgressCompleted += InstallCtrl_ProgressCompleted;
                            progressctrl.ErrorEntered += Progressctrl_ErrorEntered;
                            progressctrl.ErrorLeft += Progressctrl_ErrorLeft;
                            progressctrl.PopulateUI(prc);
                            ProgressPanel.Children.Add(progressctrl);
                            DownloadProgressViewer.ScrollToTop();
                            // A product whose package failed still gets a row, but no installation
                            // thread is started for it.
                            if (!prc.ErrorDownloaded)
                            {
                                var InstallationThread = new Thread(() =>
                                {
                                    progressctrl.StartInstallation();
                                });
                                InstallationThread.Start();
                            }
                        }
                    }
                }));
                // Runs after the synchronous Invoke has filled _msiProducts.
                InstallMSI();
            }
        }
        /// <summary>
        /// Uninstalls the MSI product at the head of the queue and leaves it queued;
        /// MsiUninstlCtr_ProgressCompleted dequeues it and calls back here for the next. Does
        /// nothing when the queue is empty.
        /// </summary>
        private void UninstallMSI()
        {
            if (_msiProducts != null && _msiProducts.Any())
            {
                var msiProduct = _msiProducts.FirstOrDefault();
                this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    var msiUninstlCtr = new ProgressControl1();
                    msiUninstlCtr.ProgressCompleted += MsiUninstlCtr_ProgressCompleted;
                    msiUninstlCtr.ErrorEntered += Progressctrl_ErrorEntered;
                    msiUninstlCtr.ErrorLeft += Progressctrl_ErrorLeft;
                    msiUninstlCtr.PopulateUIForUninstall(msiProduct);
                    ProgressPanel.Children.Add(msiUninstlCtr);
                    DownloadProgressViewer.ScrollToTop();
                    var InstallationThread = new Thread(() =>
                    {
                        msiUninstlCtr.StartUninstallation();
                    });
                    InstallationThread.Start();
                }));
            }
        }

        /// <summary>
        /// Same end-of-uninstall logic as UninstallCtrl_ProgressCompleted; when the final step is
        /// not due yet, it removes the finished MSI product and starts the next.
        /// </summary>
        private void MsiUninstlCtr_ProgressCompleted(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                TotalProgress.Value += 1;
                if (TotalProgress.Value == TotalProgress.Maximum - 1)
                {
                    if (Global.ProductContainers.All(p => p.ErrorInstalled))
                    {
                        ProcessCompleted(Common.GetResourceString("ErrorAllUnInstall"), true);
                        return;
                    }
                    uninstallIntellisense();
                    OtherOps.TouchVS();
                    if (Global.ProductContainers.Any(p => p.ErrorInstalled))
                    {
                        ProcessCompleted(Common.GetResourceString("ErrorSomeUninstall"), true);
                        return;
                    }
                    ProgressPanel.Children.Clear();
                    var progressctrl = new ProgressControl1();
                    progressctrl.ProgressCompleted += CommonUninstallCtrl_ProgressCompleted;
                    progressctrl.PopulateCommonUI(false);
                    ProgressPanel.Children.Add(progressctrl);

                    var InstallationThread = new Thread(() =>
                    {
                        progressctrl.UninstallCommonFiles();
                    });
                    InstallationThread.Start();
                }
                else
                {
                    _msiProducts.Dequeue();
                    UninstallMSI();
                }
            }));
        }

        /// <summary>
        /// Install counterpart of UninstallMSI. The row is built and shown for the head product,
        /// but its thread starts only if the product is not flagged ErrorDownloaded.
        /// </summary>
        private void InstallMSI()
        {
            if (_msiProducts != null && _msiProducts.Any())
            {
                var msiProduct = _msiProducts.FirstOrDefault();
                this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    var msiProgressCntrl = new ProgressControl1();
                    msiProgressCntrl.ProgressCompleted += MsiProgressCntrl_ProgressCompleted;
                    msiProgressCntrl.ErrorEntered += Progressctrl_ErrorEntered;
                    msiProgressCntrl.ErrorLeft += Progressctrl_ErrorLeft;
                    msiProgressCntrl.PopulateUI(msiProduct);
                    ProgressPanel.Children.Add(msiProgressCntrl);
                    DownloadProgressViewer.ScrollToTop();
                    var InstallationThread = new Thread(() =>
                    {
                        msiProgressCntrl.StartInstallation();
                    });
                    if (!msiProduct.ErrorDownloaded)
                        InstallationThread.Start();


                }));
            }
        }

        /// <summary>
        /// Same end-of-products logic as InstallCtrl_ProgressCompleted; otherwise the finished MSI
        /// product is dequeued and the next one is installed.
        /// </summary>
        private void MsiProgressCntrl_ProgressCompleted(object sender, EventArgs e)
        {

            this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                TotalProgress.Value += 1;
                if (TotalProgress.Value == TotalProgress.Maximum - 1)
                {
                    if (Global.ProductContainers.All(p => p.ErrorInstalled))
                    {
                        var errorString = Global.InstlMode == InstallMode.Install ? Common.GetResourceString("InstallAllError") : Common.GetResourceString("RepairAllError");
                        ProcessCompleted(errorString, true);
                        return;
                    }
                    ProgressPanel.Children.Clear();
                    var progressctrl = new ProgressControl1();
                    progressctrl.ProgressCompleted += CommonInstallCtrl_ProgressCompleted;
                    progressctrl.PopulateCommonUI(true);
                    ProgressPanel.Children.Add(progressctrl);
                    var InstallationThread = new Thread(() =>
                    {
                        progressctrl.InstallCommonFiles();
                    });
                    InstallationThread.Start();
                }
                else
                {
                    _msiProducts.Dequeue();
                    InstallMSI();
                }
            }));
        }
        /// <summary>
        /// Hides the error box on a row's ErrorLeft event; every row wired in this class shares
        /// this one box, which Progressctrl_ErrorEntered shows.
        /// </summary>
        private void Progressctrl_ErrorLeft(object sender, EventArgs e)
        {
            errormessageBox.Visibility = Visibility.Hidden;
        }

        private void Progressctrl_ErrorEntered(object sender, EventArgs e)
        {
            errormessageBox.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Runs on each non-MSI install completion. At the second-to-last slot every product has
        /// reported. If all failed, the run ends with the install or repair message; otherwise the
        /// common files are installed on a new thread and CommonInstallCtrl_ProgressCompleted
        /// handles the end. Partial failures are checked only after the common files.
        /// </summary>
        private void InstallCtrl_ProgressCompleted(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                TotalProgress.Value += 1;
                if (TotalProgress.Value == TotalProgress.Maximum - 1)
                {
                    if (Global.ProductContainers.All(p => p.ErrorInstalled))
                    {
                        var errorString = Global.InstlMode == InstallMode.Install ? Common.GetResourceString("InstallAllError") : Common.GetResourceString("RepairAllError");
                        ProcessCompleted(errorString, true);
                        return;
                    }
                    ProgressPanel.Children.Clear();
                    var progressctrl = new ProgressControl1();
                    progressctrl.ProgressCompleted += CommonInstallCtrl_ProgressCompleted;
                    progressctrl.PopulateCommonUI(true);
                    ProgressPanel.Children.Add(progressctrl);
                    var InstallationThread = new Thread(() =>
                    {
                        progressctrl.InstallCommonFiles();
                    });
                    InstallationThread.Start();
                }
            }));
        }
        /// <summary>
        /// Final step of an install, repair or modify install phase, filling the last progress
        /// slot. Any product with ErrorInstalled gives the install or repair partial-failure
        /// message; after that, Global.InstallUninstallError decides between success, an empty
        /// message, and that same message.
        /// </summary>
        private void CommonInstallCtrl_ProgressCompleted(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                // Invoke waits for the increment, but the checks that follow run on the calling
                // thread, such as the common-files thread or the thread running StartModification.
                TotalProgress.Value += 1;
            }));
            var errString = Global.InstlMode == InstallMode.Install ? Common.GetResourceString("ErrorSomeInstall") : Common.GetResourceString("ErrorSomeRepair");
            if (Global.ProductContainers.Any(p => p.ErrorInstalled))
            {
                ProcessCompleted(errString, true);
                return;
            }

            if (!Global.InstallUninstallError)
            {
                ProcessCompleted("", true);
                
                return;
            }
            ProcessCompleted(errString, true);
        }
        #endregion

        private void contactusblock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the link stored under this application resource key; Process.Start hands the
            // string to the shell, which opens it with its default handler.
            System.Diagnostics.Process.Start(Application.Current.Resources["ContactUsLink"].ToString());
        }

        private void watchVideoblk_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(Application.Current.Resources["WatchvideoLink"].ToString());
        }


        /// <summary>
        /// Flushes the global log once a second until ProcessCompleted sets OperationsCompleted;
        /// the loop checks the flag only between sleeps, so it can end up to a second after the
        /// flag is set.
        /// </summary>
        private void WriteLog()
        {
            while (!Global.OperationsCompleted)
            {
                Global.WriteLog();
                Thread.Sleep(1000);
            };

        }

        /// <summary>
        /// Ends a run: it stops the log loop, restores Modify mode for a modify so the modify pages
        /// are chosen, reports machine info, clears the transaction list, and, when threaded is
        /// true, navigates on the UI thread. Only whether msg is empty matters: empty picks the
        /// success page for the mode, anything else the failure page.
        /// </summary>
        private void ProcessCompleted(string msg = "", bool threaded = true)
        {
            Global.OperationsCompleted = true;
            if (Global.ISModifying == true)
            {
                Global.InstlMode = InstallMode.Modify;
            }
            OtherOps.SendMachineInfoToServer();
            Global.Transactions.Clear();
            // With threaded false nothing navigates; every call in this class passes true.
            if (threaded)
                this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    if (string.IsNullOrEmpty(msg))
                    {
                        // The mode here is the one after the Modify restore above, so an install
                        // phase run as part of a modify still leads to the modify pages.
                        switch (Global.InstlMode)
                        {
                            case InstallMode.Install:
                                var finishpage = new FinishPage1();
                                NavigationService.Navigate(finishpage);
                                break;
                            case InstallMode.Repair:
                                var repairSuccessPage = new RepairSuccessPage();
                                NavigationService.Navigate(repairSuccessPage);
                                break;
                            case InstallMode.Uninstall:
                                var uninstallSuccessPage = new UninstallSuccessPage();
                                NavigationService.Navigate(uninstallSuccessPage);
                                break;
                            case InstallMode.Modify:
                                var modifySuccess = new ModifySuccess();
                                NavigationService.Navigate(modifySuccess);
                                break;
                        }
                        return;
                    }
                    switch (Global.InstlMode)
                    {
                        case InstallMode.Install:
                            var installationErrorPage = new FinishPageInstallationError();
                            NavigationService.Navigate(installationErrorPage);
                            break;
                        case InstallMode.Repair:
                            var repairFailPage = new RepairFailPage();
                            NavigationService.Navigate(repairFailPage);
                            break;
                        case InstallMode.Uninstall:
                            var uninstallFailurePage = new UninstallFailurePage();
                            NavigationService.Navigate(uninstallFailurePage);
                            break;
                        case InstallMode.Modify:
                            var modifyFailurePage = new ModifyFailurePage();
                            NavigationService.Navigate(modifyFailurePage);
                            break;
                    }
                }));
        }

        /// <summary>
        /// With hide true, MainGrid is shown and ProgressGrid hidden; with the default false, the
        /// opposite.
        /// </summary>
        private void showProgress(bool hide = false)
        {
            MainGrid.Visibility = !hide ? Visibility.Hidden : Visibility.Visible;
            ProgressGrid.Visibility = !hide ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
