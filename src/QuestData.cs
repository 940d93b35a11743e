/*
 * Loads the quests table into one static list and answers lookups over it by category, by id, and
 * by which quests of a category a user has completed. InitQuests must run before any lookup,
 * because the lookups read Quests directly and it is null until then. Each call to InitQuests
 * replaces the whole list. Every lookup is a linear scan in load order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Blizzard.HabboHotel.Users;

namespace Blizzard
{
    /// <summary>
    /// One quest. Users holds the ids of the users who accepted it, which UsersActive stores as
    /// "id;id;".
    /// </summary>
    class QuestData
    {
        internal int Id;
        internal string Category;
        internal string Type;
        internal string SubType;
        internal string ExtraType;
        internal int Award;
        internal int CountFurnis;
        internal string UsersActive;
        internal List<int> Users;

        public static List<QuestData> Quests;

        public static void InitQuests()
        {
            Quests = new List<QuestData>();

            // The loop walks every row of the table that the returned row belongs to, not just
            // that one row.
            DataRow ThisRow = BlizzardSystem.MySQL.ReadDataRow("SELECT * FROM quests");
            foreach (DataRow row in ThisRow.Table.Rows)
            {
                QuestData Data = new QuestData();
                Data.Id = (int)row["id"];
                Data.Category = (string)row["category"];
                Data.Type = (string)row["type"];
                Data.SubType = (string)row["subtype"];
                Data.ExtraType = (string)row["extratype"];
                Data.Award = (int)row["award"];
                Data.CountFurnis = (int)row["countfurnis"];
                Data.UsersActive = (string)row["usersactive"];
                Data.Users = new List<int>();
                // RemoveEmptyEntries accepts an empty column or a trailing ';': "4;9;" gives [4,
                // 9] and "" gives an empty list. A non-numeric entry makes int.Parse throw, which
                // stops the load.
                foreach (string UserId in Data.UsersActive.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    Data.Users.Add(int.Parse(UserId));
                Quests.Add(Data);
            }
            BlizzardSystem.WriteLine("@Server >> " + Quests.Count + " quests loaded");
        }

        public static List<QuestData> GetQuestForCategory(string Category)
        {
            List<QuestData> ForCategory = new List<QuestData>();
            foreach (QuestData Data in Quests)
            {
                if (Data.Category == Category)
                    ForCategory.Add(Data);
            }
            return ForCategory;
        }

        public static List<QuestData> GetCompletedQuestForUserAndCategory(Habbo User, string Category)
        {
            List<QuestData> Completed = new List<QuestData>();
            foreach (QuestData Data in GetQuestForCategory(Category))
            {
                // Completion is read from the user's QuestCompleted ids, not from the quest's own
                // Users list.
                if (User.QuestCompleted.Contains(Data.Id))
                    Completed.Add(Data);
            }
            return Completed;
        }

        /// <summary>
        /// Returns null when no quest has that id.
        /// </summary>
        public static QuestData GetQuestForID(int QuestId)
        {
            foreach (QuestData Data in Quests)
            {
                if (Data.Id == QuestId)
                    return Data;
            }
            return null;
        }
    }
}
