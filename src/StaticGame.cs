/*
 * Holds process-wide static collections of users, rooms and per-key worker threads, plus helpers
 * that send one packet to every user in a room. InitStaticGame must run before anything touches
 * these collections, because they stay null until it does. A room's users are found in two ways:
 * the room-id overloads read the user list kept in RoomsData.Rooms, while SendCPacketToAllRoom
 * scans VirtualUser for users whose CurrentRoomId matches the sender's. GetHabboForName searches
 * the same VirtualUser dictionary.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

using System.Threading;
using Blizzard.HabboHotel.Rooms;
using Blizzard.HabboHotel.Users;

namespace Blizzard
{
    public static class StaticGame
    {
        public static Dictionary<Int32, Thread> ConnectionThreads;
        public static Dictionary<Int32, Habbo> VirtualUser;
        public static List<Int32> VirtualIds;
        public static Dictionary<Int32, Room> VirtualRooms;


        public static Dictionary<Int32, Int32> UsersAtRoom;
        public static Dictionary<String, String> Command;

        public static Dictionary<Int32, Thread> RoomCycles;
        public static Dictionary<Int32, Thread> CounterSystem;
        public static Dictionary<Int32, Thread> WalkingSystem;
        public static Dictionary<Int32, Thread> FreezeSystem;
        public static Dictionary<Int32, Thread> FreezeToGetSystem;
        public static Dictionary<Int32, Thread> FreezeShieldsSystem;
        public static Dictionary<Int32, Thread> FreezeWaitSystem;
        public static Dictionary<Int32, Thread> FreezeMoveSystem;


        public static Dictionary<Int32, Thread> WiredMoveSystem;
        public static Dictionary<Int32, Thread> WiredMoveItemsSystem;
        public static Dictionary<Int32, Thread> WiredUpdateItemsSystem;
        public static Dictionary<Int32, Thread> WiredPeriodicallySystem;


        /// <summary>
        /// Assigns new empty collections, so calling it again drops every entry registered so far.
        /// </summary>
        public static void InitStaticGame()
        {
            ConnectionThreads = new Dictionary<int, Thread>();
            VirtualUser = new Dictionary<int, Habbo>();
            VirtualIds = new List<int>();
            VirtualRooms = new Dictionary<int, Room>();


            UsersAtRoom = new Dictionary<int, int>();
            RoomCycles = new Dictionary<int, Thread>();
            CounterSystem = new Dictionary<int, Thread>();
            WalkingSystem = new Dictionary<int, Thread>();
            Command = new Dictionary<String, String>();

            FreezeSystem = new Dictionary<int, Thread>();
            FreezeToGetSystem = new Dictionary<int, Thread>();
            FreezeShieldsSystem = new Dictionary<int, Thread>();
            FreezeWaitSystem = new Dictionary<int, Thread>();
            FreezeMoveSystem = new Dictionary<int, Thread>();

            WiredMoveSystem = new Dictionary<int, Thread>();
            WiredMoveItemsSystem = new Dictionary<int, Thread>();
            WiredUpdateItemsSystem = new Dictionary<int, Thread>();
            WiredPeriodicallySystem = new Dictionary<int, Thread>();
        }


        public static void SendPacketToAllRoom(Int32 CurrentId, ServerMessage Packet)
        {
            // The indexer throws KeyNotFoundException when no RoomsData is registered under this
            // id.
            RoomsData RoomData = RoomsData.Rooms[CurrentId];

            foreach (Habbo hUser in RoomData.UserList)
            {
                hUser.SendMessage(Packet);
            }
        }

        public static void SendPacketToAllRoom(Habbo Sender, ServerMessage Packet)
        {
            // Uses the sender's current room, so the sender also receives the packet when it is in
            // that room's user list.
            int RoomId = Sender.CurrentRoomId;

            RoomsData RoomData = RoomsData.Rooms[RoomId];

            if (RoomData.UserList.Count > 0)
            {
                foreach (Habbo hUser in RoomData.UserList)
                {
                    hUser.SendMessage(Packet);
                }
            }
        }

        /// <summary>
        /// Uses the same lookup and loop as the id overload of SendPacketToAllRoom.
        /// </summary>
        public static void SSendPacketToAllRoom(Int32 RoomId, ServerMessage Packet)
        {
            RoomsData RoomData = RoomsData.Rooms[RoomId];

            foreach (Habbo hUser in RoomData.UserList)
            {
                hUser.SendMessage(Packet);
            }
        }

        /// <summary>
        /// The comparison is exact and case-sensitive; it returns the first match in dictionary
        /// enumeration order, or null when no user has that name.
        /// </summary>
        internal static Habbo GetHabboForName(string Name)
        {
            foreach (KeyValuePair<int, Habbo> User in VirtualUser)
            {
                Habbo hUser = User.Value;

                if (hUser.UserName == Name)
                    return hUser;
            }

            return null;
        }

        internal static void SendCPacketToAllRoom(Habbo Sender, ServerMessage Packet)
        {
            int RoomId = Sender.CurrentRoomId;

            // Recipients are collected first so that no packet is sent while VirtualUser is being
            // enumerated.
            List<Habbo> tempUserList = new List<Habbo>();

            if (VirtualUser.Count > 0)
            {
                foreach (KeyValuePair<int, Habbo> User in VirtualUser)
                {
                    int UserId = User.Key;
                    Habbo hUser = User.Value;

                    // Membership comes from each user's CurrentRoomId rather than from RoomsData,
                    // so this can reach different users than the room's list when the two
                    // disagree.
                    if (RoomId == hUser.CurrentRoomId)
                        tempUserList.Add(VirtualUser[UserId]);
                }
            }

            foreach (Habbo rUser in tempUserList)
            {
                rUser.SendMessage(Packet);
            }
        }
    }
}
