/*
 * A pass-through page. After a one-second pause it sets the product list for a modify install,
 * then navigates straight on to ProgressPage once it has loaded.
 */
namespace GrapeCity.Installers.EvteVexWebInstaller.Pages
{
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using GrapeCity.Installers.EvteVexWebInstaller.Operations;
    using GrapeCity.Installers.EvteVexWebInstaller.Variables;

    /// <summary>
    /// Interaction logic for TempPage.xaml
    /// </summary>
    public partial class TempPage
    {
        public TempPage()
        {
            this.InitializeComponent();
            // Blocks the calling thread for one second before the Loaded handler is attached.
            Thread.Sleep(1000);
            this.Loaded += this.TempPage_Loaded;
        }

        private void TempPage_Loaded(object sender, RoutedEventArgs e)
        {
            GraphicOps.AnimateSize(700, 900, AnimationMode.Medium);
            this.vrsntxtblk.Text = XmlOps.GetVersion();
            // Global.ProductContainers is set from Global.ModifyInstallProducts before
            // ProgressPage is created.
            Global.ProductContainers = Global.ModifyInstallProducts;

            // Gets the navigation service of this page.
            var navigationWindow = NavigationService.GetNavigationService(this);

            // Navigates to the next page.
            var objPage = new ProgressPage();
            // Navigation happens in Loaded because a page's NavigationService is null until the
            // page is hosted in a navigation container.
            this.NavigationService.Navigate(objPage);
        }
    }
}
