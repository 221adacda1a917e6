using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace SpecMap.Utils
{
    public class FileDialogHelper
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        // Native Windows constants to suppress redundant resizing/repositioning
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOZORDER = 0x0004;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr GetActiveWindow();

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// Shows a FileDialog and centers the currently active window on the work area when a file is accepted.
        /// </summary>
        /// <param name="dialog">The FileDialog to center and show.</param>
        /// <returns>True if the dialog was accepted, otherwise false.</returns>
        public static bool ShowDialogCentered(FileDialog dialog)
        {
            // Subscribe to the FileOk event to center the active window
            dialog.FileOk += (sender, e) =>
            {
                // FileOk fires while the dialog is still open, so the active window here is
                // usually the dialog itself.
                IntPtr activeWindowHandle = GetActiveWindow();
                if (activeWindowHandle != IntPtr.Zero)
                {
                    CenterWindow(activeWindowHandle);
                }
            };

            return dialog.ShowDialog().GetValueOrDefault();
        }

        private static void CenterWindow(IntPtr windowHandle)
        {
            Rect workArea = SystemParameters.WorkArea;
            Rect dialogBounds = GetWindowRectangle(windowHandle);

            // The inner int cast truncates before the division. Example: work area 1920 wide and
            // window 801 wide gives X = 960 - 400 = 560. The offsets are relative to the work
            // area's size only, not its origin.
            int newX = (int)((workArea.Width / 2) - ((int)dialogBounds.Width / 2));
            int newY = (int)((workArea.Height / 2) - ((int)dialogBounds.Height / 2));

            // Reposition strictly by X and Y coordinates
            SetWindowPos(windowHandle, IntPtr.Zero, newX, newY, 0, 0, 
                         SWP_NOSIZE | SWP_NOZORDER);
        }

        /// <summary>
        /// The return value of GetWindowRect is ignored; if the call fails the struct keeps its
        /// default values and the result is an empty rect.
        /// </summary>
        private static Rect GetWindowRectangle(IntPtr hWnd)
        {
            GetWindowRect(hWnd, out RECT windowRect);
            return new Rect(windowRect.Left, 
                            windowRect.Top, 
                            windowRect.Right - windowRect.Left, 
                            windowRect.Bottom - windowRect.Top);
        }
    }
}
