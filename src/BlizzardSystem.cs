using System;
using System.Threading;
using Blizzard.HabboHotel.Rooms;
using Blizzard.Net;

namespace Blizzard
{
    /// <summary>
    /// The server's shared state, its log and its start: settings, database, caches, the updater
    /// and the listener.
    /// </summary>
    static class BlizzardSystem
    {
        internal static MySQLManager MySQL;
        internal static ConnectionManager Net;
        internal static BlizzardForm Form;
        internal static int ConnectedUsers;
        internal static int Sessions;
        internal static DateTime ServerStarted;
        private static Thread UpdaterThread;

        /// <summary>
        /// Runs the start in order. SettingsFile is a key=value file read by GetData.
        /// </summary>
        internal static void InitServer(string SettingsFile)
        {
            GetData Settings = new GetData(SettingsFile);
            MySQLDataBuilder.Host = Settings.data["mysql.host"];
            MySQLDataBuilder.Name = Settings.data["mysql.name"];
            MySQLDataBuilder.User = Settings.data["mysql.user"];
            MySQLDataBuilder.Pass = Settings.data["mysql.password"];
            MySQL = new MySQLManager(new MySQLDataBuilder());
            InternalSQL.Connect(MySQLDataBuilder.Host, MySQLDataBuilder.User, MySQLDataBuilder.Pass, MySQLDataBuilder.Name);

            StaticGame.InitStaticGame();
            ConnectedUsers = 0;
            UsersData.GetAllUsers();
            SubscriptionsData.InitSubscriptions();
            GiftData.InitGifts();
            WordFilter.InitFilter();
            BadgesData.InitBadges();
            WardrobeData.InitWardrobe();
            SoundTrackData.InitSoundTracks();
            AchievementsData.InitAchievements();
            AchievementsUser.InitAchievements();
            ItemsData.InitItems();
            UserItemsData.InitUserItems();
            CatalogData.InitCatalogPages();
            CatalogItemData.InitCatalogItems();
            RoomModel.InitModels();
            RoomItem.InitRoomItems();
            RoomsData.InitRooms();
            RoomRights.InitRights();
            RoomCategory.InitCategories();
            RoomEvent.InitEvents();
            FriendsData.InitFriends();
            QuestData.InitQuests();

            ServerStarted = DateTime.Now;
            UpdaterThread = new Thread(Updater.InitUpdater);
            UpdaterThread.IsBackground = true;
            UpdaterThread.Start();
            // Clients are let in once the updater holds its new queue.
            while (Updater.IsClosed)
                Thread.Sleep(1);

            Net = new ConnectionManager(int.Parse(Settings.data["game.port"]));
            Net.Start();
        }

        /// <summary>
        /// Writes the queued SQL, ends the updater and stops listening (a failed start may have
        /// left them unstarted).
        /// </summary>
        internal static void EndServer()
        {
            Updater.EndUpdater();
            UpdaterThread?.Abort();
            Net?.Stop();
        }

        internal static void WriteLine(string Line)
        {
            Console.WriteLine(Line);
            if (Form != null)
                Form.Write(Line + Environment.NewLine);
        }

        /// <summary>
        /// Starts a packet log line without ending it; WriteServerLine ends it.
        /// </summary>
        internal static void WriteServerLines(string Line)
        {
            Console.Write(Line);
            if (Form != null)
                Form.Write(Line);
        }

        internal static void WriteServerLine(string Line)
        {
            WriteLine(Line);
        }

        internal static void WriteClientLine(string Line)
        {
            WriteLine(Line);
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        internal static double GetUnixTimeStamp()
        {
            return (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        /// <summary>
        /// Joins Params from Start on with spaces.
        /// </summary>
        internal static string MergeParams(string[] Params, int Start)
        {
            return string.Join(" ", Params, Start, Params.Length - Start);
        }

        /// <summary>
        /// The '0'/'1' enum columns of the database.
        /// </summary>
        internal static bool ConvertEnumToBool(string Value)
        {
            return Value == "1";
        }

        internal static string ConvertBoolToEnum(bool Value)
        {
            return Value ? "1" : "0";
        }

        internal static void UpdateUsersConnected(int Count)
        {
            if (Form != null)
                Form.UpdateUsersConnected(Count);
        }

        /// <summary>
        /// The operating system ("Sistema Operativo").
        /// </summary>
        internal static string SO()
        {
            return Environment.OSVersion.ToString();
        }
    }
}
