/*
 * Handles the last step of a website activation. It shows the key and authorization number held in
 * Global.ActivationProcess and takes the activation code the user types. It then runs the
 * activation process with these values as a quoted command line. Success moves on to
 * PurchaseActivatePage, and failure shows the process's error text. The window size from before
 * this page enlarged it is cached so that Back can restore it.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;

namespace GrapeCity.Installers.EvteVexWebInstaller.Pages.License
{
  /// <summary>
  /// Interaction logic for WebsiteActivationPage.xaml
  /// </summary>
  public partial class WebsiteActivationPage:Page
  {
    /// <summary>
    /// Main window size captured before the AnimateSize call in the constructor, restored by
    /// btnBack_Click.
    /// </summary>
    private double cachedHeight;
    private double cachedWidth;
    public WebsiteActivationPage()
    {
      this.InitializeComponent();
      cachedHeight = ((App)Application.Current).MainWindow.Height;
      cachedWidth = ((App)Application.Current).MainWindow.Width;
      GraphicOps.AnimateSize(533, 900,
                             AnimationMode.Medium);
      vrsntxtblk.Text = XmlOps.GetVersion();
      txtKey.Text = Global.ActivationProcess.UserDetail.Key;
      txtAuthNum.Text = Global.ActivationProcess.AuthorizationNumber;
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      Global.ShutdownApp(false);
    }

    private void btnBack_Click(object sender, RoutedEventArgs e)
    {
      GraphicOps.AnimateSize(cachedHeight, cachedWidth, AnimationMode.None);
      NavigationService.GoBack();
    }

    private void btnNext_Click(object sender, RoutedEventArgs e)
    {
      // Stored on the shared activation state first, because the /au value below joins it to the
      // authorization number as number:code.
      Global.ActivationProcess.ActivationCode = txtActCode.Text;

      string args = string.Empty;
      // Each value is quoted separately so spaces or quotes in a name or company stay inside one
      // argument.
      args = "/as:" + QuoteArgument(Global.ActivationProcess.UserDetail.Key)
             + " /u:" + QuoteArgument(Global.ActivationProcess.UserDetail.Name)
             + " /c:" + QuoteArgument(Global.ActivationProcess.UserDetail.CompanyName)
             + " /au:" + QuoteArgument(Global.ActivationProcess.AuthorizationNumber +
             ":" + Global.ActivationProcess.ActivationCode);

      if (Global.ActivationProcess.StartProcess(args))
      {
        PurchaseActivatePage success = new PurchaseActivatePage();
        NavigationService.Navigate(success);
      }
      else
      {
        Common.ShowOk("Error", "FailedToActivateHeading", false,
                      Global.ActivationProcess.GetErrorMessageString(),
                      override8Lines: true);
      }
    }

    private static string QuoteArgument(string value)
    {
      // Follows Windows command-line parsing rules: backslashes before a quote are doubled and the
      // quote is escaped, so a\"b becomes a\\\"b; null becomes an empty pair of quotes.
      string escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
      // Trailing backslashes are doubled so they do not escape the closing quote, turning C:\dir\
      // into "C:\dir\\".
      escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
      return "\"" + escaped + "\"";
    }

    private void ErrorDataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
    {
      // Process data events arrive on a thread-pool thread, so each line is shown through the
      // Dispatcher, and every line opens its own error box.
      this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
        () =>
        {
          Common.ShowOk("Error", string.Empty, false, e.Data, override8Lines: true);
        }
        ));
    }
    private void OutputDataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
    {
      this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
        () =>
        {
          Common.ShowOk("Error", string.Empty, false, e.Data, override8Lines: true);
        }
        ));
    }
  }
}
