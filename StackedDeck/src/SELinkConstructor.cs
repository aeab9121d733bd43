/*
 * Builds a question's page address as the site's URL, then /questions/, then the question's
 * numeric ID.
 */
using LINQToStackOverflow;

namespace StackedDeck
{
    public class SELinkConstructor
    {
        public static string GetSiteLink(Site site, Question question)
        {
            string questionLink = site.Site_Url + "/questions/" + question.QuestionID.ToString();

            return questionLink;
        }
    }
}
