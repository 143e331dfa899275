/*
 * Finds another running copy of the same executable and brings its main window forward, so a
 * caller can activate that copy instead.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Elrivio.Comm
{
    /// <summary>
    /// 程序单实例帮助类
    /// </summary>
    public static class SoftHelper
    {
        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// 正常显示窗口
        /// </summary>
        private const int SW_SHOWNORMAL = 1;

        /// <summary>
        /// 获取正在运行的本程序的其他实例，没有返回 null
        /// </summary>
        /// <returns></returns>
        public static Process RunningInstance()
        {
            Process current = Process.GetCurrentProcess();
            foreach (Process process in Process.GetProcessesByName(current.ProcessName))
            {
                // A matching process name is not enough: the full executable path must match too,
                // and the current process is skipped by its Id.
                if (process.Id != current.Id && process.MainModule.FileName == current.MainModule.FileName)
                {
                    return process;
                }
            }
            return null;
        }

        /// <summary>
        /// 显示已运行实例的主窗口并置于前台
        /// </summary>
        /// <param name="instance"></param>
        public static void HandleRunningInstance(Process instance)
        {
            // The window is restored first, since SW_SHOWNORMAL un-minimizes it, and only then
            // brought to the foreground.
            ShowWindowAsync(instance.MainWindowHandle, SW_SHOWNORMAL);
            SetForegroundWindow(instance.MainWindowHandle);
        }
    }
}
