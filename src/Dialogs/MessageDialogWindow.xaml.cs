/*
 * Modal message box that shows the given text; OK closes it with true.
 */
using System.Windows;

namespace GrapeCity.Installers.EvteVexWebInstaller.Dialogs
{
    /// <summary>
    /// Interaction logic for MessageDialogWindow.xaml
    /// </summary>
    public partial class MessageDialogWindow : Window
    {
        public MessageDialogWindow(string message)
        {
            InitializeComponent();
            // This is set after InitializeComponent because the text block exists only once the
            // markup is loaded.
            MsgTxtblk.Text = message;
        }

        private void okbutton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

    }
}
