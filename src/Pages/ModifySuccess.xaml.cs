/*
 * Once constructed, this page applies the same lnkTxt layout, download-folder deletion, version
 * text and AnimateSize call as ModifyFailurePage. Its handlers open the mailtosalesassistance
 * string or the ContactUsLink resource through the shell, or call Global.ShutdownApp(false).
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using GrapeCity.Installers.EvteVexWebInstaller.Operations;

namespace GrapeCity.Installers.EvteVexWebInstaller.Pages
{
    /// <summary>
    /// Interaction logic for ModifySuccess.xaml
    /// </summary>
    public partial class ModifySuccess : Page
    {
        public ModifySuccess()
        {
            InitializeComponent();
            lnkTxt.Margin = new Thickness(0, 50, 463.034, 0);
            lnkTxt.Height = 35;
            Grid.SetRowSpan(lnkTxt, 2);
            // The folder is deleted during construction, so its contents are gone before the user
            // can use this page.
            DirectoryOps.DeleteDir(Variables.Global.DownloadLoc);
            vrsntxtblk.Text = XmlOps.GetVersion();
            GraphicOps.AnimateSize(450, 900, Variables.AnimationMode.Medium);
        }

        private void getStartText_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(Common.GetResourceString("mailtosalesassistance"));
        }

        private void contactusblock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ContactUsLink comes from the application-wide resource dictionary, while the other
            // link comes from Common.GetResourceString.
            System.Diagnostics.Process.Start(System.Windows.Application.Current.Resources["ContactUsLink"].ToString());

        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Variables.Global.ShutdownApp(false);
        }
    }
}
