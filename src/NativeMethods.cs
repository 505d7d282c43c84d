/*
 * Declares the user32 and shell32 functions used to read screen and taskbar geometry and to move
 * windows, with the two sequential-layout structs they marshal.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// The Win32 calls that TaskbarPositioner and WindowPlacer make.
/// </summary>
internal static class NativeMethods
{
    [StructLayout(LayoutKind.Sequential)]
    public struct NativeRect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>
    /// Win32 expects cbSize to be set to the marshalled size of this struct before SHAppBarMessage
    /// is called.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AppBarData
    {
        public uint cbSize;
        public IntPtr hWnd;
        public uint uCallbackMessage;
        public uint uEdge;
        public NativeRect rc;
        public IntPtr lParam;
    }

    /// <summary>
    /// pvParam is a raw pointer, so the caller allocates and marshals whatever buffer uiAction
    /// needs.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern int SystemParametersInfo(uint uiAction, uint uiParam, IntPtr pvParam, uint fWinIni);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

    /// <summary>
    /// pData is passed by ref so the shell can write results, such as rc and uEdge, back into the
    /// caller's struct.
    /// </summary>
    [DllImport("shell32.dll")]
    public static extern IntPtr SHAppBarMessage(uint dwMessage, ref AppBarData pData);

    [DllImport("user32.dll")]
    public static extern int GetSystemMetrics(int nIndex);

    [DllImport("user32.dll")]
    public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);
}
