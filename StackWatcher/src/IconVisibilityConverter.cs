/*
 * Decides, for one icon at a time, whether it shows in the notification popup. The converter
 * parameter names the icon. It is shown only when that name matches the bound NotificationItem's
 * type, or for badges the badge's rank. It works one way only.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace StackWatcher
{
    /// <summary>
    /// Determines whether the icon in the notification popup 
    /// should be visible based on its notification type.
    /// </summary>
    public class IconVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Determine whether to display the icon named by the passed parameter
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Collapsed is the fallback, so anything that is not a NotificationItem, including
            // null, hides every icon.
            Visibility visibility = Visibility.Collapsed;

            if (value is NotificationItem)
            {
                NotificationItem item = (NotificationItem)value;
                // The parameter must be a string or null, since any other type makes this cast
                // throw. A null parameter matches no icon name.
                string icon = (string)parameter;

                // Example: an AnswerDownVote item with parameter "DownVote" gives Visible, while
                // the same item with parameter "UpVote" stays Collapsed.
                switch (item.NotificationType)
                {
                    case NotificationType.QuestionUpDownVote:
                    case NotificationType.AnswerUpDownVote:
                        if (icon == "UpDownVote")
                            visibility = Visibility.Visible;
                        break;
                    case NotificationType.QuestionDownVote:
                    case NotificationType.AnswerDownVote:
                        if (icon == "DownVote")
                            visibility = Visibility.Visible;
                        break;
                    case NotificationType.QuestionUpvote:
                    case NotificationType.AnswerUpVote:
                        if (icon == "UpVote")
                            visibility = Visibility.Visible;
                        break;
                    case NotificationType.BadgeAwarded:
                        // Rank is compared case-sensitively with lowercase text, so a rank of
                        // "Gold" would leave every badge icon hidden.
                        if (icon == "BronzeBadge" && item.BadgeAwarded.Rank == "bronze") visibility = Visibility.Visible;
                        if (icon == "SilverBadge" && item.BadgeAwarded.Rank == "silver") visibility = Visibility.Visible;
                        if (icon == "GoldBadge" && item.BadgeAwarded.Rank == "gold") visibility = Visibility.Visible;
                        break;
                    case NotificationType.FavoriteChange:
                        if (icon == "Favorite")
                            visibility = Visibility.Visible;
                        break;
                    case NotificationType.AnswerAccepted:
                        if (icon == "Accepted")
                            visibility = Visibility.Visible;
                        break;
                    default:
                        // Any notification type not listed above throws here instead of returning
                        // Collapsed. A new NotificationType needs its own case.
                        throw new ArgumentException("Unrecognized icon type");
                }
            }

            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Visibility cannot be turned back into a notification, so this converter only suits
            // one-way bindings.
            throw new NotSupportedException();
        }
    }
}
