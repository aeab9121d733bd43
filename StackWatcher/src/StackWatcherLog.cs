/*
 * Holds the application's log entries and serializes them to a file.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace StackWatcher
{
    [Serializable]
    public class StackWatcherLog
    {
        public void Save()
        {
            // The path comes from the process's current working directory, so the file's location
            // changes with where the app is started.
            string path = Directory.GetCurrentDirectory() + @"\stackwatcher.log";
            Serializer<StackWatcherLog> serializer = new Serializer<StackWatcherLog>();
            serializer.SerializeObject(path, this);
        }

        /// <summary>
        /// The collection is observable, so bound views see added entries.
        /// </summary>
        public ObservableCollection<LogEntry> LogEntries = new ObservableCollection<LogEntry>();
    }
}
