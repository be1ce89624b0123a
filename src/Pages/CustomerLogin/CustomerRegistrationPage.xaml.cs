/*
 * Registration page of the installer. It reads the account form on the UI thread and shows a
 * progress view. It then runs the registration service call on a worker thread. When the service
 * raises ProgressCompleted, the handler moves back to the dispatcher and acts on the result fields
 * the call filled in: on success it opens the login page, otherwise it restores the form and shows
 * a dialog chosen by the result code. A cancel flag shared between the cancel button and the
 * handler stops late results from acting. A proxy checkbox opens a proxy dialog and clears the
 * stored proxy settings when unchecked.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using Application = System.Windows.Application;
using Page = System.Windows.Controls.Page;
using System.Diagnostics;
using GrapeCity.Installers.EvteVexWebInstaller.Dialogs;
using GrapeCity.Installers.EvteVexWebInstaller.Pages;


namespace GrapeCity.Installers.EvteVexWebInstaller.Pages.CustomerLogin
{
  /// <summary>
  /// Interaction logic for CustomerRegistrationPage.xaml
  /// </summary>
  public partial class CustomerRegistrationPage:Page
  {
    /// <summary>
    /// RegisterUser writes these result fields on the registration thread as out arguments.
    /// Serv1op_ProgressCompleted reads them later on the UI thread.
    /// </summary>
    private int _outcustID = 0;
    private Boolean _registered = false;
    /// <summary>
    /// Created by the first Register call and reused on later attempts.
    /// </summary>
    private ServiceOneCustomerInteractionOps _serv1op;
    private string _outCode = string.Empty; 
    private string _outsvcMsg = string.Empty;
    private bool _onInternet = true;

    private string _outCustID;
    private string _outcustFName;
    private string _outcustLName;
    private string _outcustCName;
    private Boolean _loginSuccess = false;
    private int _outCustID1;
    /// <summary>
    /// Set by the progress cancel button. The completion handler checks it so that a result
    /// arriving after cancel only restores the form.
    /// </summary>
    private bool _cancelled = false;
    private Thread _regThread;
    private Thread _lginthread;

    private System.Collections.Generic.List<int> _proxytxtbloks=
               new int[] { 9, 11, 13 }.ToList();
    private System.Collections.Generic.List<int> _proxytxtboxs=
               new int[]{10, 12, 14}.ToList();
    public CustomerRegistrationPage()
    {
      this.InitializeComponent();
      // Passing true shows the form at size 850 and hides the progress grid.
      showProgress(true);
      
      
                   
      this.Loaded +=new RoutedEventHandler(CustomerRegistrationPage_Loaded);
      // Runs synchronously during construction. The proxy panel is visible only when this check
      // reports no connection.
      _onInternet = ServiceInteractionOps.CheckIfOnInternet();

      ProxyPanel.Visibility = _onInternet
                                ? Visibility.Hidden
                                : Visibility.Visible;
      vrsntxtblk.Text = vrsntxtblk1.Text = XmlOps.GetVersion();



    }
    void CustomerRegistrationPage_Loaded(object sender, RoutedEventArgs e)
    {
      Storyboard pgStb = (Storyboard)this.Resources["ProgressStoryboard"];
      pgStb.Begin();

    }
    /// <summary>
    /// hide=true gives size 850 with the form visible and progress hidden. hide=false gives size
    /// 700 with progress visible.
    /// </summary>
    private void showProgress(bool hide=false)
    {
      GraphicOps.AnimateSize(hide ? 850 : 700, 1000, AnimationMode.Medium);
      Grid1.Visibility = !hide ? Visibility.Hidden : Visibility.Visible;
      ProgressGrid.Visibility = !hide ? Visibility.Visible : Visibility.Hidden;
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      ExitPage exitPage = new ExitPage();
      NavigationService.Navigate(exitPage);
    }

    private void btnbck_Click(object sender, RoutedEventArgs e)
    {
      CustomerSignIn signInPage = new CustomerSignIn();
      NavigationService.Navigate(signInPage);
    }
    private void bckTxtBlk_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
     // Reuses the back button logic. That handler ignores its arguments, so null is fine here.
     btnbck_Click(null, null) ;
    }
    private void CreatAcc_Click(object sender, RoutedEventArgs e)
    {
      // IsChecked is a nullable bool, so an indeterminate box counts as false.
      Global.SendVSOSDetails = detailsCheckBox.IsChecked==true ? true:false;
      _cancelled = false;
      // Fields are read here, before the thread starts, because controls may only be touched on
      // the dispatcher thread.
      string fName = fnmBox.Text.Trim();
      string lName = lnmBox.Text.Trim();
      string phn = phnBox.Text.Trim();
      string company = cmpBox.Text.Trim();
      string eml = emlBox.Text.Trim();
      string passwrd = regPasswrdBox.RegPasswrdBox.Password;
      showProgress(false);

      // The lambda captures the local copies, so the worker never reads controls directly.
      _regThread = new Thread((() => { Register(fName, lName, phn, company, eml, passwrd); }));
      _regThread.Start();

      
    }

    private void Register(string fName,string lName,string phone,string company,string email,string password)
    {
     
      if (_serv1op == null)
      {
        _serv1op = new ServiceOneCustomerInteractionOps();
      }
      // Removing before adding keeps exactly one subscription on the reused service, so each
      // attempt runs the handler once.
      _serv1op.ProgressCompleted -= Serv1op_ProgressCompleted;
      _serv1op.ProgressCompleted += Serv1op_ProgressCompleted;

      // Blocks the worker thread until the service returns. The out values land in the page
      // fields.
      _serv1op.RegisterUser(fName, lName, phone, company, email, password, out _outCode, out _outcustID, out _outsvcMsg, out _registered);    
      
    }

    void Serv1op_ProgressCompleted(object sender, EventArgs e)
    {
      // The event may come from the worker thread. Invoke marshals to the UI thread before
      // controls and NavigationService are used.
      this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
      {
        if (_cancelled)
        {
          showProgress(true);
          return;
        }
        if (_registered)
                {
                    // Email and password are read again from the controls and handed to the
                    // login-from-registration page.
                    string email = emlBox.Text.Trim();
                    string password = regPasswrdBox.RegPasswrdBox.Password;
              CustomerLoginFromReg loginFromRegPage = new CustomerLoginFromReg(email, password);
              NavigationService.Navigate(loginFromRegPage);
          }
                else
                {
          showProgress(true);

                    // Code "0" shows the general error dialog and "2" shows the email-exists
                    // dialog. Each navigates to sign-in only when its dialog returns true. Any
                    // other code just leaves the form visible.
                    if (_outCode == "0")
                    {
            MiscRegError regErrorDialog = new MiscRegError();
            if (regErrorDialog.ShowDialog() == true)
                        {
              CustomerSignIn signInPage = new CustomerSignIn();
              NavigationService.Navigate(signInPage);
                        }
                    }
                    if (_outCode == "2")
                    {
            EmailExists emailExistsDialog = new EmailExists();
            if (emailExistsDialog.ShowDialog() == true)
            {
              CustomerSignIn signInPage = new CustomerSignIn();
              NavigationService.Navigate(signInPage);
            }
          }
          
                }

      }));
    }
    private void _serv1op_ProgressCompleted(object sender, EventArgs e)
         {      
           
            // Restores the form view when the cancel flag is set. Otherwise it does nothing.
            if (_cancelled)
            {
              showProgress(true);
              return;
            }

           
    }
    private void OsInfoPanel_MouseEnter(object sender, MouseEventArgs e)
    {
      osInfoText.Visibility = Visibility.Visible;
    }

    private void OsInfoPanel_MouseLeave(object sender, MouseEventArgs e)
    {
      osInfoText.Visibility = Visibility.Hidden;
    }
    private void contactusblock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Starts the process for the contact link stored in application resources.
      Process.Start(Application.Current.Resources["ContactUsLink"].ToString());
    }
    private void btnInstall_Click(object sender, RoutedEventArgs e)
    {
      
    }
    private void CrtAccBlk_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
    }
    private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Opens the proxy dialog with fromcheck=false, meaning it was opened from this link rather
      // than the checkbox.
      ShowProxy(false);
    }
    private void btnCancel1_Click(object sender, RoutedEventArgs e)
    {
      // The flag is set before aborting, so a completion already queued on the dispatcher returns
      // early.
      _cancelled = true;
      if (_regThread!=null)
           {
               _regThread.Abort();
           }         
      if (_lginthread != null)
           {
               _lginthread.Abort();
           }
      // Then leaves through the exit page, the same way the main cancel button does.
      btnCancel_Click(null, null);
    }
    private void crtAccblk_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
    {
      CustomerSignIn signInPage = new CustomerSignIn();
      NavigationService.Navigate(signInPage);
    }
    private void prxyCheck_Checked(object sender, RoutedEventArgs e)
    {
      // When a proxy URI is already stored, checking the box does not reopen the dialog.
      if(!string.IsNullOrEmpty(Global.ProxyUri))
        return;
        // The new thread immediately marshals back to the dispatcher in ShowProxy.
        Thread proxyThread = new Thread(() => ShowProxy(true));
        proxyThread.Start();
     
    }
    private void ShowProxy(bool fromcheck=true)
    {
      this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
      {
        ProxyDlg proxyDialog = new ProxyDlg(fromcheck);
        // A false dialog result unchecks the box. Unchecking raises prxyCheck_Unchecked, which
        // clears the proxy globals.
        if (proxyDialog.ShowDialog() == false)
        {
          prxyCheck.IsChecked = false;
        }

      }));
    }

    private void prxyCheck_Unchecked(object sender, RoutedEventArgs e)
    {
      string empty = string.Empty;
      // The URI and both credential values are cleared together.
      Global.DomainUserPassword = empty;
      Global.DomainUser = empty;
      Global.ProxyUri = empty;
    }
  }
}
