namespace Blizzard.HabboHotel.Rooms
{
    using Blizzard;
    using Blizzard.HabboHotel;
    using Blizzard.HabboHotel.Items;
    using Blizzard.HabboHotel.Music;
    using Blizzard.HabboHotel.Rooms;
    using Blizzard.HabboHotel.Users;
    using Blizzard.HabboHotel.Wired;
    using MySql.Data.MySqlClient;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;

    /// <summary>
    /// One instance is bound to one user connection. AccessToRoom stores the first entrant's
    /// instance in StaticGame.VirtualRooms for that room id, and KickUser builds a separate
    /// instance for the kicked user so that MoveTo runs against that user.
    /// </summary>
    public class Room
    {
        /// <summary>
        /// Connection this instance acts for; most methods take the packet, current room, rank and
        /// position from it, so a Room built for one user answers only that user's requests.
        /// </summary>
        private Habbo User;
        /// <summary>
        /// Chat lines counted by Talk in the current flood window; reset to 0 when more than 4
        /// seconds have passed since FloodTime, and a line is refused once six have been counted
        /// inside the window.
        /// </summary>
        internal int FloodCount;
        /// <summary>
        /// Time of the last chat line counted by Talk; a refused line does not update it, so the
        /// gap keeps growing until the next accepted line.
        /// </summary>
        internal DateTime FloodTime;
        /// <summary>
        /// Tile handed from ClickOnFurni to the FreezeTiles thread it starts right after setting
        /// it; FreezeTiles copies it into a local at its first line. Being static, one value is
        /// shared by every Room instance.
        /// </summary>
        internal static RoomItem TileToFreeze;
        /// <summary>
        /// User handed from FreezeUser to the FreezeWait thread; FreezeWait copies it into a local
        /// at its first line. Static, so one value is shared by every Room instance.
        /// </summary>
        internal static Habbo UserToFreeze;
        /// <summary>
        /// Set by EndEnter to the periodic trigger whose thread it is about to start; that thread
        /// also receives the same item as its start argument.
        /// </summary>
        internal static RoomItem ItemPeriodically;

        /// <summary>
        /// Binds the instance to a connection; KickUser also builds one for the kicked user so that
        /// MoveTo walks that user rather than the caller.
        /// </summary>
        internal Room(Habbo cUser)
        {
            this.User = cUser;
        }

        /// <summary>
        /// Escapes a value for use inside a quoted MySQL string literal through
        /// MySqlHelper.EscapeString; null becomes the empty string, so the SQL built by callers
        /// such as AddFloorItem, PickupFurni and SaveRoomData gets '' instead of failing on null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? "" : MySqlHelper.EscapeString(value);
        }

        /// <summary>
        /// Starts entering a room: the packet body after the two-character header is a VL64 room
        /// id. Nothing is sent for an unknown id or for a room whose Id or OwnerId is not positive,
        /// though the user has already left any previous room by then. On success CurrentRoomId is
        /// set, which EndEnter and GetMap rely on, and one batch of packets carries the model,
        /// decorations, rights flag, score and event state.
        /// </summary>
        internal void AccessToRoom()
        {
            // Leaves the current room before CurrentRoomId is replaced below, so the removal still
            // works against the old room's id.
            if (this.User.IsOnRoom)
            {
                this.User.RemoveUserFromRoom(false, false, true);
            }
            // Substring(2) skips the two-character packet header; the rest is decoded as one VL64
            // number.
            int roomId = HabboEncode.decodeVL64(this.User.ActualPacket.Substring(2));
            // Ids missing from RoomsData.Rooms fall through and send nothing.
            if (RoomsData.Rooms.ContainsKey(roomId))
            {
                RoomsData room = RoomsData.Rooms[roomId];
                // Rooms with an Id or OwnerId of 0 or below are treated as not enterable.
                if ((room.Id > 0) && (room.OwnerId > 0))
                {
                    this.User.CurrentRoomId = roomId;
                    // Appends the id with a semicolon on every entry, repeats included: entering
                    // 12, then 12, then 7 adds "12;12;7;" to whatever was there.
                    this.User.VisitedRooms += roomId + ";";
                    // Only the first Room instance for a room id is registered; later entrants
                    // keep their own instance without replacing this entry.
                    if (!StaticGame.VirtualRooms.ContainsKey(roomId))
                    {
                        StaticGame.VirtualRooms.Add(roomId, this);
                    }
                    BuildMessage queue = new BuildMessage();
                    ServerMessage letIn = new ServerMessage("@S");
                    queue.AddPacket(letIn);
                    ServerMessage roomUrl = new ServerMessage("Bf");
                    roomUrl.AddStringWithBreak("/client/private/" + roomId + "/id");
                    queue.AddPacket(roomUrl);
                    ServerMessage entryState = new ServerMessage("Du");
                    entryState.AddStringWithBreak("H");
                    queue.AddPacket(entryState);
                    ServerMessage roomModel = new ServerMessage("AE");
                    roomModel.AddStringWithBreak(room.Model);
                    roomModel.AddInt(roomId);
                    queue.AddPacket(roomModel);
                    ServerMessage wallpaper = new ServerMessage("@n");
                    wallpaper.AddStringWithBreak("wallpaper");
                    wallpaper.AddStringWithBreak(room.WallPaper);
                    queue.AddPacket(wallpaper);
                    ServerMessage floor = new ServerMessage("@n");
                    floor.AddStringWithBreak("floor");
                    floor.AddStringWithBreak(room.FloorPaper);
                    queue.AddPacket(floor);
                    ServerMessage landscape = new ServerMessage("@n");
                    landscape.AddStringWithBreak("landscape");
                    // Commas in the stored landscape value are sent as dots, e.g. "0,5" becomes
                    // "0.5"; EndEnter does the same with user heights.
                    landscape.AddStringWithBreak(room.LandScape.Replace(',', '.'));
                    queue.AddPacket(landscape);
                    // Owner, rank above 5 or holders of rights on this room get the extra packet;
                    // EndEnter uses the same test for its rights flag.
                    if (((room.OwnerId == this.User.Id) || (this.User.Rank > 5)) || this.User.HavePowersOnThisRoom(roomId))
                    {
                        ServerMessage controller = new ServerMessage("@o");
                        queue.AddPacket(controller);
                    }
                    ServerMessage score = new ServerMessage("EY");
                    // Only the owner sees the real score; everyone else gets -1.
                    if (room.OwnerId == this.User.Id)
                    {
                        score.AddInt(room.Score);
                    }
                    else
                    {
                        score.AddInt(-1);
                    }
                    queue.AddPacket(score);
                    ServerMessage noEvent = new ServerMessage("Er");
                    noEvent.AddStringWithBreak("-1");
                    queue.AddPacket(noEvent);
                    // The whole queue goes out in one SendBuilder call, in the order the packets
                    // were added.
                    this.User.SendBuilder(queue);
                }
            }
        }

        /// <summary>
        /// Places a floor item. The id is GetLastId()+1 and is written both to the database row and
        /// to the in-memory item, so both carry the same id. Unlike most writes here, the INSERT
        /// runs at once through ExecuteNonQuery rather than being queued on Updater.SQLStoExecute.
        /// The item joins RoomItem.Items and RoomItem.RegisteredItems; RegisteredItems.Add throws
        /// if that id is already present.
        /// </summary>
        internal void AddFloorItem(int X, int Y, int Rot, int FurniId, int RoomId, string ExtraData)
        {
            // For example, if GetLastId returns 41 the new item gets id 42.
            int num = RoomItem.GetLastId() + 1;
            // x, y and rot hold the placement; the wall column w and the moodlight and wired
            // columns are written empty.
            BlizzardSystem.MySQL.ExecuteNonQuery(string.Concat(new object[] { "INSERT INTO rooms_items (id, room_id, furni_id, extradata, x, y, w, rot, moodlight, wired_string, wired_items) VALUES (", num, ", '", RoomId, "', '", FurniId, "', '", EscapeSql(ExtraData), "', '", X, "', '", Y, "', '', '", Rot, "','','','');" }));
            ServerMessage message = new ServerMessage("A]");
            RoomItem item = new RoomItem();
            item.Id = num;
            item.RoomId = RoomId;
            item.X = X;
            item.Y = Y;
            item.Rot = Rot;
            item.FurniId = FurniId;
            item.ExtraData = ExtraData;
            item.IsWall = false;
            // Empty wired text and target list, matching the empty wired columns just inserted.
            item.WiredString = "";
            item.WiredItems = new List<int>();
            RoomItem.Items.Add(item);
            RoomItem.RegisteredItems.Add(item.Id, item);
            // SerializeFloorItem also appends the item to the current room's FloorItems if it is
            // missing, which is how the room's own list learns of it; the height it writes comes
            // from the items already on the tile.
            this.SerializeFloorItem(item, message);
            StaticGame.SendPacketToAllRoom(this.User, message);
            RoomsData data = RoomsData.Rooms[this.User.CurrentRoomId];
            // Rebuilds the room's Matrix, which MoveTo hands to the Pathfinder, so walking
            // accounts for the new item.
            this.GenerateMatrix();
        }

        /// <summary>
        /// Places an inventory item into the current room. The body after four characters is
        /// space-separated: the item id, then either a wall position starting with ":" or X, Y and
        /// rotation. The room owner or users above rank 7 may place, and only items whose UserId is
        /// the caller; the inventory entry is deleted after placement.
        /// </summary>
        internal void AddItemToMyRoom()
        {
            // The quest step is counted before any of the checks below run.
            if (this.User.QuestType.Contains("PLACE_ITEM"))
            {
                this.User.UpdateQuest(1, 10);
            }
            RoomsData room = RoomsData.Rooms[this.User.CurrentRoomId];
            if ((room.OwnerId != this.User.Id) && (this.User.Rank <= 7))
            {
                return;
            }
            // The character at index 3 is read as a mode; both of its values lead to the same wall
            // placement.
            string mode = this.User.ActualPacket.Substring(3, 1);
            string placement = this.User.ActualPacket.Substring(4);
            string[] pack = placement.Split(new char[] { ' ' });
            // An id written with a leading minus sign is ignored.
            if (pack[0].StartsWith("-"))
            {
                return;
            }

            int itemId = int.Parse(pack[0]);

            UserItemsData userItem = UserItemsData.UserItemsbyId[itemId];
            // Only the owner of the inventory entry can place it.
            if (userItem.UserId != this.User.Id)
            {
                return;
            }
            int furniId = userItem.FurniId;
            string extraData = userItem.ExtraData;
            var itemsData = userItem.GetBaseItem();

            // A leading ":" marks a wall position; the tokens from index 1 on go through
            // MergeParams and then WallPositionCheck, which returns null for anything malformed or
            // out of range.
            if (pack[1].StartsWith(":"))
            {
                string wallPosition = this.WallPositionCheck(BlizzardSystem.MergeParams(pack, 1));
                if (wallPosition == null)
                {
                    // A rejected wall position is answered with this packet and the value 11, and
                    // the inventory item is kept.
                    ServerMessage Message = new ServerMessage("HD");
                    Message.AddInt(11);
                    this.User.SendMessage(Message);
                }
                else
                {
                    if (mode != "S")
                    {
                        this.AddWallItem(wallPosition, this.User.CurrentRoomId, furniId, extraData);
                        GeneralInventory inventory = new GeneralInventory(this.User);
                        inventory.DeleteItem(itemId);
                    }
                    else
                    {
                        this.AddWallItem(wallPosition, this.User.CurrentRoomId, furniId, extraData);
                        GeneralInventory inventory = new GeneralInventory(this.User);
                        inventory.DeleteItem(itemId);
                    }
                }
            }
            else
            {
                // Floor form "id X Y Rot": "123 5 7 2" places item 123 at (5, 7) with rotation 2.
                // A missing or non-numeric part makes the array index or int.Parse throw before
                // anything is changed.
                int X = int.Parse(pack[1]);
                int Y = int.Parse(pack[2]);
                int Rot = int.Parse(pack[3]);
                this.AddFloorItem(X, Y, Rot, furniId, this.User.CurrentRoomId, extraData);
                GeneralInventory inventory = new GeneralInventory(this.User);
                inventory.DeleteItem(itemId);
            }
        }

        /// <summary>
        /// Places a wall item at wall position W. The INSERT is queued with a NULL id, leaving the
        /// id to the database, while the in-memory item takes GetLastId()+1. The item joins
        /// RoomItem.Items and RoomItem.RegisteredItems, is serialized (which adds it to the room's
        /// WallItems when absent) and is sent to the room.
        /// </summary>
        internal void AddWallItem(string W, int RoomId, int FurniId, string ExtraData)
        {
            // Wall items start with an empty moodlight value, stored both in the row and in
            // item.Mood.
            string Mood = "";
            Updater.SQLStoExecute.Add("INSERT INTO rooms_items (id, room_id, furni_id, extradata, x, y, w, rot, moodlight, wired_string, wired_items) VALUES (NULL, '" + RoomId + "', '" + FurniId + "', '" + EscapeSql(ExtraData) + "', '0', '0', '" + W + "', '0','" + Mood + "','','');");
            int num = RoomItem.GetLastId() + 1;
            ServerMessage Item = new ServerMessage("AS");
            RoomItem item = new RoomItem();
            item.Id = num;
            item.RoomId = RoomId;
            item.W = W;
            item.FurniId = FurniId;
            item.Mood = Mood;
            item.ExtraData = ExtraData;
            item.IsWall = true;
            item.WiredItems = new List<int>();
            RoomItem.Items.Add(item);
            RoomItem.RegisteredItems.Add(item.Id, item);
            this.SerializeWallItem(item, Item);
            StaticGame.SendPacketToAllRoom(this.User, Item);
            RoomsData data = RoomsData.Rooms[this.User.CurrentRoomId];
            data.WallItems.Add(item);
        }

        /// <summary>
        /// Normal chat; any exception from Talk, such as one from a malformed packet, is printed to
        /// the console instead of reaching the caller.
        /// </summary>
        internal void Chat()
        {
            try
            {
                this.Talk("say");
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.ToString());
            }
        }

        /// <summary>
        /// Returns the last index of the array, one less than its length: ["a","b","c"] gives 2 and
        /// an empty array gives -1.
        /// </summary>
        internal int CountSplit(string[] Split)
        {
            int num = -1;
            foreach (string str in Split)
            {
                num++;
            }
            return num;
        }

        /// <summary>
        /// Trims a trailing VL64 value from the last space-separated token and then replaces that
        /// token everywhere in the string. Two trailing characters are dropped when they decode
        /// above 3, otherwise one when the last character decodes above 0 or is "H", otherwise
        /// none. The last token needs at least two characters or Substring throws, and because
        /// String.Replace replaces every occurrence, an identical earlier token is trimmed as well.
        /// </summary>
        internal string CleanStrings(string String1)
        {
            string[] strArray = String1.Split(new char[] { ' ' });
            // CountSplit gives the index of the last token.
            int index = this.CountSplit(strArray);
            string str = strArray[index];
            string str2 = str;
            int length = 0;
            if (HabboEncode.decodeVL64(str.Substring(str.Length - 2)) > 3)
            {
                length = 2;
            }
            else if (HabboEncode.decodeVL64(str.Substring(str.Length - 1)) > 0)
            {
                length = 1;
            }
            else if (str.Substring(str.Length - 1) == "H")
            {
                length = 1;
            }
            str2 = str.Substring(0, str.Length - length);
            return String1.Replace(str, str2);
        }

        /// <summary>
        /// Deletes the room whose id is in the packet, allowed for the owner or ranks above 7. In
        /// memory it removes the users, every item whose RoomId matches from RoomItem.Items and
        /// RegisteredItems, rights, events and the room itself; the database deletes are queued
        /// last.
        /// </summary>
        internal void DeleteRoom()
        {
            // The id comes from the structured reader, not from ActualPacket; an unknown id makes
            // the lookup throw before anything is removed.
            int Id = this.User.ActualClientMessage.GetNextInt();
            RoomsData room = RoomsData.Rooms[Id];
            if ((room.OwnerId != this.User.Id) && (this.User.Rank <= 7))
            {
                return;
            }
            // Each user is removed with the flags true, true, false before the list is replaced
            // with a new empty one.
            foreach (Habbo habbo in room.UserList)
            {
                habbo.RemoveUserFromRoom(true, true, false);
            }
            room.UserList = new List<Habbo>();
            // Iterates a copy so that items can be removed from RoomItem.Items during the loop;
            // removing from the list being enumerated would throw InvalidOperationException.
            foreach (RoomItem item in new List<RoomItem>(RoomItem.Items))
            {
                if (item.RoomId == Id)
                {
                    RoomItem.Items.Remove(item);
                    RoomItem.RegisteredItems.Remove(item.Id);
                }
            }
            room.WallItems = new List<RoomItem>();
            room.FloorItems = new List<RoomItem>();
            // Same copy pattern for the shared rights list.
            foreach (RoomRights item in new List<RoomRights>(RoomRights.Rights))
            {
                if (item.RoomId == Id)
                {
                    RoomRights.Rights.Remove(item);
                }
            }
            // Only the deleting user's favourite entry is cleared here.
            new Navigator(this.User).DeleteFromFavourites(Id);
            // The home room is reset in memory and in the queued SQL only when it is the deleting
            // user's own.
            if (this.User.HomeRoom == Id)
            {
                Updater.SQLStoExecute.Add("UPDATE users SET roomhome = '0' WHERE id = " + this.User.Id);
                this.User.HomeRoom = 0;
            }
            // Events for the room are dropped, so RoomEvent.HasEvent no longer finds one for this
            // id.
            RoomEvent.Events.RemoveAll(Event => Event.RoomId == Id);
            RoomsData.Rooms.Remove(room.Id);
            RoomsData.AllRoom.Remove(room);
            // These deletes are queued, so the rows remain until the updater runs them, after the
            // in-memory room is already gone.
            Updater.SQLStoExecute.Add("DELETE FROM rooms WHERE id = " + Id);
            Updater.SQLStoExecute.Add("DELETE FROM rooms_rights WHERE roomid = " + Id);
            Updater.SQLStoExecute.Add("DELETE FROM rooms_icons WHERE roomid = " + Id);
            Updater.SQLStoExecute.Add("DELETE FROM rooms_items WHERE room_id = " + Id);
        }

        /// <summary>
        /// Finishes entering the room whose id AccessToRoom stored. It sends wall and floor items,
        /// puts the user at the door and into the room's UserList, announces them, sends the full
        /// user list, room info, any event and everyone's dances and effects, then rebuilds the
        /// matrix, starts periodic wired threads, fires enter-room triggers and starts the room
        /// cycle. An exception is logged and ends the method, and the steps already done stay in
        /// place.
        /// </summary>
        internal void EndEnter()
        {
            try
            {
                BuildMessage Queue = new BuildMessage();
                RoomsData room = RoomsData.Rooms[this.User.CurrentRoomId];
                RoomModel model = room.GetRoomModel();
                int doorX = model.DoorX;
                int doorY = model.DoorY;
                int doorZ = model.DoorZ;
                int doorDir = model.DoorDir;
                // A raw packet string is queued first, ahead of the item lists.
                Queue.AddPacket("@^H");
                ServerMessage wallItems = new ServerMessage("@m");
                // Ids are collected first so the count can be written before the items; each is
                // then serialized through RegisteredItems, and SerializeWallItem adds each to
                // room.WallItems if missing, which rebuilds the room's list from the global one.
                List<int> wallItemIds = new List<int>();
                foreach (RoomItem item in RoomItem.Items)
                {
                    if ((item.RoomId == this.User.CurrentRoomId) && item.IsWall)
                    {
                        wallItemIds.Add(item.Id);
                    }
                }
                wallItems.AddInt(wallItemIds.Count);
                foreach (int itemId in wallItemIds)
                {
                    this.SerializeWallItem(RoomItem.RegisteredItems[itemId], wallItems);
                }
                Queue.AddPacket(wallItems);
                ServerMessage floorItems = new ServerMessage("@`");
                // Same two-pass pattern for floor items; SerializeFloorItem fills room.FloorItems,
                // which the wired, freeze and tile lookups iterate later.
                List<int> floorItemIds = new List<int>();
                foreach (RoomItem item in RoomItem.Items)
                {
                    if ((item.RoomId == this.User.CurrentRoomId) && !item.IsWall)
                    {
                        floorItemIds.Add(item.Id);
                    }
                }
                floorItems.AddInt(floorItemIds.Count);
                foreach (int itemId in floorItemIds)
                {
                    this.SerializeFloorItem(RoomItem.RegisteredItems[itemId], floorItems);
                }
                Queue.AddPacket(floorItems);
                // The user joins UserList here, before the full list below is built, so that list
                // includes them; CurrentUsersInRoom is a separate counter raised alongside.
                room.UserList.Add(this.User);
                room.CurrentUsersInRoom++;
                this.User.IsOnRoom = true;
                HabboConsole console = new HabboConsole(this.User);
                console.UpdateMyFriends();
                // The user stands on the model's door tile with head and body facing the door
                // direction; Z is kept as a string.
                this.User.X = doorX;
                this.User.Y = doorY;
                this.User.Z = Convert.ToString(doorZ);
                this.User.RotHead = doorDir;
                this.User.RotBody = doorDir;
                // This single-user packet goes through SendMessage, which hands it to
                // StaticGame.SendPacketToAllRoom rather than to this user alone.
                ServerMessage userInRoom = new ServerMessage("@\\");
                userInRoom.AddInt(1);
                UsersData userData = this.User.GetUserData();
                userInRoom.AddInt(this.User.Id);
                userInRoom.AddStringWithBreak(userData.UserName);
                userInRoom.AddStringWithBreak(userData.Motto);
                userInRoom.AddStringWithBreak(userData.Look);
                userInRoom.AddInt(this.User.VirtualId);
                userInRoom.AddInt(this.User.X);
                userInRoom.AddInt(this.User.Y);
                // Heights are written with a dot even where the current culture formats decimals
                // with a comma.
                userInRoom.AddStringWithBreak(this.User.Z.ToString().Replace(',', '.'));
                userInRoom.AddInt(2);
                userInRoom.AddInt(1);
                userInRoom.AddStringWithBreak(userData.Gender);
                userInRoom.AddInt(-1);
                userInRoom.AddInt(-1);
                userInRoom.AddInt(-1);
                userInRoom.AddStringWithBreak("");
                userInRoom.AddInt(userData.AchievementPoints);
                this.SendMessage(userInRoom);
                this.SendMessage(this.User.UpdateMyStateMessage("", ""));
                // Full user list: the count, then every user in the same field order as the
                // single-user packet.
                ServerMessage Message = new ServerMessage("@\\");
                Message.AddInt(room.UserList.Count);
                foreach (Habbo habbo in room.UserList)
                {
                    UsersData habboData = habbo.GetUserData();
                    Message.AddInt(habbo.Id);
                    Message.AddStringWithBreak(habboData.UserName);
                    Message.AddStringWithBreak(habboData.Motto);
                    Message.AddStringWithBreak(habboData.Look);
                    Message.AddInt(habbo.VirtualId);
                    Message.AddInt(habbo.X);
                    Message.AddInt(habbo.Y);
                    Message.AddStringWithBreak(habbo.Z.ToString().Replace(',', '.'));
                    Message.AddInt(2);
                    Message.AddInt(1);
                    Message.AddStringWithBreak(habboData.Gender.ToLower());
                    Message.AddInt(-1);
                    Message.AddInt(-1);
                    Message.AddInt(-1);
                    Message.AddStringWithBreak("");
                    Message.AddInt(habboData.AchievementPoints);
                }
                Queue.AddPacket(Message);
                ServerMessage hideWalls = new ServerMessage("GX");
                hideWalls.AddBoolean(room.HideWalls);
                Queue.AddPacket(hideWalls);
                ServerMessage rights = new ServerMessage("GW");
                rights.AddBoolean(true);
                rights.AddInt(room.Id);
                // Same rights test as AccessToRoom: owner, rank above 5 or rights on the room.
                if (((room.OwnerId == this.User.Id) || (this.User.Rank > 5)) || this.User.HavePowersOnThisRoom(this.User.CurrentRoomId))
                {
                    rights.AddBoolean(true);
                }
                else
                {
                    rights.AddBoolean(false);
                }
                Queue.AddPacket(rights);
                ServerMessage roomInfo = new ServerMessage("GF");
                roomInfo.AddInt(1);
                roomInfo.AddInt(room.Id);
                roomInfo.AddInt(0);
                roomInfo.AddStringWithBreak(room.Name);
                roomInfo.AddStringWithBreak(room.OwnerName);
                roomInfo.AddInt(room.State);
                roomInfo.AddInt(room.CurrentUsersInRoom);
                roomInfo.AddInt(room.MaxUsers);
                roomInfo.AddStringWithBreak(room.Description);
                roomInfo.AddBoolean(true);
                // Logs the room's category number.
                BlizzardSystem.WriteLine(room.Category.ToString());
                // True only when Category equals 3; the Category number itself follows the score.
                roomInfo.AddBoolean(room.Category == 3);
                roomInfo.AddInt(room.Score);
                roomInfo.AddInt(room.Category);
                roomInfo.AddStringWithBreak("");
                // Counted lists follow one pattern, count then entries, for the tags and then for
                // the icon position and item pairs.
                roomInfo.AddInt(room.TagList.Count);
                foreach (string tag in room.TagList)
                {
                    roomInfo.AddStringWithBreak(tag);
                }
                roomInfo.AddInt(room.IconBackground);
                roomInfo.AddInt(room.IconForeground);
                roomInfo.AddInt(room.Icons.Count);
                if (room.Icons.Count > 0)
                {
                    foreach (KeyValuePair<int, int> pair in room.Icons)
                    {
                        roomInfo.AddInt(pair.Key);
                        roomInfo.AddInt(pair.Value);
                    }
                }
                roomInfo.AddBoolean(false);
                roomInfo.AddBoolean(true);
                Queue.AddPacket(roomInfo);
                // Only sent when RoomEvent has an event for this room.
                if (RoomEvent.HasEvent(this.User.CurrentRoomId))
                {
                    RoomEvent eventForRoom = RoomEvent.GetEventForRoom(this.User.CurrentRoomId);
                    ServerMessage roomEvent = new ServerMessage("Er");
                    roomEvent.AddStringWithBreak(this.User.Id.ToString());
                    roomEvent.AddStringWithBreak(this.User.UserName);
                    roomEvent.AddStringWithBreak(eventForRoom.RoomId.ToString());
                    roomEvent.AddInt(eventForRoom.CategoryId);
                    roomEvent.AddStringWithBreak(eventForRoom.Title);
                    roomEvent.AddStringWithBreak(eventForRoom.Description);
                    roomEvent.AddStringWithBreak(eventForRoom.StartTime.ToString());
                    roomEvent.AddInt(eventForRoom.Tags.Count);
                    foreach (string tag in eventForRoom.Tags)
                    {
                        roomEvent.AddStringWithBreak(tag);
                    }
                    Queue.AddPacket(roomEvent);
                }
                // Replays the current dances and effects of everyone in the room, the newcomer
                // included.
                foreach (Habbo habbo in room.UserList)
                {
                    if (habbo.IsDancing)
                    {
                        ServerMessage dance = new ServerMessage("G`");
                        dance.AddInt(habbo.VirtualId);
                        dance.AddInt(habbo.DanceId);
                        Queue.AddPacket(dance);
                    }
                    if (habbo.CurrentEffect > 0)
                    {
                        Queue.AddPacket(new EffectsInventory().ServerShowEffect(habbo, habbo.CurrentEffect));
                    }
                }
                // The quest step is counted on every entry here, without checking who owns the
                // room.
                if (this.User.QuestType.Contains("ENTER_OTHER_USERS_ROOM"))
                {
                    this.User.UpdateQuest(1, 3);
                }
                // The batch is sent before the matrix is rebuilt and wired triggers run, so the
                // client already has the items when their state updates arrive.
                this.User.SendBuilder(Queue);
                this.GenerateMatrix();
                foreach (RoomItem item in room.FloorItems)
                {
                    if (item.GetBaseItem().Name == "wf_trg_periodically")
                    {
                        // One thread per trigger item id across the server; a trigger that already
                        // has a thread keeps it.
                        if (!StaticGame.WiredPeriodicallySystem.ContainsKey(item.Id))
                        {
                            ItemPeriodically = item;
                            // PeriodicallyWired runs on this instance, so its loop ends when this
                            // user's CurrentRoomId no longer equals the trigger's room.
                            Thread thread = new Thread(this.PeriodicallyWired);
                            thread.Start(item);
                            StaticGame.WiredPeriodicallySystem.Add(item.Id, thread);
                        }
                    }
                    else if (item.GetBaseItem().Name == "wf_trg_enter_room")
                    {
                        // Enter-room triggers are set to "1" and run WiredEffects for every item
                        // on the trigger's tile, the trigger among them, with this user as the
                        // actor.
                        item.ExtraData = "1";
                        item.UpdateState(this.User);
                        foreach (RoomItem effectItem in this.GetItemsForXY(item.X, item.Y))
                        {
                            new WiredEffects(effectItem, this.User).DoWiredEffects();
                        }
                    }
                }
                // One RoomCycle thread per room id; it runs on this instance and reads this user's
                // CurrentRoomId on each pass.
                if (!StaticGame.RoomCycles.ContainsKey(this.User.CurrentRoomId))
                {
                    Thread cycle = new Thread(this.RoomCycle);
                    cycle.Start();
                    StaticGame.RoomCycles.Add(this.User.CurrentRoomId, cycle);
                }
            }
            catch (Exception exception)
            {
                BlizzardSystem.WriteLine("Error loading rooms: " + exception.ToString());
            }
        }

        /// <summary>
        /// Freezes every player in the caller's room who has no shield and FreezeLives other than
        /// 0; FreezeTiles calls it when a user holding HyperBalls throws. Effect 40, 41, 42 or 43
        /// selects the letter r, g, b or y and so the score item es_score_&lt;letter&gt;; any other
        /// effect skips the player. DeletePoints and FreezeUser run once per matching score item,
        /// so two such items in the room apply both twice.
        /// </summary>
        public void FreezeAllUsers(Habbo User)
        {
            // The parameter User shadows the field; the room comes from the parameter's
            // CurrentRoomId.
            RoomsData data = RoomsData.Rooms[User.CurrentRoomId];
            foreach (Habbo habbo in data.UserList)
            {
                // Shielded players and players with FreezeLives of 0 are left alone.
                if (habbo.HasFreezeShield || (habbo.FreezeLives == 0))
                    continue;
                string color = "";

                if (habbo.CurrentEffect == 40)
                    color = "r";
                else if (habbo.CurrentEffect == 41)
                    color = "g";
                else if (habbo.CurrentEffect == 42)
                    color = "b";
                else if (habbo.CurrentEffect == 43)
                    color = "y";
                else
                    continue;

                // No break after a match, unlike FreezeUsersOnXY, so every matching score item is
                // applied.
                foreach (RoomItem item in data.FloorItems)
                {
                    if (item.GetBaseItem().Name == "es_score_" + color)
                    {
                        habbo.DeletePoints(item, color);
                        FreezeUser(habbo);
                    }
                }
            }
        }

        /// <summary>
        /// Handles es_box items covering (X, Y). Empty ExtraData is first set to "0", and a box
        /// that is not "0" ends the whole method, so later items on that tile are skipped. A closed
        /// box gets a random value: draws 1 to 4 (four chances in ten) give "1000", draws 5 to 10
        /// give "2000" up to "7000", one chance in ten each; a draw of 7, for example, gives
        /// "4000".
        /// </summary>
        internal void FreezeUpdateBoxesOnXY(int RoomId, int X, int Y)
        {
            foreach (RoomItem item in this.GetItemsForXY(X, Y))
            {
                if (item.GetBaseItem().Name == "es_box")
                {
                    if (item.ExtraData == "")
                    {
                        item.ExtraData = "0";
                    }
                    if (item.ExtraData != "0")
                    {
                        return;
                    }
                    // Random.Next(1, 11) returns 1 to 10; the upper bound is exclusive.
                    int num = new Random().Next(1, 11);
                    if (num <= 4)
                    {
                        item.ExtraData = "1000";
                    }
                    else if (num == 5)
                    {
                        item.ExtraData = "2000";
                    }
                    else if (num == 6)
                    {
                        item.ExtraData = "3000";
                    }
                    else if (num == 7)
                    {
                        item.ExtraData = "4000";
                    }
                    else if (num == 8)
                    {
                        item.ExtraData = "5000";
                    }
                    else if (num == 9)
                    {
                        item.ExtraData = "6000";
                    }
                    else if (num == 10)
                    {
                        item.ExtraData = "7000";
                    }
                    item.UpdateState(this.User);
                }
            }
        }

        /// <summary>
        /// Runs on the thread ClickOnFurni starts for a thrown freeze ball. It takes the tile from
        /// TileToFreeze (a box is swapped for the es_tile beneath it), shows a charge state, waits
        /// 2.1 seconds, then freezes either the whole room when the user holds HyperBalls or a
        /// cross of tiles around the target. Every tile hit is set to "11200" and updated; apart
        /// from the centre and the hyper-ball case, each hit tile also freezes its players and
        /// opens its boxes. Afterwards a user left with 0 FreezeBalls gets one back.
        /// </summary>
        internal void FreezeTiles()
        {
            // Copied once at the start; a later ClickOnFurni may overwrite the static field while
            // this thread sleeps.
            RoomItem tileToFreeze = TileToFreeze;
            // If the target is a box, the last es_tile found on its square becomes the target;
            // with none it stays the box.
            if (tileToFreeze.GetBaseItem().Name == "es_box")
            {
                foreach (RoomItem item2 in this.GetItemsForXY(tileToFreeze.X, tileToFreeze.Y))
                {
                    if (item2.GetBaseItem().Name == "es_tile")
                    {
                        tileToFreeze = item2;
                    }
                }
            }
            // The value sent during the wait depends on whether a hyper ball is held.
            if (this.User.HyperBalls > 0)
            {
                tileToFreeze.ExtraData = "2100";
            }
            else
            {
                tileToFreeze.ExtraData = "1000";
            }
            tileToFreeze.UpdateState(this.User);
            // The 2100 ms sleep blocks only this freeze thread.
            Thread.Sleep(2100);
            // A hyper ball is spent: every unshielded player with lives is hit through
            // FreezeAllUsers and every es_tile in the target's room is set to "11200"; no boxes
            // are opened in this branch.
            if (this.User.HyperBalls > 0)
            {
                this.User.HyperBalls--;
                this.FreezeAllUsers(this.User);
                foreach (RoomItem item3 in RoomsData.Rooms[tileToFreeze.RoomId].FloorItems)
                {
                    if (item3.GetBaseItem().Name == "es_tile")
                    {
                        item3.ExtraData = "11200";
                        item3.UpdateState(this.User);
                    }
                }
            }
            else
            {
                Coord coord;
                Coord coord2;
                Coord coord3;
                Coord coord4;
                Coord coord5;
                Coord coord6;
                Coord coord7;
                Coord coord8;
                // Normal ball: the centre tile freezes its own players; its boxes are not opened,
                // unlike the tiles reached below.
                tileToFreeze.ExtraData = "11200";
                tileToFreeze.UpdateState(this.User);
                this.FreezeUsersOnXY(tileToFreeze.RoomId, tileToFreeze.X, tileToFreeze.Y);
                // HasFreezeDiagonal adds one step in each of the four diagonals, each only where
                // an es_tile lies, and is cleared so it applies to this ball only.
                if (this.User.HasFreezeDiagonal)
                {
                    Coord YX = new Coord(tileToFreeze.X - 1, tileToFreeze.Y - 1);
                    foreach (RoomItem item4 in this.GetItemsForXY(YX.X, YX.Y))
                    {
                        if (item4.GetBaseItem().Name == "es_tile")
                        {
                            item4.ExtraData = "11200";
                            item4.UpdateState(this.User);
                            this.FreezeUsersOnXY(tileToFreeze.RoomId, YX.X, YX.Y);
                            this.FreezeUpdateBoxesOnXY(tileToFreeze.RoomId, YX.X, YX.Y);
                        }
                    }
                    Coord YX2 = new Coord(tileToFreeze.X + 1, tileToFreeze.Y - 1);
                    foreach (RoomItem item5 in this.GetItemsForXY(YX2.X, YX2.Y))
                    {
                        if (item5.GetBaseItem().Name == "es_tile")
                        {
                            item5.ExtraData = "11200";
                            item5.UpdateState(this.User);
                            this.FreezeUsersOnXY(tileToFreeze.RoomId, YX2.X, YX2.Y);
                            this.FreezeUpdateBoxesOnXY(tileToFreeze.RoomId, YX2.X, YX2.Y);
                        }
                    }
                    Coord YX3 = new Coord(tileToFreeze.X - 1, tileToFreeze.Y + 1);
                    foreach (RoomItem item6 in this.GetItemsForXY(YX3.X, YX3.Y))
                    {
                        if (item6.GetBaseItem().Name == "es_tile")
                        {
                            item6.ExtraData = "11200";
                            item6.UpdateState(this.User);
                            this.FreezeUsersOnXY(tileToFreeze.RoomId, YX3.X, YX3.Y);
                            this.FreezeUpdateBoxesOnXY(tileToFreeze.RoomId, YX3.X, YX3.Y);
                        }
                    }
                    Coord YX4 = new Coord(tileToFreeze.X + 1, tileToFreeze.Y + 1);
                    foreach (RoomItem item7 in this.GetItemsForXY(YX4.X, YX4.Y))
                    {
                        if (item7.GetBaseItem().Name == "es_tile")
                        {
                            item7.ExtraData = "11200";
                            item7.UpdateState(this.User);
                            this.FreezeUsersOnXY(tileToFreeze.RoomId, YX4.X, YX4.Y);
                            this.FreezeUpdateBoxesOnXY(tileToFreeze.RoomId, YX4.X, YX4.Y);
                        }
                    }
                    this.User.HasFreezeDiagonal = false;
                }
                // Four rays follow. Each step takes the next square from the tile just reached
                // (that tile's SquareInFront, SquareBehind, SquareDer or SquareIzq), and a ray
                // stops at the first square without an es_tile. The SquareInFront ray can reach
                // six tiles; the other three reach five.
                Coord squareInFront = tileToFreeze.SquareInFront;
                foreach (RoomItem item8 in this.GetItemsForXY(squareInFront.X, squareInFront.Y))
                {
                    if (item8.GetBaseItem().Name == "es_tile")
                    {
                        item8.ExtraData = "11200";
                        item8.UpdateState(this.User);
                        this.FreezeUsersOnXY(tileToFreeze.RoomId, squareInFront.X, squareInFront.Y);
                        this.FreezeUpdateBoxesOnXY(tileToFreeze.RoomId, squareInFront.X, squareInFront.Y);
                        coord = item8.SquareInFront;
                        foreach (RoomItem item9 in this.GetItemsForXY(coord.X, coord.Y))
                        {
                            if (item9.GetBaseItem().Name == "es_tile")
                            {
                                item9.ExtraData = "11200";
                                item9.UpdateState(this.User);
                                this.FreezeUsersOnXY(tileToFreeze.RoomId, coord.X, coord.Y);
                                this.FreezeUpdateBoxesOnXY(tileToFreeze.RoomId, coord.X, coord.Y);
                                coord2 = item9.SquareInFront;
                                foreach (RoomItem item10 in this.GetItemsForXY(coord2.X, coord2.Y))
                                {
                                    if (item10.GetBaseItem().Name == "es_tile")
                                    {
                                        item10.ExtraData = "11200";
                                        item10.UpdateState(this.User);
                                        this.FreezeUsersOnXY(tileToFreeze.RoomId, coord2.X, coord2.Y);
                                        this.FreezeUpdateBoxesOnXY(tileToFreeze.RoomId, coord2.X, coord2.Y);
                                        coord3 = item10.SquareInFront;
                                        foreach (RoomItem item11 in this.GetItemsForXY(coord3.X, coord3.Y))
                                        {
                                            if (item11.GetBaseItem().Name == "es_tile")
                                            {
                                                item11.ExtraData = "11200";
                                                item11.UpdateState(this.User);
                                                this.FreezeUsersOnXY(tileToFreeze.RoomId, coord3.X, coord3.Y);
                                                this.FreezeUpdateBoxesOnXY(tileToFreeze.RoomId, coord3.X, coord3.Y);
                                                coord4 = item11.SquareInFront;
                                                foreach (RoomItem item12 in this.GetItemsForXY(coord4.X, coord4.Y))
                                                {
                                                    if (item12.GetBaseItem().Name == "es_tile")
                                                    {
                                                        item12.ExtraData = "11200";
                                                        item12.UpdateState(this.User);
                                                        this.FreezeUsersOnXY(tileToFreeze.RoomId, coord4.X, coord4.Y);
                                                        this.FreezeUpdateBoxesOnXY(tileToFreeze.RoomId, coord4.X, coord4.Y);
                                                        coord5 = item12.SquareInFront;
                                                        foreach (RoomItem item13 in this.GetItemsForXY(coord5.X, coord5.Y))
                                                        {
                                                            if (item13.GetBaseItem().Name == "es_tile")
                                                            {
                                                                item13.ExtraData = "11200";
                                                                item13.UpdateState(this.User);
                                                                this.FreezeUsersOnXY(tileToFreeze.RoomId, coord5.X, coord5.Y);
                                                                this.FreezeUpdateBoxesOnXY(tileToFreeze.RoomId, coord5.X, coord5.Y);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Ray along SquareBehind, up to five tiles.
                coord6 = tileToFreeze.SquareBehind;
                foreach (RoomItem item14 in this.GetItemsForXY(coord6.X, coord6.Y))
                {
                    if (item14.GetBaseItem().Name == "es_tile")
                    {
                        item14.ExtraData = "11200";
                        item14.UpdateState(this.User);
                        this.FreezeUsersOnXY(tileToFreeze.RoomId, coord6.X, coord6.Y);
                        this.FreezeUpdateBoxesOnXY(tileToFreeze.RoomId, coord6.X, coord6.Y);
                        coord2 = item14.SquareBehind;
                        foreach (RoomItem item15 in this.GetItemsForXY(coord2.X, coord2.Y))
                        {
                            if (item15.GetBaseItem().Name == "es_tile")
                            {
                                item15.ExtraData = "11200";
                                item15.UpdateState(this.User);
                                this.FreezeUsersOnXY(tileToFreeze.RoomId, coord2.X, coord2.Y);
                                this.FreezeUpdateBoxesOnXY(tileToFreeze.RoomId, coord2.X, coord2.Y);
                                coord3 = item15.SquareBehind;
                                foreach (RoomItem item16 in this.GetItemsForXY(coord3.X, coord3.Y))
                                {
                                    if (item16.GetBaseItem().Name == "es_tile")
                                    {
                                        item16.ExtraData = "11200";
                                        item16.UpdateState(this.User);
                                        this.FreezeUsersOnXY(tileToFreeze.RoomId, coord3.X, coord3.Y);
                                        this.FreezeUpdateBoxesOnXY(tileToFreeze.RoomId, coord3.X, coord3.Y);
                                        coord4 = item16.SquareBehind;
                                        foreach (RoomItem item17 in this.GetItemsForXY(coord4.X, coord4.Y))
                                        {
                                            if (item17.GetBaseItem().Name == "es_tile")
                                            {
                                                item17.ExtraData = "11200";
                                                item17.UpdateState(this.User);
                                                this.FreezeUsersOnXY(tileToFreeze.RoomId, coord4.X, coord4.Y);
                                                this.FreezeUpdateBoxesOnXY(tileToFreeze.RoomId, coord4.X, coord4.Y);
                                                coord5 = item17.SquareBehind;
                                                foreach (RoomItem item18 in this.GetItemsForXY(coord5.X, coord5.Y))
                                                {
                                                    if (item18.GetBaseItem().Name == "es_tile")
                                                    {
                                                        item18.ExtraData = "11200";
                                                        item18.UpdateState(this.User);
                                                        this.FreezeUsersOnXY(tileToFreeze.RoomId, coord5.X, coord5.Y);
                                                        this.FreezeUpdateBoxesOnXY(tileToFreeze.RoomId, coord5.X, coord5.Y);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Ray along SquareDer, up to five tiles.
                coord7 = tileToFreeze.SquareDer;
                foreach (RoomItem item19 in this.GetItemsForXY(coord7.X, coord7.Y))
                {
                    if (item19.GetBaseItem().Name == "es_tile")
                    {
                        item19.ExtraData = "11200";
                        item19.UpdateState(this.User);
                        this.FreezeUsersOnXY(tileToFreeze.RoomId, coord7.X, coord7.Y);
                        this.FreezeUpdateBoxesOnXY(tileToFreeze.RoomId, coord7.X, coord7.Y);
                        coord2 = item19.SquareDer;
                        foreach (RoomItem item20 in this.GetItemsForXY(coord2.X, coord2.Y))
                        {
                            if (item20.GetBaseItem().Name == "es_tile")
                            {
                                item20.ExtraData = "11200";
                                item20.UpdateState(this.User);
                                this.FreezeUsersOnXY(tileToFreeze.RoomId, coord2.X, coord2.Y);
                                this.FreezeUpdateBoxesOnXY(tileToFreeze.RoomId, coord2.X, coord2.Y);
                                coord3 = item20.SquareDer;
                                foreach (RoomItem item21 in this.GetItemsForXY(coord3.X, coord3.Y))
                                {
                                    if (item21.GetBaseItem().Name == "es_tile")
                                    {
                                        item21.ExtraData = "11200";
                                        item21.UpdateState(this.User);
                                        this.FreezeUsersOnXY(tileToFreeze.RoomId, coord3.X, coord3.Y);
                                        this.FreezeUpdateBoxesOnXY(tileToFreeze.RoomId, coord3.X, coord3.Y);
                                        coord4 = item21.SquareDer;
                                        foreach (RoomItem item22 in this.GetItemsForXY(coord4.X, coord4.Y))
                                        {
                                            if (item22.GetBaseItem().Name == "es_tile")
                                            {
                                                item22.ExtraData = "11200";
                                                item22.UpdateState(this.User);
                                                this.FreezeUsersOnXY(tileToFreeze.RoomId, coord4.X, coord4.Y);
                                                this.FreezeUpdateBoxesOnXY(tileToFreeze.RoomId, coord4.X, coord4.Y);
                                                coord5 = item22.SquareDer;
                                                foreach (RoomItem item23 in this.GetItemsForXY(coord5.X, coord5.Y))
                                                {
                                                    if (item23.GetBaseItem().Name == "es_tile")
                                                    {
                                                        item23.ExtraData = "11200";
                                                        item23.UpdateState(this.User);
                                                        this.FreezeUsersOnXY(tileToFreeze.RoomId, coord5.X, coord5.Y);
                                                        this.FreezeUpdateBoxesOnXY(tileToFreeze.RoomId, coord5.X, coord5.Y);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Ray along SquareIzq, up to five tiles.
                coord8 = tileToFreeze.SquareIzq;
                foreach (RoomItem item24 in this.GetItemsForXY(coord8.X, coord8.Y))
                {
                    if (item24.GetBaseItem().Name == "es_tile")
                    {
                        item24.ExtraData = "11200";
                        item24.UpdateState(this.User);
                        this.FreezeUsersOnXY(tileToFreeze.RoomId, coord8.X, coord8.Y);
                        this.FreezeUpdateBoxesOnXY(tileToFreeze.RoomId, coord8.X, coord8.Y);
                        coord2 = item24.SquareIzq;
                        foreach (RoomItem item25 in this.GetItemsForXY(coord2.X, coord2.Y))
                        {
                            if (item25.GetBaseItem().Name == "es_tile")
                            {
                                item25.ExtraData = "11200";
                                item25.UpdateState(this.User);
                                this.FreezeUsersOnXY(tileToFreeze.RoomId, coord2.X, coord2.Y);
                                this.FreezeUpdateBoxesOnXY(tileToFreeze.RoomId, coord2.X, coord2.Y);
                                coord3 = item25.SquareIzq;
                                foreach (RoomItem item26 in this.GetItemsForXY(coord3.X, coord3.Y))
                                {
                                    if (item26.GetBaseItem().Name == "es_tile")
                                    {
                                        item26.ExtraData = "11200";
                                        item26.UpdateState(this.User);
                                        this.FreezeUsersOnXY(tileToFreeze.RoomId, coord3.X, coord3.Y);
                                        this.FreezeUpdateBoxesOnXY(tileToFreeze.RoomId, coord3.X, coord3.Y);
                                        coord4 = item26.SquareIzq;
                                        foreach (RoomItem item27 in this.GetItemsForXY(coord4.X, coord4.Y))
                                        {
                                            if (item27.GetBaseItem().Name == "es_tile")
                                            {
                                                item27.ExtraData = "11200";
                                                item27.UpdateState(this.User);
                                                this.FreezeUsersOnXY(tileToFreeze.RoomId, coord4.X, coord4.Y);
                                                this.FreezeUpdateBoxesOnXY(tileToFreeze.RoomId, coord4.X, coord4.Y);
                                                coord5 = item27.SquareIzq;
                                                foreach (RoomItem item28 in this.GetItemsForXY(coord5.X, coord5.Y))
                                                {
                                                    if (item28.GetBaseItem().Name == "es_tile")
                                                    {
                                                        item28.ExtraData = "11200";
                                                        item28.UpdateState(this.User);
                                                        this.FreezeUsersOnXY(tileToFreeze.RoomId, coord5.X, coord5.Y);
                                                        this.FreezeUpdateBoxesOnXY(tileToFreeze.RoomId, coord5.X, coord5.Y);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // ClickOnFurni spent one ball before starting this thread; a user now at 0 gets one
            // back, so with a single ball the count goes 1, then 0 on the click, then 1 again
            // here.
            if (this.User.FreezeBalls == 0)
            {
                this.User.FreezeBalls++;
            }
            Thread thread = StaticGame.FreezeSystem[tileToFreeze.Id];
            thread.Abort();
            StaticGame.FreezeSystem.Remove(tileToFreeze.Id);
        }

        /// <summary>
        /// Starts the freeze-and-shield sequence for sUser on its own thread. The user goes into
        /// the static UserToFreeze just before the thread starts; any wait thread already
        /// registered for that user is aborted and replaced, so a new hit restarts the timing. The
        /// 1 ms sleep after starting delays the caller, giving FreezeWait a chance to copy
        /// UserToFreeze before another call overwrites it.
        /// </summary>
        internal void FreezeUser(Habbo sUser)
        {
            Thread thread = new Thread(FreezeWait);
            UserToFreeze = sUser;
            thread.Start();
            if (StaticGame.FreezeWaitSystem.ContainsKey(sUser.Id))
            {
                Thread oldWait = StaticGame.FreezeWaitSystem[sUser.Id];
                oldWait.Abort();
                StaticGame.FreezeWaitSystem.Remove(sUser.Id);
            }
            StaticGame.FreezeWaitSystem.Add(sUser.Id, thread);
            Thread.Sleep(1);
        }

        /// <summary>
        /// Freezes unshielded players with lives left who stand exactly on (X, Y). Effects 41, 42
        /// and 43 pick g, b and y; any other effect, 40 included, picks r, so a player with effect
        /// 49 loses points on es_score_r. Only the first matching score item is used.
        /// </summary>
        internal void FreezeUsersOnXY(int RoomId, int X, int Y)
        {
            RoomsData data = RoomsData.Rooms[RoomId];
            foreach (Habbo habbo in data.UserList)
            {
                if (habbo.HasFreezeShield || habbo.FreezeLives == 0)
                    continue;

                if (habbo.X == X && habbo.Y == Y)
                {
                    string color = "r";

                    if (habbo.CurrentEffect == 41)
                        color = "g";
                    else if (habbo.CurrentEffect == 42)
                        color = "b";
                    else if (habbo.CurrentEffect == 43)
                        color = "y";

                    foreach (RoomItem item in data.FloorItems)
                    {
                        if (item.GetBaseItem().Name == "es_score_" + color)
                        {
                            habbo.DeletePoints(item, color);

                            // The freeze starts only if FreezeLives is still above 0 after
                            // DeletePoints.
                            if (habbo.FreezeLives > 0)
                                this.FreezeUser(habbo);

                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists the current room's floor items covering (X, Y), either at their origin or through
        /// a tile from GetAffectedTiles. The result keeps FloorItems order, which GetHForXY uses as
        /// stacking order, and is empty when the user is in no room.
        /// </summary>
        internal List<RoomItem> GetItemsForXY(int X, int Y)
        {
            if (this.User.CurrentRoomId <= 0)
            {
                return new List<RoomItem>();
            }
            RoomsData room = RoomsData.Rooms[this.User.CurrentRoomId];
            List<RoomItem> items = new List<RoomItem>();
            foreach (RoomItem item in room.FloorItems)
            {
                if ((item.X == X) && (item.Y == Y))
                {
                    // The Contains check keeps each item in the list once.
                    if (!items.Contains(item))
                    {
                        items.Add(item);
                    }
                    continue;
                }
                // An item with Length 2 and Width 1 at (4, 4) with rotation 0 also covers (4, 5),
                // so asking for (4, 5) lists it.
                Dictionary<int, AffectedTile> tiles = this.GetAffectedTiles(item.GetBaseItem().Length, item.GetBaseItem().Width, item.X, item.Y, item.Rot);
                foreach (AffectedTile tile in tiles.Values)
                {
                    if ((tile.X == X) && (tile.Y == Y))
                    {
                        if (!items.Contains(item))
                        {
                            items.Add(item);
                        }
                        break;
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Returns the tiles other than the origin covered by a Length x Width item, keyed 0, 1, 2
        /// and on in creation order. Rotations 0 and 4 put Length along Y and Width along X, 2 and
        /// 6 swap them, and any other rotation adds nothing; tiles only grow toward larger X and Y.
        /// The third value is the larger of the two offsets. Length 2, Width 2, rotation 0 at (3,
        /// 3) gives (3,4), (4,4), (4,3), (4,4): the corner appears twice under different keys, and
        /// callers only compare coordinates.
        /// </summary>
        internal Dictionary<int, AffectedTile> GetAffectedTiles(int Length, int Width, int PosX, int PosY, int Rotation)
        {
            int num = 0;
            Dictionary<int, AffectedTile> dictionary = new Dictionary<int, AffectedTile>();
            if (Length > 1)
            {
                if ((Rotation == 0) || (Rotation == 4))
                {
                    for (int i = 1; i < Length; i++)
                    {
                        dictionary.Add(num++, new AffectedTile(PosX, PosY + i, i));
                        for (int j = 1; j < Width; j++)
                        {
                            dictionary.Add(num++, new AffectedTile(PosX + j, PosY + i, (i < j) ? j : i));
                        }
                    }
                }
                else if ((Rotation == 2) || (Rotation == 6))
                {
                    for (int k = 1; k < Length; k++)
                    {
                        dictionary.Add(num++, new AffectedTile(PosX + k, PosY, k));
                        for (int m = 1; m < Width; m++)
                        {
                            dictionary.Add(num++, new AffectedTile(PosX + k, PosY + m, (k < m) ? m : k));
                        }
                    }
                }
            }
            if (Width <= 1)
            {
                return dictionary;
            }
            if ((Rotation == 0) || (Rotation == 4))
            {
                for (int n = 1; n < Width; n++)
                {
                    dictionary.Add(num++, new AffectedTile(PosX + n, PosY, n));
                    for (int num6 = 1; num6 < Length; num6++)
                    {
                        dictionary.Add(num++, new AffectedTile(PosX + n, PosY + num6, (n < num6) ? num6 : n));
                    }
                }
                return dictionary;
            }
            if ((Rotation != 2) && (Rotation != 6))
            {
                return dictionary;
            }
            for (int num7 = 1; num7 < Width; num7++)
            {
                dictionary.Add(num++, new AffectedTile(PosX, PosY + num7, num7));
                for (int num8 = 1; num8 < Length; num8++)
                {
                    dictionary.Add(num++, new AffectedTile(PosX + num8, PosY + num7, (num7 < num8) ? num8 : num7));
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Current room's data; the lookup throws if CurrentRoomId is not a known room.
        /// </summary>
        internal RoomsData GetRoom()
        {
            return RoomsData.Rooms[this.User.CurrentRoomId];
        }

        /// <summary>
        /// Tiles beyond the origin along one axis, counted by Width: rotation 2 goes toward +Y, 6
        /// toward -Y, 0 toward +X and 4 toward -X, each with its distance as third value; Length is
        /// not read. Width 3 and rotation 6 at (5, 5) gives (5, 4, 1) and (5, 3, 2). Unlike
        /// GetAffectedTiles, rotations 4 and 6 extend toward smaller coordinates.
        /// </summary>
        internal List<AffectedTile> GetTilesForFurni(int Length, int Width, int PosX, int PosY, int Rotation)
        {
            List<AffectedTile> list = new List<AffectedTile>();
            if (Width > 1)
            {
                if (Rotation == 2)
                {
                    int num = 1;
                    for (int j = 1; j < Width; j++)
                    {
                        AffectedTile item = new AffectedTile(PosX, PosY + num, num);
                        list.Add(item);
                        num++;
                    }
                }
                else if (Rotation == 6)
                {
                    int num2 = 1;
                    for (int k = 1; k < Width; k++)
                    {
                        AffectedTile tile2 = new AffectedTile(PosX, PosY - num2, num2);
                        list.Add(tile2);
                        num2++;
                    }
                }
                else if (Rotation == 0)
                {
                    int num3 = 1;
                    for (int m = 1; m < Width; m++)
                    {
                        AffectedTile tile3 = new AffectedTile(PosX + num3, PosY, num3);
                        list.Add(tile3);
                        num3++;
                    }
                }
                else if (Rotation == 4)
                {
                    int num4 = 1;
                    for (int n = 1; n < Width; n++)
                    {
                        AffectedTile tile4 = new AffectedTile(PosX - num4, PosY, num4);
                        list.Add(tile4);
                        num4++;
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Replies with a fixed packet carrying 0.
        /// </summary>
        internal void GetAnnoyingMap()
        {
            ServerMessage Message = new ServerMessage("Di");
            Message.AddInt(0);
            this.User.SendMessage(Message);
        }

        /// <summary>
        /// Turns an item in the current room whose name contains "CF_" back into credits. The
        /// amount comes from digits in the name, tested in order so that a longer number is not
        /// taken for its prefix: "CF_200_x" fails the "20" test because it contains "200" and lands
        /// on 200, and "CF_50_x" skips "5" for containing "50" and lands on 50. A name matching no
        /// test still removes the item and adds 0.
        /// </summary>
        internal void GetCreditsForFurni()
        {
            int itemId = HabboEncode.decodeVL64(this.User.ActualPacket.Substring(2));
            RoomItem I = RoomItem.RegisteredItems[itemId];
            // The item must be in the user's current room, and the user must own the room or be
            // above rank 7.
            if ((I.RoomId != this.User.CurrentRoomId) || ((this.User.CurrentRoom().OwnerId != this.User.Id) && (this.User.Rank <= 7)))
            {
                return;
            }
            if (I.GetBaseItem().Name.Contains("CF_"))
            {
                int credits = 0;
                string name = I.GetBaseItem().Name;
                if (name.Contains("1") && !name.Contains("10"))
                {
                    credits = 1;
                }
                else if (name.Contains("5") && !name.Contains("50"))
                {
                    credits = 5;
                }
                else if (name.Contains("20") && !name.Contains("200"))
                {
                    credits = 20;
                }
                else if (name.Contains("50") && !name.Contains("500"))
                {
                    credits = 50;
                }
                else if (name.Contains("100"))
                {
                    credits = 100;
                }
                else if (name.Contains("200"))
                {
                    credits = 200;
                }
                else if (name.Contains("500"))
                {
                    credits = 500;
                }
                // RemoveFurniture applies its own check of owner or rank 5 and up, which anyone
                // passing the check above also meets; the credits are added after the removal.
                this.RemoveFurniture(I);
                this.User.UpdateCredits(this.User.Credits + credits, true);
            }
        }

        /// <summary>
        /// Rebuilds the current room's matrix through RoomsData.GenerateMatrix; any failure, a
        /// missing room included, is logged instead of thrown.
        /// </summary>
        public void GenerateMatrix()
        {
            try
            {
                RoomsData data = RoomsData.Rooms[this.User.CurrentRoomId];
                data.GenerateMatrix();
            }
            catch (Exception exception)
            {
                BlizzardSystem.WriteLine(exception.ToString());
            }
        }

        /// <summary>
        /// Sends the two map strings of the current room's model together in one batch.
        /// </summary>
        internal void GetMap()
        {
            BuildMessage Queue = new BuildMessage();
            RoomModel roomModel = RoomsData.Rooms[this.User.CurrentRoomId].GetRoomModel();
            ServerMessage heightmap = new ServerMessage("@_");
            heightmap.AddStringWithBreak(roomModel.GetPrimaryParams());
            Queue.AddPacket(heightmap);
            ServerMessage relativeHeightmap = new ServerMessage("GV");
            relativeHeightmap.AddStringWithBreak(roomModel.GetSecondaryParams());
            Queue.AddPacket(relativeHeightmap);
            this.User.SendBuilder(Queue);
        }

        /// <summary>
        /// Sends the settings of any room in RoomsData.Rooms, chosen by the VL64 id after the
        /// two-character header; an unknown id makes the lookup throw. The value after MaxUsers is
        /// 50 when either map dimension is 20 or more and 25 otherwise, so a 24 x 18 map gives 50.
        /// </summary>
        internal void GetRoomData()
        {
            int roomId = HabboEncode.decodeVL64(this.User.ActualPacket.Substring(2));
            RoomsData roomData = RoomsData.Rooms[roomId];
            ServerMessage Message = new ServerMessage("GQ");
            Message.AddInt(roomId);
            Message.AddStringWithBreak(roomData.Name);
            Message.AddStringWithBreak(roomData.Description);
            Message.AddInt(roomData.State);
            Message.AddInt(roomData.Category);
            Message.AddInt(roomData.MaxUsers);
            if (roomData.GetRoomModel().MapSizeX >= 20 || roomData.GetRoomModel().MapSizeY >= 20)
                Message.AddInt(50);
            else
                Message.AddInt(25);

            Message.AddInt(roomData.TagList.Count);

            foreach (string tagName in roomData.TagList)
                Message.AddStringWithBreak(tagName);

            // Rights holders are written as id and name, the name looked up in
            // UsersData.UsersRegister; the count is written again after the list.
            List<RoomRights> Rights = RoomRights.GetRightsForRoom(roomId);
            Message.AddInt(Rights.Count);
            foreach (RoomRights rights in Rights)
            {
                Message.AddInt(rights.UserId);
                Message.AddStringWithBreak(UsersData.UsersRegister[rights.UserId].UserName);
            }
            Message.AddInt(Rights.Count);
            Message.AddBoolean(roomData.Pets);
            Message.AddBoolean(roomData.PetsEat);
            Message.AddBoolean(roomData.WalkOnOtherUsers);
            Message.AddBoolean(roomData.HideWalls);
            this.User.SendMessage(Message);
        }

        /// <summary>
        /// Answers a badge request for the user whose VL64 virtual id is in the packet. Unless that
        /// is the caller, the caller first turns head and body toward them with Rotation.Calculate
        /// over both positions and sends the new state. Only badges with a slot above 0 are sent,
        /// as slot and badge id pairs, and the reply goes through SendMessage to the room.
        /// </summary>
        internal void GetUserBadges()
        {
            Habbo habboForId = StaticGame.VirtualUser[HabboEncode.decodeVL64(User.ActualPacket.Substring(2))];

            if (habboForId.Id != User.Id)
            {
                Rotation rotation = new Rotation();
                int bodyForXYAndRot = rotation.Calculate(User.X, User.Y, habboForId.X, habboForId.Y);
                User.RotBody = bodyForXYAndRot;
                User.RotHead = bodyForXYAndRot;
                User.UpdateState();
            }
            List<BadgesData> list = new List<BadgesData>();
            foreach (BadgesData badge in BadgesData.SelectBadgesForUser(habboForId.Id))
            {
                if (badge.BadgeSlot > 0)
                {
                    list.Add(badge);
                }
            }
            ServerMessage message = new ServerMessage("Cd");
            message.AddInt(habboForId.Id);
            message.AddInt(list.Count);
            foreach (BadgesData badge in list)
            {
                message.AddInt(badge.BadgeSlot);
                message.AddStringWithBreak(badge.BadgeId);
            }

            SendMessage(message);
        }

        /// <summary>
        /// Height at which Item sits on (X, Y): the sum of the base heights of the items
        /// GetItemsForXY lists before it. Below Item, items A (1.0) and B (0.5) give 1.5. If Item
        /// is not on that tile, as when MoveItemToXY serializes before changing the position, every
        /// item there is summed, which puts it on top.
        /// </summary>
        internal double GetHForXY(int X, int Y, RoomItem Item)
        {
            double itemHeight = 0;
            List<RoomItem> list = this.GetItemsForXY(X, Y);
            // With only one item on the tile the height stays 0.
            if (list.Count > 1)
            {
                foreach (RoomItem stacked in list)
                {
                    if (Item.Id == stacked.Id)
                    {
                        break;
                    }
                    itemHeight += stacked.GetBaseItem().Height;
                }
            }

            return itemHeight;
        }

        /// <summary>
        /// Total base height of all items covering (X, Y), 0 for an empty tile; MoveTo uses it as
        /// the user's standing height, teleports included.
        /// </summary>
        internal double GetStackHeightForXY(int X, int Y)
        {
            double height = 0;
            List<RoomItem> list = this.GetItemsForXY(X, Y);
            if (list.Count > 0)
            {
                foreach (RoomItem stacked in list)
                {
                    height += stacked.GetBaseItem().Height;
                }
            }

            return height;
        }

        /// <summary>
        /// Kicks the user whose id is in the packet by walking them to the door. The caller cannot
        /// kick themself and must be owner, above rank 5 or hold rights. The target gets IsKicking,
        /// a goal on the door tile and a new MoveTo thread; MoveTo removes them on reaching the
        /// door, or at once when no path is found.
        /// </summary>
        internal void KickUser()
        {
            int thisId = this.User.ActualClientMessage.GetNextInt();
            if (thisId != this.User.Id)
            {
                RoomsData room = RoomsData.Rooms[this.User.CurrentRoomId];
                if ((room.OwnerId != this.User.Id) && (this.User.Rank <= 5) && !this.User.HavePowersOnThisRoom(room.Id))
                {
                    return;
                }
                foreach (Habbo habbo in room.UserList)
                {
                    if (habbo.Id == thisId)
                    {
                        habbo.IsKicking = true;
                        habbo.GoalX = this.GetRoom().GetRoomModel().DoorX;
                        habbo.GoalY = this.GetRoom().GetRoomModel().DoorY;
                        habbo.RequestToWalk = true;
                        // An earlier walk for the target is removed and aborted first, so one walk
                        // thread per user id stays registered.
                        if (StaticGame.WalkingSystem.ContainsKey(habbo.Id))
                        {
                            Thread thread = StaticGame.WalkingSystem[habbo.Id];
                            StaticGame.WalkingSystem.Remove(habbo.Id);
                            thread.Abort();
                        }
                        // A fresh Room for the target makes MoveTo read the target's goal,
                        // position and room rather than the caller's.
                        Thread walk = new Thread(new Room(habbo).MoveTo);
                        walk.Start();
                        StaticGame.WalkingSystem.Add(habbo.Id, walk);
                    }
                }
            }
        }

        /// <summary>
        /// Moves or rotates a floor item of the current room, for the owner or ranks above 7. The
        /// body after the header is four VL64 values: item id, X, Y and rotation. The position is
        /// updated before SetFloorItem, so the height is computed from the items ahead of it on the
        /// new tile; then the room is told, the caller's state is refreshed for the tile they stand
        /// on, and the matrix is rebuilt.
        /// </summary>
        internal void MoveItem()
        {
            RoomsData room = this.User.CurrentRoom();
            if ((room.OwnerId != this.User.Id) && (this.User.Rank <= 7))
            {
                return;
            }
            string actualPacket = this.User.ActualPacket.Substring(2);
            AnalyzeMessages messages = new AnalyzeMessages();
            string[] vL64Vars = messages.SepareOnVL64Vars(actualPacket);
            int id = HabboEncode.decodeVL64(vL64Vars[0]);
            int goalX = HabboEncode.decodeVL64(vL64Vars[1]);
            int goalY = HabboEncode.decodeVL64(vL64Vars[2]);
            int goalRot = HabboEncode.decodeVL64(vL64Vars[3]);
            RoomItem Item = RoomItem.RegisteredItems[id];
            if (Item != null && Item.RoomId == room.Id)
            {
                int lastX = Item.X;
                int lastY = Item.Y;
                int lastRot = Item.Rot;
                Item.Rot = goalRot;
                Item.X = goalX;
                Item.Y = goalY;
                Item.IsModify = true;
                ServerMessage serverMessage = new ServerMessage("A_");
                SetFloorItem(Item, serverMessage, goalX, goalY, goalRot);
                StaticGame.SendPacketToAllRoom(this.User, serverMessage);
                UpdateUserState();
                GenerateMatrix();
                List<RoomItem> list = this.GetItemsForXY(Item.X, Item.Y);
                if (this.User.QuestType.Contains("MOVE_ITEM"))
                {
                    this.User.UpdateQuest(1, 2);
                }
                // Unchanged X and Y means only the rotation changed, which counts for the rotate
                // quest on top of the move quest.
                if (lastX == goalX && lastY == goalY)
                {
                    if (this.User.QuestType.Contains("ROTATE_ITEM"))
                    {
                        this.User.UpdateQuest(1, 9);
                    }
                }
            }
        }

        /// <summary>
        /// Moves a floor item to (X, Y, Rot) and tells the current room by id. With WiredId above 0
        /// the packet uses the "Cf" layout from MoveFloorItem with old and new positions and the
        /// wired id; otherwise the "A_" layout from SetFloorItem. Serialization happens before the
        /// item's position changes, so its height is the whole stack already on the target tile. A
        /// null item is ignored; other failures are logged.
        /// </summary>
        internal void MoveItemToXY(RoomItem Item, int X, int Y, int Rot, int WiredId = 0)
        {
            try
            {
                if (Item == null)
                {
                    return;
                }
                RoomsData room = RoomsData.Rooms[Item.RoomId];
                int lastX = Item.X;
                int lastY = Item.Y;
                string header = "A_";
                if (WiredId > 0)
                {
                    header = "Cf";
                }
                ServerMessage message = new ServerMessage(header);
                if (WiredId > 0)
                {
                    this.MoveFloorItem(Item, message, lastX, lastY, X, Y, Rot, WiredId);
                }
                else
                {
                    this.SetFloorItem(Item, message, X, Y, Rot);
                }
                Item.Rot = Rot;
                Item.X = X;
                Item.Y = Y;
                Item.IsModify = true;
                StaticGame.SSendPacketToAllRoom(this.User.CurrentRoomId, message);
                this.UpdateUserState();
                this.GenerateMatrix();
            }
            catch (Exception exception)
            {
                BlizzardSystem.WriteLine("Exception on rooms: " + exception.ToString());
            }
        }

        /// <summary>
        /// Walk thread body for User, started by Move or KickUser. In teleport mode, unless
        /// kicking, the user jumps straight to the goal at its stack height. Otherwise a Pathfinder
        /// over the room's Matrix and HeightMap gives the path, walked one square per 550 ms: face
        /// the square, send the "mv" state, update the position, leave the room on the door tile,
        /// run furniture interactions, and stop at the goal. Most stops set the goal to -1, -1,
        /// clear RequestToWalk and IsWalking, and call UpdateState when the state is "mv".
        /// </summary>
        internal void MoveTo()
        {
            try
            {
                string height;
                if (this.User.RequestToWalk)
                {
                    this.User.IsWalking = true;
                    if (this.User.IsTeleportOn && !this.User.IsKicking)
                    {
                        // Stack height as text with a dot, with ".0" added to whole numbers: 1
                        // becomes "1.0", while 1.5 stays "1.5".
                        height = this.GetStackHeightForXY(this.User.GoalX, this.User.GoalY).ToString().Replace(',', '.');
                        if (!height.Contains("."))
                        {
                            height = height + ".0";
                        }
                        this.User.SetPos(this.User.GoalX, this.User.GoalY, height);
                    }
                    else
                    {
                        Pathfinder pathfinder = new Pathfinder(this.GetRoom().Id, this.GetRoom().Matrix, this.GetRoom().HeightMap, this.GetRoom().GetRoomModel(), this);
                        List<iPoint> path = pathfinder.GeneratePath(new iPoint(this.User.X, this.User.Y), new iPoint(this.User.GoalX, this.User.GoalY));
                        // A null path ends the walk without moving.
                        if (path == null)
                        {
                            this.User.GoalX = -1;
                            this.User.GoalY = -1;
                            this.User.RequestToWalk = false;
                            this.User.IsWalking = false;
                            if (this.User.CurrentState == "mv")
                            {
                                this.User.UpdateState();
                            }
                        }
                        else
                        {
                            // A kick with no path to the door removes the user straight away.
                            if (!pathfinder.FoundPath && this.User.IsKicking)
                            {
                                this.User.IsKicking = false;
                                this.User.RemoveUserFromRoom(true, true, true);
                            }
                            if (!pathfinder.FoundPath)
                            {
                                this.User.GoalX = -1;
                                this.User.GoalY = -1;
                                this.User.RequestToWalk = false;
                                this.User.IsWalking = false;
                                if (this.User.CurrentState == "mv")
                                {
                                    this.User.UpdateState();
                                }
                            }
                            else
                            {
                                // Path points are taken from the front, one per step.
                                while (path.Count != 0)
                                {
                                    iPoint point = path[0];
                                    path.Remove(point);
                                    if (!pathfinder.FoundPath)
                                    {
                                        this.User.GoalX = -1;
                                        this.User.GoalY = -1;
                                        this.User.RequestToWalk = false;
                                        this.User.IsWalking = false;
                                        if (this.User.CurrentState == "mv")
                                        {
                                            this.User.UpdateState();
                                        }
                                        break;
                                    }
                                    // Move clears IsWalking before aborting this thread, so a walk
                                    // that has been superseded stops at its next step if it is
                                    // still running.
                                    if (!this.User.IsWalking)
                                    {
                                        this.User.RequestToWalk = false;
                                        break;
                                    }
                                    if (this.User.IsFreeze)
                                    {
                                        this.User.GoalX = -1;
                                        this.User.GoalY = -1;
                                        if (this.User.CurrentState == "mv")
                                        {
                                            this.User.UpdateState();
                                        }
                                        this.User.IsWalking = false;
                                        this.User.RequestToWalk = false;
                                    }
                                    // A point of (-500, -500) in the path ends the walk.
                                    if ((point.X == -500) && (point.Y == -500))
                                    {
                                        this.User.GoalX = -1;
                                        this.User.GoalY = -1;
                                        if (this.User.CurrentState == "mv")
                                        {
                                            this.User.UpdateState();
                                        }
                                        this.User.IsWalking = false;
                                        this.User.RequestToWalk = false;
                                        break;
                                    }
                                    int x = point.X;
                                    int y = point.Y;
                                    Rotation rotation = new Rotation();
                                    int goalBodyForXYAndRot = rotation.Calculate(this.User.X, this.User.Y, x, y);
                                    this.User.RotBody = goalBodyForXYAndRot;
                                    this.User.RotHead = goalBodyForXYAndRot;
                                    this.User.CurrentState = "mv";
                                    // Moonwalking ignores the tile height and raises MoonWalk by
                                    // one per step, giving "1.0", "2.0" and so on.
                                    if (!this.User.IsMoonWalking)
                                    {
                                        height = this.GetStackHeightForXY(x, y).ToString().Replace(',', '.');
                                        if (!height.Contains("."))
                                        {
                                            height = height + ".0";
                                        }
                                    }
                                    else
                                    {
                                        this.User.MoonWalk++;
                                        height = this.User.MoonWalk.ToString() + ".0";
                                    }
                                    // A step to (5, 6) at height 1.0 sends "5,6,1.0"; LastX and
                                    // LastY keep the square just left.
                                    this.User.UpdateMyState("mv", x + "," + y + "," + height);
                                    this.User.LastX = this.User.X;
                                    this.User.LastY = this.User.Y;
                                    this.User.X = x;
                                    this.User.Y = y;
                                    this.User.Z = height;
                                    RoomsData room = RoomsData.Rooms[this.User.CurrentRoomId];
                                    // Reaching the door tile leaves the room, passing along
                                    // whether it was a kick; the flag is cleared first.
                                    if ((room.GetRoomModel().DoorX == this.User.X) && (room.GetRoomModel().DoorY == this.User.Y))
                                    {
                                        bool isKicking = this.User.IsKicking;
                                        this.User.IsKicking = false;
                                        this.User.RemoveUserFromRoom(true, isKicking, true);
                                        this.User.IsWalking = false;
                                        this.User.RequestToWalk = false;
                                        break;
                                    }
                                    List<RoomItem> items = this.GetItemsForXY(x, y);
                                    // Each item under the new square runs WalkOnFurni; an empty
                                    // square runs WalkWithoutFurni.
                                    if (items.Count > 0)
                                    {
                                        foreach (RoomItem item in items)
                                        {
                                            new FurniInteractor(this.User, item.GetBaseItem(), item, room, this).WalkOnFurni();
                                        }
                                    }
                                    else
                                    {
                                        new FurniInteractor(this.User, null, null, null, null).WalkWithoutFurni(this);
                                    }
                                    // The 550 ms pause paces the walk; the goal check comes after
                                    // it, so the last square also waits.
                                    Thread.Sleep(550);
                                    if (point.X == this.User.GoalX && point.Y == this.User.GoalY)
                                    {
                                        this.User.GoalX = -1;
                                        this.User.GoalY = -1;
                                        if (this.User.CurrentState == "mv")
                                        {
                                            this.User.UpdateState();
                                        }
                                        this.User.IsWalking = false;
                                        this.User.RequestToWalk = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BlizzardSystem.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Starts a walk to the X and Y in the packet unless the user is frozen. IsWalking is
        /// cleared, the goal and RequestToWalk are set, any walk thread registered for the user is
        /// removed and aborted, and a new MoveTo thread is started and registered under the user
        /// id.
        /// </summary>
        internal void Move()
        {
            if (!this.User.IsFreeze)
            {
                if (this.User.IsWalking)
                {
                    this.User.IsWalking = false;
                }
                int goalX = this.User.ActualClientMessage.GetNextInt();
                int goalY = this.User.ActualClientMessage.GetNextInt();
                this.User.GoalX = goalX;
                this.User.GoalY = goalY;
                this.User.RequestToWalk = true;
                // Removing before adding keeps Dictionary.Add from throwing on an existing key.
                if (StaticGame.WalkingSystem.ContainsKey(this.User.Id))
                {
                    Thread thread = StaticGame.WalkingSystem[this.User.Id];
                    StaticGame.WalkingSystem.Remove(this.User.Id);
                    thread.Abort();
                }
                Thread walk = new Thread(this.MoveTo);
                walk.Start();
                StaticGame.WalkingSystem.Add(this.User.Id, walk);
            }
        }

        /// <summary>
        /// Bounds check only: 0 &lt;= X &lt; MapSizeX and 0 &lt;= Y &lt; MapSizeY, so with MapSizeX
        /// 10, X = 9 passes and X = 10 fails.
        /// </summary>
        public bool ValidTile(int X, int Y, int MapSizeX, int MapSizeY)
        {
            return !(X < 0 || Y < 0 || X >= MapSizeX || Y >= MapSizeY);
        }

        /// <summary>
        /// Inside the current room's map and not blocked by furniture according to IsItemOnXY.
        /// </summary>
        internal bool IsValidTile(int X, int Y)
        {
            RoomsData room = RoomsData.Rooms[this.User.CurrentRoomId];
            return !((X < 0) || (Y < 0) || (X >= room.GetRoomModel().MapSizeX) || (Y >= room.GetRoomModel().MapSizeY) || this.IsItemOnXY(X, Y));
        }

        /// <summary>
        /// Reports whether furniture blocks (X, Y). Non-walkable items covering the tile set the
        /// flag; open gates (interactor "gate" with ExtraData "1") count as free, and later items
        /// in FloorItems order overwrite the result of earlier ones.
        /// </summary>
        internal bool IsItemOnXY(int X, int Y)
        {
            RoomsData room = RoomsData.Rooms[this.User.CurrentRoomId];
            bool blocked = false;
            foreach (RoomItem item in room.FloorItems)
            {
                // Side effect: every floor item with empty ExtraData is set to "0" while checking,
                // whatever tile is asked for.
                if (item.ExtraData == "")
                {
                    item.ExtraData = "0";
                }
                // Early true: a closed es_box or bb_pyramid at its origin, or an es_gate_ item at
                // its origin while the room's FreezeOnGame is set.
                if (item.X == X && item.Y == Y && item.GetBaseItem().Name == "es_box" && item.ExtraData == "0")
                    return true;
                if (item.X == X && item.Y == Y && item.GetBaseItem().Name == "bb_pyramid" && item.ExtraData == "0")
                    return true;
                if (item.X == X && item.Y == Y && item.GetBaseItem().Name.StartsWith("es_gate_") && room.FreezeOnGame)
                    return true;
                if (item.X == X && item.Y == Y && !item.GetBaseItem().CanWalk)
                {
                    // At the origin only the open-gate exception applies.
                    blocked = !(item.GetBaseItem().FurniInteractor == "gate" && item.ExtraData == "1");
                }
                else
                {
                    Dictionary<int, AffectedTile> tiles = this.GetAffectedTiles(item.GetBaseItem().Length, item.GetBaseItem().Width, item.X, item.Y, item.Rot);
                    foreach (AffectedTile tile in tiles.Values)
                    {
                        if ((tile.X == X) && (tile.Y == Y) && !item.GetBaseItem().CanWalk)
                        {
                            // On a covered tile an open gate, or an es_box showing anything but
                            // empty or "0", leaves the tile free.
                            blocked = !((item.GetBaseItem().FurniInteractor == "gate" && item.ExtraData == "1") || (item.GetBaseItem().Name == "es_box" && item.ExtraData != "" && item.ExtraData != "0"));
                        }
                    }
                }
            }
            return blocked;
        }

        /// <summary>
        /// A tile can be entered when the room allows walking over users or nobody stands on it.
        /// </summary>
        internal bool CanWalk(iPoint Point)
        {
            return this.GetRoom().WalkOnOtherUsers || this.GetRoom().UserList.All(h => h.X != Point.X || h.Y != Point.Y);
        }

        /// <summary>
        /// Picks up an item from the current room into the caller's inventory. The id is the second
        /// VL64 value after the header; the item must be in the caller's room and the caller must
        /// own the room or be above rank 7. The room side goes through RemoveFurniture; then a
        /// users_items row is queued with a NULL id while the in-memory entry takes
        /// CalculateLastId()+1.
        /// </summary>
        internal void PickupFurni()
        {
            // The quest step is counted before the checks below.
            if (this.User.QuestType.Contains("PICKUP_ITEM"))
            {
                this.User.UpdateQuest(1, 11);
            }
            if ((this.User.CurrentRoom().OwnerId != this.User.Id) && (this.User.Rank <= 7))
            {
                return;
            }
            AnalyzeMessages messages = new AnalyzeMessages();
            int ID = HabboEncode.decodeVL64(messages.SepareOnVL64Vars(this.User.ActualPacket.Substring(2))[1]);
            var Item = RoomItem.RegisteredItems[ID];
            if (Item.RoomId != this.User.CurrentRoomId)
            {
                return;
            }
            RemoveFurniture(Item);

            Updater.SQLStoExecute.Add("INSERT INTO users_items (id, userid, itemid, extradata) VALUES (NULL, " + this.User.Id + ", " + Item.FurniId + ", '" + EscapeSql(Item.ExtraData) + "');");
            UserItemsData data = new UserItemsData();
            data.Id = UserItemsData.CalculateLastId() + 1;
            data.UserId = this.User.Id;
            data.FurniId = Item.FurniId;
            data.ExtraData = Item.ExtraData;
            UserItemsData.UserItems.Add(data);
            UserItemsData.UserItemsbyId.Add(data.Id, data);
            // This packet goes only to the caller; the room already got the removal packet from
            // RemoveFurniture.
            this.User.SendMessage(new ServerMessage("Ae"));
            // The caller's state is refreshed for the tile they stand on and the matrix is rebuilt
            // without the item.
            this.UpdateUserState();
            this.GenerateMatrix();
        }

        /// <summary>
        /// Loop of a periodic wired trigger: while this instance's user stays in the trigger's
        /// room, it runs WiredEffects for every item on the trigger's tile, then sleeps WiredString
        /// milliseconds, or 500 when that is empty. "1500" fires every 1.5 seconds and is shown as
        /// 3 by ClickOnFurni, which divides by 500. On leaving, the entry is removed so EndEnter
        /// can start a new thread later.
        /// </summary>
        internal void PeriodicallyWired(object Trigger)
        {
            RoomItem item = (RoomItem)Trigger;
            while (this.User.CurrentRoomId == item.RoomId)
            {
                foreach (RoomItem effectItem in this.GetItemsForXY(item.X, item.Y))
                {
                    new WiredEffects(effectItem, this.User).DoWiredEffects();
                }
                if (item.WiredString != "")
                {
                    Thread.Sleep(int.Parse(item.WiredString));
                }
                else
                {
                    Thread.Sleep(500);
                }
            }
            StaticGame.WiredPeriodicallySystem.Remove(item.Id);
        }

        /// <summary>
        /// One vote per room while its id is in RatedRooms: -1 lowers the score but not below 0, 1
        /// raises it, and any other value returns without recording the vote.
        /// </summary>
        internal void RateRoom()
        {
            int vote = this.User.ActualClientMessage.GetNextInt();
            RoomsData data = RoomsData.Rooms[this.User.CurrentRoomId];
            if (!this.User.RatedRooms.Contains(data.Id))
            {
                switch (vote)
                {
                    case -1:
                        if (data.Score > 0)
                        {
                            data.Score--;
                        }
                        break;

                    case 1:
                        data.Score++;
                        break;

                    default:
                        return;
                }
                // The new score is queued to the rooms table, the room id recorded for this user,
                // and the score sent through SendMessage.
                Updater.SQLStoExecute.Add("UPDATE rooms SET score = " + data.Score + " WHERE id = " + data.Id);
                this.User.RatedRooms.Add(data.Id);
                ServerMessage Message = new ServerMessage("EY");
                Message.AddInt(data.Score);
                this.SendMessage(Message);
            }
        }

        /// <summary>
        /// Room background loop: every 10 seconds each bb_pyramid in the room flips between "0" and
        /// "1", empty counting as "0", and IsItemOnXY treats a pyramid at "0" as blocking. The room
        /// id is read from User on each pass; the loop ends when the user has no room or that room
        /// is gone, and an exception is logged and ends it too.
        /// </summary>
        public void RoomCycle()
        {
            try
            {
                while (User.CurrentRoomId > 0 && RoomsData.Rooms.ContainsKey(User.CurrentRoomId))
                {
                    foreach (RoomItem Item in RoomsData.Rooms[User.CurrentRoomId].FloorItems)
                    {
                        if (Item.GetBaseItem().Name.StartsWith("bb_"))
                        {
                            if (Item.GetBaseItem().Name == "bb_pyramid")
                            {
                                if (Item.ExtraData == "") Item.ExtraData = "0";

                                // Empty becomes "0" on the line above and then "1" here.
                                if (Item.ExtraData == "0") Item.ExtraData = "1";
                                else Item.ExtraData = "0";

                                Item.UpdateState(User);
                            }
                        }
                    }
                    Thread.Sleep(10000);
                }
            }
            catch (Exception exception)
            {
                BlizzardSystem.WriteLine("Error during RoomCycle: " + exception.ToString());
            }
        }

        /// <summary>
        /// Removes an item from the room for the room owner or rank 5 and up; otherwise nothing
        /// happens. The delete is queued, the item leaves the wall or floor list of the caller's
        /// current room, the matching removal packet goes to the item's room by id, and the item
        /// leaves RoomItem.Items and RoomItem.RegisteredItems.
        /// </summary>
        internal void RemoveFurniture(RoomItem I)
        {
            RoomsData room = RoomsData.Rooms[this.User.CurrentRoomId];
            if ((room.OwnerId == this.User.Id) || (this.User.Rank >= 5))
            {
                Updater.SQLStoExecute.Add("DELETE FROM rooms_items WHERE id = " + I.Id);
                ServerMessage Message;
                // Wall and floor items use different lists and packet headers but the same body:
                // the id as text and false.
                if (I.IsWall)
                {
                    room.WallItems.Remove(I);
                    Message = new ServerMessage("AT");
                    Message.AddStringWithBreak(I.Id.ToString());
                    Message.AddBoolean(false);
                    StaticGame.SSendPacketToAllRoom(I.RoomId, Message);
                }
                else
                {
                    room.FloorItems.Remove(I);
                    Message = new ServerMessage("A^");
                    Message.AddStringWithBreak(I.Id.ToString());
                    Message.AddBoolean(false);
                    StaticGame.SSendPacketToAllRoom(I.RoomId, Message);
                }
                RoomItem.Items.Remove(I);
                RoomItem.RegisteredItems.Remove(I.Id);
            }
        }

        /// <summary>
        /// Applies the room settings dialog for the owner or ranks above 7. Fields are read in
        /// packet order: id, name, description, state, password, max users, category, tag count and
        /// tags, then four one-character flags (pets, pets eat, walk on users, hide walls) and two
        /// ints. The update is queued, memory updated, and confirmation, wall and room-info packets
        /// sent. Any exception is swallowed with no reply.
        /// </summary>
        internal void SaveRoomData()
        {
            try
            {
                int theId = this.User.ActualClientMessage.GetNextInt();
                if ((RoomsData.Rooms[theId].OwnerId != this.User.Id) && (this.User.Rank <= 7))
                {
                    return;
                }
                string name = this.User.ActualClientMessage.GetNextString();
                string description = this.User.ActualClientMessage.GetNextString();
                int state = this.User.ActualClientMessage.GetNextInt();
                string pass = this.User.ActualClientMessage.GetNextString();
                int maxUsers = this.User.ActualClientMessage.GetNextInt();
                int category = this.User.ActualClientMessage.GetNextInt();
                int nTags = this.User.ActualClientMessage.GetNextInt();
                List<string> tags = new List<string>();
                // Only counts of 1 and 2 read tag strings.
                if (nTags > 0)
                {
                    switch (nTags)
                    {
                        case 1:
                            tags.Add(this.User.ActualClientMessage.GetNextString());
                            break;

                        case 2:
                            tags.Add(this.User.ActualClientMessage.GetNextString());
                            tags.Add(this.User.ActualClientMessage.GetNextString());
                            break;
                    }
                }
                bool pets = false;
                // Flags are read straight off oData: a leading "A" means true, and Substring(1)
                // drops that character before the next flag is read.
                if (this.User.ActualClientMessage.oData.StartsWith("A"))
                {
                    pets = true;
                }
                this.User.ActualClientMessage.oData = this.User.ActualClientMessage.oData.Substring(1);
                bool petsEat = false;
                if (this.User.ActualClientMessage.oData.StartsWith("A"))
                {
                    petsEat = true;
                }
                this.User.ActualClientMessage.oData = this.User.ActualClientMessage.oData.Substring(1);
                bool walkOnUsers = false;
                if (this.User.ActualClientMessage.oData.StartsWith("A"))
                {
                    walkOnUsers = true;
                }
                this.User.ActualClientMessage.oData = this.User.ActualClientMessage.oData.Substring(1);
                bool hideWalls = false;
                if (this.User.ActualClientMessage.oData.StartsWith("A"))
                {
                    hideWalls = true;
                }
                this.User.ActualClientMessage.oData = this.User.ActualClientMessage.oData.Substring(1);
                int wallThickness = this.User.ActualClientMessage.GetNextInt();
                int floorTickness = this.User.ActualClientMessage.GetNextInt();
                string tag = "";
                // Tags are joined with ";", so ["chat", "games"] becomes "chat;games"; no tags
                // gives "".
                if (tags.Count > 0)
                {
                    foreach (var t in tags)
                    {
                        tag += t + ";";
                    }
                    tag = tag.Substring(0, tag.Length - 1);
                }
                // Text fields go through EscapeSql and the four flags through ConvertBoolToEnum.
                Updater.SQLStoExecute.Add(string.Concat(new object[] { "UPDATE rooms SET name = '", EscapeSql(name), "', description = '", EscapeSql(description), "', state = '", state, "', maxusers = ", maxUsers, ", category = ", category, ", tags = '", EscapeSql(tag), "', pets = '", BlizzardSystem.ConvertBoolToEnum(pets), "', petseat = '", BlizzardSystem.ConvertBoolToEnum(petsEat), "', hidewalls = '", BlizzardSystem.ConvertBoolToEnum(hideWalls), "', walkonusers = '", BlizzardSystem.ConvertBoolToEnum(walkOnUsers), "' WHERE id = ", theId }));
                RoomsData roomInMemory = RoomsData.Rooms[theId];
                roomInMemory.Name = name;
                roomInMemory.Description = description;
                roomInMemory.State = state;
                roomInMemory.MaxUsers = maxUsers;
                roomInMemory.Category = category;
                roomInMemory.TagList = tags;
                roomInMemory.Tags = tag;
                roomInMemory.Pets = pets;
                roomInMemory.PetsEat = petsEat;
                roomInMemory.HideWalls = hideWalls;
                roomInMemory.WalkOnOtherUsers = walkOnUsers;
                ServerMessage saved = new ServerMessage("GS");
                saved.AddInt(theId);
                this.User.SendMessage(saved);
                ServerMessage updated = new ServerMessage("GH");
                updated.AddInt(theId);
                this.User.SendMessage(updated);
                ServerMessage walls = new ServerMessage("GX");
                walls.AddBoolean(hideWalls);
                this.SendMessage(walls);
                ServerMessage Message = new ServerMessage("GF");
                Message.AddBoolean(false);
                Message.AddInt(roomInMemory.Id);
                Message.AddBoolean(false);
                Message.AddStringWithBreak(roomInMemory.Name);
                Message.AddStringWithBreak(roomInMemory.OwnerName);
                Message.AddInt(roomInMemory.State);
                Message.AddInt(roomInMemory.CurrentUsersInRoom);
                Message.AddInt(roomInMemory.MaxUsers);
                Message.AddStringWithBreak(roomInMemory.Description);
                Message.AddInt(0);
                Message.AddBoolean(roomInMemory.Category == 3);
                Message.AddInt(roomInMemory.Score);
                Message.AddInt(roomInMemory.Category);
                Message.AddStringWithBreak("");
                Message.AddInt(roomInMemory.TagList.Count);
                foreach (string tg in roomInMemory.TagList)
                {
                    Message.AddStringWithBreak(tg);
                }
                Message.AddInt(roomInMemory.IconBackground);
                Message.AddInt(roomInMemory.IconForeground);
                Message.AddInt(roomInMemory.Icons.Count);
                if (roomInMemory.Icons.Count > 0)
                {
                    foreach (KeyValuePair<int, int> icon in roomInMemory.Icons)
                    {
                        Message.AddInt(icon.Key);
                        Message.AddInt(icon.Value);
                    }
                }
                Message.AddBoolean(false);
                Message.AddBoolean(true);
                this.User.SendMessage(Message);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Appends a floor item's fields in order: id, sprite, X, Y, rotation, height text, 0,
        /// ExtraData, -1 and a boolean that is true for every interactor. As a side effect the item
        /// is added to the current room's FloorItems if missing, which AddFloorItem and EndEnter
        /// rely on.
        /// </summary>
        internal void SerializeFloorItem(RoomItem I, ServerMessage Item)
        {
            RoomsData data = RoomsData.Rooms[this.User.CurrentRoomId];
            if (!data.FloorItems.Contains(I))
            {
                data.FloorItems.Add(I);
            }
            Item.AddInt(I.Id);
            Item.AddInt(I.GetBaseItem().SpriteId);
            Item.AddInt(I.X);
            Item.AddInt(I.Y);
            Item.AddInt(I.Rot);
            // Height from GetHForXY with a dot and ".0" added to whole numbers: 2 becomes "2.0",
            // 0.5 stays "0.5".
            string str = this.GetHForXY(I.X, I.Y, I).ToString().Replace(",", ".");
            if (!str.Contains("."))
            {
                str = str + ".0";
            }
            Item.AddStringWithBreak(str);
            Item.AddInt(0);
            Item.AddStringWithBreak(I.ExtraData);
            Item.AddInt(-1);
            if (I.GetBaseItem().FurniInteractor == "default")
            {
                Item.AddBoolean(true);
            }
            else
            {
                Item.AddBoolean(true);
            }
        }

        /// <summary>
        /// Tells the caller whether events can be created here: state 0 sends true and 0, any other
        /// state false and 3. Errors are swallowed.
        /// </summary>
        internal void SerializeRoomEventPanel()
        {
            try
            {
                bool flag = true;
                int num = 0;
                RoomsData data = RoomsData.Rooms[this.User.CurrentRoomId];
                if (data.State != 0)
                {
                    flag = false;
                    num = 3;
                }
                ServerMessage Message = new ServerMessage("Eo");
                Message.AddBoolean(flag);
                Message.AddInt(num);
                this.User.SendMessage(Message);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Appends a wall item: id as text, sprite, wall position and ExtraData, then false for the
        /// "default" interactor and true for any other. Adds the item to the current room's
        /// WallItems if missing.
        /// </summary>
        internal void SerializeWallItem(RoomItem I, ServerMessage Item)
        {
            RoomsData data = RoomsData.Rooms[this.User.CurrentRoomId];
            if (!data.WallItems.Contains(I))
            {
                data.WallItems.Add(I);
            }
            Item.AddStringWithBreak(I.Id.ToString());
            Item.AddInt(I.GetBaseItem().SpriteId);
            Item.AddStringWithBreak(I.W);
            Item.AddStringWithBreak(I.ExtraData);
            if (I.GetBaseItem().FurniInteractor == "default")
            {
                Item.AddBoolean(false);
            }
            else
            {
                Item.AddBoolean(true);
            }
        }

        /// <summary>
        /// Sends through StaticGame.SendPacketToAllRoom with this user, not to this user alone;
        /// single-user replies in this class use User.SendMessage.
        /// </summary>
        internal void SendMessage(ServerMessage Message)
        {
            StaticGame.SendPacketToAllRoom(this.User, Message);
        }

        /// <summary>
        /// Same field layout as SerializeFloorItem but at the given X, Y and rotation, without the
        /// closing boolean and without adding the item to FloorItems; returns the message passed
        /// in.
        /// </summary>
        internal ServerMessage SetFloorItem(RoomItem I, ServerMessage Item, int X, int Y, int Rot)
        {
            Item.AddInt(I.Id);
            Item.AddInt(I.GetBaseItem().SpriteId);
            Item.AddInt(X);
            Item.AddInt(Y);
            Item.AddInt(Rot);
            string str = this.GetHForXY(X, Y, I).ToString().Replace(",", ".");
            if (!str.Contains("."))
            {
                str = str + ".0";
            }
            Item.AddStringWithBreak(str);
            Item.AddInt(0);
            Item.AddStringWithBreak(I.ExtraData);
            Item.AddInt(-1);
            return Item;
        }

        /// <summary>
        /// Layout of a wired move: old X and Y, new X and Y, 1, item id, height text, ExtraData and
        /// the wired id. The height only has its comma turned into a dot, without the ".0" that
        /// SetFloorItem adds.
        /// </summary>
        internal ServerMessage MoveFloorItem(RoomItem I, ServerMessage Item, int LastX, int LastY, int X, int Y, int Rot, int WiredId)
        {
            Item.AddInt(LastX);
            Item.AddInt(LastY);
            Item.AddInt(X);
            Item.AddInt(Y);
            Item.AddInt(1);
            Item.AddInt(I.Id);
            Item.AddStringWithBreak(this.GetHForXY(X, Y, I).ToString().Replace(",", "."));
            Item.AddStringWithBreak(I.ExtraData);
            Item.AddInt(WiredId);
            return Item;
        }

        /// <summary>
        /// The last step of a path never counts as occupied; earlier steps check for users.
        /// </summary>
        public bool SquareHasUsers(int X, int Y, bool LastStep)
        {
            if (LastStep)
            {
                return false;
            }
            return this.SquareHasUsers(X, Y);
        }

        /// <summary>
        /// True when any user in the current room stands on (X, Y).
        /// </summary>
        public bool SquareHasUsers(int X, int Y)
        {
            foreach (Habbo habbo in RoomsData.Rooms[this.User.CurrentRoomId].UserList)
            {
                if ((habbo.X == X) && (habbo.Y == Y))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Freeze then shield for the user in UserToFreeze. It sets IsFreeze and shows effect 12
        /// for 6 seconds, then shows a shield effect for 10 seconds with HasFreezeShield set:
        /// effects 49 to 52 are kept, others get 9 added, so 41 becomes 50. When the shield ends
        /// the base effect returns, 50 going back to 41.
        /// </summary>
        internal void FreezeWait()
        {
            Habbo user = UserToFreeze;
            int effectBefore = user.CurrentEffect;
            // While IsFreeze is set, Move ignores walk requests, ClickOnFurni ignores clicks and
            // MoveTo stops its walk.
            user.IsFreeze = true;
            new EffectsInventory().ShowEffect(user, 12);
            Thread.Sleep(6000);
            user.IsFreeze = false;
            if (effectBefore == 49 || effectBefore == 50 || effectBefore == 51 || effectBefore == 52)
                new EffectsInventory().ShowEffect(user, effectBefore);
            else
                new EffectsInventory().ShowEffect(user, effectBefore + 9);

            // While HasFreezeShield is set, FreezeAllUsers and FreezeUsersOnXY skip this user.
            user.HasFreezeShield = true;
            Thread.Sleep(10000);

            if (effectBefore == 49 || effectBefore == 50 || effectBefore == 51 || effectBefore == 52)
                new EffectsInventory().ShowEffect(user, effectBefore - 9);
            else
                new EffectsInventory().ShowEffect(user, effectBefore);

            user.HasFreezeShield = false;
            Thread.Sleep(1);
            // The entry is removed before Abort is called on this same thread, because Abort on
            // the running thread ends it at that call.
            Thread thread = StaticGame.FreezeWaitSystem[user.Id];
            StaticGame.FreezeWaitSystem.Remove(user.Id);
            thread.Abort();
        }

        /// <summary>
        /// Shouting differs from normal chat only in the packet header Talk picks.
        /// </summary>
        internal void ShoutChat()
        {
            this.Talk("shout");
        }

        /// <summary>
        /// Handles a chat line of Type "say" or "shout". A matching says-something wired trigger
        /// whispers the line back to the speaker, fires the items on its tile and ends here, before
        /// filtering. Otherwise words are filtered, flood control applies to ranks 4 and below for
        /// text not starting with ":", commands run instead of being broadcast, and the rest goes
        /// to the room with an emotion value and an optional link.
        /// </summary>
        internal void Talk(string Type)
        {
            string Content = this.User.ActualClientMessage.GetNextString();
            RoomsData room = RoomsData.Rooms[this.User.CurrentRoomId];
            foreach (RoomItem item in room.FloorItems)
            {
                if (item.GetBaseItem().Name == "wf_trg_says_something")
                {
                    // Matches when WiredString is a substring of the line; triggers with empty
                    // text never match, and the first match in FloorItems order wins.
                    if ((item.WiredString != "") && Content.Contains(item.WiredString))
                    {
                        this.User.WhisperToMe(Content);
                        foreach (RoomItem effectItem in this.GetItemsForXY(item.X, item.Y))
                        {
                            new WiredEffects(effectItem, this.User).DoWiredEffects();
                        }
                        return;
                    }
                }
            }
            foreach (WordFilter filter in WordFilter.Filter)
            {
                // Each filter word is replaced by five asterisks wherever it occurs, inside longer
                // words as well.
                Content = Content.Replace(filter.Word, "*****");
            }
            if (!Content.StartsWith(":"))
            {
                if (User.Rank <= 4)
                {
                    // Timing is between consecutive counted lines: a gap over 4 seconds resets the
                    // count, and a line under 4 seconds after the last is refused once six are
                    // counted. Seven lines one second apart: the first six are sent, the seventh
                    // gets the mute packet with 30. A gap of exactly 4 seconds neither resets nor
                    // refuses.
                    TimeSpan span = (DateTime.Now - FloodTime);
                    if (span.TotalSeconds > 4)
                    {
                        this.FloodCount = 0;
                    }
                    if ((span.TotalSeconds < 4) && (this.FloodCount > 5))
                    {
                        ServerMessage floodMute = new ServerMessage("@[");
                        floodMute.AddInt(30);
                        this.User.SendMessage(floodMute);
                        return;
                    }
                    this.FloodTime = DateTime.Now;
                    this.FloodCount++;
                }
            }
            var ctrl = new Commands(this.User, Content);
            bool command = false;
            // Only ":" text that Commands recognises runs as a command and is not broadcast; other
            // ":" text goes out as chat.
            if ((Content.StartsWith(":") && ctrl.ThereIsACommand(Content)))
            {
                ctrl.ProcessCommands();
                command = true;
            }
            // Later checks override earlier ones: "hi :D :(" gives 1 then 4 and ends at 4, and
            // ">:(" also ends at 4 because it contains ":(".
            int actionTalk = 0;
            if (Content.Contains(":)") || Content.Contains("=)") || Content.Contains(":D") || Content.Contains("=D"))
            {
                actionTalk = 1;
            }
            if (((Content.Contains(":@") || Content.Contains(">:(")) || Content.Contains(">:@")))
            {
                actionTalk = 2;
            }
            if (Content.Contains(":o") || Content.Contains("D:"))
            {
                actionTalk = 3;
            }
            if ((((Content.Contains(":(") || Content.Contains(":'(")) || Content.Contains("=(")) || Content.Contains("='(")))
            {
                actionTalk = 4;
            }
            string packetSend = "@X";
            if (Type == "shout")
            {
                packetSend = "@Z";
            }
            string Link = "";
            if (Content.Contains("http://") || Content.Contains("www."))
            {
                char[] separator = new char[] { ' ' };
                string[] words = Content.Split(separator);
                foreach (string word in words)
                {
                    if (word.StartsWith("http://") || word.StartsWith("www."))
                    {
                        Link = word;
                    }
                }
                Content = Content.Replace(Link, "{0}");
            }
            if (!command)
            {
                ServerMessage Message = new ServerMessage(packetSend);
                Message.AddInt(this.User.VirtualId);
                Message.AddStringWithBreak(Content);

                if (Link != "")
                {
                    Message.AddBoolean(false);
                    Message.AddBoolean(true);
                    Message.AddStringWithBreak(Link.Replace("http://", ""));
                    Message.AddStringWithBreak(Link);
                }

                Message.AddInt(actionTalk);
                StaticGame.SendPacketToAllRoom(this.User, Message);
            }
        }

        /// <summary>
        /// Applies a wallpaper, floor or landscape item from the caller's inventory to the current
        /// room, only when the caller owns both the room and the item; rank plays no part. A name
        /// containing "wallpaper" sets the wall column, "landscape" the landscape, anything else
        /// the floor. Memory is updated, SQL queued, the inventory item deleted and the new value
        /// sent only to the caller; otherwise an alert is sent.
        /// </summary>
        internal void UpdateWall()
        {
            string actualPacket = this.User.ActualPacket.Substring(2);
            int id = HabboEncode.decodeVL64(actualPacket);
            UserItemsData itemsData = UserItemsData.UserItemsbyId[id];
            int furniId = itemsData.FurniId;
            string extraData = itemsData.ExtraData;
            RoomsData room = RoomsData.Rooms[this.User.CurrentRoomId];
            if ((room.OwnerId == this.User.Id) && (itemsData.UserId == this.User.Id))
            {
                GeneralInventory inventory = new GeneralInventory(this.User);
                ItemsData furni = ItemsData.RegisteredFurnis[furniId];
                string column = "floor";
                string decoration = "floor";

                if (furni.Name.Contains("wallpaper"))
                {
                    column = "wall";
                    decoration = "wallpaper";
                    room.WallPaper = extraData;
                }
                else if (furni.Name.Contains("landscape"))
                {
                    column = "landscape";
                    decoration = "landscape";
                    room.LandScape = extraData;
                }
                else
                {
                    room.FloorPaper = extraData;
                }
                // Column and packet name differ only for wallpaper: the column is "wall" while the
                // packet says "wallpaper".
                Updater.SQLStoExecute.Add("UPDATE rooms SET " + column + " = '" + EscapeSql(extraData) + "' WHERE id = '" + this.User.CurrentRoomId + "'");
                inventory.DeleteItem(id);
                ServerMessage Message = new ServerMessage("@n");
                Message.AddStringWithBreak(decoration);
                Message.AddStringWithBreak(extraData);
                this.User.SendMessage(Message);
            }
            else
            {
                this.User.SendAlert("No tienes derechos para aplicar ese tapizado a la sala.", 1);
            }
        }

        /// <summary>
        /// Sets the current room's icon from VL64 values: index 1 background, 2 foreground, 3 the
        /// number of pairs, then position and item pairs from index 4. Background and foreground
        /// are stored and queued first. A position outside 0 to 10 or an item outside 1 to 27 ends
        /// the method with no reply, keeping pairs already applied; the settings packets are sent
        /// only after every pair is accepted.
        /// </summary>
        internal void UpdateRoomIcon()
        {
            RoomsData data1 = RoomsData.Rooms[this.User.CurrentRoomId];
            string[] strArray = new AnalyzeMessages().SepareOnVL64Vars(this.User.ActualPacket.Substring(2));
            int num = HabboEncode.decodeVL64(strArray[1]);
            int num2 = HabboEncode.decodeVL64(strArray[2]);
            int num3 = HabboEncode.decodeVL64(strArray[3]);
            data1.IconBackground = num;
            data1.IconForeground = num2;
            Updater.SQLStoExecute.Add("UPDATE rooms SET icon_bg = " + num + " WHERE id = " + data1.Id);
            Updater.SQLStoExecute.Add("UPDATE rooms SET icon_fg = " + num2 + " WHERE id = " + data1.Id);
            for (int i = 0; i != num3; i++)
            {
                int result;
                int num7;
                // Both branches read indices 4 + 2i and 5 + 2i: pair 0 at 4 and 5, pair 1 at 6 and
                // 7.
                if (i > 0)
                {
                    result = HabboEncode.decodeVL64(strArray[4 + 2 * i]);
                    num7 = HabboEncode.decodeVL64(strArray[5 + 2 * i]);
                }
                else
                {
                    result = HabboEncode.decodeVL64(strArray[4]);
                    num7 = HabboEncode.decodeVL64(strArray[5]);
                }
                if (result < 0 || result > 10)
                {
                    return;
                }
                if (num7 < 1 || num7 > 27)
                {
                    return;
                }
                // A position already holding another item is replaced and updated in rooms_icons;
                // a new position is added and inserted; the same item again changes nothing.
                if (data1.Icons.ContainsKey(result) && (data1.Icons[result] != num7))
                {
                    data1.Icons.Remove(result);
                    data1.Icons.Add(result, num7);
                    Updater.SQLStoExecute.Add("UPDATE rooms_icons SET itemid = " + num7 + " WHERE itempos = " + result + " AND roomid = " + data1.Id);
                }
                else if (!data1.Icons.ContainsKey(result) || (data1.Icons[result] != num7))
                {
                    data1.Icons.Add(result, num7);
                    Updater.SQLStoExecute.Add("INSERT INTO rooms_icons (roomid, itempos, itemid) VALUES (" + data1.Id + ", " + result + ", " + num7 + ")");
                }
            }
            BuildMessage Queue = new BuildMessage();
            ServerMessage message = new ServerMessage("GI");
            message.AddInt(data1.Id);
            message.AddBoolean(true);
            Queue.AddPacket(message);
            ServerMessage Data = new ServerMessage("GH");
            Data.AddInt(data1.Id);
            Queue.AddPacket(Data);
            RoomsData data2 = data1;
            ServerMessage message2 = new ServerMessage("GF");
            message2.AddBoolean(false);
            message2.AddInt(data2.Id);
            message2.AddBoolean(false);
            message2.AddStringWithBreak(data2.Name);
            message2.AddStringWithBreak(data2.OwnerName);
            message2.AddInt(data2.State);
            message2.AddInt(data2.CurrentUsersInRoom);
            message2.AddInt(data2.MaxUsers);
            message2.AddStringWithBreak(data2.Description);
            message2.AddBoolean(false);
            message2.AddBoolean(data2.Category == 3);
            message2.AddInt(data2.Score);
            message2.AddInt(data2.Category);
            message2.AddChar(2);
            message2.AddInt(data2.TagList.Count);
            foreach (string str in data2.TagList)
            {
                message2.AddStringWithBreak(str);
            }
            message2.AddInt(data2.IconBackground);
            message2.AddInt(data2.IconForeground);
            message2.AddInt(data2.Icons.Count);
            if (data2.Icons.Count > 0)
            {
                foreach (KeyValuePair<int, int> pair in data2.Icons)
                {
                    message2.AddInt(pair.Key);
                    message2.AddInt(pair.Value);
                }
            }
            message2.AddBoolean(false);
            message2.AddBoolean(true);
            Queue.AddPacket(message2);
            this.User.SendBuilder(Queue);
        }

        /// <summary>
        /// Applies the furniture under the user: for each item covering the user's tile the user
        /// turns to the item's rotation, sends state and runs WalkOnFurni, so with two items the
        /// last one's rotation remains. An empty tile runs WalkWithoutFurni.
        /// </summary>
        internal void UpdateUserState()
        {
            List<RoomItem> items = this.GetItemsForXY(this.User.X, this.User.Y);
            if (items.Count > 0)
            {
                foreach (RoomItem item in items)
                {
                    if (this.User.RotBody != item.Rot)
                    {
                        this.User.RotBody = item.Rot;
                    }
                    if (this.User.RotHead != item.Rot)
                    {
                        this.User.RotHead = item.Rot;
                    }
                    this.User.UpdateMyState("", "");
                    RoomsData data = RoomsData.Rooms[this.User.CurrentRoomId];
                    new FurniInteractor(this.User, item.GetBaseItem(), item, data, this).WalkOnFurni();
                }
            }
            else
            {
                new FurniInteractor(this.User, null, null, null, null).WalkWithoutFurni(this);
            }
        }

        /// <summary>
        /// Validates and rebuilds a wall position such as ":w=3,2 l=10,45 r". Carriage returns (13)
        /// and tabs (9) are rejected. The first token's "x,y" is read after three characters, the
        /// second's after two, and the third must be "l" or "r"; every number must be within 0 to
        /// 200. The result is rebuilt from the parsed values, so "03" becomes "3" and extra tokens
        /// are dropped. Any parse or index failure returns null.
        /// </summary>
        public string WallPositionCheck(string wallPosition)
        {
            try
            {
                if (wallPosition.Contains((char)13))
                {
                    return null;
                }
                if (wallPosition.Contains((char)9))
                {
                    return null;
                }
                string[] strArray = wallPosition.Split(new char[] { ' ' });
                if ((strArray[2] != "l") && (strArray[2] != "r"))
                {
                    return null;
                }
                // Substring(3) skips the first three characters whatever they are; the rebuilt
                // value always starts with ":w=".
                string[] strArray2 = strArray[0].Substring(3).Split(new char[] { ',' });
                int num = int.Parse(strArray2[0]);
                int num2 = int.Parse(strArray2[1]);
                if ((((num < 0) || (num2 < 0)) || (num > 200)) || (num2 > 200))
                {
                    return null;
                }
                string[] strArray3 = strArray[1].Substring(2).Split(new char[] { ',' });
                int num3 = int.Parse(strArray3[0]);
                int num4 = int.Parse(strArray3[1]);
                if ((((num3 < 0) || (num4 < 0)) || (num3 > 200)) || (num4 > 200))
                {
                    return null;
                }
                return (":w=" + num + "," + num2 + " l=" + num3 + "," + num4 + " " + strArray[2]);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Creates an event for the current room from a packet split on "@": segment 0 is the VL64
        /// category, segment 1 the title after its first character, segment 2 the description
        /// without its first and last characters, the last of which is the VL64 tag count; tags
        /// come from segments 3 and 4 after their first character. Only counts 1 and 2 read tags.
        /// </summary>
        internal void CreateEvent()
        {
            string[] strArray = this.User.ActualPacket.Substring(2).Split(new char[] { '@' });
            int roomId = this.User.CurrentRoomId;
            int categoryId = HabboEncode.decodeVL64(strArray[0]);
            string title = strArray[1].Substring(1);
            string description = strArray[2].Substring(1, strArray[2].Length - 2);
            int tagCount = HabboEncode.decodeVL64(strArray[2].Substring(strArray[2].Length - 1));
            List<string> tags = new List<string>();
            if (tagCount > 0)
            {
                if (tagCount == 1)
                {
                    tags.Add(strArray[3].Substring(1));
                }
                if (tagCount == 2)
                {
                    tags.Add(strArray[3].Substring(1));
                    tags.Add(strArray[4].Substring(1));
                }
            }
            // The start time is the short local time string; the event is sent to the room and
            // added to RoomEvent.Events, where EndEnter finds it for later entrants.
            string startTime = DateTime.Now.ToShortTimeString();
            ServerMessage Message = new ServerMessage("Er");
            Message.AddStringWithBreak(this.User.Id.ToString());
            Message.AddStringWithBreak(this.User.UserName);
            Message.AddStringWithBreak(roomId.ToString());
            Message.AddInt(categoryId);
            Message.AddStringWithBreak(title);
            Message.AddStringWithBreak(description);
            Message.AddStringWithBreak(startTime);
            Message.AddInt(tags.Count);
            foreach (string tag in tags)
            {
                Message.AddStringWithBreak(tag);
            }
            this.SendMessage(Message);
            RoomEvent roomEvent = new RoomEvent();
            roomEvent.RoomId = roomId;
            roomEvent.CategoryId = categoryId;
            roomEvent.Title = title;
            roomEvent.Description = description;
            roomEvent.Tags = tags;
            roomEvent.StartTime = startTime;
            RoomEvent.Events.Add(roomEvent);
        }

        /// <summary>
        /// Whisper: the first word names the receiver and the text is everything after the
        /// following space. When GetHabboForName finds the receiver, the same packet goes to the
        /// sender and the receiver; otherwise nothing is sent. A line without a space makes
        /// Substring throw.
        /// </summary>
        internal void Whisp()
        {
            string whisper = this.User.ActualClientMessage.GetNextString();
            string receiver = whisper.Split(new char[] { ' ' })[0];
            string whispContent = whisper.Substring(receiver.Length + 1);
            Habbo habboForName = StaticGame.GetHabboForName(receiver);
            if (habboForName != null)
            {
                ServerMessage Message = new ServerMessage("@Y");
                Message.AddInt(this.User.VirtualId);
                Message.AddStringWithBreak(whispContent);
                Message.AddBoolean(false);
                this.User.SendMessage(Message);
                habboForName.SendMessage(Message);
            }
        }

        /// <summary>
        /// Handles a click on a room item unless the user is frozen. It first fires every
        /// state-changed wired trigger that lists the item, then acts by interactor: drinks toggle,
        /// music players open the disk list, gates open or close, and "default" items branch into
        /// banzai counters, freeze counters and tiles, wired settings dialogs or a plain 0/1
        /// toggle.
        /// </summary>
        internal void ClickOnFurni()
        {
            if (this.User.IsFreeze)
            {
                return;
            }
            RoomsData room = RoomsData.Rooms[this.User.CurrentRoomId];
            int StateMode;
            RoomItem Furni;
            try
            {
                // Normal form is two VL64 values, item id and state mode; if that fails, the body
                // minus header and last character is read as the id with mode 0.
                string[] vL64Vars = new AnalyzeMessages().SepareOnVL64Vars(this.User.ActualPacket.Substring(2));
                Furni = RoomItem.RegisteredItems[HabboEncode.decodeVL64(vL64Vars[0])];
                StateMode = HabboEncode.decodeVL64(vL64Vars[1]);
            }
            catch
            {
                string str8 = this.User.ActualPacket.Substring(2, this.User.ActualPacket.Length - 3);
                int itemId = HabboEncode.decodeVL64(str8);
                Furni = RoomItem.RegisteredItems[itemId];
                StateMode = 0;
            }
            // These triggers fire before any permission check and before the item's own action.
            foreach (RoomItem Item in room.FloorItems)
            {
                if (Item.GetBaseItem().Name == "wf_trg_state_changed")
                {
                    if (Item.WiredItems.Contains(Furni.Id))
                    {
                        Item.ExtraData = "1";
                        Item.UpdateState(User);

                        foreach (RoomItem Item2 in GetItemsForXY(Item.X, Item.Y))
                        {
                            new WiredEffects(Item2, User).DoWiredEffects();
                        }
                    }
                }
            }
            // Drinks flip between "0" and "1", empty counting as "0"; icecream items also make the
            // user carry item 4.
            if (Furni.GetBaseItem().FurniInteractor == "drinks")
            {
                if (Furni.ExtraData == "") Furni.ExtraData = "0";

                if (Furni.ExtraData == "0") Furni.ExtraData = "1";
                else if (Furni.ExtraData == "1") Furni.ExtraData = "0";
                Furni.UpdateState(this.User);
                if (Furni.GetBaseItem().Name.Contains("icecream"))
                {
                    this.User.CarryItem(4);
                }
            }
            else if (Furni.GetBaseItem().FurniInteractor == "musicplayer")
            {
                // Only the owner or rank 8 and up opens the disk list.
                if ((room.OwnerId == this.User.Id) || this.User.Rank >= 8)
                {
                    new JukeBox(this.User).ShowMyDisk();
                }
            }
            else if (Furni.GetBaseItem().FurniInteractor == "default")
            {
                if (this.User.QuestType.Contains("SWITCH_ITEM_STATE"))
                {
                    this.User.UpdateQuest(1, 12);
                }
                // Banzai counter, for the owner or rank 8 and up. Mode 1 pauses a running counter,
                // resumes a paused game with a new counter thread, or otherwise marks the game on
                // and starts it when ExtraData's time is above 0; mode 2 cycles the time.
                if (Furni.GetBaseItem().Name.Contains("bb_"))
                {
                    if ((room.OwnerId == this.User.Id) || this.User.Rank >= 8)
                    {
                        if (Furni.GetBaseItem().Name.Contains("counter"))
                        {
                            if (Furni.ExtraData == "") Furni.ExtraData = "0";

                            if (StateMode == 1)
                            {
                                // A counter thread registered for this item means the game is
                                // running, so this click aborts it and pauses.
                                if (StaticGame.CounterSystem.ContainsKey(Furni.Id))
                                {
                                    Thread thread = StaticGame.CounterSystem[Furni.Id];
                                    thread.Abort();
                                    thread = null;
                                    StaticGame.CounterSystem.Remove(Furni.Id);
                                    room.BattlePause = true;
                                }
                                else
                                {
                                    // A game that is on and paused resumes with a new counter
                                    // thread and the pause cleared.
                                    if (room.BattleOnGame && room.BattlePause)
                                    {
                                        var battleBanzaiClass = new BattleBanzai(Furni, room.FloorItems, User, room, this);
                                        Thread thread = new Thread(battleBanzaiClass.StartCounter);
                                        StaticGame.CounterSystem.Add(Furni.Id, thread);
                                        thread.Start();
                                        Thread.Sleep(1);
                                        room.BattlePause = false;
                                    }
                                    else
                                    {
                                        // BattleOnGame is set even when the time is 0, in which
                                        // case no counter starts.
                                        room.BattleOnGame = true;
                                        int time = int.Parse(Furni.ExtraData);
                                        if (time > 0)
                                        {
                                            var battleBanzaiClass = new BattleBanzai(Furni, room.FloorItems, User, room, this);
                                            battleBanzaiClass.StartGame();
                                            Thread thread = new Thread(battleBanzaiClass.StartCounter);
                                            StaticGame.CounterSystem.Add(Furni.Id, thread);
                                            thread.Start();
                                            Thread.Sleep(1);
                                        }
                                    }
                                }
                            }
                            else if (StateMode == 2)
                            {
                                if (Furni.ExtraData == "") Furni.ExtraData = "0";

                                int seconds = int.Parse(Furni.ExtraData);

                                // Time cycles 0, 30, 60, 120, 180, 300, 600 and back to 0; any
                                // other value restarts at 0, so "45" becomes "0".
                                if (seconds == 0)
                                    seconds = 30;
                                else if (seconds == 30)
                                    seconds = 60;
                                else if (seconds == 60)
                                    seconds = 120;
                                else if (seconds == 120)
                                    seconds = 180;
                                else if (seconds == 180)
                                    seconds = 300;
                                else if (seconds == 300)
                                    seconds = 600;
                                else if (seconds == 600)
                                    seconds = 0;
                                else
                                    seconds = 0;

                                Furni.ExtraData = seconds.ToString();
                                Furni.UpdateState(User);
                            }
                        }
                    }
                }
                else if (Furni.GetBaseItem().Name.Contains("es_"))
                {
                    if ((room.OwnerId == this.User.Id) || this.User.Rank >= 8)
                    {
                        // Freeze counter: the same pause, resume and start logic as the banzai
                        // counter, using Freeze and the room's FreezePause and FreezeOnGame flags.
                        if (Furni.GetBaseItem().Name.Contains("counter"))
                        {
                            if (User.CurrentRoom().OwnerId != User.Id && User.Rank <= 7)
                                return;

                            if (Furni.ExtraData == "") Furni.ExtraData = "0";

                            if (StateMode == 1)
                            {
                                if (StaticGame.CounterSystem.ContainsKey(Furni.Id))
                                {
                                    Thread thread = StaticGame.CounterSystem[Furni.Id];
                                    thread.Abort();
                                    thread = null;
                                    StaticGame.CounterSystem.Remove(Furni.Id);
                                    room.FreezePause = true;
                                }
                                else
                                {
                                    if (room.FreezeOnGame && room.FreezePause)
                                    {
                                        Freeze freezeClass = new Freeze(Furni, room.FloorItems, User, room, this);
                                        Thread thread = new Thread(freezeClass.StartCounter);
                                        StaticGame.CounterSystem.Add(Furni.Id, thread);
                                        thread.Start();
                                        Thread.Sleep(1);
                                        room.FreezePause = false;
                                    }
                                    else
                                    {
                                        room.FreezeOnGame = true;
                                        int time = int.Parse(Furni.ExtraData);
                                        if (time > 0)
                                        {

                                            Freeze freezeClass = new Freeze(Furni, room.FloorItems, User, room, this);
                                            freezeClass.StartGame();
                                            Thread thread = new Thread(freezeClass.StartCounter);
                                            StaticGame.CounterSystem.Add(Furni.Id, thread);
                                            thread.Start();
                                            Thread.Sleep(1);
                                        }
                                    }
                                }
                            }
                            else if (StateMode == 2)
                            {
                                // Same time cycle as the banzai counter.
                                int seconds = int.Parse(Furni.ExtraData);

                                if (seconds == 0)
                                    seconds = 30;
                                else if (seconds == 30)
                                    seconds = 60;
                                else if (seconds == 60)
                                    seconds = 120;
                                else if (seconds == 120)
                                    seconds = 180;
                                else if (seconds == 180)
                                    seconds = 300;
                                else if (seconds == 300)
                                    seconds = 600;
                                else if (seconds == 600)
                                    seconds = 0;
                                else
                                    seconds = 0;

                                Furni.ExtraData = seconds.ToString();
                                Furni.UpdateState(User);
                            }
                        }
                    }
                    // During a freeze game, clicking a tile, or a box that is no longer "0",
                    // throws a ball.
                    if (room.FreezeOnGame)
                    {
                        if (Furni.ExtraData == "") Furni.ExtraData = "0";

                        if (Furni.GetBaseItem().Name.Contains("tile") || (Furni.GetBaseItem().Name.Contains("box") && Furni.ExtraData != "0"))
                        {
                            // A box click is redirected to the es_tile on its square; without one
                            // the click is ignored.
                            if (Furni.GetBaseItem().Name == "es_box")
                            {
                                bool tile = false;
                                foreach (RoomItem Item in GetItemsForXY(Furni.X, Furni.Y))
                                {
                                    if (Item.GetBaseItem().Name == "es_tile")
                                    {
                                        tile = true;
                                        Furni = Item;
                                    }
                                }

                                if (!tile)
                                    return;
                            }

                            // Only users wearing effects 40 to 43 or 49 to 52 may throw.
                            if (User.CurrentEffect != 40 && User.CurrentEffect != 41 &&
                                User.CurrentEffect != 42 && User.CurrentEffect != 43 &&
                                User.CurrentEffect != 49 && User.CurrentEffect != 50 &&
                                User.CurrentEffect != 51 && User.CurrentEffect != 52)

                                return;

                            // One ball is spent; TileToFreeze is set right before the thread that
                            // reads it starts, and any freeze thread already running for this tile
                            // is aborted and replaced.
                            if (this.User.FreezeBalls > 0)
                            {
                                this.User.FreezeBalls--;
                                TileToFreeze = Furni;

                                if (StaticGame.FreezeSystem.ContainsKey(Furni.Id))
                                {
                                    Thread thread = StaticGame.FreezeSystem[Furni.Id];
                                    StaticGame.FreezeSystem.Remove(Furni.Id);
                                    thread.Abort();
                                }

                                Thread Th = new Thread(this.FreezeTiles);
                                Th.Start();
                                StaticGame.FreezeSystem.Add(Furni.Id, Th);
                            }
                        }
                    }
                }
                else if (Furni.GetBaseItem().Name.StartsWith("wf_"))
                {
                    if ((room.OwnerId == this.User.Id) || this.User.Rank >= 8)
                    {
                        // Wired settings dialogs, for the owner or rank 8 and up. Each writes the
                        // item's sprite id and item id with either WiredString or fixed strings;
                        // timed settings send WiredString milliseconds divided by 500.
                        if (Furni.GetBaseItem().Name.Contains("trg_enter_room"))
                        {
                            ServerMessage Message = new ServerMessage("JJ");
                            Message.AddInt(0);
                            Message.AddInt(5);
                            Message.AddInt(0);
                            Message.AddInt(Furni.GetBaseItem().SpriteId);
                            Message.AddInt(Furni.Id);
                            Message.AddStringWithBreak(Furni.WiredString);
                            Message.AddInt(0);
                            Message.AddInt(0);
                            Message.AddInt(7);
                            Message.AddInt(0);
                            Message.AddStringWithBreak("");
                            this.User.SendMessage(Message);
                        }
                        else if (Furni.GetBaseItem().Name.Contains("wf_act_show_message"))
                        {
                            ServerMessage Message = new ServerMessage("JK");
                            Message.AddBoolean(false);
                            Message.AddInt(5);
                            Message.AddInt(0);
                            Message.AddInt(Furni.GetBaseItem().SpriteId);
                            Message.AddInt(Furni.Id);
                            Message.AddStringWithBreak(Furni.WiredString);
                            Message.AddInt(0);
                            Message.AddInt(0);
                            Message.AddInt(7);
                            Message.AddInt(0);
                            Message.AddStringWithBreak("");
                            this.User.SendMessage(Message);
                        }
                        else if (Furni.GetBaseItem().Name.Contains("wf_act_teleport_to"))
                        {
                            ServerMessage Message = new ServerMessage("JK");
                            Message.AddBoolean(false);
                            Message.AddInt(5);
                            Message.AddInt(Furni.WiredItems.Count);
                            foreach (int num in Furni.WiredItems) { Message.AddInt(num); }
                            Message.AddInt(Furni.GetBaseItem().SpriteId);
                            Message.AddInt(Furni.Id);
                            Message.AddStringWithBreak("HHPBHH");
                            Message.AddStringWithBreak("HHPBHH");
                            this.User.SendMessage(Message);
                        }
                        else if (Furni.GetBaseItem().Name.Contains("wf_trg_walks_on_furni"))
                        {
                            ServerMessage Message = new ServerMessage("JJ");
                            Message.AddBoolean(false);
                            Message.AddInt(5);
                            Message.AddInt(Furni.WiredItems.Count);
                            foreach (int num in Furni.WiredItems) { Message.AddInt(num); }
                            Message.AddInt(Furni.GetBaseItem().SpriteId);
                            Message.AddInt(Furni.Id);
                            Message.AddStringWithBreak("HHIH");
                            Message.AddStringWithBreak("HHIH");
                            this.User.SendMessage(Message);
                        }
                        else if (Furni.GetBaseItem().Name.Contains("wf_trg_walks_off_furni"))
                        {
                            ServerMessage Message = new ServerMessage("JJ");
                            Message.AddBoolean(false);
                            Message.AddInt(5);
                            Message.AddInt(Furni.WiredItems.Count);
                            foreach (int num in Furni.WiredItems) { Message.AddInt(num); }
                            Message.AddInt(Furni.GetBaseItem().SpriteId);
                            Message.AddInt(Furni.Id);
                            Message.AddStringWithBreak("HHIH");
                            Message.AddStringWithBreak("HHIH");
                            this.User.SendMessage(Message);
                        }
                        else if (Furni.GetBaseItem().Name.ToLower() == "wf_trg_game_ends")
                        {
                            ServerMessage Message = new ServerMessage("JJ");
                            Message.AddBoolean(false);
                            Message.AddInt(5);
                            Message.AddInt(0);
                            Message.AddInt(Furni.GetBaseItem().SpriteId);
                            Message.AddInt(Furni.Id);
                            Message.AddStringWithBreak("HHPBH");
                            Message.AddStringWithBreak("HHPBH");
                            this.User.SendMessage(Message);
                        }
                        else if (Furni.GetBaseItem().Name.ToLower() == "wf_trg_game_starts")
                        {
                            ServerMessage Message = new ServerMessage("JJ");
                            Message.AddBoolean(false);
                            Message.AddInt(5);
                            Message.AddInt(0);
                            Message.AddInt(Furni.GetBaseItem().SpriteId);
                            Message.AddInt(Furni.Id);
                            Message.AddStringWithBreak("HHPBH");
                            Message.AddStringWithBreak("HHPBH");
                            this.User.SendMessage(Message);
                        }
                        else if (Furni.GetBaseItem().Name == "wf_act_toggle_state")
                        {
                            ServerMessage Message = new ServerMessage("JK");
                            Message.AddBoolean(false);
                            Message.AddInt(5);
                            Message.AddInt(Furni.WiredItems.Count);
                            foreach (int num in Furni.WiredItems) { Message.AddInt(num); }
                            Message.AddInt(Furni.GetBaseItem().SpriteId);
                            Message.AddInt(Furni.Id);
                            Message.AddString("HHH");

                            // WiredString "2000" is sent as 4; an empty one sends 0.
                            if (Furni.WiredString != "") Message.AddInt(int.Parse(Furni.WiredString) / 500);
                            else Message.AddInt(0);

                            Message.AddStringWithBreak("H");
                            Message.AddString("HHH");

                            if (Furni.WiredString != "") Message.AddInt(int.Parse(Furni.WiredString) / 500);
                            else Message.AddInt(0);

                            Message.AddStringWithBreak("H");

                            this.User.SendMessage(Message);
                        }
                        else if (Furni.GetBaseItem().Name == "wf_trg_state_changed")
                        {
                            ServerMessage Message = new ServerMessage("JJ");
                            Message.AddBoolean(false);
                            Message.AddInt(5);
                            Message.AddInt(Furni.WiredItems.Count);
                            foreach (int num in Furni.WiredItems) { Message.AddInt(num); }
                            Message.AddInt(Furni.GetBaseItem().SpriteId);
                            Message.AddInt(Furni.Id);
                            Message.AddStringWithBreak("HHPAH");
                            Message.AddStringWithBreak("HHPAH");
                            this.User.SendMessage(Message);
                        }
                        else if (Furni.GetBaseItem().Name.ToLower() == "wf_trg_says_something")
                        {
                            ServerMessage Message = new ServerMessage("JJ");
                            Message.AddBoolean(false);
                            Message.AddInt(5);
                            Message.AddInt(0);
                            Message.AddInt(Furni.GetBaseItem().SpriteId);
                            Message.AddInt(Furni.Id);
                            Message.AddStringWithBreak(Furni.WiredString);
                            this.User.SendMessage(Message);
                        }
                        else if (Furni.GetBaseItem().Name == "wf_trg_periodically")
                        {
                            ServerMessage Message = new ServerMessage("JJ");
                            Message.AddBoolean(false);
                            Message.AddInt(5);
                            Message.AddInt(0);
                            Message.AddInt(Furni.GetBaseItem().SpriteId);
                            Message.AddInt(Furni.Id);
                            Message.AddInt(1);

                            if (Furni.WiredString != "") Message.AddInt(int.Parse(Furni.WiredString) / 500);
                            else Message.AddInt(0);

                            Message.AddStringWithBreak("HRAH");
                            Message.AddInt(1);

                            if (Furni.WiredString != "") Message.AddInt(int.Parse(Furni.WiredString) / 500);
                            else Message.AddInt(0);

                            Message.AddStringWithBreak("HRAH");
                            this.User.SendMessage(Message);
                        }
                        else if (Furni.GetBaseItem().Name.Contains("wf_act_move_rotate"))
                        {
                            ServerMessage Message = new ServerMessage("JK");
                            Message.AddBoolean(false);
                            Message.AddInt(5);
                            Message.AddInt(Furni.WiredItems.Count);
                            foreach (int num in Furni.WiredItems) { Message.AddInt(num); }
                            Message.AddInt(Furni.GetBaseItem().SpriteId);
                            Message.AddInt(Furni.Id);
                            Message.AddInt(2);
                            // WiredString "a|b|ms" is sent as a, b, 0, 4 and ms / 500, twice:
                            // "1|2|1000" gives 1, 2, 0, 4, 2. Without "|" fixed strings are sent.
                            if (Furni.WiredString.Contains("|"))
                            {
                                String[] SplitContent = Furni.WiredString.Split('|');
                                Message.AddInt(int.Parse(SplitContent[0]));
                                Message.AddInt(int.Parse(SplitContent[1]));
                                Message.AddInt(0);
                                Message.AddInt(4);
                                Message.AddInt(int.Parse(SplitContent[2]) / 500);
                                Message.AddStringWithBreak("H");
                                Message.AddInt(2);
                                Message.AddInt(int.Parse(SplitContent[0]));
                                Message.AddInt(int.Parse(SplitContent[1]));
                                Message.AddInt(0);
                                Message.AddInt(4);
                                Message.AddInt(int.Parse(SplitContent[2]) / 500);
                                Message.AddStringWithBreak("H");
                            }
                            else
                            {
                                Message.AddStringWithBreak("HHHPAHH");
                                Message.AddStringWithBreak("JHHHPAHH");
                            }
                            this.User.SendMessage(Message);
                        }
                        else if (Furni.GetBaseItem().Name == "wf_floor_switch1")
                        {
                            // The switch toggles only when the user's position equals the item's
                            // SquareBehind, SquareDer or SquareIzq, compared with Coord's !=
                            // operator.
                            Coord squareFront = new Coord(User.X, User.Y);

                            if (Furni.SquareBehind != squareFront && Furni.SquareDer != squareFront && Furni.SquareIzq != squareFront && Furni.SquareDer != squareFront)
                                return;

                            if (Furni.ExtraData == "") Furni.ExtraData = "0";
                            if (Furni.ExtraData == "0") Furni.ExtraData = "1";
                            else if (Furni.ExtraData == "1") Furni.ExtraData = "0";
                            Furni.UpdateState(User);
                        }
                    }
                }
                else
                {
                    // Any other "default" item flips "0" and "1"; empty becomes "0" then "1", and
                    // other values stay as they are but are still sent.
                    if (Furni.ExtraData == "") Furni.ExtraData = "0";

                    if (Furni.ExtraData == "0") Furni.ExtraData = "1";
                    else if (Furni.ExtraData == "1") Furni.ExtraData = "0";
                    Furni.UpdateState(this.User);
                }
            }
            else if (Furni.GetBaseItem().FurniInteractor == "gate")
            {
                // "1" becomes "0" and every other value becomes "1".
                string ExtraData = "1";
                if (Furni.ExtraData == "1")
                    ExtraData = "0";
                // The new state is sent to the room and the matrix rebuilt; IsItemOnXY treats a
                // gate at "1" as passable.
                Furni.IsModify = true;
                Furni.ExtraData = ExtraData;
                ServerMessage Message = new ServerMessage("AX");
                Message.AddStringWithBreak(Furni.Id.ToString());
                Message.AddStringWithBreak(Furni.ExtraData);
                SendMessage(Message);

                GenerateMatrix();
            }
        }
    }
}
