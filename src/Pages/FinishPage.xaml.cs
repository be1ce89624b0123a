/*
 * Reports the end of an operation and decides where Finish leads. The message constructor marks
 * operations complete, deletes the download folder, and shows either the given error text or a
 * completion note chosen by mode. The text it stores in installationError then steers
 * btnFinish_Click. A clean install with no installed license keys continues to the license home
 * page, and every other case shuts the application down.
 */
using System;
using GrapeCity.Installers.EvteVexWebInstaller.Pages.License;

// ReSharper disable once CheckNamespace
namespace GrapeCity.Installers.EvteVexWebInstaller.Pages
{
    /// <summary>
    /// Interaction logic for FinishPage.xaml
    /// </summary>
    public partial class FinishPage
    {
        /// <summary>
        /// Stays empty unless a message is passed in. Any non-empty value blocks the license step
        /// after an install.
        /// </summary>
        private string installationError = "";

        /// <summary>
        /// Constructor to initialize components
        /// </summary>
        public FinishPage()
        {
            // Only sets up the controls: unlike the message constructor, it marks nothing complete
            // and deletes nothing. A call with no arguments binds here, because C# prefers the
            // overload without optional parameters.
            InitializeComponent();
        }

        /// <summary>
        /// constructor to initialize components
        /// </summary>
        public FinishPage(string msg = "")
        {
            InitializeComponent();
            Variables.Global.OperationsCompleted = true;
            Operations.GraphicOps.AnimateSize(450,700,Variables.AnimationMode.Medium);
            vrsntxtblk.Text = Operations.XmlOps.GetVersion();
            Operations.DirectoryOps.DeleteDir(Variables.Global.DownloadLoc);
            
            // An error message returns early, so ModifyUninstallLoc is not deleted and the
            // mode-based text below never replaces the message.
            if (!String.IsNullOrEmpty(msg))
            {
                MsgBox.Text = msg;
                installationError = msg;
                return;
            }

            if (Variables.Global.InstlMode == Variables.InstallMode.Modify)
            {
                MsgBox.Text = Operations.Common.GetResourceString("ModificationCompleted");
                Operations.DirectoryOps.DeleteDir(Variables.Global.ModifyUninstallLoc);
            }

            if (Variables.Global.InstlMode == Variables.InstallMode.Repair)
            {
                MsgBox.Text = Operations.Common.GetResourceString("RepairCompleted");
            }
        }
        
        /// <summary>
        /// Finish Button Click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFinish_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if(Variables.Global.InstlMode == Variables.InstallMode.Install && string.IsNullOrEmpty(installationError))
            {
                if (Variables.Global.ActivationProcess.GetInstalledKeyList().Length == 0)
                {
                    // Fully qualified because, inside this namespace, a bare HomePage resolves to
                    // the welcome page in Pages rather than the one in Pages.License.
                    var page = new Pages.License.HomePage();
                    NavigationService.Navigate(page);
                }
                else
                {
                    Variables.Global.ShutdownApp(true);
                }
            }
            else
            {
                Variables.Global.ShutdownApp(true);
            }
        }

        /// <summary>
        /// btn Cancel Click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ExitPage ep = new ExitPage();
            NavigationService.Navigate(ep);
        }
    }
}
