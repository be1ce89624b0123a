/*
 * Offers maintenance actions (modify, repair, uninstall, register or cancel) for installed
 * products. The constructor extracts an embedded interop DLL next to the running assembly and
 * shows the version. It enables repair and uninstall only when Common.PopulateProductsForUninstall
 * succeeds. Each action handler sets Global.InstlMode first and then runs the same gate checks: it
 * offers to close open windows, requires Visual Studio to be closed, and requires no MSI to be
 * running. Modify then navigates to ProductSelectionPage, while repair and uninstall go straight
 * to ProgressPage.
 */
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Shapes;
using GrapeCity.Installers.EvteVexWebInstaller.Controls;
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;


namespace GrapeCity.Installers.EvteVexWebInstaller.Pages
{
    /// <summary>
    /// Interaction logic for ModifyOptionPage.xaml
    /// </summary>
    public partial class ModifyOptionPage : Page
    {
        
        public ModifyOptionPage()
        {
            InitializeComponent();
           // The DLL is written into the executing assembly's directory. A failed extraction only
           // shows an error, and construction continues.
           if (!Xtraction.ExtractResourceByName(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "GrapeCity.Installers.EvteVexWebInstaller.dll.Interop.SHDocVw.dll", "Interop.SHDocVw.dll", false))
            {
                Common.ShowOk("Error", "Noresource", false, "Interop.SHDocVw.dll", true);
            }
            vrsntxtblk.Text = XmlOps.GetVersion();
            GraphicOps.AnimateSize(500, 900, AnimationMode.Medium);
            // This one result decides both the enabled state and the tile style of the repair and
            // uninstall buttons. The modify button is left as defined in XAML.
            bool valid = Common.PopulateProductsForUninstall();

            repairbtn.IsEnabled = uninstallbtn.IsEnabled = valid;
            repairbtn.Style = uninstallbtn.Style = valid ? Application.Current.Resources["ModifyTileButtonStyle"] as Style : Application.Current.Resources["ModifyTileButtonDisabledStyle"] as Style;
        }

        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Cancel navigates to ExitPage instead of shutting down directly.
            ExitPage oPage = new ExitPage();
            NavigationService.Navigate(oPage);
        }

        private void registerbtn_Click(object sender, RoutedEventArgs e)
        {
            GrapeCity.Installers.EvteVexWebInstaller.Pages.License.HomePage oPage = new License.HomePage();
            NavigationService.Navigate(oPage);
        }

        private void modifybtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            // The mode is assigned before any check, so it stays changed even when a check below
            // stops the flow and the page remains shown.
            Global.InstlMode = InstallMode.Modify;
            if (DirectoryOps.CheckIfC1WindowsOpen() && DirectoryOps.CheckIfC1WindowsOpen())
            {
                // Answering no leaves the user on this page. Answering yes kills the explorer
                // processes before the remaining checks run.
                if (!Common.ShowYesNo("Error", "C1WinOpen", true)) return;
                DirectoryOps.KillExplorerProcesses();
            }
            // The checks run in a fixed order, Visual Studio first and then MSI. Each failure
            // shows its own message and does not navigate.
            if (Common.IsvsClosed())
            {
                if (Common.IsMsiNotRunning())
                {
                    ProductSelectionPage oPage = new ProductSelectionPage();
                    NavigationService.Navigate(oPage);
                }
                else
                {
                    Common.ShowOk("Error", "MSIRunning", false, Common.GetResourceString("MSIRunningDesc"));
                }
            }
            else
            {
                Common.ShowOk("Error", "Vsopen", false, Common.GetResourceString("Vsclose"));
            }

        }

        private void repairbtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            Global.InstlMode = InstallMode.Repair;
            if (DirectoryOps.CheckIfC1WindowsOpen())
            {
                if (!Common.ShowYesNo("Error", "C1WinOpen")) return;
                DirectoryOps.KillExplorerProcesses();
            }

            // The product list is rebuilt at click time. If nothing is found now, a
            // NoProductsInstalled message is shown instead of continuing, even though the button
            // was enabled at construction.
            if (Common.PopulateProductsForUninstall())
            {
                if (Common.IsvsClosed())
                {
                    if (Common.IsMsiNotRunning())
                    {
                        ProgressPage oPage = new ProgressPage();
                        NavigationService.Navigate(oPage);
                    }
                    else
                    {
                        Common.ShowOk("Error", "MSIRunning", false, Common.GetResourceString("MSIRunningDesc"));
                    }
                    
                }
                else
                {
                    Common.ShowOk("Error", "Vsopen", false, Common.GetResourceString("Vsclose"));
                }
            }
            else
            {
                Common.ShowOk("Error", "NoProductsInstalled", true, "",true);
            }

        }

        private void uninstallbtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Unlike repair, uninstall does not repopulate the product list here. It relies on the
            // result gathered in the constructor, which enabled this button.
            Global.InstlMode = InstallMode.Uninstall;
            if (DirectoryOps.CheckIfC1WindowsOpen())
            {
                if (!Common.ShowYesNo("Error", "C1WinOpen")) return;
                DirectoryOps.KillExplorerProcesses();
            }
            if (Common.IsvsClosed())
            {
                if (Common.IsMsiNotRunning())
                {
                    ProgressPage oPage = new ProgressPage();
                    NavigationService.Navigate(oPage);
                }
                else
                {
                    Common.ShowOk("Error", "MSIRunning", false, Common.GetResourceString("MSIRunningDesc"));
                }
                
            }
            else
            {
                Common.ShowOk("Error", "Vsopen", false, Common.GetResourceString("Vsclose"));
            }
        }
    }
}
