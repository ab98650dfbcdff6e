// Stand-in for Notification.Wpf's NotificationArea: the place in a window where notices are stacked,
// newest last, in the bottom right corner.
using System.Windows;
using System.Windows.Controls;

namespace Notification.Wpf.Controls
{
    public class NotificationArea : ItemsControl
    {
        public NotificationArea()
        {
            HorizontalAlignment = HorizontalAlignment.Right;
            VerticalAlignment = VerticalAlignment.Bottom;
            Focusable = false;
        }
    }
}
