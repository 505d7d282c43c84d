using System;
using System.Runtime.InteropServices;
using System.Windows;

public sealed class WindowPlacer
{
    private static IntPtr Handle = IntPtr.Zero;

    public static int GetScreenHeight()
    {
        return NativeMethods.GetSystemMetrics(1);
    }

    public static int GetScreenWidth()
    {
        return NativeMethods.GetSystemMetrics(0);
    }

    public static void PlaceWindow(IntPtr nextWindow)
    {
        const uint SWP_SHOWWINDOW = 0x0040;
        IntPtr n_nextWindow;
        n_nextWindow = nextWindow;
        NativeMethods.SetWindowPos(n_nextWindow, Handle, 0, 0, GetScreenWidth(), GetScreenHeight(), SWP_SHOWWINDOW);
    }
}

/* WAVEFORMATEX structure */
[StructLayout(LayoutKind.Sequential)]
public sealed class FrameHeader
{
    public short Planes;
    public short BitsPerPixel;
    public int Width;
    public int DataSize;
    public short RowBytes;
    public short Height;
    public short Reserved;

    public FrameHeader()
    {
        Planes = 0;
        BitsPerPixel = 0;
        Width = 0;
        DataSize = 0;
        RowBytes = 0;
        Height = 0;
        Reserved = 0;
    }

    public FrameHeader(int thisSamplesPerSec, int thisBitsPerSample, int thisChannels)
    {
        Planes = (short)1; // Uncompressed
        BitsPerPixel = (short)thisChannels;
        Width = thisSamplesPerSec;
        Height = (short)thisBitsPerSample;
        Reserved = 0;
        RowBytes = (short)(thisChannels * (thisBitsPerSample / 8));
        DataSize = thisSamplesPerSec * RowBytes;
    }
}

internal static class UiDispatch
{
    public static void ShowNotice(string Text, int Level)
    {
        Action showMessage = delegate
        {
            Aerodrom.Windows.MainWindow.GlobalMessage(Text, Level);
        };
        try
        {
            Aerodrom.App.GetNotifyPopup()
               .Dispatcher.Invoke(showMessage);
        }
        catch (Exception e)
        {
           MessageBox.Show(e.Message);
        }
    }

    public static void ShowStatus(Track Status)
    {
        Action showMessage = delegate
        {
            Aerodrom.Windows.MainWindow.MetaDataHandler(Status);
        };
        try
        {
            Aerodrom.App.GetAlbumInfoPopup()
               .Dispatcher.Invoke(showMessage);
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message);
        }
    }

    public static void ShowStatusFlag(Track Status, bool Flag)
    {
        Action showMessage = delegate
        {
            Aerodrom.Windows.MainWindow.MetaDataHandler(Status, Flag);
        };
        try
        {
            Aerodrom.App.GetAlbumInfoPopup()
               .Dispatcher.Invoke(showMessage);
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message);
        }
    }

    public static void HideWindow()
    {
        Aerodrom.App.GetAlbumInfoPopup().Hide();
    }
}
