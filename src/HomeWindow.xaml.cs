/*
 * The main navigation window: after the same style and Backspace setup as the error window, it
 * picks its first page from Global.InstlMode, which App.ReadArgs set before this window exists.
 */
using GrapeCity.Installers.EvteVexWebInstaller.Pages;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using System.Windows;
using System.Windows.Input;

namespace GrapeCity.Installers.EvteVexWebInstaller
{
    /// <summary>
    ///     Interaction logic for HomeWindow.xaml
    /// </summary>
    public partial class HomeWindow
    {
        public HomeWindow()
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            FrameworkElement.StyleProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata { DefaultValue = this.FindResource(typeof(Window)) });
            // Removing Backspace from the static BrowseBack command stops the key from navigating
            // back in any window; breaking out is required after changing the collection being
            // enumerated.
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
            // Uninstall, Modify and Repair all open ModifyOptionPage; only Install, the default
            // when no mode flag was given, opens ProductSelectionPage. These entries go to
            // InstallMessage, not to the XML log.
            if (Global.InstlMode != InstallMode.Install)
            {
                Global.AddToLog("Installer mode", "Change/Repair/Uninstall");
                var modOptions = new ModifyOptionPage();
                this.NavigationService.Navigate(modOptions);
            }
            else
            {
                Global.AddToLog("Installer mode", "Install");
                var selectionPage = new ProductSelectionPage();
                this.NavigationService.Navigate(selectionPage);
            }
        }

        /// <summary>
        /// Lets the window be dragged with the left button; the exception DragMove raises when the
        /// button is already up is ignored.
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
