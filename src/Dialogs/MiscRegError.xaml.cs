/*
 * Two-choice dialog in which the login button returns true and the create-account button returns
 * false; either one closes the modal window.
 */
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using System.Windows;

namespace GrapeCity.Installers.EvteVexWebInstaller.Dialogs
{
    public partial class MiscRegError : Window
    {
        public MiscRegError()
        {
            InitializeComponent();
        }

        private void loginbutton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void crtaccbutton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
