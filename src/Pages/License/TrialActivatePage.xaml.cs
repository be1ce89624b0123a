using System.Diagnostics;
using System.Windows;
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using System.Windows.Documents;

namespace GrapeCity.Installers.EvteVexWebInstaller.Pages.License
{
    /// <summary>
    /// Interaction logic for TrialActivatePage.xaml
    /// </summary>
    public partial class TrialActivatePage : System.Windows.Controls.Page
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TrialActivatePage"/> class.
        /// </summary>
        public TrialActivatePage()
        {
            InitializeComponent();
            GraphicOps.AnimateSize(615, 900,AnimationMode.Medium);
            this.vrsntxtblk.Text = XmlOps.GetVersion();
            TrialHeading1Txt.Visibility = TrialHeading2Txt.Visibility = btnJoin.Visibility = Visibility.Hidden;
            GraphicOps.AnimateSize(415, 900,AnimationMode.Medium);
        }

        /// <summary>
        /// Handles the Click event of the Hyperlink control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(Common.GetResourceString("CheckSite"));
        }

        /// <summary>
        /// Handles the Click event of the Hyperlink control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        void Hyperlink_Click_2(object sender, RoutedEventArgs e)
        {
            Process.Start("mailto:" + Common.GetResourceString("EmailString"));
        }

        /// <summary>
        /// Handles the Click event of the Hyperlink control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Hyperlink_Click_1(object sender, RoutedEventArgs e)
        {
            Process.Start(Common.GetResourceString("ChatLink"));
        }

        /// <summary>
        /// Handles the Click event of the btnCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Global.ShutdownApp(false);
        }

        /// <summary>
        /// Handles the Click event of the btnJoin control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnJoin_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(Common.GetResourceString("JoinString"));
        }
    }
}
