using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;

namespace GrapeCity.Installers.EvteVexWebInstaller.Controls
{
    /// <summary>
    /// Interaction logic for ProgressControl1.xaml
    /// </summary>
    public partial class ProgressControl1 : UserControl
    {
        // Raised when the progress has completed
        internal event ProgressCompletedEventHandler ProgressCompleted;
        internal delegate void ProgressCompletedEventHandler(object sender, EventArgs e);

        // called when an error icon is entered
        internal event ErrorEnteredEventHandler ErrorEntered;
        internal delegate void ErrorEnteredEventHandler(object sender, EventArgs e);

        // Called when the mouse is leaves the error icon
        internal event ErrorLeftEventHandler ErrorLeft;
        internal delegate void ErrorLeftEventHandler(object sender, EventArgs e);


        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressControl1"/> class.
        /// </summary>
        public ProgressControl1()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(ProgressControl1_Loaded);
        }

        /// <summary>
        /// Populates the common UI.
        /// </summary>
        /// <param name="install">if set to <c>true</c> [install].</param>
        internal void PopulateCommonUI(bool install = true)
        {
            LogoImage.Source = new BitmapImage(MiscOps.GetWinBackGround("ProductImages/C1prod.png"));
            NmBlk.Text = "";
            prdprgrsbr.Maximum = install ? 14 : 7;
        }

        /// <summary>
        /// Adds the progress.
        /// </summary>
        /// <param name="message">The message.</param>
        internal void AddProgress(string message)
        {
            Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                prdprgrsbr.Value += 1;

                // Just to be safe, if message doesn't contain anything we don't refresh our textbox
                if (!string.IsNullOrEmpty(message))
                {
                    prgrsstext.Text = message;
                }
            }));
        }

        /// <summary>
        /// Succeeds the progress, or shows and logs the failure named by errorKey.
        /// </summary>
        internal void SucceedProgress(string errorKey = null)
        {
            Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                prdprgrsbr.Value = 13;
                prgrsstext.Text = Common.GetResourceString(errorKey ?? "Success");
                if (errorKey == null)
                    SuccessDownloadLabel.Visibility = Visibility.Visible;
                else
                {
                    InstallError.Visibility = Visibility.Visible;
                    prgrsstext.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff0033"));
                }

                PgrLbl.Visibility = Visibility.Hidden;
            }));
            Global.AddToXmlLog(Global.InstlMode == InstallMode.Install ? "Installing" : "Uninstalling", (errorKey == null).ToString().ToLower(), Global.AddProductNodeToLog("Common"));
            OnProgressCompleted(EventArgs.Empty);
        }

        /// <summary>
        /// Uninstalls the common files.
        /// </summary>
        internal void UninstallCommonFiles()
        {
            try
            {
                AddProgress(Common.GetResourceString("DelLicx"));
                if (!MSIOps.UninstallCommonMsi())
                    throw new Exception();

                AddProgress(Common.GetResourceString("DelShortCuts"));
                ShortCutOps.RemoveGlobalShortCuts();

                AddProgress(Common.GetResourceString("DelRootDirs"));
                DirectoryOps.DeleteC1RootFolders();

                // Remove Nuget Custom feed when uninstalling
                AddProgress(Common.GetResourceString("NuGetFeedRemove"));
                if (RegistryOps.IsNugetFeedDeletable())
                {
                    try { OtherOps.AddNugetFeed(true); } catch { }
                }

                // update Nuget path to default if Web API is part of the installation
                try
                {
                    if (Global.ProductContainers.Any(p => p.PrdName == "WebApi")) { OtherOps.UpdateNugetPath(true); }
                }
                catch { }

                AddProgress(Common.GetResourceString("RemAPIPack"));
                RegistryOps.DeleteApiPackagesReg();

                AddProgress(Common.GetResourceString("ControlPanelEntryRemove"));
                RegistryOps.MakeBaseControlPanelEntry(true);

                ShortCutOps.DeleteWin8Shortcut();
                
                OtherOps.TouchVS();
                OtherOps.CreateSamplesJsonFile();
                SucceedProgress();
            }

            catch
            {
                Global.InstallUninstallError = true;
                SucceedProgress("UnInstallationErrored");
            }
        }

        /// <summary>
        /// Installs the common files.
        /// </summary>
        internal void InstallCommonFiles()
        {
            try
            {
                XElement root = Global.AddProductNodeToLog("Common");

                AddProgress(Common.GetResourceString("UnZipping"));
                // Commencing un zip operation now - 
                if (!UnZip.UnZipFiles(Global.CommonProductContainers.FirstOrDefault(), Path.Combine(Global.DownloadLoc, "7za.exe"), true))
                    throw new Exception();

             

                AddProgress(Common.GetResourceString("InstallCommon"));
                //Installing common MSI
                if (!MSIOps.InstallCommonMsi())
                    throw new Exception();
               


                AddProgress(Common.GetResourceString("CreateShortCuts"));
                ShortCutOps.CreateWin8Shortcut();

                AddProgress(Common.GetResourceString("DelShortCuts"));
                // Deleting any old shortcut. Even if this fails, it doesn't matter. The page object will not break because of that. Hence donot
                // worry.
                try { File.Delete("C:\\Users\\Public\\Desktop\\VelteNor.lnk"); } catch { }

                AddProgress(Common.GetResourceString("InstellUpdate"));
                if (Global.ProductContainers.Any(p => p.PrdName == "ASP.NET MVC"))
                {
                    if (Global.ProductContainers.Where(p => p.PrdName == "ASP.NET MVC").FirstOrDefault().ErrorInstalled == false)
                    {
                        try
                        {
                            string jsIntellisensePath = Path.Combine(Misc.GetPgmFiles(), "VelteNor\\ASP.NET MVC Edition\\JsIntellisense\\c1.intellisense.js");
                            RegistryOps.UpdateJsIntelliSense(jsIntellisensePath, "11.0", true);
                            RegistryOps.UpdateJsIntelliSense(jsIntellisensePath, "12.0", true);
                            RegistryOps.UpdateJsIntelliSense(jsIntellisensePath, "14.0", true);
                            Global.AddToXmlLog("Updating JSIntellisense", "true", root);
                        }
                        catch (Exception ex)
                        {
                            Global.AddToXmlLog("Updating JSIntellisense", "false", root);
                            Global.AddToXmlLog("Exception", ex.Message, root);
                        }
                    }
                }
                AddProgress(Common.GetResourceString("DelAspLicx"));
                // delete ASP.NET licx
                OtherOps.DeleteAspNETLICX();


                AddProgress(Common.GetResourceString("Touching"));

                OtherOps.TouchVS();

                AddProgress(Common.GetResourceString("CreateShortCuts"));
                ShortCutOps.CreateGlobalShortCuts();

                AddProgress(Common.GetResourceString("NuGetFeedAdd"));
                if (Global.InstlMode == InstallMode.Repair)
                    OtherOps.AddNugetFeed(true);

                AddProgress(Common.GetResourceString("NuGetFeedAdd"));
                // add Nuget custom feed when installing

                try { OtherOps.AddNugetFeed(false); } catch { }

                // update Nuget path if Web API is part of the installation
                try
                {
                    if (Global.ProductContainers.Any(p => p.PrdName == "WebApi")) { OtherOps.UpdateNugetPath(false); }
                }
                catch { }

                AddProgress(Common.GetResourceString("FixDb"));
                OtherOps.ModifyC1ReportsDataPath();

                AddProgress(Common.GetResourceString("CreateEvalLicense"));
                if (Global.InstlMode != InstallMode.Repair)
                {
                    if (!Global.ISModifying)
                        OtherOps.CreateLicense();

                    AddProgress(Common.GetResourceString("ControlPanelEntryCreate"));
                    RegistryOps.MakeBaseControlPanelEntry(false);

                    AddProgress(Common.GetResourceString("CopyExe"));

                    if (!Global.ISModifying)
                        OtherOps.CopyExe();

                    AddProgress("");
                }
                OtherOps.CreateSamplesJsonFile();
                SucceedProgress();
            }
            catch
            {
                Global.InstallUninstallError = true;
                SucceedProgress("InstallationErrored");
            }
        }

        ProductContainer _prd;
        ProductWiseInstaller _prdinstaller;
        ProductWiseUninstaller _prduninstaller;

        /// <summary>
        /// Populates the UI.
        /// </summary>
        /// <param name="prd">The PRD.</param>
        internal void PopulateUI(ProductContainer prd)
        {
            _prdinstaller = new ProductWiseInstaller();
            _prdinstaller.StateChanged += new ProductWiseInstaller.StateChangedEventHandler(_prdinstaller_StateChanged);
            _prdinstaller.InstallCompleted += new ProductWiseInstaller.InstallCompletedEventHandler(_prdinstaller_InstallCompleted);

            string prdName = prd.PrdName;
            _prd = prd;
            LogoImage.Source = new BitmapImage(XmlOps.GetProductImage(prdName));
            NmBlk.Text = prd.PrdName;
            prdprgrsbr.Maximum = 10;

            //if problem with zip download of the product
            if (prd.ErrorDownloaded)
            {
                prd.ErrorInstalled = true;
                InstallError.Visibility = Visibility.Visible;
                prdprgrsbr.Value = 10;
                PgrLbl.Visibility = Visibility.Hidden;
                prgrsstext.Text = Common.GetResourceString("InstallationErrored");
                prgrsstext.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff0033"));
                OnProgressCompleted(EventArgs.Empty);
            }
        }  

        /// <summary>
        /// Populates the UI for uninstall.
        /// </summary>
        /// <param name="prd">The PRD.</param>
        internal void PopulateUIForUninstall(ProductContainer prd)
        {
            _prduninstaller = new ProductWiseUninstaller();
            _prduninstaller.StateChanged += new ProductWiseUninstaller.StateChangedEventHandler(_prduninstaller_StateChanged);
            _prduninstaller.UninstallCompleted += new ProductWiseUninstaller.UninstallCompletedEventHandler(_prduninstaller_UninstallCompleted);
            prdprgrsbr.Maximum = 7;

            string prdName = prd.PrdName;
            _prd = prd;
            LogoImage.Source = new BitmapImage(XmlOps.GetProductImage(prdName));
            NmBlk.Text = prd.PrdName;
        }

        /// <summary>
        /// Handles the UninstallCompleted event of the _prduninstaller control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        void _prduninstaller_UninstallCompleted(object sender, EventArgs e)
        {
            Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                PgrLbl.Visibility = Visibility.Hidden;
                prdprgrsbr.Value = 8;
                SuccessDownloadLabel.Visibility = _prduninstaller.Success ? Visibility.Visible : Visibility.Hidden;
                InstallError.Visibility = _prduninstaller.Success ? Visibility.Hidden : Visibility.Visible;
                prgrsstext.Text = _prduninstaller.CurrentStatus;
                prgrsstext.Foreground = _prduninstaller.Success ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00c02a")) : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff0033"));
            }));
            OnProgressCompleted(EventArgs.Empty);
        }

        /// <summary>
        /// Handles the StateChanged event of the _prduninstaller control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        void _prduninstaller_StateChanged(object sender, EventArgs e)
        {
            Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                prdprgrsbr.Value += 1;
                prgrsstext.Text    = _prduninstaller.CurrentStatus;
            }));
        }

        /// <summary>
        /// Handles the InstallCompleted event of the _prdinstaller control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        void _prdinstaller_InstallCompleted(object sender, EventArgs e)
        {
            Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                PgrLbl.Visibility = Visibility.Hidden;
                prdprgrsbr.Value = 16;
                SuccessDownloadLabel.Visibility = _prdinstaller.Success ? Visibility.Visible : Visibility.Hidden;
                InstallError.Visibility = _prdinstaller.Success ? Visibility.Hidden : Visibility.Visible;
                prgrsstext.Text = _prdinstaller.CurrentStatus;
                prgrsstext.Foreground = _prdinstaller.Success ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00c02a")) : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff0033"));
            }));
            OnProgressCompleted(EventArgs.Empty);
        }

        /// <summary>
        /// Starts the installation.
        /// </summary>
        internal void StartInstallation()
        {
            _prdinstaller.Install(_prd);
        }

        /// <summary>
        /// Starts the uninstallation.
        /// </summary>
        internal void StartUninstallation()
        {
            _prduninstaller.UnInstall(_prd);
        }

        /// <summary>
        /// Handles the StateChanged event of the _prdinstaller control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        void _prdinstaller_StateChanged(object sender, EventArgs e)
        {
            Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                prdprgrsbr.Value = prdprgrsbr.Value + 1;
                prgrsstext.Text = _prdinstaller.CurrentStatus;
            }));
        }

        /// <summary>
        /// Handles the Loaded event of the ProgressControl1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        void ProgressControl1_Loaded(object sender, RoutedEventArgs e)
        {
            // Call the BeginStoryBoard
            (this.Resources["ProgressStoryboard"] as Storyboard).Begin();
        }

        // Raises the ProgressCompleted event,
        // note the On + EventName convention
        protected virtual void OnProgressCompleted(EventArgs e)
        {
            if (ProgressCompleted != null)
                ProgressCompleted(this, e);
        }

        protected virtual void OnErrorEntered(EventArgs e)
        {
            if (ErrorEntered != null)
                ErrorEntered(this, e);
        }

        protected virtual void OnErrorLeft(EventArgs e)
        {
            if (ErrorLeft != null)
                ErrorLeft(this, e);
        }

        /// <summary>
        /// Handles the MouseEnter event of the InstallError control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void InstallError_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            OnErrorEntered(EventArgs.Empty);
        }

        /// <summary>
        /// Handles the MouseLeave event of the InstallError control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void InstallError_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            OnErrorLeft(EventArgs.Empty);
        }
    }
}
