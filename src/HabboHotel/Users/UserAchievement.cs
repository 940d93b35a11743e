/*
 * Each user's achievements are cached as one string of "id,level,value;" entries in
 * AchievementsUser.Achievements. GetAchievements parses that string into a dictionary keyed by id.
 * The add, update and delete methods edit the string as text, write it back to the cache and queue
 * an UPDATE of the user's row on Updater.SQLStoExecute.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Blizzard.HabboHotel.Users
{
    class UserAchievement
    {
        /// <summary>
        /// These hold the three numbers of one entry, in their stored order.
        /// </summary>
        internal int Id, Level, ActualValue;

        internal Dictionary<int, UserAchievement> GetAchievements(int UserId)
        {
            Dictionary<int, UserAchievement> Achievements = new Dictionary<int, UserAchievement>();
            string AchievementUser = AchievementsUser.Achievements[UserId];
            // A string with no ';' gives an empty dictionary, even if it holds one entry:
            // "1,5,500" returns nothing.
            if (AchievementUser.Contains(';'))
            {
                //1,5,500;222,10,2121
                string[] FirstTempAchievements = AchievementUser.Split(';');
                foreach (string Entry in FirstTempAchievements)
                {

                    // Split leaves an empty element after the final ';', and this check skips it.
                    if (Entry.Length > 0)
                    {
                        //1,5,500;222,10,2121
                        string[] AchievementData = Entry.Split(',');// = 1,5,500
                        UserAchievement Achievement = new UserAchievement();
                        Achievement.Id = int.Parse(AchievementData[0]);
                        Achievement.Level = int.Parse(AchievementData[1]);
                        Achievement.ActualValue = int.Parse(AchievementData[2]);
                        // A duplicate id makes Add throw ArgumentException. An entry with fewer
                        // than three parts throws IndexOutOfRangeException, and a non-numeric part
                        // makes int.Parse throw FormatException.
                        Achievements.Add(int.Parse(AchievementData[0]), Achievement);
                    }
                }
            }
            return Achievements;
        }

        internal void DeleteAchievement(int Id, int Level, int ActualValue, int UserId)
        {
            string Achievements = AchievementsUser.Achievements[UserId];
            // Matching needs the exact stored level and value, so a stale value removes nothing.
            // The cache string is read and updated; the result is queued for the database.
            Achievements = (";" + Achievements).Replace((";" + Id + "," + Level + "," + ActualValue + ";"), ";").Substring(1);
            // Example of deleting 222,10,2121 from "1,5,500;222,10,2121;": the string becomes
            // ";1,5,500;222,10,2121;", the Replace gives ";1,5,500;", and Substring(1) leaves
            // "1,5,500;".
            AchievementsUser.Achievements[UserId] = Achievements;
            // The whole updated list is queued, not just the changed entry.
            Updater.SQLStoExecute.Add("UPDATE users SET achievements = '" + Achievements + "' WHERE id = " + UserId);
        }

        internal void UpdateAchievement(int Id, int Level, int ActualValue, int NewLevel, int NewActualValue, int UserId)
        {
            string Achievements = AchievementsUser.Achievements[UserId];
            // Replace hits whole entries only (each starts the list or follows a ';'); if old
            // values don't match, the row is rewritten unchanged.
            Achievements = (";" + Achievements).Replace(";" + Id + "," + Level + "," + ActualValue + ";", ";" + Id + "," + NewLevel + "," + NewActualValue + ";").Substring(1);
            AchievementsUser.Achievements[UserId] = Achievements;
            // Like the delete, the full rewritten list goes to the queue.
            Updater.SQLStoExecute.Add("UPDATE users SET achievements = '" + Achievements + "' WHERE id = " + UserId);
        }

        internal void AddAchievement(int Id, int Level, int ActualValue, int UserId)
        {
            string Achievements = AchievementsUser.Achievements[UserId];
            // The stored string must be empty or end with ';' for the new entry to stay separate.
            // An id already present gets a second entry, which GetAchievements then rejects on
            // Add.
            Achievements += Id + "," + Level + "," + ActualValue + ";";
            AchievementsUser.Achievements[UserId] = Achievements;
            Updater.SQLStoExecute.Add("UPDATE users SET achievements = '" + Achievements + "' WHERE id = " + UserId);
        }
    }
}
