/*
 * Handles license deactivation. The user types a serial number into a masked input, or picks one
 * from the installed-key list, and the key is passed to the shared activation process with an /s:
 * switch. The constructor clears Global.LcnsKey2InstlUninstl, so only a choice made in the key
 * list dialog can fill the input through it. Success or failure is reported in a dialog, and the
 * page stays open either way.
 */
namespace GrapeCity.Installers.EvteVexWebInstaller.Pages.License
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media.Animation;
    using GrapeCity.Installers.EvteVexWebInstaller.Operations;
    using GrapeCity.Installers.EvteVexWebInstaller.Variables;

    /// <summary>
    /// Interaction logic for DeActivationPage.xaml
    /// </summary>
    public partial class DeActivationPage
    {
        public DeActivationPage()
        {
            this.InitializeComponent();
            GraphicOps.AnimateSize(525, 725, AnimationMode.Medium);
            Global.LcnsKey2InstlUninstl = string.Empty;
            this.vrsntxtblk.Text = XmlOps.GetVersion();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Global.ShutdownApp(false);
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // The input is a hosted WinForms MaskedTextBox. If the mask is not fully filled, the
            // key is rejected before any process is started.
            if (!((System.Windows.Forms.MaskedTextBox)this.txtKey.Child).MaskCompleted)
            {
                Common.ShowOk("Error", "InvalidSerialNumber", true, string.Empty, false);
                return;
            }

            // For the key ABCD-1234 the argument becomes "/s:ABCD-1234".
            var param = "/s:" + this.txtKey.Child.Text;

            if (Global.ActivationProcess.StartProcess(param))
            {
                Common.ShowOk("DeactivateDialogHeading", "DeactivateDialogMessage", false, string.Empty, true);
            }
            else
            {
                Common.ShowOk("DeactivateDialogHeading", "FailedToDeactivate", false, string.Empty, true);
            }
        }

        private void btnKeyList_Click(object sender, RoutedEventArgs e)
        {
            var productName = new List<string>();

            try
            {
                // An empty list shows the same error as any exception raised while reading or
                // formatting it.
                if (Global.ActivationProcess.GetInstalledKeyList().Length != 0)
                {
                    foreach (string item in Global.ActivationProcess.GetInstalledKeyList())
                    {
                        // Each entry is split on ';' and its second part is shown before its
                        // first, so "K1;Prod" becomes "Prod  :  K1". An entry without ';' throws
                        // and ends in the catch below.
                        var split = item.Split(';');
                        productName.Add(split[1] + "  :  " + split[0]);
                    }

                    var view = new Controls.LicenseViewer(Application.Current.Resources["InstallKeysHeading"].ToString(), productName);
                    view.ShowDialog();
                    // The viewer returns its choice through Global.LcnsKey2InstlUninstl. The
                    // second ':'-separated part is trimmed, so "Prod  :  K1" fills in "K1".
                    if (!string.IsNullOrEmpty(Global.LcnsKey2InstlUninstl))
                    {
                        this.txtKey.Child.Text = Global.LcnsKey2InstlUninstl.Split(':')[1].Trim();
                    }
                }
                else
                {
                    Common.ShowOk("Error", "InstallLicnValidateFalse", true, string.Empty, false);
                }
            }
            catch (Exception)
            {
                Common.ShowOk("Error", "InstallLicnValidateFalse", true, string.Empty, false);
            }
        }
    }
}
