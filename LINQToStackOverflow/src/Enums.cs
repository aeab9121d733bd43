namespace LINQToStackOverflow
{
    /// <summary>
    /// Members take implicit values from 0 in declaration order, so Activity is 0 and
    /// default(QuestionSortType). Inserting or reordering members shifts every later value.
    /// </summary>
    public enum QuestionSortType
    {
        /// <summary>
        /// Order by the creation date of the most recent post (question, answer, tag edit, title edit). This is the default sorting order for all questions.
        /// </summary>
        Activity,
        /// <summary>
        /// Order by the creation date of the question. This is the default sorting order for unanswered questions.
        /// </summary>
        Newest,
        /// <summary>
        /// Order by the date of the associated bounty. Only questions with active bounties will be returned.
        /// </summary>
        Featured,
        /// <summary>
        /// Order by number of up votes minus the number of down votes. This is the default sorting order for all search results.
        /// </summary>
        Votes,
        /// <summary>
        /// Hot through Added carry no documented ordering rule of their own. Each new member here
        /// takes the next number, so Hot is 4.
        /// </summary>
        Hot,
        Week,
        Month,
        UserActivity,
        UserViews,
        UserCreation,
        Added
    }

    /// <summary>
    /// The first member, Question, is 0 and is also the value of an unset field of this type.
    /// </summary>
    public enum QuestionTimelineType
    {
        Question,
        Answer,
        Comment,
        Revision,
        /// <summary>
        /// This Votes is a separate member from QuestionSortType.Votes. The two are not
        /// interchangeable without an explicit conversion.
        /// </summary>
        Votes
    }

    public enum RevisionType
    {
        /// <summary>
        /// This revision was created from questions/answers/posts further down the revision history
        /// </summary>
        Single_User,
        /// <summary>
        /// This revision was created because revisions further down the history may have been persuaded by multiple users through up/down votes
        /// </summary>
        Vote_Based
    }
    public enum TagSortType
    {
        /// <summary>Order by popularity. This is the default sorting order for tag lists.</summary>
        Popular,
        /// <summary>Order alphabetically by tag name.</summary>
        Name,
        /// <summary>Order by the recent activity of the tag.</summary>
        Activity
    }
    /// <summary>
    /// Comment is 0, so an uninitialised TimelineType reads as Comment and not as "unknown".
    /// </summary>
    public enum TimelineType
    {
        Comment,
        /// <summary>
        /// Creation of a question or answer, will have a post id.
        /// </summary>
        Askoranswered,
        /// <summary>
        /// Badge award or undo, will have badge_id filled in.
        /// </summary>
        Badge,
        /// <summary>
        /// Edits and rollbacks, broadly construed, where a rollback counts as an edit, as does a deletion, and an un-deletion.
        /// </summary>
        Revision,
        Accepted
    }
    public enum UserSortType
    {
        /// <summary>Order by overall reputation.</summary>
        Reputation,
        /// <summary>Order by join date.</summary>
        Creation,
        /// <summary>Order by first name, alphabetically.</summary>
        Name
    }

    /// <summary>
    /// The kind of post a reputation change is on, named as the API's post_type words.
    /// </summary>
    public enum PostType
    {
        question,
        answer
    }

    /// <summary>
    /// The lowercase member names are part of the type's public surface. Renaming one changes its
    /// ToString and Enum.Parse text. anonymous is 0 and the default.
    /// </summary>
    public enum UserType
    {
        /// <summary>inactive user type. The user is anonymous. However, they may link two disjoint anonymous sessions.</summary>
        anonymous,
        /// <summary>active user type. A registered user of the site represented by the associated user_id.</summary>
        registered,
        /// <summary>placeholder inactive user type. The user refers to an already merged account and ids of this user_type will never return any information.</summary>
        unregistered,
        /// <summary>placeholder active user type. The user will belong to a site pseudo-account that can never be logged in with.</summary>
        moderator
    }
}
