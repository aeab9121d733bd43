using System;
using System.Collections.Generic;
using System.Linq;
using LINQToStackOverflow;
using System.IO;

namespace StackWatcher
{
    /// <summary>
    /// The configuration file for the StackWatcher application.
    /// </summary>
    [Serializable]
    public class SWConfig
    {
        #region Proxy Settings
        /// <summary>
        /// Gets/Sets whether or not to use a proxy
        /// </summary>
        public bool UseProxy
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets/Sets the url to use when using a proxy
        /// </summary>
        public string ProxyUrl
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the username to use when using a proxy
        /// </summary>
        public string ProxyUsername
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the password to use when using a proxy
        /// </summary>
        public string ProxyPassword
        {
            get;
            set;
        }
        #endregion

        #region Saved Settings
        /// <summary>
        /// Gets/Sets the Stack Exchange API key
        /// </summary>
        public string APIKey = "YOUR_API_KEY";


        /// <summary>
        /// Gets/Sets the site to use by default to post from on StackOverflow
        /// </summary>
        public Site PrimarySite
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the primary ID
        /// </summary>
        public int PrimaryID
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the primary association ID
        /// </summary>
        public Guid AssociationID
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets how frequently to poll for updates from StackOverflow 
        /// </summary>
        public TimeSpan PollingFrequency
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the list of all sites
        /// </summary>
        public List<Site> AllSites
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the associated Stack Exchange accounts 
        /// </summary>
        public List<UserAccount> AssociatedAccounts
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the time period to delay notifications pop-ups
        /// </summary>
        public TimeSpan PopupDelay
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Gets the proxy configured StackOverflowClient
        /// </summary>
        public StackOverflowClient Client
        {
            get
            {
                // Each read builds a new client, so changes to the proxy settings take effect on
                // the next access without any restart.
                if (UseProxy)
                {
                    // The proxy credentials come straight from the saved settings, so these three
                    // values must be set whenever UseProxy is true.
                    return new StackOverflowClient() { ProxyAddress = this.ProxyUrl, ProxyPassword = this.ProxyPassword, ProxyUserName = this.ProxyUsername };
                }
                return new StackOverflowClient();
            }
        }

        public void SaveConfiguration()
        {
            // The StackWatcher folder under the user's roaming application data is created on
            // demand, because saving would fail if the directory did not exist.
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\StackWatcher";
            if (!Directory.Exists(appDataPath))
            {
                Directory.CreateDirectory(appDataPath);
            }

            string path = appDataPath + @"\swconfig.cfg";
            Serializer<SWConfig> serializer = new Serializer<SWConfig>();
            serializer.SerializeObject(path, this);
        }

        public static SWConfig LoadConfiguration()
        {
            // This path has to match the one built in SaveConfiguration, or saved settings will
            // never be found when loading.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\StackWatcher\swconfig.cfg";
            if (File.Exists(path))
            {
                Serializer<SWConfig> serializer = new Serializer<SWConfig>();
                return serializer.DeSerializeObject(path);
            }
            // A null return means no file has been saved yet, and callers must then build a
            // default configuration themselves.
            return null;
        }
    }
}
