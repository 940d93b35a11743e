/*
 * Tracks one user's subscriptions in the process-wide SubscriptionsData.Subscriptions list,
 * matching entries by the user's id and a subscription name. Changes go into that in-memory list
 * at once, while the matching INSERT, UPDATE and DELETE statements are only queued on
 * Updater.SQLStoExecute to run later. GetData copies a matching entry into this object's fields,
 * and GetActualGifts reads those fields to work out how many gifts are due.
 */
using System;
using MySql.Data.MySqlClient;

namespace Blizzard.HabboHotel.Users
{
    public class Subscription
    {
        private Habbo User;

        private int Id;

        /// <summary>
        /// GetData copies these from the last matching list entry; when no entry matches they keep
        /// their earlier values, which start at zero.
        /// </summary>
        internal int ExpireTime;
        internal int InitialTime;
        internal int Gifts;
        internal int Days;

        internal Subscription(Habbo cUser)
        {
            User = cUser;
        }

        internal bool HasSubscription(string Name)
        {
            // The name match is exact and case-sensitive, and AddOrExtendSubscription stores names
            // lowercased, so a mixed-case name does not find an entry that method created.
            foreach (SubscriptionsData Subs in SubscriptionsData.Subscriptions)
            {
                if (Subs.UserId == User.Id && Subs.SubscriptionId == Name)
                    return true;
            }
            return false;
        }

        internal void GetData(string Name)
        {
            if (HasSubscription(Name))
            {
                // The loop runs over the whole list, so when several entries match, the fields end
                // up holding the last one.
                foreach (SubscriptionsData Subs in SubscriptionsData.Subscriptions)
                {
                    if (Subs.UserId == User.Id && Subs.SubscriptionId == Name)
                    {
                        Id = Subs.Id;
                        InitialTime = Subs.InitialTime;
                        ExpireTime = Subs.ExpireTime;
                        Gifts = Subs.Gifts;
                        Days = Subs.Days;
                    }
                    else
                    {
                        continue;
                    }
                }
            }
        }

        internal int GetActualGifts(string SubId)
        {
            int actualGifts = 0;

            GetData(SubId);

            double InitialDate = InitialTime;
            double unixTime = (BlizzardSystem.GetUnixTimeStamp() - InitialDate);
            // Elapsed seconds are rounded up to whole days and then divided into whole 31-day
            // months. For example, 40 days elapsed (3,456,000 s) gives 40 days and 1 month, and
            // with Gifts 0 and Days 1 the result is 1 - 0 + 1 = 2.
            int totalDays = (int)Math.Ceiling(unixTime / 86400);
            int totalMonths = (totalDays / 31);

            actualGifts = totalMonths - Gifts + Days;

            return actualGifts;
        }

        internal string LoadMySubscription()
        {
            foreach (SubscriptionsData Subs in SubscriptionsData.Subscriptions)
            {
                if (Subs.UserId == User.Id)
                {
                    // Returns the first entry for this user whatever its name, or null when the
                    // user has none.
                    return Subs.SubscriptionId;
                }
            }

            return null;
        }

        internal void AddOrExtendSubscription(string SubscriptionId, int DurationSeconds)
        {
            // The name is lowercased before the lookup, so it is stored and matched in a single
            // case.
            SubscriptionId = SubscriptionId.ToLower();

            if (!HasSubscription(SubscriptionId))
            {
                int InitialTime = (int)BlizzardSystem.GetUnixTimeStamp();
                int ExpireTime = (int)BlizzardSystem.GetUnixTimeStamp() + DurationSeconds;

                Updater.SQLStoExecute.Add("INSERT INTO users_subscriptions (id, userid, subscription_id, sub_activated, sub_finished, usedgifts) VALUES (NULL, '" + User.Id + "', '" + MySqlHelper.EscapeString(SubscriptionId) + "', '" + InitialTime + "', '" + ExpireTime + "', '0');");

                SubscriptionsData NewData = new SubscriptionsData();

                NewData.Id = SubscriptionsData.Subscriptions.Count + 1;
                NewData.SubscriptionId = SubscriptionId;
                NewData.InitialTime = InitialTime;
                NewData.ExpireTime = ExpireTime;
                NewData.Gifts = 0;
                NewData.Days = 1;
                NewData.UserId = User.Id;

                SubscriptionsData.Subscriptions.Add(NewData);
            }
            else
            {
                foreach (SubscriptionsData Subs in SubscriptionsData.Subscriptions)
                {
                    if (Subs.UserId == User.Id && Subs.SubscriptionId == SubscriptionId)
                    {
                        // The duration is added to the stored expiry, not to the current time. For
                        // example, an expiry of 1,000,000 plus 86,400 gives 1,086,400.
                        int ExpireTime = Subs.ExpireTime + DurationSeconds;

                        Subs.ExpireTime = ExpireTime;

                        Updater.SQLStoExecute.Add("UPDATE users_subscriptions SET sub_finished = '" + ExpireTime + "' WHERE userid = '" + User.Id + "' AND subscription_id = '" + MySqlHelper.EscapeString(SubscriptionId) + "'");
                    }
                }
            }
        }

        internal void UpdateSubscription(string SubscriptionId, int DurationSeconds)
        {
            // Refreshes this object's fields from the user's first subscription before that
            // subscription is removed.
            GetData(LoadMySubscription());

            Updater.SQLStoExecute.Add("DELETE FROM users_subscriptions WHERE userid = '" + User.Id + "' AND subscription_id = '" + MySqlHelper.EscapeString(LoadMySubscription() ?? "") + "'");
            // Removes only the first in-memory entry for this user; if there is none, Find returns
            // null and Remove changes nothing.
            SubscriptionsData.Subscriptions.Remove(SubscriptionsData.Subscriptions.Find(Subs => Subs.UserId == User.Id));

            SubscriptionId = SubscriptionId.ToLower();

            // The replacement starts now, so any time left on the previous subscription is
            // dropped.
            int InitialTime = (int)BlizzardSystem.GetUnixTimeStamp();
            int ExpireTime = (int)BlizzardSystem.GetUnixTimeStamp() + DurationSeconds;

            Updater.SQLStoExecute.Add("INSERT INTO users_subscriptions (id, userid, subscription_id, sub_activated, sub_finished, usedgifts) VALUES (NULL, '" + User.Id + "', '" + MySqlHelper.EscapeString(SubscriptionId) + "', '" + InitialTime + "', '" + ExpireTime + "', '0');");

            SubscriptionsData NewData = new SubscriptionsData();

            NewData.Id = SubscriptionsData.Subscriptions.Count + 1;
            NewData.SubscriptionId = SubscriptionId;
            NewData.InitialTime = InitialTime;
            NewData.ExpireTime = ExpireTime;
            NewData.Gifts = 0;
            NewData.Days = 1;
            NewData.UserId = User.Id;

            SubscriptionsData.Subscriptions.Add(NewData);
        }
    }
}
