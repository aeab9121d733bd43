namespace StackWatcher
{
    /// <summary>
    /// What a notification tells of; it picks the popup's icon and the link.
    /// </summary>
    public enum NotificationType
    {
        QuestionUpvote,
        QuestionDownVote,
        QuestionUpDownVote,
        AnswerUpVote,
        AnswerDownVote,
        AnswerUpDownVote,
        AnswerAccepted,
        FavoriteChange,
        BadgeAwarded
    }
}
