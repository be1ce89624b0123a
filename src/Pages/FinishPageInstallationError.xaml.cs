/*
 * Shows a fixed error page after setup fails. It deletes the download folder and resizes, then
 * offers the setup log, a sales link, the ContactUsLink resource and Exit.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace GrapeCity.Installers.EvteVexWebInstaller.Pages
{
    /// <summary>
    /// Interaction logic for FinishPage.xaml
    /// </summary>
    public partial class FinishPageInstallationError
    {
        public FinishPageInstallationError()
        {
            InitializeComponent();
            Operations.DirectoryOps.DeleteDir(Variables.Global.DownloadLoc);
            vrsntxtblk.Text = Operations.XmlOps.GetVersion();
            Operations.GraphicOps.AnimateSize(450, 900, Variables.AnimationMode.Medium);            
        }

        private void getStartText_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Opens the "mailtosalesprob" resource, not the "mailtosales" resource that the
            // success pages open.
            Process.Start(Operations.Common.GetResourceString("mailtosalesprob"));
        }

        private void contactusblock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Process.Start(System.Windows.Application.Current.Resources["ContactUsLink"].ToString());
        }

        private void btnExit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Called without the true argument that the finish pages pass.
            Variables.Global.ShutdownApp();
        }

        private void btnViewLog_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Opens the same log path that FinishPage2 opens, built from the user's Documents
            // folder.
            Process.Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),"EvteVexInstaller.log"));
        }
    }
}
