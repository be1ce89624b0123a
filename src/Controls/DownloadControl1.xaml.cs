using System.IO;
using System.Windows.Controls;
using System.Windows.Media;

namespace GrapeCity.Installers.EvteVexWebInstaller.Controls
{
    /// <summary>
    /// Interaction logic for DownloadControl1.xaml: one line of ProgressPage, the file name and its percent.
    /// </summary>
    public partial class DownloadControl1 : UserControl
    {
        public DownloadControl1(string downloadLoc)
        {
            InitializeComponent();
            DownloadLoc = downloadLoc;
            FileNameText.Text = Path.GetFileName(downloadLoc);
        }

        /// <summary>
        /// The local file this line reports on; ProgressPage finds the line by it.
        /// </summary>
        public string DownloadLoc { get; }

        internal void DownloadSuccess()
        {
            DownloadProgressLabel.Content = "100 %";
            DownloadProgressLabel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00c02a"));
        }

        internal void DownloadFailure()
        {
            DownloadProgressLabel.Content = "Failed";
            DownloadProgressLabel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff0033"));
        }
    }
}
