using System;
using System.Linq;
using System.Net;
using LINQToStackOverflow;
using Xunit;

namespace Tests
{
    [Collection("api")]
    public class LibraryTests
    {
        private readonly ApiFixture _fixture;

        public LibraryTests(ApiFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Uses the first site from Sites(), which the first test shows is Stack Overflow.
        /// </summary>
        private static StackOverflowContext Context()
        {
            return new StackOverflowContext("some-key", StackOverflowContext.Sites().First());
        }

        /// <summary>
        /// Turns Unix seconds into a local DateTime. DateTime equality compares only ticks and
        /// ignores Kind, so expected dates built here match only values that are also in local
        /// time. On a machine set to UTC the conversion changes nothing.
        /// </summary>
        public static DateTime Unix(long seconds)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).ToLocalTime();
        }

        [Fact]
        public void Sites_come_from_stackauth_with_their_api_endpoints()
        {
            var sites = StackOverflowContext.Sites().ToList();

            // Sites are matched through ToString, which yields each site's name.
            Assert.Equal(new[] { "Stack Overflow", "Super User" }, sites.Select(s => s.ToString()));
            Assert.Equal("http://stackoverflow.com", sites[0].Site_Url);
            Assert.Equal(_fixture.Api.Root + "/su", sites[1].Api_Endpoint);
        }

        [Fact]
        public void AssociatedUsers_gives_the_association_accounts_on_every_site()
        {
            Guid association = new Guid("6a3b1c2d-0000-4000-8000-000000000001");

            // Two accounts are expected for this association, one per site, in site order.
            var accounts = StackOverflowContext.AssociatedUsers().Where(a => a.AssociationID == association).ToList();

            Assert.Equal(new[] { "Stack Overflow/1001", "Super User/2001" }, accounts.Select(a => a.Site.Name + "/" + a.UserID));
            Assert.All(accounts, a => Assert.Equal(association, a.AssociationID));
            Assert.Equal(512, accounts[1].Reputation);
        }

        [Fact]
        public void Questions_by_an_encoded_tag_come_most_recent_activity_first()
        {
            string tag = "c%23";

            // In memory, Tags == new array would be a reference comparison and never true. Getting
            // two results shows these conditions are read as request parameters, not applied as
            // filters.
            var questions = Context().Questions.Where(q => q.Tags == new string[] { tag } && q.SortBy == QuestionSortType.Activity).ToList();

            Assert.Equal(new[] { 3001, 3002 }, questions.Select(q => q.QuestionID));
            Assert.Equal(new[] { "c#", "linq" }, questions[0].Tags);
            Assert.Equal(1002, questions[0].OwnerID);
            Assert.Equal(12, questions[0].Score);
            Assert.Equal(Unix(1293840000), questions[0].Last_Activity_Date);
            Assert.Equal(Unix(1262304000), questions[0].Creation_Date);
        }

        [Fact]
        public void Favorites_since_min_are_flagged_favorite()
        {
            int id = 1001;
            DateTime since = Unix(1291000000);

            // Min is the lower bound for activity, and Favorite == true with OwnerID asks for that
            // user's favorites rather than the questions they asked.
            var favorites = Context().Questions.Where(f => f.OwnerID == id && f.Favorite == true && f.SortBy == QuestionSortType.Activity && f.Min == since).ToList();

            Assert.Equal(3001, Assert.Single(favorites).QuestionID);
            Assert.True(favorites[0].Favorite);
        }

        [Fact]
        public void Users_by_id_gives_that_user()
        {
            int id = 1001;

            User user = Context().Users.Where(u => u.UserID == id).ToList().First();

            Assert.Equal("Ada Lovelace", user.ToString());
            Assert.Equal(new Guid("6a3b1c2d-0000-4000-8000-000000000001"), user.AssociationID);
            Assert.Equal("0bc83cb571cd1c50ba6f3e8a78ef1346", user.EmailHash);
            Assert.Equal(new[] { 15230, 25, 10, 2 }, new[] { user.Reputation, user.BronzeBadges, user.SilverBadges, user.GoldBadges });
        }

        [Fact]
        public void Users_by_filter_match_part_of_the_name_ignoring_case()
        {
            // The upper-case fragment "TUR" still matches "Alan Turing", which shows both the
            // partial match and that case is ignored.
            string search = "TUR";

            var users = Context().Users.Where(u => u.Filter == search).Select(u => u.DisplayName).ToList();

            Assert.Equal(new[] { "Alan Turing" }, users);
        }

        [Fact]
        public void Tags_by_name_come_A_to_Z()
        {
            var tags = Context().Tags.Where(t => t.SortBy == TagSortType.Name && t.PageSize == 100).ToList().Select(t => t.Name);

            Assert.Equal(new[] { "c#", "java", "json", "linq" }, tags);
        }

        [Fact]
        public void Badges_have_their_ranks()
        {
            // The identity Select still runs the query and returns every badge.
            var badges = Context().Badges.Select(b => b).ToList();

            Assert.Equal(new[] { "bronze", "bronze", "silver", "gold" }, badges.Select(b => b.Rank));
            Assert.Equal("Nice Answer", badges.Single(b => b.BadgeID == 2).Name);
        }

        [Fact]
        public void Reputation_since_fromdate_on_questions_and_answers()
        {
            int id = 1001;
            DateTime since = Unix(1261000000);

            // FromDate is the lower bound. Changes come back answer first.
            var changes = Context().Reputation.Where(r => r.UserID == id && r.FromDate == since).ToList();

            Assert.Equal(new[] { PostType.answer, PostType.question }, changes.Select(r => r.PostType).ToArray());
            Assert.Equal(new[] { 15, 2 }, new[] { changes[0].PositiveRep, changes[0].NegativeRep });
            Assert.Equal(3101, changes[0].PostID);
            Assert.Equal(Unix(1291000000), changes[0].OnDate);
        }

        [Fact]
        public void UserTimeline_since_fromdate_with_its_kinds()
        {
            int id = 1001;
            DateTime since = Unix(1260000000);

            var events = Context().UserTimeline.Where(t => t.UserID == id && t.FromDate == since).ToList();

            Assert.Equal(new[] { TimelineType.Badge, TimelineType.Askoranswered }, events.Select(t => t.TimelineType).ToArray());
            Assert.Equal("Nice Answer", events[0].Description);
            Assert.Equal(Unix(1291500000), events[0].CreateDate);
        }

        [Fact]
        public void A_request_goes_through_the_proxy()
        {
            // Loopback addresses bypass a proxy, and a name under .invalid never resolves: only a
            // request sent to the proxy fails to connect rather than to resolve.
            StackOverflowClient client = new StackOverflowClient() { ProxyAddress = "http://localhost:" + StandIn.FreePort(), ProxyUserName = "user", ProxyPassword = "secret" };
            Site site = new Site() { Api_Endpoint = "http://api.stackexchange.invalid" };

            // Passing a null key and the proxied client; Badges is the query that triggers the
            // request.
            WebException error = Assert.Throws<WebException>(() => new StackOverflowContext(null, site, client).Badges.ToList());

            // FreePort closes its listener before returning, so nothing listens on the proxy port
            // and the connection is refused. A name-resolution failure would instead mean the
            // proxy was bypassed.
            Assert.Equal(WebExceptionStatus.ConnectFailure, error.Status);
        }

        [Fact]
        public void An_api_error_message_reaches_the_caller()
        {
            Site missing = new Site() { Name = "Missing", Api_Endpoint = _fixture.Api.Root + "/missing" };

            WebException error = Assert.Throws<WebException>(() => new StackOverflowContext(null, missing).Badges.ToList());

            Assert.Equal("No such method: /missing/1.0/badges", error.Message);
        }
    }
}
