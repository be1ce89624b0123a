/*
 * Confirms whether the user really wants to leave setup. Exit writes the choice with a timestamp
 * to the XML log and shuts the application down. Cancel first raises Exited, then returns to the
 * product selection page in Install mode or to the modify options page in Uninstall, Repair or
 * Modify mode. Two text links open, through the shell, the "mailtosales" resource string and the
 * ContactUsLink application resource.
 */
using System;
using System.Linq;
using System.Diagnostics;

// ReSharper disable once CheckNamespace
namespace GrapeCity.Installers.EvteVexWebInstaller.Pages
{
    /// <summary>
    /// Interaction logic for ExitPage.xaml
    /// </summary>
    public partial class ExitPage
    {
        /// <summary>
        /// Constructor to initialize form components
        /// </summary>
        public ExitPage()
        {
            InitializeComponent();
            // Shows the version string in the footer, then starts the size animation with 450 and
            // 900 at the same medium speed the other pages use.
            vrsntxtblk.Text = Operations.XmlOps.GetVersion();
            Operations.GraphicOps.AnimateSize(450,900,Variables.AnimationMode.Medium);
        }

        internal delegate void ExitedEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Internal event with eventhandler to listen push event from cancelbox.xaml.cs
        /// </summary>
        internal event ExitedEventHandler Exited;

        /// <summary>
        /// Button Exit Click Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Variables.Global.AddToXmlLog("User choose to exit", DateTime.Now.ToString());
            Variables.Global.ShutdownApp();
        }

        /// <summary>
        /// Button exitCancel Click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExitCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Exited listeners run before navigation, while this page is still current. For an
            // InstlMode value that the switch does not list, the event is still raised but the
            // page does not change.
            OnExited(EventArgs.Empty);

            switch (Variables.Global.InstlMode)
            {
                case Variables.InstallMode.Install:
                    ProductSelectionPage ps = new ProductSelectionPage();                    
                    NavigationService.Navigate(ps);
                    break;
                case Variables.InstallMode.Uninstall:
                case Variables.InstallMode.Repair:
                case Variables.InstallMode.Modify:
                    ModifyOptionPage mp = new ModifyOptionPage();
                    NavigationService.Navigate(mp);
                    break;
            }
        }

        /// <summary>
        /// hyperlink Events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBlock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Process.Start(Operations.Common.GetResourceString("mailtosales"));
        }

        /// <summary>
        /// The null-conditional invoke means raising the event with no subscribers does nothing.
        /// Derived pages can override this method to hook the raise.
        /// </summary>
        protected virtual void OnExited(EventArgs e)
        {
            Exited?.Invoke(this, e);
        }

        private void contactusblock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Process.Start(System.Windows.Application.Current.Resources["ContactUsLink"].ToString());
        }
    }
}
