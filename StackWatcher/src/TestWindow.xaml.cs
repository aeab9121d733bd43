/*
 * Drives a test window that polls the Stack Exchange API for one user's reputation changes,
 * favorite questions and badge timeline events, and shows them as notifications. Loading the
 * window wires up the BackgroundWorker, loads or creates the saved configuration, then fills both
 * site combo boxes, in that order. Checking the checkbox creates a one-minute DispatcherTimer
 * whose ticks start the worker when it is idle. The worker calls GetNotifications with
 * _lastPolldate and hands the results to the UI dispatcher, which shows a balloon popup and fills
 * the lists. Other handlers add hand-made test items, search users, and save proxy and account
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using H.NotifyIcon;
using System.Windows.Navigation;
using System.Windows.Input;
using LINQToStackOverflow;
using System.Windows.Documents;
using System.Windows.Threading;

namespace StackWatcher
{
    public partial class TestWindow : System.Windows.Window
    {

        /// <summary>
        /// One minute between polls; passed to the DispatcherTimer created in checkBox1_Checked.
        /// </summary>
        static TimeSpan _pollingInterval = new TimeSpan(0, 1, 0);
        DispatcherTimer _timer;

        /// <summary>
        /// Start of the first poll window, two hours before the window object is built; each
        /// successful poll moves it forward.
        /// </summary>
        DateTime _lastPolldate = DateTime.Now.AddHours(-2);
        BackgroundWorker _bgWorker = new BackgroundWorker();

        /// <summary>
        /// Replaced with a fresh instance each time a poll yields notifications.
        /// </summary>
        NotificationPopup _popup = new NotificationPopup();
        /// <summary>
        /// Shared by every StackOverflowContext created in this window, so all API calls use these
        /// proxy settings.
        /// </summary>
        StackOverflowClient client = new StackOverflowClient()
        {
            ProxyAddress = "http://proxy.example:8080",
            ProxyPassword = "YOUR_PROXY_PASSWORD",
            ProxyUserName = "YOUR_PROXY_USERNAME"
        };

        /// <summary>
        /// Non-null once LoadConfiguration has run; LoadSESites and the save handler rely on that.
        /// </summary>
        SWConfig _stackWatcherConfig;

        public TestWindow()
        {
            InitializeComponent();
        }

        void HandleLinkClick(object sender, RequestNavigateEventArgs e)
        {
            // The sender is cast directly, so this handler expects to be attached only to
            // Hyperlink elements.
            Hyperlink link = (Hyperlink)sender;
            string navigateUri = link.NavigateUri.ToString();
            DefaultBrowser.Open(navigateUri);
            // Marking the event handled stops any further handling of the same navigation request.
            e.Handled = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // LoadConfiguration must precede LoadSESites, which writes AllSites into the
            // configuration without checking for null when the cache is empty.
            SetupBackgroundWorker();
            LoadConfiguration();
            LoadSESites();
        }

        void LoadConfiguration()
        {
            _stackWatcherConfig = SWConfig.LoadConfiguration();
            if (_stackWatcherConfig == null)
            {
                // A missing saved configuration is replaced with defaults, so later code never
                // sees null here.
                _stackWatcherConfig = new SWConfig();
            }
        }

        void LoadSESites()
        {
            List<Site> sites = null;

            // Sites cached in the configuration are reused; otherwise the list is fetched once
            // from the API and saved for the next start.
            if (_stackWatcherConfig != null 
                && _stackWatcherConfig.AllSites != null)
            {
                sites = _stackWatcherConfig.AllSites;
            }
            else
            {
                sites = (from s in LINQToStackOverflow.StackOverflowContext.Sites(client)
                         select s).ToList();

                _stackWatcherConfig.AllSites = sites;
                _stackWatcherConfig.SaveConfiguration();
            }
            
            cmbSites.ItemsSource = sites;
            cmbSites2.ItemsSource = sites;
        }
        
        void SetupBackgroundWorker()
        {
            if (_bgWorker == null)
            {
                _bgWorker = new System.ComponentModel.BackgroundWorker();
            }

            // The worker captures the poll start time before querying, so anything that happens
            // while the queries run falls into the next poll window.
            _bgWorker.DoWork += new DoWorkEventHandler((s1, e1) =>
            {
                // The queries run on the worker's thread; only the display is marshalled.
                DateTime pollStartDate = DateTime.Now;
                List<NotificationItem> notifications = GetNotifications(_lastPolldate);

                // Skipped if GetNotifications throws, so a failed poll leaves the window start
                // unchanged and the next poll covers the same period again.
                _lastPolldate = pollStartDate;

                // Control updates are posted to lstNotifications' dispatcher at Background
                // priority, because the worker thread cannot touch controls.
                lstNotifications.InvokeIfRequired(() =>
                {
                    if (lstNotifications.ItemsSource != null)
                    {
                        lstNotifications.ItemsSource = null;
                    }

                    if (notifications != null && notifications.Count > 0)
                    {   // Show web-like toast notification
                        _popup = new NotificationPopup();
                        _popup.lstNotifications.ItemsSource = notifications;
                        // The popup is passed to ShowCustomBalloon with a fade animation and a
                        // 5000 millisecond timeout.
                        tb.ShowCustomBalloon(_popup, System.Windows.Controls.Primitives.PopupAnimation.Fade, 5000);
                    }

                    if (notifications != null)
                    {
                        // lstNotifications shows only the latest poll, newest first. listBox2
                        // keeps accumulating across polls, and lblTotal counts it; for example,
                        // three polls returning 2, 0 and 3 items give "Total: 5".
                        lstNotifications.ItemsSource = notifications.ToList().OrderByDescending(n => n.NotificationDate);

                        foreach (NotificationItem notification in notifications)
                        {
                            listBox2.Items.Add(notification);
                        }
                    }
                    
                    lblTotal.Content = "Total: " + listBox2.Items.Count.ToString();
                }, System.Windows.Threading.DispatcherPriority.Background);
            });

            _bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);
        }

        /// <summary>
        /// Runs after DoWork ends, whether it succeeded or threw, so the "Querying..." label is
        /// always replaced.
        /// </summary>
        void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            lblLastQueryDate.Content = "Last Query: " + DateTime.Now.ToLongTimeString();
            if (e.Error != null)
            {
                // Exceptions from the worker surface here, such as a FormatException from a
                // non-numeric user ID.
                txtError.Text = e.Error.Message;
            }
        }

        void timer_Tick(object sender, EventArgs e)
        {
            // RunWorkerAsync throws when the worker is still busy, so a tick that arrives during a
            // slow poll is skipped instead.
            if (!_bgWorker.IsBusy)
            {
                LoadNotifications();
            }
        }

        private void LoadNotifications()
        {
            lblLastQueryDate.Content = "Querying...";

            _bgWorker.RunWorkerAsync();
        }

        List<NotificationItem> GetNotifications(DateTime lastPollDate)
        {
            // All sites are fetched, then narrowed by name; First throws if none is named "Stack
            // Overflow".
            Site site = (from x in (from s in LINQToStackOverflow.StackOverflowContext.Sites(client)
                                    select s).ToList()
                         where x.Name == "Stack Overflow"
                         select x).First();
            LINQToStackOverflow.StackOverflowContext soc = new StackOverflowContext("YOUR_API_KEY", site, client);

            // The text box is read through its dispatcher, because this method also runs on the
            // worker thread; int.Parse throws on empty or non-numeric input.
            int userID = int.Parse(txtUserID.Dispatcher.Invoke(() => txtUserID.Text));

            // The reputation, favorites and timeline queries each filter on the same user ID and
            // lastPollDate, and ToList runs each one immediately.
            List<Reputation> reps = (from r in soc.Reputation
                                     where r.UserID == userID
                                     && r.FromDate == lastPollDate
                                     select r).ToList();

            List<Question> favorites = (from f in soc.Questions
                                        where f.OwnerID == userID
                                        && f.Favorite == true
                                        && f.SortBy == QuestionSortType.Activity
                                        && f.Min == lastPollDate
                                        select f).ToList();

            List<UserTimeline> timelineEvents = (from t in soc.UserTimeline
                                                 where t.UserID == userID
                                                 && t.FromDate == lastPollDate
                                                 select t).ToList();

            List<NotificationItem> notifications = new List<NotificationItem>();

            var rowsRep = from r in reps
                          select new NotificationItem().CreateNotificationItem(r);

            var rowsFav = from f in favorites
                          select new NotificationItem().CreateNotificationItem(f);

            // Only Badge entries from the timeline become notifications; other timeline types are
            // dropped.
            var rowsBadge = from b in timelineEvents
                            where b.TimelineType == TimelineType.Badge
                            select new NotificationItem().CreateNotificationItem(b);

            notifications.AddRange(rowsRep);
            notifications.AddRange(rowsFav);
            notifications.AddRange(rowsBadge);

            // Every item is tagged with the site it came from.
            notifications.ForEach(n =>
            {
                n.Site = site;
            });

            if (notifications.Count > 0)
            {
                return notifications;
            }

            // An empty result comes back as null rather than an empty list, which callers check
            // for before showing anything.
            return null;

        }

        #region Events
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The timer is stopped before closing so no tick fires on a closing window.
            if (_timer != null && _timer.IsEnabled)
            {
                _timer.Stop();
                _timer = null;
            }

            if (_bgWorker != null)
            {
                _bgWorker.Dispose();
            }

        }

        private void checkBox1_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)e.Source;
            if (cb.IsChecked == true)
            {
                LoadNotifications();
                // Polls once immediately, then on each tick; ticks run on lstNotifications'
                // dispatcher, so timer_Tick may start the worker directly.
                _timer = new DispatcherTimer(_pollingInterval,
                    DispatcherPriority.Normal,
                    timer_Tick,
                    lstNotifications.Dispatcher);
            }
            else
            {
                // Unchecking stops polling and disposes the worker.
                if (_timer != null && _timer.IsEnabled)
                {
                    _timer.Stop();
                    _timer = null;
                }

                if (_bgWorker != null)
                {
                    _bgWorker.Dispose();
                }
            }
        }

        private void btnAddNotificationItem_Click(object sender, RoutedEventArgs e)
        {
            // Builds a test item from the form; Enum.Parse ignores case but throws, like
            // int.Parse, on text it cannot convert.
            NotificationItem item = new NotificationItem()
            {
                NotificationTitle = txtTitle.Text,
                NotificationDate = DateTime.Now,
                NotificationToolTip = txtTitle.Text,
                NotificationType = (NotificationType)Enum.Parse(typeof(NotificationType), cmbNotificationType.Text, true),
                NotificationUrl = txtURL.Text,
                PositiveRepChange = int.Parse(txtUpRep.Text),
                NegativeRepChange = int.Parse(txtDownRep.Text),
            };

            // ItemsSource may be null or the ordered sequence set by a poll, so the items are
            // copied into a new list with the new item appended. For example, three shown items
            // become a new list of four, with the new item last.
            lstNotifications.ItemsSource = (lstNotifications.ItemsSource ?? new List<NotificationItem>()).Cast<NotificationItem>().Concat(new[] { item }).ToList();

        }

        #region Users Tab

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.lstUserSearch.ItemsSource = null;

            Site site = (Site)cmbSites2.SelectedItem;

            // The search runs synchronously on the UI thread against the site selected in
            // cmbSites2.
            LINQToStackOverflow.StackOverflowContext soc = new StackOverflowContext("YOUR_API_KEY", site, client);

            string searchText = txtUserSearch.Text;
            var rows = from u in soc.Users
                       where u.Filter == searchText
                       select u;

            this.lstUserSearch.ItemsSource = rows.ToList();
        }

        #endregion

        private void btnSelectUser_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;

            // The button sits inside a list item's template, so its enclosing ListBoxItem and
            // ListBox are found to select that row when the button is clicked.
            ListBoxItem item = b.TryFindParent<ListBoxItem>();
            ListBox lb = b.TryFindParent<ListBox>();

            if (item != null && lb != null)
            {
                int index = lb.ItemContainerGenerator.IndexFromContainer(item);
                lb.SelectedIndex = index;
            }
        }

        private void btnSaveConfiguration_Click(object sender, RoutedEventArgs e)
        {
            if (_stackWatcherConfig != null)
            {
                _stackWatcherConfig.ProxyPassword = txtProxyPassword.Password;
                _stackWatcherConfig.ProxyUrl = txtProxyAddress.Text;
                _stackWatcherConfig.ProxyUsername = txtProxyUsername.Text;

                // Saved accounts are replaced only when the list has entries; an empty list leaves
                // the previously saved accounts in the configuration.
                if (lstAssociatedAccounts.Items.Count > 0)
                {
                    _stackWatcherConfig.AssociatedAccounts = new List<UserAccount>();
                    foreach (UserAccount account in lstAssociatedAccounts.Items)
                    {
                        _stackWatcherConfig.AssociatedAccounts.Add(account);
                    }
                }

                _stackWatcherConfig.SaveConfiguration();
            }
        }
        #endregion

        private void btnGetNotification_Click(object sender, RoutedEventArgs e)
        {
            // Runs the same queries synchronously on the UI thread over the last two hours,
            // leaving _lastPolldate untouched; a null result clears the list.
            lstNotifications.ItemsSource = GetNotifications(DateTime.Now.AddHours(-2));
        }

        private void lstUserSearch_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            User selectedUser = this.lstUserSearch.SelectedItem as User;
            // Nothing is done when the selection is cleared or the item is not a User.
            if (selectedUser == null)
            {
                return;
            }

            var associationID = selectedUser.AssociationID;
            if (associationID != Guid.Empty)
            {
            }
        }
    }


}
