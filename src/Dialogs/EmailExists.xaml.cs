/*
 * Dialog whose two buttons both close it with DialogResult true, so the caller cannot tell them
 * apart by the result.
 */
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using System.Windows;

namespace GrapeCity.Installers.EvteVexWebInstaller.Dialogs
{
    public partial class EmailExists : Window
    {
        public EmailExists()
        {
            InitializeComponent();
        }

        private void loginbutton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void fpsbutton_Click(object sender, RoutedEventArgs e)
        {
            var url = Common.GetResourceString("PassWordRecoveryUrl");
            // Process.Start passes the URL from the resources to the shell, which opens it in the
            // default browser.
            System.Diagnostics.Process.Start(url);
            DialogResult = true;
        }
    }
}
