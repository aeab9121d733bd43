using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LINQToStackOverflow;
using StackWatcher;
using Xunit;

namespace Tests
{
    [Collection("api")]
    public class StackWatcherTests
    {
        private readonly ApiFixture _fixture;

        public StackWatcherTests(ApiFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Every account built here has the same display name; only the site and user ID vary.
        /// </summary>
        private static UserAccount Account(Site site, int userID)
        {
            return new UserAccount() { UserSite = site, UserID = userID, DisplayName = "Ada Lovelace" };
        }

        [Fact]
        public void SWConfig_is_saved_and_loaded_again()
        {
            // Under Mono this sends SaveConfiguration and LoadConfiguration to a new empty folder.
            StandIn.NewAppData();
            List<Site> sites = StackOverflowContext.Sites().ToList();
            SWConfig config = new SWConfig()
            {
                UseProxy = true,
                ProxyUrl = "http://proxy.example:8080",
                PollingFrequency = new TimeSpan(0, 5, 0),
                PopupDelay = new TimeSpan(0, 0, 3),
                AllSites = sites,
                AssociatedAccounts = new List<UserAccount>() { Account(sites[1], 2001) },
            };
            config.AssociatedAccounts[0].Gravatar = new Uri("http://www.gravatar.com/avatar/0bc8");

            config.SaveConfiguration();
            SWConfig loaded = SWConfig.LoadConfiguration();

            Assert.Equal(new TimeSpan(0, 5, 0), loaded.PollingFrequency);
            Assert.Equal(new TimeSpan(0, 0, 3), loaded.PopupDelay);
            Assert.Equal(sites, loaded.AllSites);
            UserAccount account = Assert.Single(loaded.AssociatedAccounts);
            Assert.Equal(new object[] { sites[1], 2001, config.AssociatedAccounts[0].Gravatar }, new object[] { account.UserSite, account.UserID, account.Gravatar });
            // The ProxyUrl setting reaches the client as its ProxyAddress after loading.
            Assert.Equal("http://proxy.example:8080", loaded.Client.ProxyAddress);
        }

        [Fact]
        public void A_poll_reports_activity_newer_than_the_requestor()
        {
            // Current Unix time plus 3600 seconds, an hour ahead, so entries dated SOON are newer
            // than any starting point the requestor can use. Entries dated 1000 are long past.
            long soon = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds + 3600;
            string data = Path.GetTempFileName();
            // Single quotes are turned into double quotes to make valid JSON, and SOON is replaced
            // with the computed time. The rep change on post 72, dated 1000, must not be reported.
            // The title "Q &amp; A" is expected to arrive decoded as "Q & A".
            File.WriteAllText(data, ("{'sites': [{'key': 'so', 'name': 'Stack Overflow', 'site_url': 'http://stackoverflow.com',"
                + " 'users': [{'user_id': 7, 'display_name': 'Ada', 'favorites': [70]}],"
                + " 'questions': [{'question_id': 70, 'title': 'Old question', 'tags': ['c#'], 'owner': {'user_id': 8}, 'score': 1, 'creation_date': 1000, 'last_activity_date': SOON}],"
                + " 'badges': [{'badge_id': 9, 'name': 'Great Answer', 'rank': 'gold'}],"
                + " 'rep_changes': [{'user_id': 7, 'post_id': 71, 'post_type': 'question', 'title': 'Q &amp; A', 'positive_rep': 5, 'negative_rep': 0, 'on_date': SOON},"
                + " {'user_id': 7, 'post_id': 72, 'post_type': 'answer', 'title': 'Long ago', 'positive_rep': 10, 'negative_rep': 0, 'on_date': 1000}],"
                + " 'user_timelines': [{'user_id': 7, 'timeline_type': 'badge', 'description': 'Great Answer', 'detail': 'scored 100', 'creation_date': SOON}]}]}")
                .Replace('\'', '"').Replace("SOON", soon.ToString()));
            // Only the first poll's notifications are kept, through the ?? assignment. The counter
            // is updated with Interlocked because the handler runs on the requestor's threads.
            List<NotificationItem> received = null;
            int polls = 0;
            ManualResetEvent done = new ManualResetEvent(false);
            System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();

            using (StandIn api = new StandIn(data))
            {
                Site site = new Site() { Name = "Stack Overflow", Site_Url = "http://stackoverflow.com", Api_Endpoint = api.Root + "/so" };
                SWConfig config = new SWConfig() { PollingFrequency = new TimeSpan(0, 0, 2), AssociatedAccounts = new List<UserAccount>() { Account(site, 7) } };
                using (SENotificationRequestor requestor = new SENotificationRequestor(config))
                {
                    requestor.NotificationsReceived += e =>
                    {
                        received = received ?? e.Notifications;
                        // On the third poll, the clock stops and the waiting test thread is
                        // released.
                        if (Interlocked.Increment(ref polls) == 3) { watch.Stop(); done.Set(); }
                    };
                    watch.Start();
                    requestor.StartPolling();
                    // Fails the test if three polls have not finished within 20 seconds.
                    Assert.True(done.WaitOne(20000));
                }
            }

            // The first poll runs at once, the next two on the 2-second timer.
            Assert.InRange(watch.Elapsed.TotalSeconds, 3.5, 20);

            // Three items are expected: the question upvote from the SOON rep change on post 71,
            // the favorite change from question 70's SOON activity, and the badge from the
            // timeline entry. The old answer rep change is not among them.
            Assert.Equal(new[] { NotificationType.QuestionUpvote, NotificationType.FavoriteChange, NotificationType.BadgeAwarded }, received.Select(n => n.NotificationType).ToArray());
            Assert.Equal("Q & A", received[0].NotificationTitle);
            // The timeline entry carries only the badge's name, so the rank "gold" can only come
            // from the site's badge list.
            Assert.Equal("gold", received[2].BadgeAwarded.Rank);
            Assert.All(received, n => Assert.Equal("Stack Overflow", n.Site.Name));
        }

        [Fact]
        public void A_failed_poll_is_reported_once()
        {
            Site missing = new Site() { Api_Endpoint = _fixture.Api.Root + "/missing" };
            // A one-minute interval means only the first poll, which runs at once, falls within
            // the test.
            SWConfig config = new SWConfig() { PollingFrequency = new TimeSpan(0, 1, 0), AssociatedAccounts = new List<UserAccount>() { Account(missing, 7) } };
            List<Exception> errors = new List<Exception>();
            ManualResetEvent failed = new ManualResetEvent(false);

            using (SENotificationRequestor requestor = new SENotificationRequestor(config))
            {
                // The lock guards the list against the requestor's thread.
                requestor.NotificationRequestorError += e => { lock (errors) errors.Add(e); failed.Set(); };
                requestor.StartPolling();
                Assert.True(failed.WaitOne(20000));
                // Waits a further second so that a second report of the same failure would be
                // caught by Assert.Single.
                Thread.Sleep(1000);
            }

            // The failing request is the user's reputation call, /1.0/users/7/reputation under the
            // endpoint.
            Assert.Equal("No such method: /missing/1.0/users/7/reputation", Assert.Single(errors).Message);
        }

        [Fact]
        public void TestRequest_gives_one_rep_badge_and_favorite_item_with_links()
        {
            UserAccount account = Account(StackOverflowContext.Sites().First(), 1001);

            // One rep change, one badge and one favorite are expected since this fixed date.
            List<NotificationItem> items = new SENotificationRequestor(new SWConfig()).TestRequest(account, new DateTime(2008, 10, 1));

            Assert.Equal(new[] { NotificationType.AnswerUpDownVote, NotificationType.BadgeAwarded, NotificationType.FavoriteChange }, items.Select(n => n.NotificationType).ToArray());
            // Post links are Site_Url + "/questions/" + post ID. Badge links are
            // "/badges/{id}/{name in lower case with hyphens}?user_id={user}", so "Nice Answer"
            // for user 1001 becomes "/badges/2/nice-answer?user_id=1001".
            Assert.Equal(new[] { "http://stackoverflow.com/questions/3101", "http://stackoverflow.com/badges/2/nice-answer?user_id=1001", "http://stackoverflow.com/questions/3001" },
                items.Select(n => n.NotificationUrl));
            // For post 3101, the library reports PositiveRep 15 and NegativeRep 2 (see
            // LibraryTests). The notification carries the negative part as -2.
            Assert.Equal(new[] { 15, -2 }, new[] { items[0].PositiveRepChange, items[0].NegativeRepChange });
            Assert.Equal("How do I sort a List<T> in C#?", items[2].NotificationTitle);
        }

        [Fact]
        public void The_log_of_shown_notifications_is_saved()
        {
            NotificationItem item = new NotificationItem();
            List<string> changed = new List<string>();
            // Records the name of each property change, to show that one set raises exactly one
            // event.
            item.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            item.NotificationTitle = "Nice Answer";
            StackWatcherLog log = new StackWatcherLog();
            log.LogEntries.Add(new LogEntry(new List<NotificationItem>() { item }));

            log.Save();

            StackWatcherLog saved = new Serializer<StackWatcherLog>().DeSerializeObject(Directory.GetCurrentDirectory() + @"\stackwatcher.log");
            Assert.Equal("Nice Answer", saved.LogEntries.Single().Notifications.Single().NotificationTitle);
            Assert.Equal(new[] { "NotificationTitle" }, changed);
        }

        /// <summary>
        /// Votes up only give the Upvote type, down only the DownVote type, and both the UpDown
        /// type. For example, a question with 5 up and 2 down gives QuestionUpDownVote.
        /// </summary>
        [Theory]
        [InlineData(PostType.question, 5, 0, NotificationType.QuestionUpvote)]
        [InlineData(PostType.question, 0, 2, NotificationType.QuestionDownVote)]
        [InlineData(PostType.question, 5, 2, NotificationType.QuestionUpDownVote)]
        [InlineData(PostType.answer, 10, 0, NotificationType.AnswerUpVote)]
        [InlineData(PostType.answer, 0, 2, NotificationType.AnswerDownVote)]
        [InlineData(PostType.answer, 10, 2, NotificationType.AnswerUpDownVote)]
        public void A_rep_change_gives_its_vote_type(PostType postType, int positive, int negative, NotificationType expected)
        {
            Reputation change = new Reputation() { PostType = postType, PositiveRep = positive, NegativeRep = negative };

            Assert.Equal(expected, new NotificationItem().CreateNotificationItem(change).NotificationType);
        }

        /// <summary>
        /// Question and answer types, including AnswerAccepted, link to the post by PostID.
        /// BadgeAwarded links to the badge with the account's user ID.
        /// </summary>
        [Theory]
        [InlineData(NotificationType.QuestionDownVote, "http://superuser.com/questions/42")]
        [InlineData(NotificationType.AnswerAccepted, "http://superuser.com/questions/42")]
        [InlineData(NotificationType.BadgeAwarded, "http://superuser.com/badges/5/famous-question?user_id=2001")]
        public void SELinkConstructor_links_to_the_post_or_badge(NotificationType type, string link)
        {
            Site site = new Site() { Site_Url = "http://superuser.com" };
            NotificationItem item = new NotificationItem() { NotificationType = type, Site = site, PostID = 42, Account = Account(site, 2001) };
            item.BadgeAwarded = new Badge() { BadgeID = 5, Name = "Famous Question" };

            Assert.Equal(link, StackWatcher.SELinkConstructor.GetSiteLink(item));
        }

        [Fact]
        public void UserAccount_is_built_from_a_user_or_an_associated_user()
        {
            Site site = new Site() { Name = "Super User" };
            User user = new User() { UserID = 2001, DisplayName = "Ada", Reputation = 512, EmailHash = "0bc8", BronzeBadges = 6, SilverBadges = 1 };

            UserAccount fromUser = new UserAccount().CreateUserAccount(user);
            UserAccount associated = new UserAccount().CreateUserAccount(new AssociatedUser() { Site = site, UserID = 2001, DisplayName = "Ada", Reputation = 512, SiteUser = user });
            UserAccount withoutSiteUser = new UserAccount().CreateUserAccount(new AssociatedUser() { Site = site, UserID = 2001 });

            Assert.Equal(new object[] { 2001, "Ada", 512, 6, 1, 0, false }, new object[] { fromUser.UserID, fromUser.DisplayName, fromUser.Reputation, fromUser.BronzeBadgeCount, fromUser.SilverBadgeCount, fromUser.GoldBadgeCount, fromUser.Poll });
            Assert.Equal(new Uri("http://www.gravatar.com/avatar/0bc8"), fromUser.Gravatar);
            Assert.Equal(new object[] { site, "Ada", 6, fromUser.Gravatar }, new object[] { associated.UserSite, associated.DisplayName, associated.BronzeBadgeCount, associated.Gravatar });
            Assert.Null(withoutSiteUser.Gravatar);
        }
    }
}
