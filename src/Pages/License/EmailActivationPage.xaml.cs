/*
 * Completes offline activation. The page shows the key and authorization number already held by
 * Global.ActivationProcess. It then takes the reply authorization number and activation code the
 * user received, and passes all of them to the activation process as one argument string. On
 * success it moves on to PurchaseActivatePage. Back restores the window size saved at construction
 * and returns to the previous page.
 */
namespace GrapeCity.Installers.EvteVexWebInstaller.Pages.License
{
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using GrapeCity.Installers.EvteVexWebInstaller.Operations;
    using GrapeCity.Installers.EvteVexWebInstaller.Variables;

    /// <summary>
    /// Interaction logic for EmailActivationPage.xaml
    /// </summary>
    public partial class EmailActivationPage
    {
        private double cachedHeight;
        private double cachedWidth;

        public EmailActivationPage()
        {
            this.InitializeComponent();
            // The main window size is captured before AnimateSize changes it, so btnBack_Click can
            // put it back.
            this.cachedHeight = ((App)Application.Current).MainWindow.Height;
            this.cachedWidth = ((App)Application.Current).MainWindow.Width;
            GraphicOps.AnimateSize(600, 900, AnimationMode.Medium);
            this.vrsntxtblk.Text = XmlOps.GetVersion();
            this.txtKey.Text = Global.ActivationProcess.UserDetail.Key;
            this.txtAuthNum.Text = Global.ActivationProcess.AuthorizationNumber;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Global.ShutdownApp(false);
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // The typed reply overwrites the authorization number that was shown when the page
            // opened.
            Global.ActivationProcess.AuthorizationNumber = this.txtAuthNumReply.Text;
            Global.ActivationProcess.ActivationCode = this.txtActCode.Text;
            var param = string.Empty;
            // With key K, name N, company C, reply A and code X, the argument is "/as:K /u:N /c:C
            // /au:A:X". The values are inserted without quotes.
            param = "/as:" + Global.ActivationProcess.UserDetail.Key + " /u:" + Global.ActivationProcess.UserDetail.Name +
                        " /c:" + Global.ActivationProcess.UserDetail.CompanyName + " /au:" + Global.ActivationProcess.AuthorizationNumber + ":" +
                        Global.ActivationProcess.ActivationCode;

            if (Global.ActivationProcess.StartProcess(param))
            {
                var p = new PurchaseActivatePage();
                this.NavigationService.Navigate(p);
            }
            else
            {
                // On failure the page stays open and the entered values remain in their boxes.
                Common.ShowOk("Error", "FailedToActivateHeading", true, string.Empty, false);
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            GraphicOps.AnimateSize(this.cachedHeight, this.cachedWidth, AnimationMode.None);
            NavigationService.GoBack();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("mailto:activate@vendor.example");
        }
    }
}
