/*
 * Once constructed, this page lays out lnkTxt in code, deletes the folder at Global.DownloadLoc,
 * shows the version from XmlOps and calls GraphicOps.AnimateSize. Its click handlers open a mail
 * resource string, the ContactUsLink resource or the EvteVexInstaller.log file through the shell,
 * or call Global.ShutdownApp.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Controls;
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using System.Windows;

namespace GrapeCity.Installers.EvteVexWebInstaller.Pages
{
    /// <summary>
    /// Interaction logic for ModifyFailurePage.xaml
    /// </summary>
    public partial class ModifyFailurePage : Page
    {
        public ModifyFailurePage()
        {
            InitializeComponent();
            // These assignments run after InitializeComponent, so they override the XAML layout of
            // lnkTxt; a row span of 2 lets it reach into the next grid row.
            lnkTxt.Margin = new Thickness(0,50,463.034,0);
            lnkTxt.Height = 35;
            Grid.SetRowSpan(lnkTxt, 2);
            DirectoryOps.DeleteDir(Global.DownloadLoc);
            vrsntxtblk.Text = XmlOps.GetVersion();

            GraphicOps.AnimateSize(450, 900, AnimationMode.Medium);


        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(Common.GetResourceString("mailtosales"));

        }

        private void contactusblock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(System.Windows.Application.Current.Resources["ContactUsLink"].ToString());

        }

        private void btnViewLog_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The log path is the Personal folder plus a fixed file name, and Process.Start opens
            // it with the shell's handler for .log files.
            System.Diagnostics.Process.Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "EvteVexInstaller.log"));
        }

        private void btnExit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.ShutdownApp(false);
        }
    }
}
