/*
 * Dialog that edits the proxy URI, domain user and password kept in Global, filled in from those
 * fields when it opens.
 */
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using System;
using System.Windows;

namespace GrapeCity.Installers.EvteVexWebInstaller.Dialogs
{
    public partial class ProxyDlg : Window
    {
        /// <summary>
        /// When true, cancelling clears all three Global proxy values and returns false; when
        /// false, cancel leaves them unchanged and returns true.
        /// </summary>
        private bool _fromCheck;

        public ProxyDlg( bool fromCheck = true)
        {
            InitializeComponent();
            PrxyUrlBx.Text = Global.ProxyUri;
            PrxyUsrBx.Text = Global.DomainUser;
            prxypasswrd.RegPasswrdBox.Password = Global.DomainUserPassword;
            _fromCheck = fromCheck;
        }

        private void cnBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_fromCheck)
            {
                string empty = string.Empty; ;
                Global.DomainUserPassword = empty;
                Global.DomainUser = empty;
                Global.ProxyUri = empty;
                DialogResult = false;
            }
            else
            {
                DialogResult = true;
            }
        }

        private void svBtn_Click(object sender, RoutedEventArgs e)
        {
            // The URI and user name are trimmed, while the password is stored exactly as typed.
            Global.ProxyUri = PrxyUrlBx.Text.Trim();
            Global.DomainUser = PrxyUsrBx.Text.Trim();
            Global.DomainUserPassword = prxypasswrd.RegPasswrdBox.Password;
            DialogResult = true;
        }
    }
}
