using System.Windows;
using System.Windows.Controls;
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;

namespace GrapeCity.Installers.EvteVexWebInstaller.Pages.License
{
    /// <summary>
    /// Interaction logic for PurchaseActivatePage.xaml
    /// </summary>
    public partial class PurchaseActivatePage : System.Windows.Controls.Page
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PurchaseActivatePage"/> class.
        /// </summary>
        public PurchaseActivatePage()
        {
            this.InitializeComponent();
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
        /// Handles the Click event of the btnCommunity control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnCommunity_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://community.example/");
        }
    }
}
