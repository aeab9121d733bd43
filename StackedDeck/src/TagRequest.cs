/*
 * Fetches a tag's questions, sorted by activity, through the given context. The tag is the first
 * parameter, URL-encoded before querying; Tag keeps the raw value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LINQToStackOverflow;
using System.Web;

namespace StackedDeck
{
    public class TagRequest : IStackExchangeRequest
    {
        public String Tag { get; set; }
        
        public System.Collections.IEnumerable Execute(StackOverflowContext context, params object[] parameters)
        {
            Tag = (string)parameters[0];            
            String tag = HttpUtility.UrlEncode(Tag);
            List<Question> questions = context.Questions.Where(q => q.Tags == new string[] { tag } && q.SortBy == QuestionSortType.Activity).ToList();
            return questions;
        }
    }
}
