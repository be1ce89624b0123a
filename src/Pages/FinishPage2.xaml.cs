/*
 * Shows a completion message supplied by the caller, deletes the download folder and resizes like
 * the other finish pages. Exit shuts the application down. Clicking the getting-started text opens
 * the setup log from the user's Documents folder.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace GrapeCity.Installers.EvteVexWebInstaller.Pages
{
    /// <summary>
    /// Interaction logic for FinishPage.xaml
    /// </summary>
    public partial class FinishPage2
    {
        public FinishPage2(string message)
        {
            InitializeComponent();
            Operations.DirectoryOps.DeleteDir(Variables.Global.DownloadLoc);
            this.Loaded += FinishPage2_Loaded;
            vrsntxtblk.Text = Operations.XmlOps.GetVersion();
            completeTxt.Text = message;
            Operations.GraphicOps.AnimateSize(450, 900, Variables.AnimationMode.Medium);
        }
        /// <summary>
        /// Start Page Loaded Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FinishPage2_Loaded(object sender, RoutedEventArgs e)
        {            
        }        
        private void btnExit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Variables.Global.ShutdownApp(true);
        }

        private void getStartText_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Environment.SpecialFolder.Personal is the user's Documents folder. Process.Start on
            // a file path opens the file with the program associated with its extension.
            Process.Start(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "EvteVexInstaller.log"));
        }
    }
}
