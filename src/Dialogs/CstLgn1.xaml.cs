/*
 * Modal choice dialog in which the login button closes it with DialogResult true and the other
 * button with false; the caller reads this result from ShowDialog.
 */
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using System.Windows;

namespace GrapeCity.Installers.EvteVexWebInstaller.Dialogs
{
    public partial class CstLgn1 : Window
    {
        public CstLgn1()
        {
            InitializeComponent();
        }

        private void loginbutton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void crtbutton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
