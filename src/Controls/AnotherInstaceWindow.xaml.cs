using System.Windows;

namespace GrapeCity.Installers.EvteVexWebInstaller.Controls
{
    /// <summary>
    /// Interaction logic for AnotherInstaceWindow.xaml: shown by App when a second copy is started.
    /// </summary>
    public partial class AnotherInstaceWindow : Window
    {
        public AnotherInstaceWindow()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
