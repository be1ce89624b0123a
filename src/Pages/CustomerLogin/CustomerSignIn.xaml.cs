/*
 * A sign-in page with three entry points. The parameterless constructor checks connectivity and
 * shows the proxy panel when offline. The two-string constructor starts a login as soon as the
 * page loads. The one-string constructor checks connectivity without touching the proxy panel.
 * Each login runs on a worker thread that calls the customer service synchronously, with out
 * arguments bound to this page's fields. The service's completion event marshals back to the UI
 * thread to read those fields: on success it stores the customer record and goes to the progress
 * page, and on failure the message prefix picks a dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Media.Animation;
using System.Threading;
using System.Windows.Threading;
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
namespace GrapeCity.Installers.EvteVexWebInstaller.Pages.CustomerLogin
{
    /// <summary>
    /// Interaction logic for CustomerSignIn.xaml
    /// </summary>
    public partial class CustomerSignIn : Page
    {
        /// <summary>
        /// Filled by the connectivity check in the constructors; only the parameterless one uses it
        /// to set proxy panel visibility.
        /// </summary>
        bool _onInternet = false;
        List<int> _proxytbrows = new int[] { 5, 7, 9 }.ToList<int>();
        List<int> _proxytbxrow = new int[] { 6, 8, 10 }.ToList<int>();
        /// <summary>
        /// These result fields are written by reference through GetCustomerID's out arguments on
        /// the login thread and read on the UI thread in SvcOps_ProgressCompleted. Until written,
        /// the customer ID is -1 and the strings are empty.
        /// </summary>
        bool _loginSuccess = false;
        int _outCustID = -1;
        string _outCode = string.Empty;
        string _outcustFName = string.Empty;
        string _outcustLName = string.Empty;
        string _outcustCName = string.Empty;
        string _outsvcMsg = string.Empty;

        /// <summary>
        /// Set by the cancel path so that a completion callback arriving afterwards only restores
        /// the form; each new sign-in resets it.
        /// </summary>
        bool _loginThreadAborted = false;
        Thread _loginthread;

        /// <summary>
        /// Credentials given to the two-string constructor and read by its Loaded handler when the
        /// login thread starts.
        /// </summary>
        string _sentuserName = string.Empty;
        string _sentPassword = string.Empty;

        bool _proxyChecked = false;
        public CustomerSignIn()
        {
            InitializeComponent();
            showProgress(true);
            vrsntxtblk.Text = vrsntxtblk1.Text = XmlOps.GetVersion();
            Loaded += CustomerSignIn_Loaded;
            _onInternet = ServiceInteractionOps.CheckIfOnInternet();
            ProxyPanel.Visibility = _onInternet ? Visibility.Hidden : Visibility.Visible;
            GraphicOps.AnimateSize(720, 1000, AnimationMode.Medium);
        }

        /// <summary>
        /// Skips showProgress and the connectivity check; the login starts from Loaded, once the
        /// page is in the visual tree.
        /// </summary>
        public CustomerSignIn(string userName, string password)
        {
            InitializeComponent();
            _sentuserName = userName;
            _sentPassword = password;
            Loaded += new RoutedEventHandler(CustomerSignIn_LoadedWithCredentials);
        }

        private void CustomerSignIn_LoadedWithCredentials(object sender, RoutedEventArgs e)
        {
            (Resources["ProgressStoryboard"] as Storyboard).Begin();
            showProgress(false);
            // Login takes the password first, so the fields are passed in that order.
            _loginthread = new Thread(() => Login(this._sentPassword, this._sentuserName));
            _loginthread.Start();
        }

        public CustomerSignIn(string userName)
        {
            InitializeComponent();
            showProgress(true);
            Loaded += CustomerSignIn_Loaded;
            bool connected = ServiceInteractionOps.CheckIfOnInternet();
            this._onInternet = connected;
            GraphicOps.AnimateSize(800, 920, AnimationMode.Medium);
        }

        private void CustomerSignIn_Loaded(object sender, RoutedEventArgs e)
        {
            (Resources["ProgressStoryboard"] as Storyboard).Begin();
        }

        /// <summary>
        /// With hide true the form grid shows, the progress grid hides and the window animates to
        /// 800. With false the progress grid shows and the window goes to 700. Logins start with
        /// false and finish or cancel with true.
        /// </summary>
        private void showProgress(bool hide = false)
        {
            GraphicOps.AnimateSize(hide ? 800 : 700, 1000, AnimationMode.Medium);
            Grid1.Visibility = !hide ? Visibility.Hidden : Visibility.Visible;
            ProgressGrid.Visibility = !hide ? Visibility.Visible : Visibility.Hidden;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ExitPage exitpage = new ExitPage();
            NavigationService.Navigate(exitpage);
        }

        private void useProxyCheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Opens the password recovery address by passing it to explorer.exe as an argument, with a
        /// hidden window style.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Process explorer = new Process();
            explorer.EnableRaisingEvents = true;
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.FileName = "explorer.exe";
            startInfo.Arguments = Common.GetResourceString("PassWordRecoveryUrl");
            explorer.StartInfo = startInfo;
            explorer.Start();
        }

        private void useProxyCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void signInbutton_Click(object sender, RoutedEventArgs e)
        {
            Global.SendVSOSDetails = detailsCheckBox.IsChecked == true ? true : false;
            showProgress(false);
            string password = lgnPasswrdBox.RegPasswrdBox.Password;
            string userName = emlBox.Text.Trim();
            _loginThreadAborted = false;
            // The box values are copied into locals on the UI thread, because the worker thread
            // must not read WPF controls.
            _loginthread = new Thread(() => Login(password, userName));
            _loginthread.Start();
        }

        /// <summary>
        /// Runs on the worker thread, where GetCustomerID blocks. A fresh service object per
        /// attempt keeps handlers from piling up across retries.
        /// </summary>
        private void Login(string password, string userName)
        {
            
            ServiceOneCustomerInteractionOps svcOps = new ServiceOneCustomerInteractionOps();
            svcOps.ProgressCompleted += new ServiceOneCustomerInteractionOps.ProgressCompletedEventHandler(SvcOps_ProgressCompleted);
            svcOps.GetCustomerID(password, userName, out _outCode, out _outCustID, out _outcustFName, out _outcustLName,out _outcustCName, out _outsvcMsg, out _loginSuccess);
        }

        private void SvcOps_ProgressCompleted(object sender, EventArgs e)
        {
            // Invoke runs the delegate on the UI thread, which owns the controls and
            // NavigationService. It blocks the raising thread until the delegate returns,
            // including any modal dialog shown inside.
            Dispatcher.Invoke(DispatcherPriority.Background, (Action)(() =>
                 {
                     showProgress(true);
                     // The form is restored before this check, so a cancelled login still leaves
                     // the form visible.
                     if (_loginThreadAborted) return;
                     if (_loginSuccess)
                     {
                         // The saved record holds the machine ID, the customer ID, the three names
                         // passed through Misc.SetUnknown and the local time of this update.
                         string machID = RegistryOps.GetWebInstallerKey();
                         var doc = XmlOps.CreateUIDDoc
                             (
                             new Containers.XmlContainer[] 
                                { new Containers.XmlContainer(){Name = "MachineID",Val = machID},
                                 new Containers.XmlContainer(){Name = "CustomerID",Val = _outCustID.ToString()},
                                  new Containers.XmlContainer(){Name = "CustomerFName",Val = Misc.SetUnknown(_outcustFName)},
                                 new Containers.XmlContainer(){Name = "CustomerLName",Val = Misc.SetUnknown (_outcustLName)},
                                 new Containers.XmlContainer(){Name = "CustomerCName",Val = Misc.SetUnknown(this._outcustCName)},
                                new Containers.XmlContainer(){Name = "LastUpdateDate",Val = DateTime.Now.ToString()}
                                }.ToList<Containers.XmlContainer>());
                         RegistryOps.CreateUID(doc);
                         ProgressPage progressPage = new ProgressPage();
                         NavigationService.Navigate(progressPage);
                     }
                     else
                     {
                         // The trimmed, lower-cased service message picks the case: "user…" or
                         // "password…" each get their own dialog, and anything else gets a general
                         // one. In the first two, only a true result stays on this page; false or
                         // null leads to registration or to the recovery link.
                         if (_outsvcMsg.Trim().ToLower().StartsWith("user"))
                         {
                             var result = new Dialogs.CstmrLgnDlg().ShowDialog();
                             if (result == true) return;
                             CustomerRegistrationPage registerPage = new CustomerRegistrationPage();
                             NavigationService.Navigate(registerPage);
                         }
                         else if (_outsvcMsg.Trim().ToLower().StartsWith("password"))
                         {
                             var result = new Dialogs.CstLgn1 ().ShowDialog();
                             if (result == true) return;
                             PasswrdForgotBlk_MouseLeftButtonDown(null, null);
                         }
                         else
                         {
                             // Here the sense is reversed: only an explicit false opens
                             // registration, while true or null stays on this page.
                             var result = new Dialogs.MiscLoginerr().ShowDialog();
                             if (result == false)
                             {
                                 CustomerRegistrationPage registerPage = new CustomerRegistrationPage();
                                 NavigationService.Navigate(registerPage);
                             }
                         }
                     }
                 }));
        }

        private void btnbck_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }

        private void contactusblock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start(System.Windows.Application.Current.Resources["ContactUsLink"].ToString());
        }

        private void OsInfoPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            osInfoText.Visibility = Visibility.Visible;
        }

        private void OsInfoPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            osInfoText.Visibility = Visibility.Hidden;
        }

        private void PasswrdForgotBlk_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start(Common.GetResourceString("PassWordRecoveryUrl"));
        }

        private void CrtAccBlk_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CustomerRegistrationPage registerPage = new CustomerRegistrationPage();
            NavigationService.Navigate(registerPage);
        }

        private void TextBlock_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            Process.Start(Common.GetResourceString("RegDwnldStr2"));
        }

        /// <summary>
        /// The flag is set before the abort so that a completion callback already queued on the
        /// dispatcher returns early. The null-conditional call skips the abort when no login was
        /// started.
        /// </summary>
        private void btnCancel1_Click(object sender, RoutedEventArgs e)
        {
            _loginThreadAborted = true;
            _loginthread?.Abort();
            showProgress(true);
            btnCancel_Click(null, null);
        }

        private void TextBlock_MouseLeftButtonDown_2(object sender, MouseButtonEventArgs e)
        {
            ShowProxy(false);
        }

        /// <summary>
        /// prxyCheck_Checked calls this from a background thread, so the dialog is shown through
        /// the Dispatcher. A false result unchecks the box, which runs prxyCheck_Unchecked and
        /// clears the stored proxy settings. The text link passes fromcheck as false.
        /// </summary>
        private void ShowProxy(bool fromcheck = true)
        {
            Dispatcher.Invoke(DispatcherPriority.Background, (Action)(() =>
            {
                var result = new Dialogs.ProxyDlg(fromcheck).ShowDialog();
                if (result == false)
                {
                    prxyCheck.IsChecked = false;
                }
            }));

        }

        private void TextBlock_MouseLeftButtonDown_3(object sender, MouseButtonEventArgs e)
        {
            CustomerRegistrationPage registerPage = new CustomerRegistrationPage();
            NavigationService.Navigate(registerPage);
        }

        /// <summary>
        /// Returns at once when a proxy URI is already stored, so checking again keeps the saved
        /// settings. Otherwise the dialog is dispatched from a new thread, and this handler returns
        /// before the dialog appears.
        /// </summary>
        private void prxyCheck_Checked(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(Global.ProxyUri)) return;
            Thread confThread = new Thread(() => ShowProxy(true));
            confThread.Start();
        }

        /// <summary>
        /// Clearing ProxyUri also means the next check reopens the proxy dialog.
        /// </summary>
        private void prxyCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            var empty = string.Empty;
            Global.DomainUserPassword = empty;
            Global.DomainUser = empty;
            Global.ProxyUri = empty;
            _proxyChecked = false;
        }
    }

}
