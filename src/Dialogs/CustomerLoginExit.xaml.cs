/*
 * Yes/no confirmation dialog in which both buttons share one handler, and only the button named
 * "yesbutton" returns true.
 */
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Installers.EvteVexWebInstaller.Dialogs
{
    public partial class CustomerLoginExit : Window
    {
        public CustomerLoginExit()
        {
            InitializeComponent();
        }


        private void button_Click(object sender, RoutedEventArgs e)
        {
            var operation = "NO";
            // If the sender is not a Button, the cast throws and the answer stays "NO", so the
            // dialog closes with false.
            try
            {
                var btn = (Button)sender;
                operation = btn.Name == "yesbutton" ? "YES" : "NO";
            }
            catch
            {
            }

            DialogResult = operation == "YES" ? true : false;
        }
    }
}
