/*
 * Polls a StackOverflowContext for each linked account's reputation changes, favorite question
 * activity and awarded badges, and turns the results into bindable NotificationItem objects.
 * StartPolling creates a repeating timer whose ticks start a BackgroundWorker. DoWork gathers
 * items for every account since the last date that produced results, and RunWorkerCompleted moves
 * that date forward and raises NotificationsReceived. Exceptions from either stage are caught and
 * passed to NotificationRequestorError when it has subscribers. The query helpers share a per-site
 * badge cache that TestRequest also fills. NotificationItem builds itself from reputation,
 * timeline or question records and raises PropertyChanged when its display values change.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using LINQToStackOverflow;
using System.Timers;
using System.Threading;


namespace StackWatcher
{
    /// <summary>
    /// Polls every linked account at the configuration's PollingFrequency on a BackgroundWorker and
    /// raises NotificationsReceived with the combined results, or NotificationRequestorError when a
    /// poll throws.
    /// </summary>
    public class SENotificationRequestor : IDisposable
    {
        public delegate void NotificationRequestorErrorHandler(Exception e);
        public event NotificationRequestorErrorHandler NotificationRequestorError;
        /// <summary>
        /// Called from DoWork's catch, so subscribers can run on the worker's thread-pool thread
        /// rather than on the thread that started the poll.
        /// </summary>
        public void OnNotificationRequestorError(Exception e)
        {
            if (NotificationRequestorError != null)
            { 
                NotificationRequestorError(e);
            }
        }

        public delegate void NotificationsRecievedHandler(NotificationsEventArgs e);
        public event NotificationsRecievedHandler NotificationsReceived;
        /// <summary>
        /// The wrapper is built even when nobody subscribes; the poll only calls this with a
        /// non-empty list.
        /// </summary>
        public void OnNotificationsReceived(List<NotificationItem> notifications)
        {
            var notEvent = new NotificationsEventArgs() { Notifications = notifications };
            if (NotificationsReceived != null)
            {
                NotificationsReceived(notEvent);
            }
        }

        /// <summary>
        /// Created once and reused for every poll; its IsBusy flag is what keeps timer-started
        /// polls from overlapping.
        /// </summary>
        private BackgroundWorker _pollWorker;
        /// <summary>
        /// The date the next poll asks from; it starts at construction time, so the first poll
        /// reports only what happens after the requestor is built.
        /// </summary>
        private DateTime _lastPolldate = DateTime.Now;
        /// <summary>
        /// When the running poll started, so that what happens while it runs is asked for next.
        /// </summary>
        private DateTime _pollStartDate;
        /// <summary>
        /// Supplies the API key, client, polling interval and accounts; AssociatedAccounts is read
        /// again on every poll, so account changes take effect at the next one.
        /// </summary>
        private SWConfig _config;
        /// <summary>
        /// Badge lists cached per site, so each site's badges are fetched at most once for the
        /// requestor's lifetime; a poll and TestRequest may fill it at the same time.
        /// </summary>
        private ConcurrentDictionary<Site, List<Badge>> _badgeDictionary = new ConcurrentDictionary<Site,List<Badge>>();
        /// <summary>
        /// Null until StartPolling creates it; StopPolling disposes it and StartPolling replaces
        /// it.
        /// </summary>
        private System.Timers.Timer _timer;

        public SENotificationRequestor(SWConfig configuration)
        {
            _config = configuration;
            SetupWorker();
        }

        /// <summary>
        /// Each call attaches another pair of handlers, so a second call after the constructor
        /// would run every poll's work and delivery twice.
        /// </summary>
        public void SetupWorker()
        {
            if (_pollWorker == null)
            {
                _pollWorker = new BackgroundWorker();
            }

            _pollWorker.DoWork += (s, e) =>
            {
                try
                {
                    _pollStartDate = DateTime.Now;
                    var notifications = new List<NotificationItem>();

                    // One failing account aborts the whole poll: the exception skips the e.Result
                    // assignment, leaving it null, so nothing from the other accounts is
                    // delivered.
                    foreach (var account in _config.AssociatedAccounts)
                    {
                        notifications.AddRange(GetNotifications(account, _lastPolldate));
                    }
                    e.Result = notifications;
                }
                catch (Exception ex)
                {
                    if (NotificationRequestorError != null)
                    {
                        OnNotificationRequestorError(ex);
                    }
                }
            };
            

            // A cast failure or an exception thrown by a NotificationsReceived subscriber is
            // caught here and reported through the same error event.
            _pollWorker.RunWorkerCompleted += (s, e) =>
                {
                    try
                    {
                        // When DoWork failed, e.Result is null: that error is already reported.
                        var notifications = (List<NotificationItem>)e.Result;
                        if (notifications != null && notifications.Count > 0)
                        {
                            // Moved forward to this poll's start, and only when something arrived,
                            // so an empty poll asks again from the same date and nothing is lost.
                            _lastPolldate = _pollStartDate;
                            OnNotificationsReceived(notifications);
                        }

                    }
                    catch (Exception ex)
                    {
                        if (NotificationRequestorError != null)
                        {
                            OnNotificationRequestorError(ex);
                        }
                    }
                };
            
        }

        /// <summary>
        /// Runs one poll at once instead of waiting a full PollingFrequency for the first tick.
        /// </summary>
        public void StartPolling()
        {
            // The interval is in milliseconds, so a PollingFrequency of 5 minutes gives 300000;
            // System.Timers.Timer repeats by default and fires Elapsed on a thread-pool thread.
            _timer = new System.Timers.Timer(_config.PollingFrequency.TotalMilliseconds);
            _timer.Elapsed += _timer_Elapsed;
            _timer.Start();
            _pollWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Needs StartPolling to have run first, since _timer is null before then; after
        /// StopPolling it reads false because Stop disables the timer.
        /// </summary>
        public bool IsPolling
        {
            get { return _timer.Enabled; }
        }

        void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Skips a tick while the previous poll is still running: with a 60-second interval and
            // a 90-second poll, the tick at 60 s is dropped and the next poll starts at 120 s.
            if (!_pollWorker.IsBusy)
            {
                _pollWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// _timer keeps pointing at the disposed timer until StartPolling replaces it; a poll that
        /// is already running still completes and raises its events.
        /// </summary>
        public void StopPolling()
        {
            _timer.Stop();
            _timer.Dispose();
        }

        /// <summary>
        /// Builds one context per account and runs the three queries in the order reputation,
        /// favorites, badges, concatenating them in that order; any query exception propagates to
        /// DoWork.
        /// </summary>
        private List<NotificationItem> GetNotifications(UserAccount account, DateTime lastPollDate)
        {
            var ctx = new LINQToStackOverflow.StackOverflowContext(_config.APIKey, account.UserSite, _config.Client);

            List<NotificationItem> notifications = new List<NotificationItem>();


            var repUpdates = ReputationNotifications(account, lastPollDate, ctx);
            var favoritesUpdates = FavoriteNotifications(account, lastPollDate, ctx);
            var badgeUpdates = BadgeNotifications(account, lastPollDate, ctx);


            notifications.AddRange(repUpdates);
            notifications.AddRange(favoritesUpdates);
            notifications.AddRange(badgeUpdates);

            notifications.ForEach(n => n.Site = account.UserSite);

            return notifications;
        }

        private List<NotificationItem> BadgeNotifications(UserAccount account, DateTime lastPollDate, LINQToStackOverflow.StackOverflowContext ctx)
        {
            var accountId = account.UserID;
            // Keeps only badge entries next, since CreateNotificationItem returns null for every
            // other timeline type.
            var timelineEvents = ctx.UserTimeline.Where(t => t.UserID == accountId && t.FromDate == lastPollDate).ToList();

            var notifications = timelineEvents.Where(b => b.TimelineType == TimelineType.Badge).Select(b => new NotificationItem().CreateNotificationItem(b)).ToList();

            // The site's badge list is fetched only when a badge event appears, and only the first
            // time for that site.
            if (notifications.Count() > 0)
                LoadBadges(account.UserSite, ctx);

            notifications.ForEach(b => 
                {
                    b.Site = account.UserSite;
                    // Matches the cached badge by name against the timeline description; First
                    // throws when no badge carries that name, which fails the whole poll for every
                    // account.
                    b.BadgeAwarded = _badgeDictionary[account.UserSite].Where(badge => badge.Name == b.NotificationTitle).First();
                    b.Account = account;
                    b.NotificationUrl = SELinkConstructor.GetSiteLink(b);
                });

            return notifications;
        }

        private List<NotificationItem> FavoriteNotifications(UserAccount account, DateTime lastPollDate, LINQToStackOverflow.StackOverflowContext ctx)
        {
            var accountId = account.UserID;
            // Each question returned for this user ID, flagged Favorite, sorted by activity and
            // bounded below by lastPollDate, becomes one FavoriteChange item.
            var favoritesQuestions = ctx.Questions.Where(f => f.OwnerID == accountId && f.Favorite == true && f.SortBy == QuestionSortType.Activity && f.Min == lastPollDate).ToList();
            var notifications = favoritesQuestions.Select(f => new NotificationItem().CreateNotificationItem(f)).ToList();
            

            notifications.ForEach(f => 
                {
                    f.Site = account.UserSite;
                    f.Account = account;
                    f.NotificationUrl = SELinkConstructor.GetSiteLink(f);
                });

            return notifications;
        }

        private void LoadBadges(Site site, LINQToStackOverflow.StackOverflowContext ctx)
        {
            // When two threads load the same site at once, the first list added is kept.
            if (!_badgeDictionary.ContainsKey(site))
            {
                // Loads the whole badge collection the context exposes for the site, not only the
                // badges this user was awarded.
                var badges = ctx.Badges.Select(b => b).ToList();
                _badgeDictionary.TryAdd(site, badges);
            }
        }

        private List<NotificationItem> ReputationNotifications(UserAccount account, DateTime lastPollDate, LINQToStackOverflow.StackOverflowContext ctx)
        {
            var accountId = account.UserID;
            // Each reputation record from lastPollDate on becomes one item, typed by its post type
            // and vote counts.
            var reps = ctx.Reputation.Where(r => r.UserID == accountId && r.FromDate == lastPollDate).ToList();
            var notifications = reps.Select(r => new NotificationItem().CreateNotificationItem(r)).ToList();

            notifications.ForEach(r => 
                {
                    r.Site = account.UserSite;
                    r.Account = account;
                    r.NotificationUrl = SELinkConstructor.GetSiteLink(r);
                });

            return notifications;
        }

        /// <summary>
        /// Runs the three queries once from an arbitrary date without touching the poll dates, and
        /// returns at most one item of each kind, in the order reputation, badge, favorite. An
        /// empty list means nothing was found, and exceptions reach the caller.
        /// </summary>
        public List<NotificationItem> TestRequest(UserAccount account, DateTime fromDate)
        {
            var notifications = new List<NotificationItem>();

            var ctx = new LINQToStackOverflow.StackOverflowContext(_config.APIKey, account.UserSite, _config.Client);


            var repUpdate = ReputationNotifications(account, fromDate, ctx).FirstOrDefault();
            var badgeUpdate = BadgeNotifications(account, fromDate, ctx).FirstOrDefault();
            var favoriteUpdate = FavoriteNotifications(account, fromDate, ctx).FirstOrDefault();
            
            if(repUpdate != null)
                notifications.Add(repUpdate);
            if(badgeUpdate != null)
                notifications.Add(badgeUpdate);
            if(favoriteUpdate != null)
                notifications.Add(favoriteUpdate);

            return notifications;
        }

        #region IDisposable Members
        /// <summary>
        /// Only the timer is released; the worker and its handlers stay attached, and _timer keeps
        /// its reference.
        /// </summary>
        public void Dispose()
        {
            if (_timer != null)
            {
                _timer.Enabled = false;
                _timer.Close();
                _timer.Dispose();
            }
        } 
        #endregion
    }

    /// <summary>
    /// The CreateNotificationItem overloads ignore the instance they are called on and return a
    /// fresh item, which is why callers write new NotificationItem().CreateNotificationItem(...).
    /// </summary>
    [Serializable]
    public class NotificationItem : INotifyPropertyChanged
    {
        #region Notification Common
        
        public NotificationType NotificationType { get; set; }

        public string NotificationUrl { get; set; }

        public UserAccount Account { get; set; }

        public int PostID { get; set; }

        public NotificationItem CreateNotificationItem(Reputation reputation)
        {
            var ni = new NotificationItem();
            // Titles arrive HTML-encoded, so they are decoded for display, and the same text
            // serves as the tooltip.
            ni.NotificationTitle = System.Web.HttpUtility.HtmlDecode(reputation.Title);
            ni.NotificationToolTip = System.Web.HttpUtility.HtmlDecode(reputation.Title);
            ni.PositiveRepChange = reputation.PositiveRep;
            ni.NegativeRepChange = reputation.NegativeRep;
            ni.NotificationDate = reputation.OnDate;
            ni.PostID = reputation.PostID;

            switch (reputation.PostType)
            {
                // The type is chosen from the vote counts: PositiveRep 10 with NegativeRep 2 gives
                // AnswerUpDownVote, and 10 with 0 gives AnswerUpVote. When both are 0, or the post
                // type is neither answer nor question, NotificationType keeps its default value.
                case global::LINQToStackOverflow.PostType.answer:
                    if (reputation.PositiveRep > 0 && reputation.NegativeRep > 0)
                        ni.NotificationType = global::StackWatcher.NotificationType.AnswerUpDownVote;
                    if(reputation.PositiveRep > 0 && reputation.NegativeRep == 0)
                        ni.NotificationType = global::StackWatcher.NotificationType.AnswerUpVote;
                    if (reputation.PositiveRep == 0 && reputation.NegativeRep > 0)
                        ni.NotificationType = global::StackWatcher.NotificationType.AnswerDownVote;
                    break;
                case global::LINQToStackOverflow.PostType.question:
                    if (reputation.PositiveRep > 0 && reputation.NegativeRep > 0)
                        ni.NotificationType = global::StackWatcher.NotificationType.QuestionUpDownVote;
                    else if (reputation.PositiveRep > 0 && reputation.NegativeRep == 0)
                        ni.NotificationType = global::StackWatcher.NotificationType.QuestionUpvote;
                    else if (reputation.PositiveRep == 0 && reputation.NegativeRep > 0)
                        ni.NotificationType = global::StackWatcher.NotificationType.QuestionDownVote;
                    break;
            }

            return ni;
        }

        /// <summary>
        /// Only badge entries produce an item; any other timeline type returns null.
        /// </summary>
        public NotificationItem CreateNotificationItem(UserTimeline timeline)
        {
            var ni = new NotificationItem();

            switch (timeline.TimelineType)
            {
                case TimelineType.Badge:
                    ni.NotificationType = global::StackWatcher.NotificationType.BadgeAwarded;
                    ni.NotificationTitle = timeline.Description;
                    ni.NotificationDate = timeline.CreateDate;
                    ni.NotificationToolTip = timeline.Detail;
                    break;
                default:
                    ni = null;
                    break;
            }

            return ni;
        }

        /// <summary>
        /// A question that is not flagged Favorite yields an item holding only default values
        /// rather than null.
        /// </summary>
        public NotificationItem CreateNotificationItem(Question question)
        {
            var ni = new NotificationItem();

            if (question.Favorite)
            {
                ni.NotificationType = global::StackWatcher.NotificationType.FavoriteChange;
                ni.NotificationTitle = System.Web.HttpUtility.HtmlDecode(question.Title);
                ni.NotificationToolTip = System.Web.HttpUtility.HtmlDecode(question.Title);
                ni.NotificationDate = question.Last_Activity_Date;
                ni.PostID = question.QuestionID;
            }

            return ni;
        }

        #endregion

        #region ShortViewProperties
        private Site _site;
        /// <summary>
        /// Like most display properties here, this raises PropertyChanged only when the value
        /// differs, so the second assignment of the same site in GetNotifications notifies nothing.
        /// </summary>
        public Site Site
        {
            get { return _site; }
            set 
            {
                if (value != _site)
                {
                    _site = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("Site"));
                }

            }
        }

        private int _repChange;
        public int PositiveRepChange
        {
            get 
            {
                return _repChange;
            }
            set
            {
                if(value != _repChange)
                {
                    _repChange = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("PositiveRepChange"));
                }
            }
        }


        private int _negativeRepchange;
        public int NegativeRepChange
        {
            get
            {
                // The count is stored as set and read back negated, so a stored 2 reads as -2;
                // assigning the getter's result back would flip the sign again.
                return _negativeRepchange * (-1);
            }
            set
            {
                if (value != _negativeRepchange)
                {
                    _negativeRepchange = value;
                }

                // Unlike the other setters, this raises PropertyChanged even when the value is
                // unchanged.
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("NegativeRepChange"));
            }
        }

        private Badge _badgeAwarded;
        public Badge BadgeAwarded
        {
            get { return _badgeAwarded; }
            set
            {
                if (value != _badgeAwarded)
                {
                    _badgeAwarded = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("BadgeAwarded"));
                }
            }
        }
        private string _notificationTitle;
        public string NotificationTitle
        {
            get { return _notificationTitle; }
            set
            {
                if (value != _notificationTitle)
                {
                    _notificationTitle = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("NotificationTitle"));
                }
            }
        }

        private DateTime _notificationDate;
        public DateTime NotificationDate
        {
            get { return _notificationDate; }
            set
            {
                if (value != _notificationDate)
                {
                    _notificationDate = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("NotificationDate"));
                }
            }
        }

        private string _notificationToolTip;
        public string NotificationToolTip
        {
            get { return _notificationToolTip; }
            set
            {
                if (value != _notificationToolTip)
                {
                    _notificationToolTip = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("NotificationToolTip"));
                }
            }
        }
        #endregion
        #region INotifyPropertyChanged Members

        // Bound items have WPF's listeners here, which must not be saved with the log.
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
