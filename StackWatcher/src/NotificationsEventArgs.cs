using System.Collections.Generic;
using System;
using System.Windows.Threading;

namespace StackWatcher
{
    /// <summary>
    /// Event arguments for SENotificationRequestor.NotificationsReceived
    /// </summary>
    public class NotificationsEventArgs: EventArgs
    {
        /// <summary>
        /// The list of notifictions defined in the notifications event response
        /// </summary>
        public List<NotificationItem> Notifications { get; set; }
    }
}
