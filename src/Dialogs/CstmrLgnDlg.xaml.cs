/*
 * Two-button modal dialog whose result tells the caller which button was pressed: true for the
 * login button, false for the other. Setting DialogResult also closes it.
 */
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using System.Windows;

namespace GrapeCity.Installers.EvteVexWebInstaller.Dialogs
{
    public partial class CstmrLgnDlg : Window
    {
        public CstmrLgnDlg()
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
