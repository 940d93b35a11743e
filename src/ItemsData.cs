using System;
using System.Collections.Generic;
using System.Data;

namespace Blizzard
{
    /// <summary>
    /// One furniture definition, the base item of placed and inventory items.
    /// </summary>
    class ItemsData
    {
        internal int Id;
        internal string Name;
        internal string Type;
        internal int SpriteId;
        internal int Length;
        internal int Width;
        internal double Height;
        internal Boolean CanSit;
        internal Boolean CanWalk;
        internal Boolean CanStack;
        internal Boolean CanTrade;
        internal Boolean CanRecycle;
        internal Boolean CanSell;
        internal string FurniInteractor;

        public static Dictionary<int, ItemsData> RegisteredFurnis;

        /// <summary>
        /// Loads every furniture definition and replaces the dictionary.
        /// </summary>
        public static void InitItems()
        {
            RegisteredFurnis = new Dictionary<int, ItemsData>();

            DataRow ThisRow = BlizzardSystem.MySQL.ReadDataRow("SELECT * FROM furniture");
            foreach (DataRow row in ThisRow.Table.Rows)
            {
                ItemsData Data = new ItemsData();
                Data.Id = (int)row["id"];
                Data.Name = (string)row["name"];
                Data.Type = row["type"].ToString();
                Data.SpriteId = (int)row["spriteid"];
                Data.Length = (int)row["length"];
                Data.Width = (int)row["width"];
                Data.Height = (double)row["height"];
                Data.CanSit = BlizzardSystem.ConvertEnumToBool(row["can_sit"].ToString());
                Data.CanWalk = BlizzardSystem.ConvertEnumToBool(row["can_walk"].ToString());
                Data.CanStack = BlizzardSystem.ConvertEnumToBool(row["can_stack"].ToString());
                Data.CanTrade = BlizzardSystem.ConvertEnumToBool(row["can_trade"].ToString());
                Data.CanRecycle = BlizzardSystem.ConvertEnumToBool(row["can_recycle"].ToString());
                Data.CanSell = BlizzardSystem.ConvertEnumToBool(row["can_sell"].ToString());
                Data.FurniInteractor = (string)row["interactor"];
                RegisteredFurnis.Add(Data.Id, Data);
            }
            BlizzardSystem.WriteLine("@Server >> " + RegisteredFurnis.Count + " furnis loaded");
        }
    }

    /// <summary>
    /// One users_items row: a furniture in a user's inventory.
    /// </summary>
    class UserItemsData
    {
        internal int Id;
        internal int UserId;
        internal int FurniId;
        internal string ExtraData;

        public static List<UserItemsData> UserItems;
        public static Dictionary<int, UserItemsData> UserItemsbyId;
        private static int LastId;

        public static void InitUserItems()
        {
            UserItems = new List<UserItemsData>();
            UserItemsbyId = new Dictionary<int, UserItemsData>();
            LastId = BlizzardSystem.MySQL.GetLastTableId("users_items");

            DataRow ThisRow = BlizzardSystem.MySQL.ReadDataRow("SELECT * FROM users_items");
            foreach (DataRow row in ThisRow.Table.Rows)
            {
                UserItemsData Data = new UserItemsData();
                Data.Id = (int)row["id"];
                Data.UserId = (int)row["userid"];
                Data.FurniId = (int)row["itemid"];
                Data.ExtraData = (string)row["extradata"];
                UserItems.Add(Data);
                UserItemsbyId.Add(Data.Id, Data);
            }
            BlizzardSystem.WriteLine("@Server >> " + UserItems.Count + " inventory items loaded");
        }

        /// <summary>
        /// The id the last new inventory item took. Each call hands the next id to its caller's
        /// CalculateLastId() + 1, in step with the table's AUTO_INCREMENT, so that a row queued with a
        /// NULL id gets the id memory gives it, even after a higher one was deleted.
        /// </summary>
        public static int CalculateLastId()
        {
            return LastId++;
        }

        internal ItemsData GetBaseItem()
        {
            return ItemsData.RegisteredFurnis[FurniId];
        }
    }
}
