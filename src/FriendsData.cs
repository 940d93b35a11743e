using System.Collections.Generic;
using System.Data;

namespace Blizzard
{
    /// <summary>
    /// A user's messenger lists: friend categories, friends (with their category) and pending
    /// requests. InitFriends gives every registered user an entry.
    /// </summary>
    class FriendsData
    {
        internal Dictionary<int, string> Categories = new Dictionary<int, string>();
        internal Dictionary<int, int> Friends = new Dictionary<int, int>();
        internal Dictionary<int, int> Request = new Dictionary<int, int>();

        public static Dictionary<int, FriendsData> AllFriends;

        /// <summary>
        /// This must run after UsersData.GetAllUsers. A users_friends row with is_request '1' is a
        /// pending request in its user's list; otherwise the friend is listed in its category.
        /// </summary>
        public static void InitFriends()
        {
            AllFriends = new Dictionary<int, FriendsData>();
            foreach (UsersData User in UsersData.UsersRegistered)
                AllFriends.Add(User.Id, new FriendsData());

            DataRow ThisRow = BlizzardSystem.MySQL.ReadDataRow("SELECT * FROM users_friends");
            foreach (DataRow row in ThisRow.Table.Rows)
            {
                int UserId = (int)row["userid"];
                if (!AllFriends.ContainsKey(UserId))
                    continue;
                if (BlizzardSystem.ConvertEnumToBool(row["is_request"].ToString()))
                    AllFriends[UserId].Request[(int)row["friendid"]] = 0;
                else
                    AllFriends[UserId].Friends[(int)row["friendid"]] = (int)row["categoryid"];
            }

            DataRow CategoryRow = BlizzardSystem.MySQL.ReadDataRow("SELECT * FROM users_friends_categories");
            foreach (DataRow row in CategoryRow.Table.Rows)
            {
                int UserId = (int)row["userid"];
                if (AllFriends.ContainsKey(UserId))
                    AllFriends[UserId].Categories[(int)row["id"]] = (string)row["name"];
            }
            BlizzardSystem.WriteLine("@Server >> Friends of " + AllFriends.Count + " users loaded");
        }
    }
}
