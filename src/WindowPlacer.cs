/*
 * Holds small Win32 and UI helpers. WindowPlacer sizes a window to the primary screen. FrameHeader
 * is a sequential-layout audio format record shaped like WAVEFORMATEX. UiDispatch runs MainWindow
 * notices and metadata updates on the popups' UI threads.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

public sealed class WindowPlacer
{
    private static IntPtr HWND_TOP = IntPtr.Zero;

    public static int GetScreenHeight()
    {
        // Index 1 is SM_CYSCREEN and 0 is SM_CXSCREEN, the primary display's height and width in
        // pixels.
        return NativeMethods.GetSystemMetrics(1);
    }

    public static int GetScreenWidth()
    {
        return NativeMethods.GetSystemMetrics(0);
    }

    public static void PlaceWindow(IntPtr nextWindow)
    {
        const uint SWP_SHOWWINDOW = 0x0040;
        // Moves the window to the top-left corner at full primary-screen size, at the top of the
        // z-order among non-topmost windows, and shows it.
        NativeMethods.SetWindowPos(nextWindow, HWND_TOP, 0, 0, GetScreenWidth(), GetScreenHeight(), SWP_SHOWWINDOW);
    }
}

/* WAVEFORMATEX structure */
[StructLayout(LayoutKind.Sequential)]
public sealed class FrameHeader
{
    public short FormatTag;
    public short Channels;
    public int SamplesPerSec;
    public int AvgBytesPerSec;
    public short BlockAlign;
    public short BitsPerSample;
    public short Size;

    public FrameHeader()
    {
        FormatTag = 0;
        Channels = 0;
        SamplesPerSec = 0;
        AvgBytesPerSec = 0;
        BlockAlign = 0;
        BitsPerSample = 0;
        Size = 0;
    }

    public FrameHeader(int thisSamplesPerSec, int thisBitsPerSample, int thisChannels)
    {
        FormatTag = 1; // Uncompressed
        Channels = (short)thisChannels;
        SamplesPerSec = thisSamplesPerSec;
        BitsPerSample = (short)thisBitsPerSample;
        Size = 0;
        // BlockAlign is bytes per sample frame. Two channels at 16 bits give 4, and 44100 samples
        // per second then give 176400 average bytes per second; bit depths below 8 give 0.
        BlockAlign = (short)(thisChannels * (thisBitsPerSample / 8));
        AvgBytesPerSec = thisSamplesPerSec * BlockAlign;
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
        // Invoke is synchronous, so the caller waits until the UI thread has shown the message.
        // Any exception, including one thrown inside the delegate, ends in a message box instead
        // of propagating.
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
        // Called without a dispatcher, so it must run on the album popup's own UI thread.
        Aerodrom.App.GetAlbumInfoPopup().Hide();
    }
}
