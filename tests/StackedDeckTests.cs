using System;
using System.Collections.Generic;
using System.Linq;
using LINQToStackOverflow;
using StackedDeck;
using Xunit;

namespace Tests
{
    [Collection("api")]
    public class StackedDeckTests
    {
        public StackedDeckTests(ApiFixture fixture)
        {
        }

        [Fact]
        public void SDConfig_is_new_until_saved_then_loaded_again()
        {
            StandIn.NewAppData();
            // With an empty data folder, LoadConfiguration gives the defaults: polling frequency 1
            // and no proxy.
            SDConfig config = SDConfig.LoadConfiguration();
            Assert.Equal(1, config.PollingFrequency);
            Assert.Null(config.Client.ProxyAddress);

            List<Site> sites = StackOverflowContext.Sites().ToList();
            config.UseProxy = true;
            config.ProxyAddress = "http://proxy.example:8080";
            config.ProxyUsername = "user";
            config.PollingFrequency = 5;
            config.Tags = new Dictionary<Site, List<String>>() { { sites[0], new List<String>() { "c#", "java" } }, { sites[1], new List<String>() { "linux" } } };
            config.SaveConfiguration();
            SDConfig loaded = SDConfig.LoadConfiguration();

            Assert.Equal(5, loaded.PollingFrequency);
            Assert.Equal(new[] { "http://proxy.example:8080", "user" }, new[] { loaded.Client.ProxyAddress, loaded.Client.ProxyUserName });
            // The lookup keys are Site objects from a separate Sites() call, not the objects
            // stored before saving.
            Assert.Equal(new[] { "c#", "java" }, loaded.Tags[sites[0]]);
            Assert.Equal(new[] { "linux" }, loaded.Tags[sites[1]]);
        }

        [Fact]
        public void TagRequest_gives_the_questions_of_a_tag_that_needs_encoding()
        {
            Site site = StackOverflowContext.Sites().First();

            // The plain "c#" is passed. Getting the same questions as the library query with
            // "c%23" shows that Execute does the encoding. Results are cast to Question.
            var questions = new TagRequest().Execute(new StackOverflowContext(null, site), "c#").Cast<Question>();

            Assert.Equal(new[] { 3001, 3002 }, questions.Select(q => q.QuestionID));
        }

        [Fact]
        public void SELinkConstructor_links_to_the_question()
        {
            Site site = new Site() { Site_Url = "http://superuser.com" };

            // Site_Url + "/questions/" + QuestionID.
            Assert.Equal("http://superuser.com/questions/4001", StackedDeck.SELinkConstructor.GetSiteLink(site, new Question() { QuestionID = 4001 }));
        }
    }
}
