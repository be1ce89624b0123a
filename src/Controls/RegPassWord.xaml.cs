using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Installers.EvteVexWebInstaller.Controls
{
    /// <summary>
    /// Interaction logic for RegPassWord.xaml
    /// </summary>
    public partial class RegPassWord : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RegPassWord"/> class.
        /// </summary>
        public RegPassWord()
        {
            InitializeComponent();
            Tag = string.Empty;
        }

        /// <summary>
        /// Handles the PasswordChanged event of the RegPasswrdBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        void RegPasswrdBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            Tag = ((PasswordBox)sender).Password;
        }
    }
}
