using App.Processing;
using ni.ui.windows.notification;

namespace ni.ui.windows
{
    /// <summary>
    /// The window a message notification opens in (the boot manager makes it): it takes the
    /// notification's data and the delegate to call when the message is done, then is shown.
    /// </summary>
    public interface INotificationMessageWindow
    {
        void initialize(NotificationData notificationData, ActionHandler completeDelegate);

        void showWindow();
    }
}
