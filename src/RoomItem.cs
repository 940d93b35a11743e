using System;
using System.Collections.Generic;
using System.Data;
using Blizzard.HabboHotel.Rooms;
using Blizzard.HabboHotel.Users;

namespace Blizzard
{
    /// <summary>
    /// One rooms_items row: a furniture placed in a room, on the floor (X, Y, Rot) or on a wall
    /// (W). InitRoomItems fills both the list and the id-keyed dictionary with the same objects.
    /// </summary>
    class RoomItem
    {
        internal int Id;
        internal int RoomId;
        internal int FurniId;
        internal int X;
        internal int Y;
        internal int Rot;
        internal string W;
        internal string Mood;
        internal string ExtraData;
        internal Boolean IsWall;
        internal Boolean IsModify;
        internal Boolean IsWiredModify;
        internal string WiredString;
        internal List<int> WiredItems;

        public static List<RoomItem> Items;
        public static Dictionary<int, RoomItem> RegisteredItems;
        private static int LastId;

        /// <summary>
        /// Loads every placed item and replaces both collections. An item with a wall position is a
        /// wall item.
        /// </summary>
        public static void InitRoomItems()
        {
            Items = new List<RoomItem>();
            RegisteredItems = new Dictionary<int, RoomItem>();
            LastId = BlizzardSystem.MySQL.GetLastTableId("rooms_items");

            DataRow ThisRow = BlizzardSystem.MySQL.ReadDataRow("SELECT * FROM rooms_items");
            foreach (DataRow row in ThisRow.Table.Rows)
            {
                RoomItem Data = new RoomItem();
                Data.Id = (int)row["id"];
                Data.RoomId = (int)row["room_id"];
                Data.FurniId = (int)row["furni_id"];
                Data.ExtraData = (string)row["extradata"];
                Data.X = (int)row["x"];
                Data.Y = (int)row["y"];
                Data.W = (string)row["w"];
                Data.Rot = (int)row["rot"];
                Data.Mood = (string)row["moodlight"];
                Data.WiredString = (string)row["wired_string"];
                Data.WiredItems = new List<int>();
                foreach (string Item in ((string)row["wired_items"]).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    Data.WiredItems.Add(int.Parse(Item));
                Data.IsWall = Data.W != "";
                Items.Add(Data);
                RegisteredItems.Add(Data.Id, Data);
            }
            BlizzardSystem.WriteLine("@Server >> " + Items.Count + " room items loaded");
        }

        /// <summary>
        /// The id the last new item took. Each call hands the next id to its caller's
        /// GetLastId() + 1, in step with the table's AUTO_INCREMENT, so that a row queued with a
        /// NULL id gets the id memory gives it, even after a higher one was deleted.
        /// </summary>
        public static int GetLastId()
        {
            return LastId++;
        }

        /// <summary>
        /// Writes each item moved or changed (IsModify) or given new wired settings (IsWiredModify)
        /// to rooms_items and clears both flags. The Updater runs it after its queued SQL.
        /// </summary>
        public static void SaveModified()
        {
            foreach (RoomItem Item in Items.ToArray())
            {
                if (!Item.IsModify && !Item.IsWiredModify)
                    continue;
                Item.IsModify = false;
                Item.IsWiredModify = false;
                using (MySQLConnection Connection = BlizzardSystem.MySQL.GetConnection())
                {
                    Connection.AddParameterWithValue("@id", Item.Id);
                    Connection.AddParameterWithValue("@x", Item.X);
                    Connection.AddParameterWithValue("@y", Item.Y);
                    Connection.AddParameterWithValue("@rot", Item.Rot);
                    Connection.AddParameterWithValue("@extradata", Item.ExtraData);
                    Connection.AddParameterWithValue("@wired_string", Item.WiredString ?? "");
                    Connection.AddParameterWithValue("@wired_items", string.Join(";", Item.WiredItems));
                    Connection.ExecuteNonQuery("UPDATE rooms_items SET x = @x, y = @y, rot = @rot, extradata = @extradata, wired_string = @wired_string, wired_items = @wired_items WHERE id = @id");
                }
            }
        }

        internal ItemsData GetBaseItem()
        {
            return ItemsData.RegisteredFurnis[FurniId];
        }

        internal Coord SquareInFront
        {
            get { return Step(Rot); }
        }

        internal Coord SquareBehind
        {
            get { return Step(Rot + 4); }
        }

        internal Coord SquareDer
        {
            get { return Step(Rot + 2); }
        }

        internal Coord SquareIzq
        {
            get { return Step(Rot + 6); }
        }

        private Coord Step(int Direction)
        {
            Direction = ((Direction % 8) + 8) % 8;
            return new Coord(X + Rotation.StepX[Direction], Y + Rotation.StepY[Direction]);
        }

        /// <summary>
        /// Shows the item's state to everyone in its room and marks it to be saved.
        /// </summary>
        internal void UpdateState(Habbo User)
        {
            IsModify = true;
            ServerMessage Message = new ServerMessage("AX");
            Message.AddStringWithBreak(Id.ToString());
            Message.AddStringWithBreak(ExtraData);
            StaticGame.SSendPacketToAllRoom(RoomId, Message);
        }
    }
}
