/*
 * Collects a proxy address, user name and password, prefilled from the shared Global settings. On
 * start it writes the non-empty entries back to Global and hands off to Common.StartInstallation
 * with this page's navigation service. Cancel shuts the app down, and the contact block opens a
 * link held in application resources.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;

namespace GrapeCity.Installers.EvteVexWebInstaller.Pages
{
    /// <summary>
    /// Interaction logic for InternetErrorInfoPage.xaml
    /// </summary>
    public partial class InternetErrorInfoPage : Page
    {
        public InternetErrorInfoPage()
        {
            InitializeComponent();
            // Prefilling runs on Loaded, so the boxes show the Global values current when the page
            // is displayed, not when it was constructed.
            this.Loaded += InternetErrorInfoPage_Loaded;
        }

        private void InternetErrorInfoPage_Loaded(object sender, RoutedEventArgs e)
        {
            GraphicOps.AnimateSize(600, 900, AnimationMode.None);
            if (!string.IsNullOrEmpty(Global.ProxyUri))
            {
                string proxy = Global.ProxyUri;
                PrxyUrlBx.Text = proxy.StartsWith("http") ? proxy : string.Format("http://{0}", proxy);
            }
            if (!string.IsNullOrEmpty(Global.DomainUser))
            {
                PrxyUsrBx.Text = Global.DomainUser;
            }
            if (!string.IsNullOrEmpty(Global.DomainUserPassword))
            {
                prxypasswrd.RegPasswrdBox.Password = Global.DomainUserPassword;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Global.ShutdownApp(false);
        }

        private void btnStartInstall_Click(object sender, RoutedEventArgs e)
        {
            // An empty box leaves the stored Global value untouched, so clearing a field does not
            // erase an earlier value. Text fields are trimmed, but the password is stored exactly
            // as typed.
            if (!string.IsNullOrEmpty(PrxyUrlBx.Text))
            {
                Global.ProxyUri = PrxyUrlBx.Text.Trim();
            }
            if (!string.IsNullOrEmpty(PrxyUsrBx.Text))
            {
                Global.DomainUser = PrxyUsrBx.Text.Trim();
            }
            if (!string.IsNullOrEmpty(prxypasswrd.RegPasswrdBox.Password))
            {
                Global.DomainUserPassword = prxypasswrd.RegPasswrdBox.Password;
            }
            Common.StartInstallation(false, NavigationService);
        }

        private void contactusblock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The URL comes from the ContactUsLink application resource and is opened through the
            // shell.
            System.Diagnostics.Process.Start(System.Windows.Application.Current.Resources["ContactUsLink"].ToString());
        }
    }
}
