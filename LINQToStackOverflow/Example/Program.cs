using System;
using System.Linq;
using LINQToStackOverflow;

namespace Example
{
    /// <summary>
    /// Lists the sites, then the questions tagged with the argument on the first site, most
    /// recent activity first.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            var sites = StackOverflowContext.Sites().ToList();
            foreach (Site site in sites)
                Console.WriteLine(site.Name + "  " + site.Site_Url);

            // The tag goes into the address as given, so it is encoded here.
            string tag = Uri.EscapeDataString(args.Length > 0 ? args[0] : "c#");
            var context = new StackOverflowContext(null, sites[0]);
            var questions = context.Questions.Where(q => q.Tags == new string[] { tag } && q.SortBy == QuestionSortType.Activity);
            Console.WriteLine();
            Console.WriteLine("Questions tagged " + Uri.UnescapeDataString(tag) + " on " + sites[0].Name + ":");
            foreach (Question question in questions)
                Console.WriteLine(question.Last_Activity_Date + "  [" + question.Score + "]  " + System.Net.WebUtility.HtmlDecode(question.Title));
        }
    }
}
