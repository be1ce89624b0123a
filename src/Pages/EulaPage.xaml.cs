/*
 * Code-behind for the license page. It shows the version, resizes the window and sends the user
 * back to product selection, to the exit page, or on to the progress page. It only goes on to the
 * progress page once the license box is ticked. Two checkboxes copy their state into Global flags
 * as the user changes them or moves on.
 */
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GrapeCity.Installers.EvteVexWebInstaller.Pages
{
    public partial class EulaPage : Page
    {
        public EulaPage()
        {
            InitializeComponent();
            // The version text comes from XmlOps rather than from the XAML, so it is filled in
            // each time a page instance is built.
            vrsntxtblk.Text = XmlOps.GetVersion();

            // Passes 730 and 900 to AnimateSize with the Medium mode, so the window changes size
            // whenever this page is created.
            GraphicOps.AnimateSize(730, 900, AnimationMode.Medium);
            // This page shows the back button and hides the second start button.
            btnbackInstall.Visibility = Visibility.Visible;
            btnStartInstall1.Visibility = Visibility.Hidden;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ExitPage exitPage = new ExitPage();
            this.NavigationService.Navigate(exitPage);
        }

        private void btnStartInstall_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so comparing with true treats an unset (null) box the
            // same as unticked and blocks navigation.
            if (cbLicenseAgreeement.IsChecked == true)
            {
                // A null (indeterminate) details box also gives false here, and the flag is only
                // written when the user actually proceeds.
                Global.SendVSOSDetails = (detailsCheckBox.IsChecked == true) ? true : false;
                ProgressPage progressPage = new ProgressPage();
                this.NavigationService.Navigate(progressPage);
            }
            else
            {
                // Both arguments are resource keys, not the text itself.
                Common.ShowOk("AgreementNotCheckedHeader", "AgreementNotCheckedMsg");


            }
        }
        private void btnbackInstall_Click(object sender, RoutedEventArgs e)
        {
            ProductSelectionPage selectionPage = new ProductSelectionPage();
            this.NavigationService.Navigate(selectionPage);
        }

		private void contactusblock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			System.Diagnostics.Process.Start(Application.Current.Resources["ContactUsLink"].ToString());
		}

        private void OsInfoPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            // The info text appears only while the pointer is over the panel, and the leave
            // handler below hides it again.
            osInfoText.Visibility = Visibility.Visible;
        }

        private void OsInfoPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            osInfoText.Visibility = Visibility.Hidden;
        }

		private void whatsThisBlk_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
            System.Diagnostics.Process.Start(Application.Current.Resources["LoggerDetailsLink"].ToString());
        }

        private void sendInfoCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Unlike SendVSOSDetails, this flag follows the checkbox at once, on every check and
            // uncheck.
            Global.LogUserData = true;
        }

        private void sendInfoCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            Global.LogUserData = false;
        }
    }
}
