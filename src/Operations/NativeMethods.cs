/*
 * Imports user32's MonitorFromWindow, which returns the handle of the monitor a window is on.
 */
using System;
using System.Runtime.InteropServices;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    // 导入系统通用的 API
    static class NativeMethods
    {
        /// <summary>
        /// When the window is on no monitor, these flags choose the primary or the nearest one.
        /// </summary>
        public const Int32 MONITOR_DEFAULTTOPRIMARY = 0x00000001;
        public const Int32 MONITOR_DEFAULTTONEAREST = 0x00000002;

        [DllImport("user32.dll", EntryPoint = "MonitorFromWindow")]
        public static extern IntPtr MonitorFromWindow(IntPtr handle, Int32 flags);
    }
}
