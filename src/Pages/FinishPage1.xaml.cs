/*
 * Shows the success page once an operation ends. The constructor repositions the link text block,
 * deletes the download folder and starts the size animation. When the page loads, the completion
 * text and the getting-started line are chosen from InstlMode and ISModifying. The links open the
 * "mailtosales" resource and the ContactUsLink resource through the shell, and Exit shuts the
 * application down.
 */
using System.Diagnostics;
using System.Windows;

namespace GrapeCity.Installers.EvteVexWebInstaller.Pages
{
    /// <summary>
    /// Interaction logic for FinishPage.xaml
    /// </summary>
    public partial class FinishPage1
    {
        public FinishPage1()
        {
            InitializeComponent();
            // Gives the link a fixed margin and height and lets it span rows 1 and 2. It therefore
            // overlaps the getting-started text in row 1 and reaches into the star-sized row 2.
            lnkTxt.Margin = new Thickness(0, 50, 463.034, 0);
            lnkTxt.Height = 35;
            System.Windows.Controls.Grid.SetRowSpan(this.lnkTxt, 2);
            Operations.DirectoryOps.DeleteDir(Variables.Global.DownloadLoc);
            // The text choices wait for Loaded rather than running in the constructor, so they
            // read InstlMode as it stands when the page is shown.
            this.Loaded += FinishPage1_Loaded;
            vrsntxtblk.Text = Operations.XmlOps.GetVersion();
            Operations.GraphicOps.AnimateSize(450,900,Variables.AnimationMode.Medium);
        }
        /// <summary>
        /// Start Page Loaded Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FinishPage1_Loaded(object sender, RoutedEventArgs e)
        {
            var props = Operations.LicenseOperations.GetLicenseKeys();
            
            switch (Variables.Global.InstlMode)
            {
                case Variables.InstallMode.Install:
                    // A plain install keeps the XAML text and the getting-started line. Only an
                    // install flagged as modifying switches to the modification message and hides
                    // that line.
                    if (Variables.Global.ISModifying)
                    {
                        completeTxt.Text = Operations.Common.GetResourceString("ModificationCompleted");
                        getStartText.Visibility = System.Windows.Visibility.Hidden;
                    }
                    break;
                case Variables.InstallMode.Repair:
                    completeTxt.Text = Operations.Common.GetResourceString("RepairSuccessTxt");
                    getStartText.Visibility = System.Windows.Visibility.Hidden;
                    break;
                case Variables.InstallMode.Uninstall:
                    completeTxt.Text = Operations.Common.GetResourceString("UninstallationCompleted");
                    getStartText.Visibility = System.Windows.Visibility.Hidden;
                    break;
                case Variables.InstallMode.Modify:
                    completeTxt.Text = Operations.Common.GetResourceString("ModificationCompleted");
                    getStartText.Visibility = System.Windows.Visibility.Hidden;
                    break;
            }
        }

        private void btnExit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Variables.Global.ShutdownApp(true);
        }

        private void TextBlock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Process.Start(Operations.Common.GetResourceString("mailtosales"));
        }

        private void contactusblock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Process.Start(System.Windows.Application.Current.Resources["ContactUsLink"].ToString());
        }
    }
}
