/*
 * Drives the first page of a license wizard, where radio buttons choose an action that is stored
 * on the shared Global.ActivationProcess. The chosen action also decides whether the key-entry
 * grid is shown and enabled, and how tall the window animates. Next checks the name, company and
 * key when activating, then GetInfo either runs an external process for silent activation or opens
 * the page for trial, phone, email, website or deactivation. The key list button shows the
 * installed keys and copies the picked one into the key box through Global.LcnsKey2InstlUninstl.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Installers.EvteVexWebInstaller.Controls;
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using System.Windows.Documents;
using System.Windows.Input;

namespace GrapeCity.Installers.EvteVexWebInstaller.Pages.License
{
    /// <summary>
    /// Interaction logic for HomePage.xaml
    /// </summary>
    public partial class HomePage : System.Windows.Controls.Page
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HomePage"/> class.
        /// </summary>
        public HomePage()
        {
            this.InitializeComponent();
            GraphicOps.AnimateSize(470, 900,AnimationMode.Medium);
            // Clears the shared selection so a key picked on an earlier visit is not copied into
            // the key box by btnKeyList_Click.
            Global.LcnsKey2InstlUninstl = "";
            this.vrsntxtblk.Text = XmlOps.GetVersion();
            // The handler never reads sender or e, so calling it with nulls applies whichever
            // radio button starts checked. This sets Action and the layout before the user clicks
            // anything.
            this.RadioButton_Click(null, null);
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
        /// Handles the Click event of the RadioButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {

            var activationProcess = Global.ActivationProcess;
            if (this.rbTrial.IsChecked.Value == true)
            {
                activationProcess.Action = ActivationAction.Trial;
                this.ActivateKeyGrid.IsEnabled = false;
                this.btnInstall.Style = this.FindResource("HelpButtonDisableStyle") as Style;
                // Trial hides the key grid and its header and shrinks the window to a height of
                // 470, because no key or user details are needed.
                this.ActivateKeyGrid.Visibility = Visibility.Hidden;
                this.ActivateKeyGridHeader.Visibility = Visibility.Hidden;
                GraphicOps.AnimateSize(470, 900,AnimationMode.Medium);
            }
            else if (this.rbDeActivate.IsChecked.Value == true)
            {
                activationProcess.Action = ActivationAction.Deactivate;
                this.ActivateKeyGrid.IsEnabled = false;
                // Deactivate keeps the grid visible at a height of 670 but disabled, and the
                // install button gets the disabled style.
                this.btnInstall.Style = this.FindResource("HelpButtonDisableStyle") as Style;
                this.ActivateKeyGrid.Visibility = Visibility.Visible;
                this.ActivateKeyGridHeader.Visibility = Visibility.Visible;
                GraphicOps.AnimateSize(670, 900,AnimationMode.Medium);
            }
            else
            {
                this.ActivateKeyGrid.IsEnabled = true;
                this.btnInstall.Style = this.FindResource("HelpButtonStyle") as Style;
                // If none of the four activation buttons is checked, Action keeps whatever value
                // it had before.
                if (this.rbAuto.IsChecked.Value == true)
                {
                    activationProcess.Action = ActivationAction.ActivateSilently;
                }
                else if (this.rbEmail.IsChecked.Value == true)
                {
                    activationProcess.Action = ActivationAction.ActivateByEmail;
                }
                else if (this.rbPhone.IsChecked.Value == true)
                {
                    activationProcess.Action = ActivationAction.ActivateByPhone;
                }
                else if (this.rbWebSite.IsChecked.Value == true)
                {
                    activationProcess.Action = ActivationAction.ActivateOnWebSite;
                }
                this.ActivateKeyGrid.Visibility = Visibility.Visible;
                this.ActivateKeyGridHeader.Visibility = Visibility.Visible;
                GraphicOps.AnimateSize(670, 900, AnimationMode.Medium);
            }
        }
        private void btnKeyList_Click(object sender, RoutedEventArgs e)
        {
            List<string> list=new List<string>();
            try
            {
                // Each entry is split on ';' and shown with its parts swapped, so "ABC;Prod" is
                // listed as "Prod  :  ABC". An entry without ';' throws inside the loop. The catch
                // then shows the same message as an empty list.
                if (Global.ActivationProcess.GetInstalledKeyList().Length != 0)
                {
                    foreach (var item in Global.ActivationProcess.GetInstalledKeyList())
                    {
                        var strArr=item.Split(';');
                        list.Add(strArr[1] + "  :  " + strArr[0]);
                    }
                    LicenseViewer licenseViewer=new LicenseViewer(Application.Current.Resources["InstallKeysHeading"].ToString(),list);
                    licenseViewer.ShowDialog();
                    // The viewer is expected to leave the chosen line in the global. The text
                    // between its first and second ':' is trimmed, so "Prod  :  ABC" puts "ABC"
                    // into the key box.
                    if (!string.IsNullOrEmpty(Global.LcnsKey2InstlUninstl))
                    {
                        this.txtKey.Child.Text = Global.LcnsKey2InstlUninstl.Split(':')[1].Trim();
                    }
                }
                else
                {
                    Common.ShowOk("Error", "InstallLicnValidateFalse");
                }
            }
            catch (Exception)
            {
                Common.ShowOk("Error", "InstallLicnValidateFalse");
            }
        }

        /// <summary>
        /// Handles the Click event of the btnNext control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            var activationProcess = Global.ActivationProcess;
            // Trial and Deactivate skip the form. Every other action builds a new PersonalDetail
            // from the three boxes before validation, so UserDetail is replaced even when the
            // check then fails.
            if (activationProcess.Action!=ActivationAction.Trial && activationProcess.Action!=ActivationAction.Deactivate)
            {
                activationProcess.UserDetail = new Containers.PersonalDetail();
                activationProcess.UserDetail.CompanyName = this.txtCompany.Child.Text;
                activationProcess.UserDetail.Name = this.txtName.Child.Text;
                activationProcess.UserDetail.Key = this.txtKey.Child.Text;
                if (this.CheckRequiredFields())
                    this.GetInfo();
            }
            else
            {
                this.GetInfo();
            }
        }

        /// <summary>
        /// Checks the required fields.
        /// </summary>
        private bool CheckRequiredFields()
        {
            // All three fields must be non-empty before the key format is checked.
            if (string.IsNullOrEmpty(this.txtName.Child.Text) ||
                string.IsNullOrEmpty(this.txtCompany.Child.Text) ||
                string.IsNullOrEmpty(this.txtKey.Child.Text))
            {
                Common.ShowOk("Error", "InvalidValue");
                return false;
            }
            // The key box hosts a WinForms MaskedTextBox, whose MaskCompleted is false while any
            // required mask position is still empty.
            if (!(this.txtKey.Child as System.Windows.Forms.MaskedTextBox).MaskCompleted)
            {
                Common.ShowOk("Error", "InvalidKey");
                return false;
            }
            return true;
        }

        private void GetInfo()
        {
            // args is only filled and used by the silent-activation case.
            string args = string.Empty;
            switch (Global.ActivationProcess.Action)
            {
                case ActivationAction.Trial:
                    TrialActivatePage trialActivatePage = new TrialActivatePage();
                    this.NavigationService.Navigate(trialActivatePage);
                    break;
                case ActivationAction.ActivateSilently:
                    // For key ABC, name Jo "X" and company Co, this builds /as:"ABC" /u:"Jo \"X\""
                    // /c:"Co".
                    args = "/as:" + QuoteArgument(Global.ActivationProcess.UserDetail.Key) + " /u:" + QuoteArgument(Global.ActivationProcess.UserDetail.Name) +
                     " /c:" + QuoteArgument(Global.ActivationProcess.UserDetail.CompanyName);
                    // Only a true result moves on to the completion page; otherwise an error is
                    // shown and the user stays on this page.
                    if (Global.ActivationProcess.StartProcess(args))
                    {
                        PurchaseActivatePage activationComplete = new PurchaseActivatePage();
                        this.NavigationService.Navigate(activationComplete);
                    }
                    else
                        Common.ShowOk("Error", "FailedToActivateHeading", false, "", true, false);

                    break;
                case ActivationAction.ActivateByPhone:
                    // The authorization number is created only when none exists yet. Switching
                    // between phone, email and website therefore keeps the same number, which
                    // PhoneActivationPage shows.
                    if (string.IsNullOrEmpty(Global.ActivationProcess.AuthorizationNumber))
                    {
                        Global.ActivationProcess.CreateAuthorizationNumber();
                    }
                    PhoneActivationPage phoneActivationPage= new PhoneActivationPage();
                    this.NavigationService.Navigate(phoneActivationPage);
                    break;
                case ActivationAction.ActivateByEmail:
                    if (string.IsNullOrEmpty(Global.ActivationProcess.AuthorizationNumber))
                    {
                        Global.ActivationProcess.CreateAuthorizationNumber();
                    }
                    EmailActivationPage emailActivationPage = new EmailActivationPage();
                    this.NavigationService.Navigate(emailActivationPage);
                    break;
                case ActivationAction.ActivateOnWebSite:
                    if (string.IsNullOrEmpty(Global.ActivationProcess.AuthorizationNumber))
                    {
                        Global.ActivationProcess.CreateAuthorizationNumber();
                    }
                    WebsiteActivationPage websiteActivationPage = new WebsiteActivationPage();
                    this.NavigationService.Navigate(websiteActivationPage);
                    break;
                // An Action value not listed here matches no case, and Next does nothing.
                case ActivationAction.Deactivate:
                    DeActivationPage deActivationPage = new DeActivationPage();
                    this.NavigationService.Navigate(deActivationPage);
                    break;
            }
        }

        /// <summary>
        /// Quotes a value so that it is passed as a single command-line argument.
        /// </summary>
        /// <param name="value">The value to quote.</param>
        private static string QuoteArgument(string value)
        {
            // Doubles each run of backslashes that comes before a quote and escapes the quote
            // itself, so `a"b` becomes `a\"b`. Null is treated as an empty string.
            string escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so they don't escape the closing quote. `C:\dir\`
            // becomes `"C:\dir\\"` once it is wrapped.
            escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
            return "\"" + escaped + "\"";
        }
    }
}
