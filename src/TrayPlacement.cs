using System.Windows;

public static class TrayPlacement
{
    public static Point GetTrayAnchorPoint()
    {
        TaskbarPositioner positioner = new TaskbarPositioner();
        positioner.SelectTaskbar();
        System.Drawing.Rectangle workArea = positioner.GetTaskbarBounds();
        int x = 0;
        int y = 0;
        if (positioner.GetEdge() == TaskbarPositioner.TaskbarEdge.Left)
        {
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
            y = workArea.Top + (int)Aerodrom.App.GetNotifyPopup().Height;
        }
        else if (positioner.GetEdge() == TaskbarPositioner.TaskbarEdge.Right)
        {
            x = workArea.Right;
            y = workArea.Bottom;
        }
        return new Point { X = x, Y = y };
    }
}
