/*
 * Resizes the main window with WPF storyboards and then centers it on its monitor. AnimateSize
 * turns the animation mode into a duration and builds the width and height animations. ChangeWidth
 * runs the width animation, whose Completed handler starts the height one, and when that finishes
 * the window is centered on a working area. That area belongs to the primary screen, or to the
 * window's own monitor when it sits elsewhere. The steps are chained through Completed events, so
 * the call returns before any resizing happens.
 */
using System.Windows.Forms;
using System.Windows.Media.Animation;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    internal static class GraphicOps
    {
        /// <summary>
        /// Win32 MonitorFromWindow flags: fall back to the primary monitor, or to the monitor
        /// nearest the window.
        /// </summary>
        private const int MonitorDefaultToPrimary = 1;
        private const int MonitorDefaultToNearest = 2;

        /// <summary>
        /// True when the monitor nearest the main window is the primary one. A zero window handle
        /// with the primary flag yields the primary monitor's handle to compare against.
        /// </summary>
        private static bool CheckIfPrimary()
        {
            var browserHwnd = NativeMethods.MonitorFromWindow(
                new System.Windows.Interop.WindowInteropHelper(((App)System.Windows.Application.Current).MainWindow).Handle, MonitorDefaultToNearest);
            var primaryHwnd = NativeMethods.MonitorFromWindow(
                System.IntPtr.Zero, MonitorDefaultToPrimary);

            return browserHwnd == primaryHwnd;
        }

        /// <summary>
        /// Durations in milliseconds are Fast 100, Medium 200, Slow 300, and 1 for None or any
        /// other value. Each dimension animates for that long in turn, so Medium takes about 400 ms
        /// in total. Start values are the current size truncated to whole units.
        /// </summary>
        internal static void AnimateSize(double newHeight, double newWidth, Variables.AnimationMode aniMode)
        {
            int speedFactor = 0;
            switch (aniMode)
            {
                case Variables.AnimationMode.Fast:
                    {
                        speedFactor = 100;
                        break;
                    }
                case Variables.AnimationMode.Medium:
                    {
                        speedFactor = 200;
                        break;
                    }
                case Variables.AnimationMode.Slow:
                    {
                        speedFactor = 300;
                        break;
                    }
                case Variables.AnimationMode.None:
                    {
                        speedFactor = 1;
                        break;
                    }
                default:
                    {
                        speedFactor = 1;
                        break;
                    }
            }

            int oldHeight = (int)((App)System.Windows.Application.Current).MainWindow.Height;
            int oldWidth = (int)((App)System.Windows.Application.Current).MainWindow.Width;
            var widthAnimation = new Storyboard();
            widthAnimation.Duration = new System.Windows.Duration(new System.TimeSpan(0, 0, 0, 0, speedFactor));
            var width = new DoubleAnimation(oldWidth, newWidth, new System.Windows.Duration(new System.TimeSpan(0, 0, 0, 0, speedFactor)));
            var height = new DoubleAnimation(oldHeight, newHeight, new System.Windows.Duration(new System.TimeSpan(0, 0, 0, 0, speedFactor)));
            ChangeWidth(width, height, speedFactor);
        }

        /// <summary>
        /// Width must finish before height starts; the height animation and its duration are
        /// carried into the Completed closure.
        /// </summary>
        private static void ChangeWidth(DoubleAnimation width, DoubleAnimation height, int speedFactor)
        {
            Storyboard sb = new Storyboard();
            sb.Duration = new System.Windows.Duration(new System.TimeSpan(0, 0, 0, 0, speedFactor));
            Storyboard.SetTarget(width, ((App)System.Windows.Application.Current).MainWindow);
            Storyboard.SetTargetProperty(width, new System.Windows.PropertyPath(System.Windows.FrameworkElement.WidthProperty));
            sb.Children.Add(width);
            sb.Completed += new System.EventHandler((sender, e) => WidthStoryBoard_Completed(sender, e, height, speedFactor));
            sb.Begin();
        }

        private static void ChangeHeight(DoubleAnimation height, int speedFactor)
        {
            Storyboard sb = new Storyboard();
            sb.Duration = new System.Windows.Duration(new System.TimeSpan(0, 0, 0, 0, speedFactor));
            Storyboard.SetTarget(height, ((App)System.Windows.Application.Current).MainWindow);
            Storyboard.SetTargetProperty(height, new System.Windows.PropertyPath(System.Windows.FrameworkElement.HeightProperty));
            sb.Children.Add(height);
            sb.Completed += new System.EventHandler((sender, e) => HeightStoryBoard_Completed(sender, e));
            sb.Begin();
        }

        private static void WidthStoryBoard_Completed(object sender, System.EventArgs e, DoubleAnimation height, int speedFactor)
        {
            ChangeHeight(height, speedFactor);
        }

        private static void HeightStoryBoard_Completed(object sender, System.EventArgs e)
        {
            // Defaults to the primary screen, which is also used if the monitor check throws.
            int screen = 0;
            try
            {
                if (CheckIfPrimary())
                {
                    screen = 0;
                }
                else
                {
                    screen = 1;
                }
            }
            catch
            {
            }
            // Centers within the working area; for example, a 1920x1040 area at (0,0) and an
            // 800x600 window give Left 560 and Top 220.
            var targetScreen = screen == 0 ? Screen.PrimaryScreen : Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(((App)System.Windows.Application.Current).MainWindow).Handle);
            var width = ((App)System.Windows.Application.Current).MainWindow.Width;
            var height = ((App)System.Windows.Application.Current).MainWindow.Height;
            ((App)System.Windows.Application.Current).MainWindow.Left = (targetScreen.WorkingArea.Width - width) / 2 + targetScreen.WorkingArea.Left;
            ((App)System.Windows.Application.Current).MainWindow.Top = (targetScreen.WorkingArea.Height - height) / 2 + targetScreen.WorkingArea.Top;
        }
    }
}
