/*
 * Computes where tray popups go from the taskbar's edge and the desktop work area. It then shows a
 * popup there and arms a timer that hides it five seconds later.
 */
using System;
using System.Windows;
using System.Windows.Threading;

public static class TrayPlacement
{
    public static Point GetTrayAnchorPoint()
    {
        TaskbarPositioner positioner = new TaskbarPositioner();
        // SelectTaskbar throws if the taskbar window cannot be found or queried, and that
        // exception reaches the caller of ShowAtTray.
        positioner.SelectTaskbar();
        System.Drawing.Rectangle workArea = positioner.GetWorkArea();
        int x = 0;
        int y = 0;
        if (positioner.GetEdge() == TaskbarPositioner.TaskbarEdge.Left)
        {
            // ShowAtTray subtracts the popup width, so with a left taskbar the popup starts 5
            // pixels inside the work area: Left 60 and width 300 give x 365 and a left edge of 65.
            x = workArea.Left + 5 + (int)Aerodrom.App.GetNotifyPopup().Width;
            y = workArea.Bottom;
        }
        else if (positioner.GetEdge() == TaskbarPositioner.TaskbarEdge.Bottom)
        {
            x = workArea.Right;
            y = workArea.Bottom;
        }
        else if (positioner.GetEdge() == TaskbarPositioner.TaskbarEdge.Top)
        {
            x = workArea.Right;
            // Adding the height lines the popup's top edge up with the work area's top once
            // ShowAtTray subtracts it.
            y = workArea.Top + (int)Aerodrom.App.GetNotifyPopup().Height;
        }
        else if (positioner.GetEdge() == TaskbarPositioner.TaskbarEdge.Right)
        {
            x = workArea.Right;
            y = workArea.Bottom;
        }
        return new Point { X = x, Y = y };
    }

    /// <summary>
    /// A timer that hides the popup five seconds after ShowAtTray last started it.
    /// </summary>
    public static DispatcherTimer CreateHideTimer(Window popup)
    {
        DispatcherTimer hideTimer = new DispatcherTimer();
        hideTimer.Interval = TimeSpan.FromSeconds(5);
        hideTimer.Tick += delegate
        {
            hideTimer.Stop();
            popup.Hide();
        };
        return hideTimer;
    }

    /// <summary>
    /// Shows the popup with its bottom-right corner at the tray anchor point.
    /// </summary>
    public static void ShowAtTray(Window popup, DispatcherTimer hideTimer)
    {
        Point anchor = GetTrayAnchorPoint();
        popup.Left = anchor.X - popup.Width;
        popup.Top = anchor.Y - popup.Height;
        popup.Show();
        // Stop then Start restarts the interval, so repeated shows keep the popup up for five
        // seconds after the latest one.
        hideTimer.Stop();
        hideTimer.Start();
    }
}
