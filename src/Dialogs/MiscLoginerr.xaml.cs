/*
 * Two-choice dialog in which the login button closes it with DialogResult true and the
 * create-account button with false, so the caller can pick the next step.
 */
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using System.Windows;

namespace GrapeCity.Installers.EvteVexWebInstaller.Dialogs
{
    public partial class MiscLoginerr : Window
    {
        public MiscLoginerr()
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
