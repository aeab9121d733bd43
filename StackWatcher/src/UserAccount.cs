/*
 * Holds one user's profile on a site: name, ID, reputation, badge counts, an avatar URI built from
 * an email hash, and a polling flag. Two factory methods build such records from
 * LINQToStackOverflow User and AssociatedUser values.
 */
using System;
using LINQToStackOverflow;

namespace StackWatcher
{
    /// <summary>
    /// Marked serializable; these records are stored in the configuration's AssociatedAccounts
    /// list.
    /// </summary>
    [Serializable]
    public class UserAccount
    {
        #region Properties
        public Site UserSite { get; set; }

        public string DisplayName { get; set; }

        public int UserID { get; set; }

        public int Reputation { get; set; }

        public int BronzeBadgeCount { get; set; }

        public int SilverBadgeCount { get; set; }

        public int GoldBadgeCount { get; set; }

        public Uri Gravatar { get; set; }

        public bool Poll { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Returns a new account rather than filling this one; UserSite is left unset and Poll
        /// starts false.
        /// </summary>
        public UserAccount CreateUserAccount(User user)
        {
            // These zero the counts on the instance the method is called on, not on the returned
            // account.
            BronzeBadgeCount = 0;
            SilverBadgeCount = 0;
            GoldBadgeCount = 0;

            UserAccount userAccount = new UserAccount()
            {
                DisplayName = user.DisplayName,
                UserID = user.UserID,
                Reputation = user.Reputation,
                BronzeBadgeCount = user.BronzeBadges,
                SilverBadgeCount = user.SilverBadges,
                GoldBadgeCount = user.GoldBadges,
                Gravatar = new Uri("http://www.gravatar.com/avatar/" + user.EmailHash),
                Poll = false,
            };

            userAccount.Gravatar = new Uri("http://www.gravatar.com/avatar/" + user.EmailHash);

            userAccount.BronzeBadgeCount = user.BronzeBadges;
            userAccount.SilverBadgeCount = user.SilverBadges;
            userAccount.GoldBadgeCount = user.GoldBadges;

            return userAccount;
        }

        /// <summary>
        /// Takes the site from the associated user.
        /// </summary>
        public UserAccount CreateUserAccount(AssociatedUser user)
        {
            BronzeBadgeCount = 0;
            SilverBadgeCount = 0;
            GoldBadgeCount = 0;

            UserAccount userAccount = new UserAccount()
            {
                UserSite = user.Site,
                DisplayName = user.DisplayName,
                UserID = user.UserID,
                Reputation = user.Reputation,
                Poll = false,
            };

            // Avatar and badge counts come only from an attached SiteUser; without one, Gravatar
            // stays null and all three counts stay 0.
            if (user.SiteUser != null)
            {
                userAccount.Gravatar = new Uri("http://www.gravatar.com/avatar/" + user.SiteUser.EmailHash);
                userAccount.BronzeBadgeCount = user.SiteUser.BronzeBadges;
                userAccount.SilverBadgeCount = user.SiteUser.SilverBadges;
                userAccount.GoldBadgeCount = user.SiteUser.GoldBadges;
            }

            return userAccount;
        }
        #endregion

    }
}
