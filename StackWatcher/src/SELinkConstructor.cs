/*
 * Builds the web address a notification should open on its Stack Exchange site.
 */
using System;
using System.Collections.Generic;

namespace StackWatcher
{
    /// <summary>
    /// Creates a Stack Exchange web link to navigate to based on a notification item
    /// </summary>
    public class SELinkConstructor
    {
        public static string GetSiteLink(NotificationItem notification)
        {
            // Starts empty, so any notification type not listed below returns an empty string.
            string link = "";

            switch (notification.NotificationType)
            {
                case NotificationType.AnswerUpVote:
                case NotificationType.AnswerDownVote:
                case NotificationType.AnswerUpDownVote:
                case NotificationType.AnswerAccepted:
                    // Answer, question and favorite notifications all point at the question page
                    // for PostID, as Site_Url + "/questions/" + PostID.
                    link = notification.Site.Site_Url + "/questions/" + notification.PostID;
                    break;
                case NotificationType.BadgeAwarded:
                    // Example: badge 95 named "Nice Answer" for user 1234 gives Site_Url +
                    // "/badges/95/nice-answer?user_id=1234". Spaces become hyphens and the name is
                    // lowercased.
                    link = notification.Site.Site_Url + "/badges/" + notification.BadgeAwarded.BadgeID + "/" + notification.BadgeAwarded.Name.Replace(" ", "-").ToLower() + "?user_id=" + notification.Account.UserID;
                    break;
                case NotificationType.FavoriteChange:
                    link = notification.Site.Site_Url + "/questions/" + notification.PostID;
                    break;
                case NotificationType.QuestionUpvote:
                case NotificationType.QuestionDownVote:
                case NotificationType.QuestionUpDownVote:
                    link = notification.Site.Site_Url + "/questions/" + notification.PostID;
                    break;
            }

            return link;
        }

    }
}
