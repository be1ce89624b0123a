/*
 * Signs a customer in with an email and password handed over from a registration step, running the
 * lookup on a worker thread while a progress storyboard plays. The constructor only stores the
 * credentials and waits for Loaded. The Loaded handler starts
 * ServiceOneCustomerInteractionOps.GetCustomerID, whose out parameters land in this page's fields.
 * When the ops object raises ProgressCompleted, the handler reads those fields. On success it
 * writes a UID document to the registry and moves to ProgressPage, otherwise it shows the login
 * error dialog.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;

using System.Diagnostics;

using System.Windows.Controls;
using GrapeCity.Installers.EvteVexWebInstaller.Dialogs;

namespace GrapeCity.Installers.EvteVexWebInstaller.Pages.CustomerLogin
{
  /// <summary>
  /// Interaction logic for CustomerLoginFromReg.xaml
  /// </summary>
  public partial class CustomerLoginFromReg :System.Windows.Controls.Page
  {
    /// <summary>
    /// Credentials from the constructor, passed to the worker call once the page has loaded.
    /// </summary>
    private string _eMail = string.Empty;
    private string _password = string.Empty;
    /// <summary>
    /// Filled by GetCustomerID through out parameters on the worker thread;
    /// CustomerOps_ProgressCompleted reads them afterwards.
    /// </summary>
    private string _outCode = string.Empty;
    private int _outcustID = 0;
    private string _outcustFName = string.Empty;
    private string _outcustLName = string.Empty;
    private string _outcustCName = string.Empty;
    private string _outsvcMsg = string.Empty;
    private Boolean _loginSuccess = false;
    public CustomerLoginFromReg(string email, string password)

    {
      this.InitializeComponent();
      _eMail = email;
      _password = password;
      GraphicOps.AnimateSize(700, 1000, Variables.AnimationMode.Medium);
      // The login starts from Loaded rather than here, so it begins only once the page is shown.
      this.Loaded += CustomerLoginFromReg_Loaded;                                                



    }
    void CustomerLoginFromReg_Loaded(object sender, RoutedEventArgs e)
    {
      vrsntxtblk1.Text = XmlOps.GetVersion();
      Storyboard pgStb = (Storyboard)this.Resources["ProgressStoryboard"];
      pgStb.Begin();

      ServiceOneCustomerInteractionOps customerOps = new ServiceOneCustomerInteractionOps();
      // Subscribed before the thread starts so a completion raised by the worker is not missed.
      customerOps.ProgressCompleted += new ServiceOneCustomerInteractionOps.ProgressCompletedEventHandler(CustomerOps_ProgressCompleted);
      // The fields themselves are passed as out arguments, so the results are written straight
      // into this page's state as GetCustomerID assigns them.
      Thread loginThread = new Thread((() => { customerOps.GetCustomerID(_password, _eMail, out _outCode, out _outcustID, out _outcustFName, out _outcustLName, out _outcustCName, out _outsvcMsg, out _loginSuccess); }));
      loginThread.Start();

    }
    void CustomerOps_ProgressCompleted(object sender, EventArgs e)
    {
       if (_loginSuccess)
       {
         string machineId = RegistryOps.GetWebInstallerKey();
         // The stored record pairs this machine's installer key with the customer's ID and names,
         // stamped with the local time as text.
         RegistryOps.CreateUID(XmlOps.CreateUIDDoc(new System.Collections.Generic.List<XmlContainer>() { 
                          new XmlContainer(){Name="MachineID",Val=machineId},
                          new XmlContainer(){Name="CustomerID",Val=_outcustID.ToString()},
                           new XmlContainer(){Name="CustomerFName",Val=Misc.SetUnknown(_outcustFName)},
                            new XmlContainer(){Name="CustomerLName",Val=Misc.SetUnknown(_outcustLName)},
                             new XmlContainer(){Name="CustomerCName",Val=Misc.SetUnknown(_outcustCName)},
                              new XmlContainer(){Name="LastUpdateDate",Val=DateTime.Now.ToString()}}));

         // ProgressCompleted may arrive off the UI thread, so navigation is marshalled through the
         // Dispatcher; Invoke blocks the caller until the delegate has run.
         this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
         {
           ProgressPage progressPage = new ProgressPage();
           NavigationService.Navigate(progressPage);
                 
         }));


     }
       else
       {
         // Same marshalling for the error dialog; ShowDialog is modal, so the calling thread waits
         // until the user closes it.
         this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
         {
           MiscLoginerr loginErrorDialog = new MiscLoginerr();
           loginErrorDialog.ShowDialog();
         }));
       }
    }
    private void contactus1block_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Opens whatever the ContactUsLink application resource holds with the shell's default
      // handler.
      Process.Start(Application.Current.Resources["ContactUsLink"].ToString());
    }
    private void btnCancel1_Click(object sender, RoutedEventArgs e)
    {

    }
  }
}
