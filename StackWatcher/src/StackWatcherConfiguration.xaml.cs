/*
 * Runs the app's settings window as a system-tray program. On initialization it loads the saved
 * SWConfig: with none it shows the Welcome window, and otherwise it fills the controls from the
 * config and starts an SENotificationRequestor when accounts exist. The requestor's notification
 * and error events are sent through Dispatcher.BeginInvoke so that balloons on the tray icon tb
 * and error windows are built on this window's thread. Saving reloads the stored config,
 * overwrites it from the controls, persists it and restarts the requestor. Closing only hides the
 * window, and the tray menu item stops polling and shuts the application down.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using H.NotifyIcon;
using System.Xml.Serialization;
using System.Windows.Input;
using LINQToStackOverflow;
using System.Linq;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Threading;

namespace StackWatcher
{
    /// <summary>
    /// Interaction logic for StackWatcherConfiguration.xaml
    /// </summary>
    public partial class StackWatcherConfiguration : Window
    {
        //Private Fields
        private SWConfig _stackWatcherConfig;
        /// <summary>
        /// The active poller. StartRequestor replaces and disposes it, and MenuItem_Click disposes
        /// it on exit; it stays null until a config with accounts is loaded or saved.
        /// </summary>
        private SENotificationRequestor _requestor;
        NotificationPopup _popup = new NotificationPopup();
        /// <summary>
        /// Set by the logging checkbox; while true, popups, test results and errors are appended to
        /// _log, which must already exist by then.
        /// </summary>
        private bool _loggingEnabled;
        private StackWatcherLog _log;
        /// <summary>
        /// Created along with this window; Window_Loaded makes this window its owner.
        /// </summary>
        Welcome _welcomeWindow = new Welcome();

        //Constructors
        public StackWatcherConfiguration()
        {
            InitializeComponent();
        }

        //Event Handlers
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close keeps the window, tray icon and requestor alive, so
            // MenuItem_Click is the only way shown here to end the app.
            e.Cancel = true;
            this.Hide();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            try
            {
                // False both when no config is stored and when loading threw; in either case
                // _stackWatcherConfig is left for first-run setup.
                if (!this.LoadConfiguration())
                {
                    this.Show();
                    _welcomeWindow.Show();
                    _welcomeWindow.Activate();
                    this.Visibility = Visibility.Hidden;
                }
                else
                {
                    lstAssociatedAccounts.ItemsSource = _stackWatcherConfig.AssociatedAccounts;
                    txtProxyAddress.Text = _stackWatcherConfig.ProxyUrl;
                    txtProxyUsername.Text = _stackWatcherConfig.ProxyUsername;
                    txtProxyPassword.Password = _stackWatcherConfig.ProxyPassword;
                    chkUseProxy.IsChecked = _stackWatcherConfig.UseProxy;
                    // Index 0 means one minute, so a 5-minute frequency selects index 4;
                    // btnSave_Click does the reverse with SelectedIndex + 1. Only the Minutes
                    // component is read, so a one-hour value gives Minutes 0 and an index of -1,
                    // which leaves nothing selected.
                    cmbPollFrequency.SelectedIndex = _stackWatcherConfig.PollingFrequency.Minutes - 1;
                    // Shown in whole seconds; btnSave_Click parses this text as an integer and
                    // multiplies it by 1000 to rebuild the TimeSpan.
                    txtPopupDelay.Text = _stackWatcherConfig.PopupDelay.TotalSeconds.ToString();
                    // With a proxy the site list is fetched straight away; otherwise it is fetched
                    // the first time the empty sites combo is opened.
                    if (_stackWatcherConfig.UseProxy)
                    {
                        this.LoadSESites();
                    }
                    // A config saved with the site list alone has no accounts to poll yet.
                    if (_stackWatcherConfig.AssociatedAccounts != null && _stackWatcherConfig.AssociatedAccounts.Count > 0)
                        StartRequestor();
                }
                // Both paths end hidden with only the tray icon showing; the window reappears on a
                // tray double-click. The icon is made here, as a window that is never shown is
                // never loaded.
                this.Visibility = Visibility.Hidden;
                tb.ForceCreate(false);
                tb.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                // The error window disables this window while it is shown.
                this.DisplayErrorWindow("An error ocurred loading configuration.", ex);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //Make sure nothing is select in accounts list
            lstAssociatedAccounts.SelectedIndex = -1;
            if (_welcomeWindow != null)
                _welcomeWindow.Owner = this;
        }

        /// <summary>
        /// Finds every associated user with this association ID, then runs one more user query per
        /// account against that account's own site with the configured API key. First throws when a
        /// site returns no matching user, and any failure shows an error window and returns null,
        /// which the caller checks.
        /// </summary>
        private List<AssociatedUser> GetAssociatedAccounts(Guid associationID)
        {
            try
            {
                List<AssociatedUser> associatedAccounts = StackOverflowContext.AssociatedUsers().Where(a => a.AssociationID == associationID).ToList();
                foreach (AssociatedUser au in associatedAccounts)
                {
                    StackOverflowContext soContext = new StackOverflowContext(_stackWatcherConfig.APIKey, au.Site);
                    au.SiteUser = soContext.Users.Where(u => u.UserID == au.UserID).ToList().First();
                }
                return associatedAccounts;
            }
            catch (Exception ex)
            {
                this.DisplayErrorWindow("An error occurred retrieving associated accounts.", ex);
                return null;
            }
        }

        private void StartRequestor()
        {
            try
            {
                // Each Save starts a new requestor; the previous one stops polling.
                if (_requestor != null)
                    _requestor.Dispose();
                // The requestor keeps a reference to the current config object. Handlers are
                // attached before StartPolling so that the first poll's results already have a
                // listener.
                _requestor = new SENotificationRequestor(_stackWatcherConfig);
                _requestor.NotificationsReceived += new SENotificationRequestor.NotificationsRecievedHandler(_requestor_NotificationsReceived);
                _requestor.NotificationRequestorError += new SENotificationRequestor.NotificationRequestorErrorHandler(_requestor_NotificationRequestorError);
                _requestor.StartPolling();
            }
            catch (Exception ex)
            {
                DisplayErrorPopup("Error ocurred requesting update.", ex);
            }
        }

        /// <summary>
        /// Runs in whatever context the requestor raises the event from. It only queues
        /// ShowRequestorError on the dispatcher, so a failure there surfaces on the UI thread and
        /// not in this catch.
        /// </summary>
        private void _requestor_NotificationRequestorError(Exception e)
        {
            try
            {
                this.Dispatcher.BeginInvoke(new SENotificationRequestor.NotificationRequestorErrorHandler(ShowRequestorError), e);
            }
            catch (Exception ex)
            {
                this.DisplayErrorWindow("An error occurred processing request.", ex);
            }
        }

        /// <summary>
        /// Queues ShowPopup on the dispatcher and returns at once; exceptions thrown while building
        /// the popup are caught in ShowPopup, not here.
        /// </summary>
        private void _requestor_NotificationsReceived(NotificationsEventArgs e)
        {
            try
            {
                this.Dispatcher.BeginInvoke(new SENotificationRequestor.NotificationsRecievedHandler(ShowPopup), e);
            }
            catch (Exception ex)
            {
                this.DisplayErrorPopup("Error occurred requesting update.", ex);
            }
        }

        private void ShowRequestorError(Exception e)
        {
            DisplayErrorWindow("An error occurred polling sites for notifications.", e);
        }

        /// <summary>
        /// A new popup is made for each batch and bound to its notifications. The balloon timeout
        /// is PopupDelay in milliseconds, so a 5-second delay passes 5000.
        /// </summary>
        private void ShowPopup(NotificationsEventArgs e)
        {
            try
            {
                NotificationPopup popup = new NotificationPopup();
                popup.lstNotifications.ItemsSource = e.Notifications;
                tb.ShowCustomBalloon(popup, System.Windows.Controls.Primitives.PopupAnimation.Fade, (int)_stackWatcherConfig.PopupDelay.TotalMilliseconds);
                if (_loggingEnabled)
                    _log.LogEntries.Add(new LogEntry(e.Notifications));
            }
            catch (Exception ex)
            {
                DisplayErrorPopup("Error occurred displaying notification popup.", ex);
            }

        }

        /// <summary>
        /// Guarantees a non-null _stackWatcherConfig whenever it returns normally: a missing config
        /// becomes a default SWConfig, and the method reports false. If SWConfig.LoadConfiguration
        /// throws, the field keeps its earlier value.
        /// </summary>
        private bool LoadConfiguration()
        {
            try
            {
                bool configLoaded = true;
                _stackWatcherConfig = SWConfig.LoadConfiguration();
                if (_stackWatcherConfig == null)
                {
                    configLoaded = false;
                    _stackWatcherConfig = new SWConfig();
                }
                return configLoaded;
            }
            catch (Exception e)
            {
                DisplayErrorWindow("An error occurred loading configuration.", e);
                return false;
            }
        }

        private void LoadSESites()
        {
            // The fetch is queued on the dispatcher instead of running inline, and cmbSites is
            // filled when it completes.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {

                    List<Site> sites = null;

                    sites = StackOverflowContext.Sites(_stackWatcherConfig.Client).Select(s => s).ToList();

                    // The fetched list is cached in AllSites, and the whole config is written out,
                    // including any other values currently held in _stackWatcherConfig.
                    _stackWatcherConfig.AllSites = sites;
                    _stackWatcherConfig.SaveConfiguration();

                    cmbSites.ItemsSource = sites;
                }
                catch (Exception ex)
                {
                    this.DisplayErrorWindow("An error ocurrred getting the site list.  If you are behind a proxy, set your proxy settings under Query Settings and try again.", ex);
                }
            }));
        }

        /// <summary>
        /// Disables this window while the error window is open. The detail text joins the message
        /// of the exception and of each inner exception with no separator, so an outer "A" wrapping
        /// an inner "B" gives "AB"; a null exception leaves the detail null.
        /// </summary>
        public void DisplayErrorWindow(String Message, Exception e)
        {
            this.IsEnabled = false;
            ErrorWindow currentError = new ErrorWindow();
            currentError.ErrorMessage = Message;
            String detailError = null;
            for (Exception currentException = e; currentException != null; currentException = currentException.InnerException)
            {
                detailError += currentException.Message;
            }

            currentError.ErrorDetail = detailError;
            currentError.Owner = this;
            currentError.Show();
            currentError.Activate();
            if (_loggingEnabled)
            {
                _log.LogEntries.Add(new LogEntry(e));
            }
        }

        /// <summary>
        /// Shows the error as a tray balloon instead of a modal-style window, with only the
        /// outermost exception's message, and uses the same timeout as notification popups.
        /// </summary>
        public void DisplayErrorPopup(String Message, Exception e)
        {
            ErrorPopup currentError = new ErrorPopup();
            currentError.txtErrorMessage.Text = Message;
            currentError.rtfError.AppendText(e.Message);
            tb.ShowCustomBalloon(currentError, System.Windows.Controls.Primitives.PopupAnimation.Fade, (int)_stackWatcherConfig.PopupDelay.TotalMilliseconds);
            if (_loggingEnabled)
            {
                _log.LogEntries.Add(new LogEntry(e));
            }
        }

        private void tabConfig_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void btnTest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // SelectedItem is null when no account is selected, and that null is passed on to
                // TestRequest.
                UserAccount account = (UserAccount)lstAssociatedAccounts.SelectedItem;
                NotificationPopup popup = new NotificationPopup();
                SENotificationRequestor SENR = new SENotificationRequestor(_stackWatcherConfig);
                // An early fixed date so the test returns past notifications. It is parsed with
                // the current culture, so which part is the month depends on the locale.
                DateTime lastRequest = DateTime.Parse("10/1/2008");
                List<NotificationItem> requestResponse = SENR.TestRequest(account, lastRequest);
                popup.lstNotifications.ItemsSource = requestResponse;
                tb.ShowCustomBalloon(popup, System.Windows.Controls.Primitives.PopupAnimation.Fade, (int)_stackWatcherConfig.PopupDelay.TotalMilliseconds);
                if (_loggingEnabled)
                    _log.LogEntries.Add(new LogEntry(requestResponse));
            }
            catch (Exception ex)
            {
                this.DisplayErrorWindow("An error occurred attempting to test.", ex);
            }
        }

        private void btnSaveLog_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                StackWatcherLog log = new StackWatcherLog();
                // After logging has been enabled, this list is bound to _log.LogEntries, so the
                // entries gathered since then are saved.
                log.LogEntries = (ObservableCollection<LogEntry>)lstLogEntries.ItemsSource;
                log.Save();
            }
            catch (Exception ex)
            {
                this.DisplayErrorWindow("An error occurred attempting to save the log.", ex);
            }
        }

        private void chkEnableLogging_Unchecked(object sender, RoutedEventArgs e)
        {
            _loggingEnabled = false;
        }

        /// <summary>
        /// _log is created only once, so entries survive unchecking and re-checking the box.
        /// </summary>
        private void chkEnableLogging_Checked(object sender, RoutedEventArgs e)
        {
            _loggingEnabled = true;
            if (_log == null)
                _log = new StackWatcherLog();
            lstLogEntries.ItemsSource = _log.LogEntries;
        }

        private void cmbSites_DropDownOpened(object sender, EventArgs e)
        {
            // Fetches only while the combo is empty; once filled, opening it never fetches again.
            if (cmbSites.Items.Count == 0)
            {
                this.LoadSESites();
            }
        }

        private void btnSelectUser_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // A button inside a list row does not select the row by itself. Walking up to its
            // ListBoxItem and ListBox lets the click select that row; if either is missing,
            // nothing happens.
            ListBoxItem listBoxItem = WPFHelpers.TryFindParent<ListBoxItem>(button);
            ListBox listBox = WPFHelpers.TryFindParent<ListBox>(button);

            if (listBoxItem != null && listBox != null)
            {
                int index = listBox.ItemContainerGenerator.IndexFromContainer(listBoxItem);
                listBox.SelectedIndex = index;
            }
        }

        private void lstUserSearch_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (lstUserSearch.SelectedItem != null)
                {
                    //user was selected
                    Guid associationID = ((User)lstUserSearch.SelectedItem).AssociationID;

                    //Clear the existing accounts list
                    lstAssociatedAccounts.ItemsSource = null;
                    // ItemsSource is cleared first because WPF does not allow Items to be changed
                    // while ItemsSource is set.
                    lstAssociatedAccounts.Items.Clear();

                    //If the association key is empty, this is a new account
                    if (associationID == Guid.Empty)
                    {
                        // With no association the search hit becomes a single account tied to the
                        // site chosen in cmbSites.
                        UserAccount newUser = new UserAccount().CreateUserAccount((User)lstUserSearch.SelectedItem);
                        newUser.UserSite = (Site)cmbSites.SelectedItem;
                        lstAssociatedAccounts.ItemsSource = new List<UserAccount>() { newUser };
                    }
                    else
                    {
                        //the user already has associated accounts, list them
                        List<AssociatedUser> associatedAccounts = GetAssociatedAccounts(associationID);
                        // Null when the retrieval failed, which has shown its error already.
                        if (associatedAccounts == null)
                            return;

                        // Each associated user, already carrying its SiteUser from
                        // GetAssociatedAccounts, becomes a UserAccount for the list.
                        List<UserAccount> userAccounts = associatedAccounts.Select(u => new UserAccount().CreateUserAccount(u)).ToList();

                        lstAssociatedAccounts.ItemsSource = userAccounts;
                    }

                    //by default select all accounts
                    lstAssociatedAccounts.SelectAll();
                }
            }
            catch (Exception ex)
            {
                this.DisplayErrorWindow("An error occurred while retrieving associated accounts.", ex);
            }
        }

        private void imgSearch_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Old results are cleared first, so a failed or refused search leaves the list
                // empty.
                lstUserSearch.ItemsSource = null;
                if (cmbSites.SelectedIndex >= 0)
                {
                    Site currentSite = (Site)cmbSites.SelectedItem;

                    // The query is built against the selected site and runs when ToList executes
                    // it; searchText is compared through the Filter property.
                    StackOverflowContext soContext = new StackOverflowContext(_stackWatcherConfig.APIKey, currentSite, _stackWatcherConfig.Client);
                    string searchText = txtUserSearch.Text;
                    //Query SE API.
                    var searchResults = soContext.Users.Where(u => u.Filter == searchText);
                    lstUserSearch.ItemsSource = searchResults.ToList();
                }
                else
                {
                    MessageBox.Show("Please select the site to search for a user account.");
                }
            }
            catch (Exception ex)
            {
                DisplayErrorWindow("An error occurred retrieving user accounts.", ex);
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starts from the stored config instead of the in-memory one, so edits not yet
                // saved are dropped, while values persisted elsewhere, such as AllSites from
                // LoadSESites, are kept.
                _stackWatcherConfig = SWConfig.LoadConfiguration();
                if (_stackWatcherConfig == null)
                {
                    _stackWatcherConfig = new SWConfig();
                }

                // The association, primary site and account list are overwritten only when the
                // matching control has a selection or source; otherwise their stored values stay.
                if (lstUserSearch.SelectedItem != null)
                {
                    _stackWatcherConfig.AssociationID = ((User)lstUserSearch.SelectedItem).AssociationID;
                    _stackWatcherConfig.PrimaryID = ((User)lstUserSearch.SelectedItem).UserID;
                }

                if (cmbSites.SelectedItem != null)
                {
                    _stackWatcherConfig.PrimarySite = (Site)cmbSites.SelectedItem;
                }

                if (lstAssociatedAccounts.ItemsSource != null)
                {
                    // Both assignments of lstAssociatedAccounts.ItemsSource in
                    // lstUserSearch_SelectionChanged bind a List<UserAccount>, which this cast
                    // relies on.
                    List<UserAccount> associatedAccounts = (List<UserAccount>)lstAssociatedAccounts.ItemsSource;
                    _stackWatcherConfig.AssociatedAccounts = associatedAccounts;
                }

                if (chkUseProxy.IsChecked.HasValue)
                    _stackWatcherConfig.UseProxy = chkUseProxy.IsChecked.Value;
                _stackWatcherConfig.ProxyPassword = txtProxyPassword.Password;
                _stackWatcherConfig.ProxyUrl = txtProxyAddress.Text;
                _stackWatcherConfig.ProxyUsername = txtProxyUsername.Text;
                // The text is whole seconds: "5" gives 5000 ms. Text that is not an integer throws
                // before SaveConfiguration, so nothing is saved and the error window shows.
                _stackWatcherConfig.PopupDelay = new TimeSpan(0, 0, 0, 0, int.Parse(txtPopupDelay.Text) * 1000);
                // The reverse of the mapping in Window_Initialized: index 4 gives 5 minutes. With
                // no selection the index is -1, which gives 0 minutes.
                int min = cmbPollFrequency.SelectedIndex + 1;
                TimeSpan pollFrequency = new TimeSpan(0,min, 0);
                _stackWatcherConfig.PollingFrequency = pollFrequency;
                _stackWatcherConfig.SaveConfiguration();

                // A requestor is only started, or restarted, when at least one account is
                // configured.
                if (_stackWatcherConfig.AssociatedAccounts != null)
                {
                    if (_stackWatcherConfig.AssociatedAccounts.Count > 0)
                        StartRequestor();
                }
                lstAssociatedAccounts.SelectedIndex = -1;
            }
            catch (Exception ex)
            {
                DisplayErrorWindow("An error occurred while saving configuration.", ex);
            }
        }

        /// <summary>
        /// Win32 values for reading and writing a window's extended style; WS_EX_TOOLWINDOW marks a
        /// tool window, and GWL_EXSTYLE selects the extended-style slot.
        /// </summary>
        [Flags]
        public enum ExtendedWindowStyles
        {
            WS_EX_TOOLWINDOW = 0x00000080,
        }

        public enum GetWindowLongFields
        {
            GWL_EXSTYLE = (-20),
        }

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// Chooses SetWindowLong or SetWindowLongPtr by pointer size. Zero is both a valid previous
        /// value and the failure result, so the last error is cleared first and a Win32Exception is
        /// thrown only when the result is zero and an error code was set.
        /// </summary>
        public static IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            int error = 0;
            IntPtr result = IntPtr.Zero;
            // Win32 SetWindowLong doesn't clear error on success
            SetLastError(0);

            if (IntPtr.Size == 4)
            {
                // use SetWindowLong
                Int32 tempResult = IntSetWindowLong(hWnd, nIndex, IntPtrToInt32(dwNewLong));
                error = Marshal.GetLastWin32Error();
                result = new IntPtr(tempResult);
            }
            else
            {
                // use SetWindowLongPtr
                result = IntSetWindowLongPtr(hWnd, nIndex, dwNewLong);
                error = Marshal.GetLastWin32Error();
            }

            if ((result == IntPtr.Zero) && (error != 0))
            {
                throw new System.ComponentModel.Win32Exception(error);
            }

            return result;
        }

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", SetLastError = true)]
        private static extern IntPtr IntSetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong", SetLastError = true)]
        private static extern Int32 IntSetWindowLong(IntPtr hWnd, int nIndex, Int32 dwNewLong);

        [DllImport("kernel32.dll", EntryPoint = "SetLastError")]
        public static extern void SetLastError(int dwErrorCode);

        /// <summary>
        /// Keeps only the low 32 bits without an overflow check; for example, 0x100000080 becomes
        /// 0x80. It is used only on the 4-byte pointer path.
        /// </summary>
        private static int IntPtrToInt32(IntPtr intPtr)
        {
            return unchecked((int)intPtr.ToInt64());
        }

        private void tb_TrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            // Brings back the window that closing and initialization hid.
            this.Visibility = Visibility.Visible;
            this.Activate();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Polling is stopped before Shutdown; an explicit Shutdown is needed because closing
            // the window is always cancelled.
            e.Handled = true;
            if (_requestor != null)
                _requestor.Dispose();
            System.Windows.Application.Current.Shutdown();
        }
    }
}
