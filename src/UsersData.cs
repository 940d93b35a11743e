/*
 * Loads several database tables into static in-memory collections and offers linear lookups over
 * them. Each Init or GetAll method replaces its collection with a new one and fills it from every
 * row in the table behind the DataRow that ReadDataRow returns, casting columns to the field
 * types. The lookup and update methods work only on these in-memory objects and write nothing back
 * to the database. AchievementsUser.InitAchievements reads UsersData.UsersRegistered, so
 * GetAllUsers must run before it.
 */
using Blizzard.HabboHotel.Users;
using Blizzard;
using System;
using System.Collections.Generic;
using System.Data;

namespace Blizzard
{
    /// <summary>
    /// One user record from the users table. GetAllUsers keeps every record both in a list and in a
    /// dictionary keyed by Id.
    /// </summary>
    class UsersData
    {
        internal int Id;
        internal string UserName;
        internal string RealName;
        internal string ConnectionTicket;
        internal string Look;
        internal string Gender;
        internal string LastAccess;
        internal string Motto;
        internal int Rank;
        internal string RankName;
        internal int Credits;
        internal int Pixels;
        internal Boolean IsOnline;
        internal Boolean InRoom;
        internal int MaxRooms;
        internal int AchievementPoints;
        internal string Achievements;
        internal string RoomFavourites;
        internal string QuestCompleted;
        internal int HomeRoom;

        /// <summary>
        /// Holds the same objects as UsersRegister, in load order; GetDataFromName scans this list.
        /// </summary>
        public static List<UsersData> UsersRegistered;
        public static Dictionary<int, UsersData> UsersRegister;

        /// <summary>
        /// Rebuilds both user collections from scratch. Casts such as (int) and (string) unbox the
        /// column value directly, so a column of another type or a NULL value throws. Gender and
        /// rank go through ToString, so they accept other column types.
        /// </summary>
        public static void GetAllUsers()
        {
            UsersRegistered = new List<UsersData>();
            UsersRegister = new Dictionary<int, UsersData>();

            // ReadDataRow returns one row; the loop walks every row of the table that row belongs
            // to.
            DataRow AllUsers = BlizzardSystem.MySQL.ReadDataRow("SELECT * FROM users");

            foreach (DataRow Reader in AllUsers.Table.Rows)
            {
                UsersData Data = new UsersData();

                Data.Id = (int)Reader["id"];
                Data.UserName = (string)Reader["username"];
                Data.RealName = (string)Reader["name"];
                Data.ConnectionTicket = (string)Reader["ssoTicket"];
                Data.LastAccess = (string)Reader["lastaccess"];
                Data.Motto = (string)Reader["motto"];
                Data.Gender = Reader["gender"].ToString();
                Data.Look = (string)Reader["figure"];
                // Parsed from text, so the rank column may have any numeric type. An empty or
                // non-numeric value throws FormatException.
                Data.Rank = int.Parse(Reader["rank"].ToString());

                // Ranks 0 to 9 get a display name; any other rank leaves RankName null.
                if(Data.Rank == 0)
                    Data.RankName = "Baneado/a";
                else if(Data.Rank == 1)
                    Data.RankName = "Usuario/a";
                else if(Data.Rank == 2)
                    Data.RankName = "Visita VIP";
                else if(Data.Rank == 3)
                    Data.RankName = "Lince";
                else if(Data.Rank == 4)
                    Data.RankName = "Moderador/a en Pruebas";
                else if(Data.Rank == 5)
                    Data.RankName = "Moderador/a";
                else if(Data.Rank == 6)
                    Data.RankName = "Moderador/a Experto/a";
                else if(Data.Rank == 7)
                    Data.RankName = "Administrador/a";
                else if(Data.Rank == 8)
                    Data.RankName = "Hotel Manager";
                else if(Data.Rank == 9)
                    Data.RankName = "Fundador/a";

                Data.Credits = (int)Reader["credits"];
                Data.Pixels = (int)Reader["pixels"];
                Data.MaxRooms = (int)Reader["maxrooms"];
                Data.AchievementPoints = (int)Reader["achievementpoints"];
                Data.Achievements = (string)Reader["achievements"];
                Data.RoomFavourites = (string)Reader["roomfavourites"];
                Data.QuestCompleted = (string)Reader["questcompleted"];
                Data.HomeRoom = (int)Reader["roomhome"];

                // Every loaded user starts as offline and outside any room.
                Data.IsOnline = false;
                Data.InRoom = false;

                // Add throws ArgumentException on a duplicate id. That stops the load partway,
                // with both collections partly filled.
                UsersData.UsersRegister.Add(Data.Id, Data);
                UsersData.UsersRegistered.Add(Data);
            }
            BlizzardSystem.WriteLine("@Server >> Added " + AllUsers.Table.Rows.Count + " users to the static system");
        }

        /// <summary>
        /// Returns the first user whose name matches exactly, using case-sensitive ordinal
        /// comparison, or null when none does.
        /// </summary>
        public static UsersData GetDataFromName(string UserName)
        {
            foreach (UsersData Data in UsersData.UsersRegistered)
            {
                if (Data.UserName == UserName)
                    return Data;
            }
            return null;
        }
    }

    /// <summary>
    /// Subscription records from users_subscriptions, with start and end times kept as plain
    /// integers as stored.
    /// </summary>
    class SubscriptionsData 
    {
        internal int Id;
        internal string SubscriptionId;
        internal int UserId;
        internal int ExpireTime;
        internal int InitialTime;
        internal int Gifts;
        internal int Days;

        public static List<SubscriptionsData> Subscriptions;

        /// <summary>
        /// Rebuilds the subscription list. Each row must have int columns for the id, user, times,
        /// gifts and days, or the cast throws.
        /// </summary>
        public static void InitSubscriptions() 
        { 
            Subscriptions = new List<SubscriptionsData>();

            DataRow GetAllSubs = BlizzardSystem.MySQL.ReadDataRow("SELECT * FROM users_subscriptions");

            foreach (DataRow Reader in GetAllSubs.Table.Rows)
            {
                SubscriptionsData Data = new SubscriptionsData();

                Data.Id = (int)Reader["id"];
                Data.UserId = (int)Reader["userid"];
                Data.SubscriptionId = (string)Reader["subscription_id"];
                Data.InitialTime = (int)Reader["sub_activated"];
                Data.ExpireTime = (int)Reader["sub_finished"];
                Data.Gifts = (int)Reader["usedgifts"];
                Data.Days = (int)Reader["useddays"];

                SubscriptionsData.Subscriptions.Add(Data);
            }
            BlizzardSystem.WriteLine("@Server [Users] >> Added " + SubscriptionsData.Subscriptions.Count + " subscriptions");
        }
    }

    class GiftData 
    {
        internal int Id;
        internal string Name;
        internal string Type;
        internal int SpriteId;
        internal Boolean IsVIP;
        internal int Days;

        public static List<GiftData> Gifts;

        public static void InitGifts() 
        {
            Gifts = new List<GiftData>();

            DataRow AllGifts = BlizzardSystem.MySQL.ReadDataRow("SELECT * FROM club_gifts");

            foreach (DataRow Reader in AllGifts.Table.Rows)
            {
                GiftData Data = new GiftData();

                Data.Id = (int)Reader["id"];
                Data.Name = (string)Reader["name"];
                Data.Type = Reader["type"].ToString();
                Data.SpriteId = (int)Reader["spriteid"];
                // is_vip is read as text and turned into a bool by ConvertEnumToBool.
                Data.IsVIP = BlizzardSystem.ConvertEnumToBool(Reader["is_vip"].ToString());
                Data.Days = (int)Reader["days"];

                GiftData.Gifts.Add(Data);
            }
            BlizzardSystem.WriteLine("@Server [Users] >> Added " + GiftData.Gifts.Count + " gifts to subscriptions");
        }
    }

    class WordFilter 
    {
        internal string Word;

        public static List<WordFilter> Filter;

        /// <summary>
        /// Rebuilds the filter list, one word per entry. Unlike most loaders here, it writes no
        /// count to the log.
        /// </summary>
        public static void InitFilter() 
        {
            Filter = new List<WordFilter>();

            DataRow FetchAll = BlizzardSystem.MySQL.ReadDataRow("SELECT * FROM wordfilter");
            foreach (DataRow dataRow in FetchAll.Table.Rows)
            {
                WordFilter DataNew = new WordFilter();
                DataNew.Word = (string)dataRow["word"];
                Filter.Add(DataNew);
            }
        }
    }

    /// <summary>
    /// Badge ownership records. Badges is the only store, and the per-user methods below scan it in
    /// full on each call.
    /// </summary>
    class BadgesData
    {
        internal int Id;
        internal int UserId;
        internal string BadgeId;
        internal int BadgeSlot;

        public static List<BadgesData> Badges;

        /// <summary>
        /// Returns the highest Id in the list, or 0 when the list is empty or every Id is 0 or
        /// less. Example: ids 3, 7 and 5 give 7.
        /// </summary>
        public static int GetLastId()
        {
            int LastId = 0;
            foreach (BadgesData Data in Badges)
            {
                if (Data.Id > LastId)
                    LastId = Data.Id;
            }
            return LastId;
        }

        /// <summary>
        /// Returns a new list holding the same BadgesData objects, so changing an entry through it
        /// changes the stored badge.
        /// </summary>
        public static List<BadgesData> SelectBadgesForUser(int UserId)
        {
            List<BadgesData> BadgesForUser = new List<BadgesData>();
            foreach (BadgesData Data in Badges)
            {
                if (Data.UserId == UserId)
                    BadgesForUser.Add(Data);
            }
            return BadgesForUser;
        }

        /// <summary>
        /// Sets slot 0 on every badge the user owns, through the shared objects returned by
        /// SelectBadgesForUser.
        /// </summary>
        public static void ResetSlots(int UserId)
        {
            List<BadgesData> List = BadgesData.SelectBadgesForUser(UserId);

            foreach (BadgesData Data in List)
                Data.BadgeSlot = 0;
        }

        /// <summary>
        /// Sets the slot on every matching entry, not only the first, so duplicate rows for one
        /// badge all get the same slot. No match changes nothing.
        /// </summary>
        public static void UpdateBadgeSlot(int UserId, string BadgeId, int Slot)
        {
            foreach (BadgesData Data in Badges)
            {
                if (Data.UserId == UserId && Data.BadgeId == BadgeId)
                    Data.BadgeSlot = Slot;
            }
        }

        public static void InitBadges() 
        { 
            Badges = new List<BadgesData>();

            DataRow ThisRow = BlizzardSystem.MySQL.ReadDataRow("SELECT * FROM users_badges");
            foreach (DataRow row in ThisRow.Table.Rows)
            {
                BadgesData Data = new BadgesData();
                Data.Id = (int)row["id"];
                Data.UserId = (int)row["userid"];
                Data.BadgeId = (string)row["badgeid"];
                Data.BadgeSlot = (int)row["badgeslot"];
                Badges.Add(Data);
            }
        }
    }

    /// <summary>
    /// Saved looks per user and position Pos. Nothing here enforces one entry per pair, and the
    /// lookups return the first match.
    /// </summary>
    class WardrobeData 
    {
        internal int UserId;
        internal int Pos;
        internal string Look;
        internal string Gender;

        public static List<WardrobeData> Wardrobe;

        public static void InitWardrobe()
        {
            Wardrobe = new List<WardrobeData>();

            DataRow ThisRow = BlizzardSystem.MySQL.ReadDataRow("SELECT * FROM users_wardrobe");
            foreach (DataRow row in ThisRow.Table.Rows)
            {
                WardrobeData Data = new WardrobeData();
                Data.UserId = (int)row["userid"];
                Data.Pos = (int)row["pos"];
                Data.Look = (string)row["look"];
                Data.Gender = row["gender"].ToString();
                Wardrobe.Add(Data);
            }
        }

        /// <summary>
        /// Returns the user's entries in load order, or an empty list when there are none.
        /// </summary>
        public static List<WardrobeData> GetWardrobeForUser(int UserId)
        {
            List<WardrobeData> WardrobeForUser = new List<WardrobeData>();

            foreach (WardrobeData Data in Wardrobe)
            {
                if (Data.UserId == UserId)
                    WardrobeForUser.Add(Data);
            }
            return WardrobeForUser;
        }

        /// <summary>
        /// Same test as GetWardrobePos, but it returns whether a match exists instead of the match
        /// itself.
        /// </summary>
        public static Boolean HasWardrobePos(int UserId, int Pos)
        {
            foreach (WardrobeData Data in Wardrobe)
            {
                if (Data.UserId == UserId && Data.Pos == Pos)
                    return true;
            }
            return false;
        }

        public static WardrobeData GetWardrobePos(int UserId, int Pos)
        {
            foreach (WardrobeData Data in Wardrobe)
            {
                if (Data.UserId == UserId && Data.Pos == Pos)
                    return Data;
            }
            return null;
        }
    }

    class SoundTrackData 
    {
         internal int Id;
         internal string Title;
         internal string SoundTrack;
         internal int CreatorId;
         internal string CreatorName;

         public static List<SoundTrackData> SoundTracks;

         public static void InitSoundTracks()
         {
             SoundTracks = new List<SoundTrackData>();

             DataRow ThisRow = BlizzardSystem.MySQL.ReadDataRow("SELECT * FROM soundtracks");
             foreach (DataRow row in ThisRow.Table.Rows)
             {
                 SoundTrackData Data = new SoundTrackData();
                 Data.Id = (int)row["id"];
                 Data.Title = (string)row["title"];
                 Data.SoundTrack = (string)row["soundtrack"];
                 Data.CreatorId = (int)row["creator_id"];
                 Data.CreatorName = (string)row["creator_name"];
                 SoundTracks.Add(Data);
             }

             BlizzardSystem.WriteLine("@Server >> " + SoundTracks.Count + " soundtracks loaded");
         }

         /// <summary>
         /// Linear search by Id that returns the first match, or null when none is loaded.
         /// </summary>
         public static SoundTrackData GetSoundTrack(int id)
         {
             foreach (SoundTrackData Data in SoundTracks)
             {
                 if (Data.Id == id)
                     return Data;
             }
             return null;
         }
    }

    /// <summary>
    /// Achievement definitions, with the per-level data kept as string arrays split from
    /// semicolon-separated columns.
    /// </summary>
    class AchievementsData
    {
        internal int AchId;
        internal string[] Levels;
        internal string[] LevelsRewards;
        internal string[] PointRewards;
        internal string Name;
        internal string Category;
        internal int TotalLevels;
        internal Boolean HaveOneLevel;

        public static List<AchievementsData> Achievements;

        public static void InitAchievements() 
        {
            Achievements = new List<AchievementsData>();

            DataRow ReaderAchievements = BlizzardSystem.MySQL.ReadDataRow("SELECT * FROM achievements");
            foreach (DataRow row in ReaderAchievements.Table.Rows)
            {
                AchievementsData Data = new AchievementsData();
                Data.AchId = (int)row["id"];
                Data.Name = (string)row["name"];
                Data.Category = (string)row["category"];
                // Example: "10;20;30" gives three entries. A trailing ";" adds an empty last
                // entry, and an empty or NULL column gives one empty entry.
                Data.Levels = row["levels"].ToString().Split(';');
                Data.LevelsRewards = row["levelrewards"].ToString().Split(';');
                Data.PointRewards = row["levelpointrewards"].ToString().Split(';');
                Data.Name = (string)row["name"];
                Data.TotalLevels = (int)row["totallevels"];
                // Only a value that parses to 1 sets HaveOneLevel. Other numbers clear it, and
                // non-numeric text throws FormatException.
                if (int.Parse(row["have_one_level"].ToString()) == 1)
                    Data.HaveOneLevel = true;
                else
                    Data.HaveOneLevel = false;
                Achievements.Add(Data);
            }
            BlizzardSystem.WriteLine("@Server >> " + Achievements.Count + " Achievements loaded");
        }
    }

    /// <summary>
    /// Per-user achievement strings: the static map copies each user's Achievements text, keyed by
    /// user id.
    /// </summary>
    class AchievementsUser 
    {
        internal int Id;
        internal int Level;
        internal int ActualValue;

        public static Dictionary<int, string> Achievements;

        /// <summary>
        /// Reads UsersData.UsersRegistered, so GetAllUsers must have run first. The map keeps the
        /// string each user had at that moment, so later reassigning a user's Achievements field
        /// does not change it.
        /// </summary>
        public static void InitAchievements()
        {
            Achievements = new Dictionary<int, string>();

            foreach (UsersData Data in UsersData.UsersRegistered)
            {
                Achievements.Add(Data.Id, Data.Achievements);
            }
        }
    }
}
