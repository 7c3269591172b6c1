/*
 * Declares the Win32 calls used to register and post a window message that other processes can
 * recognize by the same registered string.
 */
using System;
using System.Runtime.InteropServices;

internal static class NativeMethods
{
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    static extern int RegisterWindowMessage(string message);

    [DllImport("user32.dll")]
    internal static extern bool PostMessage(IntPtr hWnd, int message, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// Computed once when the class is first used; every process registering the same string gets
    /// the same message number, so another process can match it.
    /// </summary>
    internal static readonly int ShowSettingsMessage = RegisterWindowMessage("PrintStatus.ShowSettings.20260814");
}
