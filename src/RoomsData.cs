using System;
using System.Collections.Generic;
using System.Data;
using Blizzard.HabboHotel.Rooms;
using Blizzard.HabboHotel.Users;

namespace Blizzard
{
    /// <summary>
    /// One rooms-table row cached in memory, with its items and the users in it. InitRooms fills
    /// both the id-keyed dictionary and the list with the same objects.
    /// </summary>
    class RoomsData
    {
        internal int Id;
        internal string Name;
        internal string Description;
        internal int OwnerId;
        internal string OwnerName;
        internal int State;
        internal int CurrentUsersInRoom;
        internal int MaxUsers;
        internal int Category;
        internal int Score;
        internal string Tags;
        internal List<string> TagList;
        internal int IconBackground;
        internal int IconForeground;
        internal Dictionary<int, int> Icons;
        internal string Model;
        internal string WallPaper;
        internal string FloorPaper;
        internal string LandScape;
        internal Boolean Pets;
        internal Boolean PetsEat;
        internal Boolean WalkOnOtherUsers;
        internal Boolean HideWalls;
        internal List<Habbo> UserList;
        internal List<RoomItem> FloorItems;
        internal List<RoomItem> WallItems;
        internal Boolean BattleOnGame;
        internal Boolean BattlePause;
        internal Boolean FreezeOnGame;
        internal Boolean FreezePause;
        internal MatrixState[,] Matrix;
        internal double[,] HeightMap;

        public static Dictionary<int, RoomsData> Rooms;
        public static List<RoomsData> AllRoom;
        private static int LastId;

        /// <summary>
        /// Loads every room with its icons and items. This must run after UsersData.GetAllUsers and
        /// RoomItem.InitRoomItems.
        /// </summary>
        public static void InitRooms()
        {
            Rooms = new Dictionary<int, RoomsData>();
            AllRoom = new List<RoomsData>();
            LastId = BlizzardSystem.MySQL.GetLastTableId("rooms");

            DataRow ThisRow = BlizzardSystem.MySQL.ReadDataRow("SELECT * FROM rooms");
            foreach (DataRow row in ThisRow.Table.Rows)
            {
                RoomsData Data = new RoomsData();
                Data.Id = (int)row["id"];
                Data.OwnerId = (int)row["ownerid"];
                Data.Name = (string)row["name"];
                Data.Description = (string)row["description"];
                Data.State = (int)row["state"];
                Data.MaxUsers = (int)row["maxusers"];
                Data.Score = (int)row["score"];
                Data.Category = (int)row["category"];
                Data.Tags = (string)row["tags"];
                Data.Model = (string)row["model"];
                Data.IconBackground = (int)row["icon_bg"];
                Data.IconForeground = (int)row["icon_fg"];
                Data.WallPaper = (string)row["wall"];
                Data.FloorPaper = (string)row["floor"];
                Data.LandScape = (string)row["landscape"];
                Data.Pets = BlizzardSystem.ConvertEnumToBool(row["pets"].ToString());
                Data.PetsEat = BlizzardSystem.ConvertEnumToBool(row["petseat"].ToString());
                Data.WalkOnOtherUsers = BlizzardSystem.ConvertEnumToBool(row["walkonusers"].ToString());
                Data.HideWalls = BlizzardSystem.ConvertEnumToBool(row["hidewalls"].ToString());
                Data.TagList = new List<string>(Data.Tags.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                AddToCache(Data);
            }

            DataRow IconRow = BlizzardSystem.MySQL.ReadDataRow("SELECT * FROM rooms_icons");
            foreach (DataRow row in IconRow.Table.Rows)
            {
                int RoomId = (int)row["roomid"];
                if (Rooms.ContainsKey(RoomId))
                    Rooms[RoomId].Icons[(int)row["itempos"]] = (int)row["itemid"];
            }
            BlizzardSystem.WriteLine("@Server >> " + AllRoom.Count + " rooms loaded");
        }

        /// <summary>
        /// Gives the room its owner's name, empty user list and its items, and adds it to both
        /// collections.
        /// </summary>
        private static void AddToCache(RoomsData Data)
        {
            Data.OwnerName = UsersData.UsersRegister[Data.OwnerId].UserName;
            Data.Icons = new Dictionary<int, int>();
            Data.UserList = new List<Habbo>();
            Data.FloorItems = new List<RoomItem>();
            Data.WallItems = new List<RoomItem>();
            foreach (RoomItem Item in RoomItem.Items)
            {
                if (Item.RoomId != Data.Id)
                    continue;
                if (Item.IsWall)
                    Data.WallItems.Add(Item);
                else
                    Data.FloorItems.Add(Item);
            }
            Rooms.Add(Data.Id, Data);
            AllRoom.Add(Data);
        }

        /// <summary>
        /// The id the last new room took. Each call hands the next id to its caller's
        /// GetLastId() + 1, in step with the table's AUTO_INCREMENT, so that a row queued with a
        /// NULL id gets the id memory gives it, even after a higher one was deleted.
        /// </summary>
        public static int GetLastId()
        {
            return LastId++;
        }

        /// <summary>
        /// A new room in memory with the values that Navigator.CreateNewRoom stores for it.
        /// </summary>
        public static void AddNewRoom(int RoomId, int OwnerId, string Name, string Model)
        {
            RoomsData Data = new RoomsData();
            Data.Id = RoomId;
            Data.OwnerId = OwnerId;
            Data.Name = Name;
            Data.Description = "";
            Data.MaxUsers = 10;
            Data.Tags = "";
            Data.TagList = new List<string>();
            Data.Model = Model;
            Data.WallPaper = "0";
            Data.FloorPaper = "0";
            Data.LandScape = "0.0";
            AddToCache(Data);
        }

        public static List<RoomsData> GetRoomsForCategory(int CategoryId)
        {
            List<RoomsData> ForCategory = new List<RoomsData>();
            foreach (RoomsData Data in AllRoom)
            {
                if (Data.Category == CategoryId)
                    ForCategory.Add(Data);
            }
            return ForCategory;
        }

        internal RoomModel GetRoomModel()
        {
            return RoomModel.Models[Model];
        }

        /// <summary>
        /// Builds the walking matrix and the height map from the model and the floor items: a
        /// square under an item is blocked unless the item can be walked on, sat on (last step
        /// only) or is an open gate, and its height adds the heights of the items there.
        /// </summary>
        internal void GenerateMatrix()
        {
            RoomModel Model = GetRoomModel();
            MatrixState[,] NewMatrix = new MatrixState[Model.MapSizeX, Model.MapSizeY];
            double[,] NewHeightMap = new double[Model.MapSizeX, Model.MapSizeY];
            for (int X = 0; X < Model.MapSizeX; X++)
            {
                for (int Y = 0; Y < Model.MapSizeY; Y++)
                {
                    NewMatrix[X, Y] = Model.SquareStates[X, Y] == SquareState.BLOCKED ? MatrixState.BLOCKED : MatrixState.WALKABLE;
                    NewHeightMap[X, Y] = Model.SquareHeights[X, Y];
                }
            }
            foreach (RoomItem Item in FloorItems)
            {
                ItemsData Base = Item.GetBaseItem();
                // GetAffectedTiles reads nothing of its room or user.
                List<AffectedTile> Tiles = new List<AffectedTile>(new Room(null).GetAffectedTiles(Base.Length, Base.Width, Item.X, Item.Y, Item.Rot).Values);
                Tiles.Add(new AffectedTile(Item.X, Item.Y, 0));
                foreach (AffectedTile Tile in Tiles)
                {
                    if (Tile.X < 0 || Tile.Y < 0 || Tile.X >= Model.MapSizeX || Tile.Y >= Model.MapSizeY || Model.SquareStates[Tile.X, Tile.Y] == SquareState.BLOCKED)
                        continue;
                    NewHeightMap[Tile.X, Tile.Y] += Base.Height;
                    if (Base.CanSit)
                        NewMatrix[Tile.X, Tile.Y] = MatrixState.WALKABLE_LASTSTEP;
                    else if (!Base.CanWalk && !(Base.FurniInteractor == "gate" && Item.ExtraData == "1"))
                        NewMatrix[Tile.X, Tile.Y] = MatrixState.BLOCKED;
                }
            }
            Matrix = NewMatrix;
            HeightMap = NewHeightMap;
        }
    }

    /// <summary>
    /// One rooms_rights row: a user with rights in a room.
    /// </summary>
    class RoomRights
    {
        internal int RoomId;
        internal int UserId;

        public static List<RoomRights> Rights;

        public static void InitRights()
        {
            Rights = new List<RoomRights>();

            DataRow ThisRow = BlizzardSystem.MySQL.ReadDataRow("SELECT * FROM rooms_rights");
            foreach (DataRow row in ThisRow.Table.Rows)
            {
                RoomRights Data = new RoomRights();
                Data.RoomId = (int)row["roomid"];
                Data.UserId = (int)row["userid"];
                Rights.Add(Data);
            }
            BlizzardSystem.WriteLine("@Server >> " + Rights.Count + " room rights loaded");
        }

        public static List<RoomRights> GetRightsForRoom(int RoomId)
        {
            List<RoomRights> ForRoom = new List<RoomRights>();
            foreach (RoomRights Data in Rights)
            {
                if (Data.RoomId == RoomId)
                    ForRoom.Add(Data);
            }
            return ForRoom;
        }
    }

    /// <summary>
    /// A room event. Events live in memory only and start empty.
    /// </summary>
    class RoomEvent
    {
        internal int RoomId;
        internal int CategoryId;
        internal string Title;
        internal string Description;
        internal string StartTime;
        internal List<string> Tags;

        public static List<RoomEvent> Events;

        public static void InitEvents()
        {
            Events = new List<RoomEvent>();
        }

        public static bool HasEvent(int RoomId)
        {
            return GetEventForRoom(RoomId) != null;
        }

        /// <summary>
        /// The first event of the room, or null when it has none.
        /// </summary>
        public static RoomEvent GetEventForRoom(int RoomId)
        {
            foreach (RoomEvent Event in Events)
            {
                if (Event.RoomId == RoomId)
                    return Event;
            }
            return null;
        }

        public static List<RoomEvent> GetEventsForCategory(int CategoryId)
        {
            List<RoomEvent> ForCategory = new List<RoomEvent>();
            foreach (RoomEvent Event in Events)
            {
                if (Event.CategoryId == CategoryId)
                    ForCategory.Add(Event);
            }
            return ForCategory;
        }
    }

    /// <summary>
    /// A navigator category and the lowest rank that may see it.
    /// </summary>
    class RoomCategory
    {
        internal int Id;
        internal string Caption;
        internal int MinRank;

        public static List<RoomCategory> Categories;

        public static void InitCategories()
        {
            Categories = new List<RoomCategory>();

            DataRow ThisRow = BlizzardSystem.MySQL.ReadDataRow("SELECT * FROM navigator_categories");
            foreach (DataRow row in ThisRow.Table.Rows)
            {
                RoomCategory Data = new RoomCategory();
                Data.Id = (int)row["id"];
                Data.Caption = (string)row["caption"];
                Data.MinRank = (int)row["minrank"];
                Categories.Add(Data);
            }
            BlizzardSystem.WriteLine("@Server >> " + Categories.Count + " navigator categories loaded");
        }

        public static int CountCategoriesForMyRank(int Rank)
        {
            int Count = 0;
            foreach (RoomCategory Data in Categories)
            {
                if (Data.MinRank <= Rank)
                    Count++;
            }
            return Count;
        }
    }
}
