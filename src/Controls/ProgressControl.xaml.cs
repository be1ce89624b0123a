/*
 * Shows one product's progress as a colored bar, an image and a status line. The constructor takes
 * the bar color and image from the product's XML theme, then starts a thread that polls
 * Global.ProductContainers and Global.UIMessages every half second. Each poll hands its changes to
 * the UI thread through Dispatcher.Invoke, and polling stops once the matching container reports
 * InstallComplete.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;

namespace GrapeCity.Installers.EvteVexWebInstaller.Controls
{
    /// <summary>
    /// Interaction logic for ProgressControl.xaml
    /// </summary>
    public partial class ProgressControl : UserControl, IComponentConnector
    {
        /// <summary>
        /// Matched against PrdName and ProductName; the parameterless constructor leaves it empty
        /// and starts no polling thread.
        /// </summary>
        private string _prdname = "";
        public ProgressControl()
        {
            InitializeComponent();
        }
        public ProgressControl(string prdname)
        {
            InitializeComponent();
            _prdname = prdname;
            prdprgrsbr.Foreground = (System.Windows.Media.Brush)(new System.Windows.Media.BrushConverter().ConvertFromString(
                XmlOps.GetThemeColor(prdname)));
            prdimg.Source = new System.Windows.Media.Imaging.BitmapImage(XmlOps.GetProductImage(prdname));
            // Polling runs off the UI thread so its Sleep never blocks the window; control updates
            // only happen inside Dispatcher.Invoke.
            System.Threading.Thread progressThread = new System.Threading.Thread(UpdateProgress);
            progressThread.Start();
        }

        private void UpdateProgress()
        {
            try
            {
                bool installDone = false;
                while (!installDone)
                {
                    // The shared list is reread on every pass, so a product that is not listed yet
                    // just waits another 500 ms.
                    var  prds = Variables.Global.ProductContainers;
                    if (prds.Any(p => (p.PrdName == _prdname)))
                    {
                        ProductContainer prd = prds.FirstOrDefault(p => (p.PrdName == _prdname));
                        if (prd.InstallComplete)
                        {
                            installDone = true;
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                            {
                                // ErrorInstalled wins over the mode-specific completion text.
                                if (prd.ErrorInstalled)
                                {
                                    prgrsstext.Text = Common.GetResourceString("InstallationErrored");
                                }
                                else
                                {
							if (Variables.Global.InstlMode == InstallMode.Install)
							{
								prgrsstext.Text = Common.GetResourceString("InstallationComplete");
							}
							if (Variables.Global.InstlMode == InstallMode.Uninstall)
							{
								prgrsstext.Text = Common.GetResourceString("UninstallProductCompleted");
							}
							if (Variables.Global.InstlMode == InstallMode.Repair)
							{
								prgrsstext.Text = Common.GetResourceString("RepairProductCompleted");
							}
							if (Variables.Global.InstlMode == InstallMode.Modify)
							{
								prgrsstext.Text = Common.GetResourceString("ModifyProductCompleted");
							}
						}

						// On completion the bar is set to 17, whatever step was last shown.
						prdprgrsbr.Value = 17;
                            }));
                            // Leaves the loop at once, skipping the final Sleep.
                            break;
                        }
                        else
                        {
                            if (Variables.Global.UIMessages.Any(p => (p.ProductName == _prdname)))
                            {
                                // Only the first message for this product is shown.
                                InstallationUiMessage uiMessage = Variables.Global.UIMessages.FirstOrDefault(p => (p.ProductName == _prdname));
                                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                                {
                                    string msg = uiMessage.Message;
                                    // A repeated message alternates: "Downloading" becomes
                                    // "Downloading" plus dots, and the next poll sets it back to
                                    // "Downloading", since the text no longer equals msg.
                                    if (prgrsstext.Text == msg)
                                    {
                                        prgrsstext.Text = prgrsstext.Text + "...............................";
                                    }
                                    else
                                    {
                                        prgrsstext.Text = msg;
                                    }
                                    // The bar follows CurrentStep from the same message.
                                    prdprgrsbr.Value = uiMessage.CurrentStep;
                                }));
                            }
                        }
                    }
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                }
            }
            catch { }
        }
    }
}
