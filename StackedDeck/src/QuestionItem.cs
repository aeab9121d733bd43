/*
 * Plain data for one question row: its title, vote count as text, link and creation time.
 */
using System;

namespace StackedDeck
{
    public class QuestionItem
    {
        public String Title { get; set; }
        public String Votes { get; set; }
        public String QuestionUrl { get; set; }
        public DateTime CreateDate { get; set; }
    }
}
