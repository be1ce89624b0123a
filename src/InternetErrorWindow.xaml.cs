/*
 * A draggable navigation window that shows InternetErrorInfoPage; its constructor also changes two
 * process-wide settings, the default Window style and the Backspace shortcut for going back.
 */
using System.Windows;
using System.Windows.Input;
using GrapeCity.Installers.EvteVexWebInstaller.Pages;

namespace GrapeCity.Installers.EvteVexWebInstaller
{
    /// <summary>
    /// Interaction logic for InternetErrorWindow.xaml
    /// </summary>
    public partial class InternetErrorWindow
    {
        public InternetErrorWindow()
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            FrameworkElement.StyleProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata { DefaultValue = this.FindResource(typeof(Window)) });
            // BrowseBack is a static command, so removing its Backspace gesture affects every
            // navigation window; the break is needed because the collection being enumerated has
            // just changed.
            foreach (var gesture in NavigationCommands.BrowseBack.InputGestures)
            {
                if (!(gesture is KeyGesture))
                {
                    continue;
                }
                var keyGesture = gesture as KeyGesture;
                if (keyGesture.DisplayString.Equals("Backspace"))
                {
                    NavigationCommands.BrowseBack.InputGestures.Remove(keyGesture);
                    break;
                }
            }
            var errorHome = new InternetErrorInfoPage();
           this.NavigationService.Navigate(errorHome);
        }

        /// <summary>
        /// DragMove throws if the left button is no longer pressed when it runs, so that exception
        /// is ignored.
        /// </summary>
        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                try
                {
                    DragMove();
                }
                catch
                {
                    // ignored
                }
            }
        }
    }
}
