using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using System.Diagnostics;
using System.Windows.Threading;

namespace GrapeCity.Installers.EvteVexWebInstaller.Pages.License
{
    /// <summary>
    /// Interaction logic for PhoneActivationPage.xaml
    /// </summary>
    public partial class PhoneActivationPage : System.Windows.Controls.Page
    {
        double cachedHeight, cachedWidth;

        /// <summary>
        /// Initializes a new instance of the <see cref="PhoneActivationPage"/> class.
        /// </summary>
        public PhoneActivationPage()
        {
            InitializeComponent();
            cachedHeight = ((App)Application.Current).MainWindow.Height;
            cachedWidth = ((App)Application.Current).MainWindow.Width;
            GraphicOps.AnimateSize(550, 900,AnimationMode.Medium);
            this.vrsntxtblk.Text = XmlOps.GetVersion();
            this.txtKey.Text = Global.ActivationProcess.UserDetail.Key;
            this.txtAuthNum.Text = Global.ActivationProcess.AuthorizationNumber;
        }

        /// <summary>
        /// Handles the Click event of the btnCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Global.ShutdownApp(false);
        }

        /// <summary>
        /// Handles the Click event of the btnNext control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            Global.ActivationProcess.ActivationCode = txtActCode.Text;

            string args = string.Empty;

            args = "/as:" + QuoteArgument(Global.ActivationProcess.UserDetail.Key) + " /u:" + QuoteArgument(Global.ActivationProcess.UserDetail.Name) +
                     " /c:" + QuoteArgument(Global.ActivationProcess.UserDetail.CompanyName) + " /au:" +
                     QuoteArgument(Global.ActivationProcess.AuthorizationNumber +
                     ":" + Global.ActivationProcess.ActivationCode);

            if (Global.ActivationProcess.StartProcess(args))
            {
                PurchaseActivatePage activationComplete = new PurchaseActivatePage();
                this.NavigationService.Navigate(activationComplete);
            }
            else
                Common.ShowOk("FailedToActivateHeading", "", true, Common.GetResourceString("FailedToActivateHeading"), true, false);
        }

        /// <summary>
        /// Quotes a value so that it is passed as a single command-line argument.
        /// </summary>
        /// <param name="value">The value to quote.</param>
        private static string QuoteArgument(string value)
        {
            string escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
            return "\"" + escaped + "\"";
        }

        #region Start Process Event Handler

        /// <summary>
        /// Handles the DataReceived event of the ErrorDataReceived control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Diagnostics.DataReceivedEventArgs"/> instance containing the event data.</param>
        private void ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate
            {
                Common.ShowOk("Error", "", true, e.Data, true);
            }));
        }

        /// <summary>
        /// Handles the Exited event of the activation process.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ActivationExited(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate
            {
                PurchaseActivatePage activationComplete = new PurchaseActivatePage();
                this.NavigationService.Navigate(activationComplete);
            }));
        }

        /// <summary>
        /// Handles the Click event of the btnBack control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            GraphicOps.AnimateSize(cachedHeight, cachedWidth, AnimationMode.None);
            this.NavigationService.GoBack();
        }
        #endregion
    }
}
