using System;
using System.Drawing;
using System.Runtime.InteropServices;

/// <summary>
/// Wrapper for win32 app bar operations
/// </summary>
internal sealed class TaskbarPositioner
{
    private const uint SPI_GETWORKAREA = 0x0030;
    private const uint ABM_GETTASKBARPOS = 0x0005;

    public enum TaskbarEdge
    {
        Left = 0,
        Top = 1,
        Right = 2,
        Bottom = 3
    }

    private NativeMethods.AppBarData m_Appbar;

    public TaskbarEdge GetEdge()
    {
        return (TaskbarEdge)m_Appbar.uEdge;
    }

    /// <summary>
    /// Get the desktop's working area
    /// </summary>
    /// <returns>A Rectangle value that represents the desktop working area</returns>
    public Rectangle GetWorkArea()
    {
        int uResult = 0;
        NativeMethods.NativeRect Rect = new NativeMethods.NativeRect();

        IntPtr rectPtr = Marshal.AllocHGlobal(Marshal.SizeOf(Rect));
        uResult = NativeMethods.SystemParametersInfo(SPI_GETWORKAREA, 0, rectPtr, 0);
        Rect = (NativeMethods.NativeRect)Marshal.PtrToStructure(rectPtr, Rect.GetType());
        Marshal.FreeHGlobal(rectPtr);

        if (uResult == 1)
        {
            return new Rectangle(Rect.Left, Rect.Top, Rect.Right - Rect.Left, Rect.Bottom - Rect.Top);
        }
        else
        {
            return new Rectangle(0, 0, 0, 0);
        }
    }

    /// <summary>
    /// Searches for an appbar that matches the given criteria
    /// </summary>
    /// <param name="sClassName">The class name to search for or null if any class can match</param>
    /// <param name="sWindowName">The window name to search for or null if any window name can match</param>
    public void SelectAppBar(string sClassName, string sWindowName)
    {
        m_Appbar = new NativeMethods.AppBarData();
        m_Appbar.cbSize = (uint)Marshal.SizeOf(m_Appbar.GetType());

        IntPtr myPtr = NativeMethods.FindWindow(sClassName, sWindowName);

        if (myPtr != IntPtr.Zero)
        {
            if (NativeMethods.SHAppBarMessage(ABM_GETTASKBARPOS, ref m_Appbar).ToInt32() != 1)
            {
                throw new Exception("Failed to communicate with the given AppBar");
            }
        }
        else
        {
            throw new Exception("Failed to find an AppBar that matched the given criteria");
        }
    }

    public void SelectTaskbar()
    {
        SelectAppBar("Shell_TrayWnd", null);
    }
}
