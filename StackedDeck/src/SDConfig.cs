using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using LINQToStackOverflow;

namespace StackedDeck
{
    /// <summary>
    /// The configuration file for the StackedDeck application.
    /// </summary>
    [Serializable]
    public class SDConfig
    {
        public SDConfig()
        {
            PollingFrequency = 1;
        }

        public bool UseProxy { get; set; }

        public string ProxyAddress { get; set; }

        public string ProxyUsername { get; set; }

        public string ProxyPassword { get; set; }

        /// <summary>
        /// Gets/Sets the minutes between two refreshes of a column
        /// </summary>
        public int PollingFrequency { get; set; }

        public string APIKey { get; set; }

        /// <summary>
        /// Gets/Sets the tag of each column, by site
        /// </summary>
        public Dictionary<Site, List<String>> Tags { get; set; }

        /// <summary>
        /// Gets a StackOverflowClient with the proxy settings when UseProxy is set
        /// </summary>
        public StackOverflowClient Client
        {
            get
            {
                if (UseProxy)
                {
                    return new StackOverflowClient() { ProxyAddress = this.ProxyAddress, ProxyPassword = this.ProxyPassword, ProxyUserName = this.ProxyUsername };
                }
                return new StackOverflowClient();
            }
        }

        public void SaveConfiguration()
        {
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\StackedDeck";
            if (!Directory.Exists(appDataPath))
            {
                Directory.CreateDirectory(appDataPath);
            }

            using (FileStream stream = File.Create(appDataPath + @"\sdconfig.cfg"))
            {
                new BinaryFormatter().Serialize(stream, this);
            }
        }

        /// <summary>
        /// Gives a new configuration when none has been saved yet.
        /// </summary>
        public static SDConfig LoadConfiguration()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\StackedDeck\sdconfig.cfg";
            if (!File.Exists(path))
            {
                return new SDConfig();
            }

            using (FileStream stream = File.OpenRead(path))
            {
                return (SDConfig)new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
