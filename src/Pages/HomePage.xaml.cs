/*
 * Welcome page that asks for consent to send environment details before setup continues. The
 * constructor checks login, starts the size animation, shows the version and sets the starting
 * visibility: the consent box is checked and shown, while the proceed button and the web and chat
 * links are hidden. Installing stores the consent choice in Global and moves to product selection;
 * Cancel goes to the exit confirmation page.
 */
using System.Diagnostics;
using GrapeCity.Installers.EvteVexWebInstaller.Operations;


namespace GrapeCity.Installers.EvteVexWebInstaller.Pages
{
    /// <summary>
    /// Interaction logic for HomePage.xaml
    /// </summary>
    public partial class HomePage
    {
        ///<summary>
        /// Constructor to initialize the controls
        /// </summary>
        public HomePage()
        {            
            InitializeComponent();
            LoginOps.IsLoginRequired();
            Operations.GraphicOps.AnimateSize(600,900,Variables.AnimationMode.Medium);
            vrsntxtblk.Text = XmlOps.GetVersion();
            // Consent starts checked, so the user must clear the box to opt out.
            detailsCheckBox.IsChecked = true;
            detailsCheckBox.Visibility = System.Windows.Visibility.Visible;
            VSOSText1.Visibility = System.Windows.Visibility.Visible;
            btnProceedInstall.Visibility = System.Windows.Visibility.Hidden;
            ChatLinkText.Visibility = System.Windows.Visibility.Hidden;
            ChatLinkImage.Visibility = System.Windows.Visibility.Hidden;
            WebLinkImage.Visibility = System.Windows.Visibility.Hidden;
            WebLinkText.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// btninstall click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnInstall_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Comparing the nullable IsChecked with true turns an indeterminate (null) state into
            // false, so consent is recorded only for an explicit check.
            Variables.Global.SendVSOSDetails = detailsCheckBox.IsChecked == true;
            var productSelPage = new ProductSelectionPage();                                
            NavigationService.Navigate(productSelPage);            
        }
        
        /// <summary>
        /// btncancel click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ExitPage ep = new ExitPage();
            NavigationService.Navigate(ep);
        }

        private void Weblink_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Process.Start(System.Windows.Application.Current.Resources["CheckSite"].ToString());
        }

        private void ChatLink_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Process.Start(System.Windows.Application.Current.Resources["ChatLink"].ToString());
        }

        private void EmailLink_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Prefixing "mailto:" makes the shell open the default mail client, with the
            // EmailString resource as the recipient.
            Process.Start("mailto:" + System.Windows.Application.Current.Resources["EmailString"].ToString());
        }

        private void btnProceedInstall_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Passing nulls has no effect on the result because btnInstall_Click reads neither
            // argument. Both buttons record consent and navigate the same way.
            btnInstall_Click(null, null);
        }                
    }
}
