/*
 * A serializable log record with a timestamp, title and details, built either from an exception or
 * from a batch of received notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace StackWatcher
{
    /// <summary>
    /// A single log entry in StackWatcher's log
    /// </summary>   
    [Serializable]
    public class LogEntry
    {
        /// <summary>
        /// Leaves every property at its default. LogDate and Notifications have private setters, so
        /// only the other constructors set them.
        /// </summary>
        public LogEntry()
        {
        }

        public LogEntry(Exception e)
        {
            this.LogDate = DateTime.Now;
            this.Title = "Exception";
            // Keeps only the exception message, not its type or stack trace.
            this.Details = e.Message;
        }

        public LogEntry(List<NotificationItem> notifications)
        {
            this.LogDate = DateTime.Now;
            this.Notifications = notifications;
            this.Title = "NotificationReceived";
            // Example: a list of 3 notifications gives Details "Count: 3". A null list throws
            // here.
            this.Details = string.Format("Count: {0}", notifications.Count);
        }

        public DateTime LogDate { get; private set; }

        public string Title { get; set; }

        public string Details { get; set; }

        public List<NotificationItem> Notifications { get; private set; }
    }
}
