/*
 * Shows the repair-failure screen. On construction it lays out the link text, deletes the download
 * folder and resizes the window. Its handlers open a problem mail link, the contact page or the
 * installer log, or shut the app down.
 */
namespace GrapeCity.Installers.EvteVexWebInstaller.Pages
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    using GrapeCity.Installers.EvteVexWebInstaller.Operations;
    using GrapeCity.Installers.EvteVexWebInstaller.Variables;

    /// <summary>
    /// Interaction logic for RepairFailPage.xaml
    /// </summary>
    public partial class RepairFailPage
    {
        public RepairFailPage()
        {
            this.InitializeComponent();
            // The link text is positioned in code and spans two rows of its grid.
            this.lnkTxt.Margin = new Thickness(0, 50, 463.034, 0);
            this.lnkTxt.Height = 35;
            Grid.SetRowSpan(this.lnkTxt, 2);
            // Downloaded files are removed as soon as the page is created, whichever button the
            // user clicks afterward.
            DirectoryOps.DeleteDir(Global.DownloadLoc);
            this.vrsntxtblk.Text = XmlOps.GetVersion();
            GraphicOps.AnimateSize(450, 900, AnimationMode.Medium);
        }

        private void getStartText_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Process.Start hands the resource string to the shell, so a mailto value launches the
            // mail client.
            Process.Start(Common.GetResourceString("mailtosalesrepprb"));
        }

        private void contactusblock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start(Application.Current.Resources["ContactUsLink"].ToString());
        }

        private void btnViewLog_Click(object sender, RoutedEventArgs e)
        {
            // Opens EvteVexInstaller.log from the user's Personal (Documents) folder with the
            // program the shell associates with it.
            Process.Start(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "EvteVexInstaller.log"));
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Global.ShutdownApp(false);
        }
    }
}
