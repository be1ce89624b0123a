using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Installers.EvteVexWebInstaller.Controls
{
    /// <summary>
    /// Interaction logic for DtiMessageBoxWithScrollBar.xaml: a message box whose text area holds eight lines.
    /// </summary>
    public partial class DtiMessageBoxWithScrollBar : Window
    {
        /// <summary>
        /// header and message are texts, not keys. scrollable gives the text area a scroll bar when the
        /// text is longer than eight lines (else it is cut); override8Lines lifts the eight-line limit.
        /// </summary>
        public DtiMessageBoxWithScrollBar(string header, string message, MessageBoxButton buttons, bool scrollable, bool override8Lines)
        {
            InitializeComponent();
            Title = header;
            MessageText.Text = message;
            MessageViewer.VerticalScrollBarVisibility = scrollable ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
            if (!override8Lines)
                MessageViewer.MaxHeight = 8 * MessageText.FontSize * MessageText.FontFamily.LineSpacing;
            if (buttons == MessageBoxButton.YesNo)
                OkButton.Content = "Yes";
            else
                NoButton.Visibility = Visibility.Collapsed;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
