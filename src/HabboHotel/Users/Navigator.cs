/*
 * Builds the navigator's room listings, room creation and favourites replies for one user, reading
 * requests from that user's current message and sending ServerMessage replies back to them.
 * Listings pick rooms from the shared RoomsData.AllRoom list and from RoomEvent data, then write a
 * count followed by one entry per room through SerializeRoom or SerializeEvent. Most listing
 * replies use the 'GC' header and end with a trailing zero int. Room creation and favourite
 * changes also update in-memory user or room data and add an SQL statement to
 * Updater.SQLStoExecute.
 */
using System;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using Blizzard;

namespace Blizzard.HabboHotel.Users
{
    internal class Navigator
    {
        /// <summary>
        /// The user whose messages the handlers read and to whom every reply is sent.
        /// </summary>
        internal Habbo User;

        internal Navigator(Habbo cUser)
        {
            User = cUser;
        }
        /// <summary>
        /// Sends 'GD' with pairs of room id and tag: each tagged room contributes the first of its
        /// tags not already taken by an earlier room, so every tag appears at most once. Example:
        /// rooms 1 [a,b] and 2 [a,c] give (1,a) and (2,c).
        /// </summary>
        internal void GetSearchRooms()
        {
            ServerMessage GetSearch = new ServerMessage("GD");
            Dictionary<int, string> mRooms = new Dictionary<int, string>();
            foreach (RoomsData Rooms in RoomsData.AllRoom)
            {
                if (Rooms.TagList.Count > 0)
                {
                    foreach (string tag in Rooms.TagList)
                    {
                        if (!mRooms.ContainsValue(tag))
                        {
                            mRooms.Add(Rooms.Id, tag);
                            break;
                        }
                    }
                }
            }

            foreach (KeyValuePair<int, string> kvp in mRooms)
            {
                GetSearch.AddInt(kvp.Key);
                GetSearch.AddStringWithBreak(kvp.Value);
            }

            User.SendMessage(GetSearch);
        }
        /// <summary>
        /// If the search text exactly equals a registered user name, that user's rooms are listed;
        /// otherwise rooms whose name and events whose title contain the text match,
        /// case-sensitively through string.Contains.
        /// </summary>
        internal void SearchByName()
        {
            string search = User.ActualClientMessage.GetNextString();
            ServerMessage search_result = new ServerMessage("GC");
            search_result.AddStringWithBreak("PB");
            List<RoomsData> mRooms = new List<RoomsData>();
            List<RoomEvent> mRoomsEvents = new List<RoomEvent>();
            bool is_perfil = false;
            foreach (UsersData user in UsersData.UsersRegistered)
            {
                if (user.UserName == search)
                    is_perfil = true;
            }
            if (is_perfil)
            {
            foreach (RoomsData room in RoomsData.AllRoom)
                {
                    // A room running an event is matched only through its event, never as a plain
                    // room, so it is listed once, as an event entry.
                    if(RoomEvent.HasEvent(room.Id))//if is part of a event
                    {
                        RoomEvent current_event = RoomEvent.GetEventForRoom(room.Id);
                        if (room.OwnerName == search)
                            mRoomsEvents.Add(current_event);
                        continue;//found already
                    }
                    if (room.OwnerName == search)
                        mRooms.Add(room);
                }
            }
            else
            {
                foreach (RoomsData r in RoomsData.AllRoom)
                {
                    if(RoomEvent.HasEvent(r.Id))//if is part of a event
                    {
                        RoomEvent current_event = RoomEvent.GetEventForRoom(r.Id);
                        if (current_event.Title.Contains(search))
                            mRoomsEvents.Add(current_event);
                        continue;//found already
                    }
                    if (r.Name.Contains(search))
                        mRooms.Add(r);
                }
            }
            // The count covers plain rooms and events together; plain rooms are written first,
            // then events with their room looked up by RoomId.
            search_result.AddInt(mRooms.Count + mRoomsEvents.Count);

            foreach (RoomsData room in mRooms)
            {
                this.SerializeRoom(search_result,room);
            }
            foreach (RoomEvent e in mRoomsEvents)
            {
                this.SerializeEvent(search_result, RoomsData.Rooms[e.RoomId], e);
            }

            search_result.AddInt(0);
            User.SendMessage(search_result);
        }
        /// <summary>
        /// Matches rooms and events whose tag lists contain the exact search text. Unlike
        /// SearchByName, rooms with events are not skipped, so a room whose own tags and event tags
        /// both match is listed twice.
        /// </summary>
        internal void SearchByTag()
        {
            string search = User.ActualClientMessage.GetNextString();
            ServerMessage search_result = new ServerMessage("GC");
            search_result.AddStringWithBreak("PB");
            List<RoomsData> mRooms = new List<RoomsData>();
            List<RoomEvent> mRoomsEvents = new List<RoomEvent>();

            foreach (RoomsData room in RoomsData.AllRoom)
            {
                if (room.TagList.Contains(search))
                       mRooms.Add(room);
            }
            foreach (RoomEvent revent in RoomEvent.Events)
            {
                if (revent.Tags.Contains(search))
                    mRoomsEvents.Add(revent);
            }
            search_result.AddInt(mRooms.Count + mRoomsEvents.Count);

            foreach (RoomsData room in mRooms)
            {
                this.SerializeRoom(search_result, room);
            }
            foreach (RoomEvent e in mRoomsEvents)
            {
                this.SerializeEvent(search_result, RoomsData.Rooms[e.RoomId], e);
            }

            search_result.AddInt(0);
            User.SendMessage(search_result);
        }
        internal void GetPublics()
        {
        }
        /// <summary>
        /// Replies 'H@' with true plus the limit when one more owned room would exceed MaxRooms,
        /// else false. Example: MaxRooms 5 and 5 owned rooms gives 6 &gt; 5, so true and 5 are
        /// sent; with 4 owned it sends false.
        /// </summary>
        internal void CanCreateRoom()
        {
            List<RoomsData> UsersRoom = new List<RoomsData>();
            foreach(RoomsData r in RoomsData.AllRoom)
            {
                if (r.OwnerId == User.Id)
                    UsersRoom.Add(r);
            }
            UsersData userdata = UsersData.UsersRegister[User.Id];
            ServerMessage Message = new ServerMessage("H@");//User can not create room
            if (UsersRoom.Count + 1 > userdata.MaxRooms)
            {
                Message.AddBoolean(true);
                Message.AddInt(userdata.MaxRooms);
            }
            else
                Message.AddBoolean(false);
            User.SendMessage(Message);

        }
        /// <summary>
        /// Name and model are escaped for the INSERT, null becoming empty, while the in-memory room
        /// gets the raw values under id GetLastId() + 1, the id sent back in '@{' with the name.
        /// </summary>
        internal void CreateNewRoom()
        {
            string RoomName = User.ActualClientMessage.GetNextString();
            string model_name = User.ActualClientMessage.GetNextString();
            Updater.SQLStoExecute.Add("INSERT INTO rooms (id, ownerid, name, description, state, maxusers, score, category, tags, model, public_room, icon_bg, icon_fg, wall, floor, landscape) VALUES (NULL , '" + User.Id + "', '" + MySqlHelper.EscapeString(RoomName ?? "") + "', '', '0', '10', '0', '0', '', '" + MySqlHelper.EscapeString(model_name ?? "") + "', '0', '0', '0', 0, 0 ,'0.0');");
            int room_id = RoomsData.GetLastId() + 1;
            RoomsData.AddNewRoom(room_id,User.Id,RoomName,model_name);
            ServerMessage crear = new ServerMessage("@{");
            crear.AddInt(room_id);
            crear.AddStringWithBreak(RoomName);
            User.SendMessage(crear);
        }
        /// <summary>
        /// Replies 'GF' with one room's details; an unknown room id sends nothing. The two ints
        /// after the id are read only to move past them.
        /// </summary>
        internal void GetRoomInfo()
        {
            int RoomId = User.ActualClientMessage.GetNextInt();
            int unknown_1 = User.ActualClientMessage.GetNextInt(); // 1
            int unknown_2 = User.ActualClientMessage.GetNextInt(); // 0

            if (RoomsData.Rooms.ContainsKey(RoomId))
            {
                RoomsData RoomData = RoomsData.Rooms[RoomId];

                ServerMessage room = new ServerMessage("GF");
                room.AddBoolean(false);

                room.AddInt(RoomData.Id);     // Room ID
                room.AddBoolean(false);
                room.AddStringWithBreak(RoomData.Name);             // Room Name
                room.AddStringWithBreak(RoomData.OwnerName);           // Owner Name
                room.AddInt(RoomData.State);                // Room State
                room.AddInt(RoomData.CurrentUsersInRoom);   // Users Count
                room.AddInt(RoomData.MaxUsers);             // Max Users

                room.AddStringWithBreak(RoomData.Description);       // Description
                room.AddInt(0);                         // Trade (0-disabled,1-allowed,2-error)
                // Category 3 is written here as int 1 or 0, where SerializeRoom writes a boolean
                // in this slot.
                if (RoomData.Category == 3)
                    room.AddInt(1);
                else
                    room.AddInt(0);

                room.AddInt(8228);
                room.AddInt(RoomData.Category);                 // category of the room

                room.AddStringWithBreak("");                // Password

                room.AddInt(RoomData.TagList.Count);                // Tags Count
                foreach (string Tag in RoomData.TagList)
                {
                    room.AddStringWithBreak(Tag);
                }
                room.AddInt(RoomData.IconBackground);               // background
                room.AddInt(RoomData.IconForeground);               // foreground
                room.AddInt(RoomData.Icons.Count);      // items for back and fore
                if (RoomData.Icons.Count > 0)
                {
                    foreach (KeyValuePair<int, int> kvp in RoomData.Icons)
                    {
                        room.AddInt(kvp.Key);
                        room.AddInt(kvp.Value);
                    }
                }

                room.AddBoolean(false);
                room.AddBoolean(true);

                User.SendMessage(room);
            }
        }
        /// <summary>
        /// Lists occupied rooms by Score, highest first, counting down from the top score to 1 and
        /// adding the rooms with each score. Example: occupied rooms scoring 3, 1 and 3 give bigger
        /// = 3; pass 3 adds both 3s, pass 2 none, pass 1 the 1. Occupied rooms scoring 0 or less
        /// are never added.
        /// </summary>
        internal void GetRoomsForScore()
        {
            ServerMessage message_Nav = new ServerMessage("GC");
            message_Nav.AddStringWithBreak("QA");

            List<RoomsData> ForRoom = new List<RoomsData>();
            List<RoomsData> AcRoom = new List<RoomsData>();
            int bigger = 0;
            foreach (RoomsData Room in RoomsData.AllRoom)
            {
                if (Room.CurrentUsersInRoom > 0)
                {
                    if (Room.Score > bigger)
                        bigger = Room.Score;
                    ForRoom.Add(Room);
                }
            }
            for (int x = 0; bigger != x;bigger-- )//cycle to add organized
            {
                foreach (RoomsData Room in ForRoom)
                {
                    if (Room.Score == bigger)
                        AcRoom.Add(Room);
                }
            }
            message_Nav.AddInt(AcRoom.Count);
            foreach (RoomsData Room in AcRoom)
            {
                this.SerializeRoom(message_Nav, Room);
            }
            message_Nav.AddInt(0);
            User.SendMessage(message_Nav);
        }
        internal void GetAllRooms()
        {
            ServerMessage message_Nav = new ServerMessage("GC");
            message_Nav.AddStringWithBreak("QA");
            // The category arrives as text: -1 lists all rooms, 0 maps to category 8, anything
            // else goes to GetRoomsForCategory; int.Parse throws on non-numeric text.
            int CategoryId = int.Parse(User.ActualClientMessage.GetNextString());
            List<RoomsData> ForRoom = new List<RoomsData>();
            if (CategoryId == -1)
                ForRoom = RoomsData.AllRoom;
            else if (CategoryId == 0)
                ForRoom = RoomsData.GetRoomsForCategory(8);
            else
                ForRoom = RoomsData.GetRoomsForCategory(CategoryId);
            // Only occupied rooms are listed, sorted by current user count highest first with the
            // same countdown as GetRoomsForScore; ties keep their ForRoom order.
            List<RoomsData> Occupied = new List<RoomsData>();
            List<RoomsData> AcRoom = new List<RoomsData>();
            int bigger = 0;

            foreach (RoomsData Room in ForRoom)
            {
                if (Room.CurrentUsersInRoom > 0)
                {
                    if (Room.CurrentUsersInRoom > bigger)
                        bigger = Room.CurrentUsersInRoom;
                    Occupied.Add(Room);
                }
            }
            for (int x = 0; bigger != x; bigger--)//cycle to add organized
            {
                foreach (RoomsData Room in Occupied)
                {
                    if (Room.CurrentUsersInRoom == bigger)
                        AcRoom.Add(Room);
                }
            }
            message_Nav.AddInt(AcRoom.Count);
            foreach (RoomsData Room in AcRoom)
            {
                this.SerializeRoom(message_Nav, Room);
            }
            message_Nav.AddInt(0);
            User.SendMessage(message_Nav);
        }
        /// <summary>
        /// Here the category id is written before the 'PC' tag, unlike the other 'GC' replies,
        /// which start with the tag.
        /// </summary>
        internal void GetEvents()
        {
            int CategoryId = int.Parse(User.ActualClientMessage.GetNextString());

            ServerMessage message_Nav = new ServerMessage("GC");
            message_Nav.AddInt(CategoryId);
            message_Nav.AddStringWithBreak("PC");
            List<RoomEvent> ForRoom = RoomEvent.GetEventsForCategory(CategoryId);
            message_Nav.AddInt(ForRoom.Count);
            foreach (RoomEvent RoomE in ForRoom)
            {
                this.SerializeEvent(message_Nav, RoomsData.Rooms[RoomE.RoomId], RoomE);
            }
            message_Nav.AddInt(0);
            User.SendMessage(message_Nav);
        }
        /// <summary>
        /// Decodes the room id as VL64 from the packet's third character on, removes it from the
        /// favourites, rebuilds the stored list as ids each followed by ';' (favourites 4 and 9
        /// give 4;9;), and replies 'GK' with the id and false. The string replaces RoomFavourites
        /// in UsersRegister and is saved through Updater.SQLStoExecute.
        /// </summary>
        internal void DeleteFromFavourites()
        {
            int RoomId = HabboEncode.decodeVL64(User.ActualPacket.Substring(2));
            User.FavouriteRooms.Remove(RoomId);
            string ForSave = "";
            foreach (int r in User.FavouriteRooms)
            {
                if (r == RoomId)
                    continue;//Dont add because is the room to remove
                ForSave += r.ToString() + ";";
            }
            ServerMessage Message = new ServerMessage("GK");
            Message.AddInt(RoomId);
            Message.AddBoolean(false);
            User.SendMessage(Message);
            UsersData.UsersRegister[User.Id].RoomFavourites = ForSave;
            Updater.SQLStoExecute.Add("UPDATE users SET roomfavourites = '" + ForSave + "' WHERE id = " + User.Id);
        }
        /// <summary>
        /// Same steps as the packet-reading overload, for a room id given by the caller.
        /// </summary>
        internal void DeleteFromFavourites(int RoomId)
        {
            User.FavouriteRooms.Remove(RoomId);
            string ForSave = "";
            foreach (int r in User.FavouriteRooms)
            {
                if (r == RoomId)
                    continue;//Dont add because is the room to remove
                ForSave += r.ToString() + ";";
            }
            ServerMessage Message = new ServerMessage("GK");
            Message.AddInt(RoomId);
            Message.AddBoolean(false);
            User.SendMessage(Message);
            UsersData.UsersRegister[User.Id].RoomFavourites = ForSave;
            Updater.SQLStoExecute.Add("UPDATE users SET roomfavourites = '" + ForSave + "' WHERE id = " + User.Id);
        }
        /// <summary>
        /// A room already in the favourites returns with no reply and no save. Otherwise existing
        /// ids are joined before the new one is added and it is appended with ';', so favourites 4
        /// and 9 plus room 12 store 4;9;12;.
        /// </summary>
        internal void AddToFavourites()
        {
            int RoomId = HabboEncode.decodeVL64(User.ActualPacket.Substring(2));
            if (User.FavouriteRooms.Contains(RoomId))
                return;//The room is already added...
            string ForSave = "";
            foreach (int r in User.FavouriteRooms)
                ForSave += r.ToString() + ";";
            User.FavouriteRooms.Add(RoomId);
            UsersData.UsersRegister[User.Id].RoomFavourites = ForSave + RoomId.ToString() + ";";
            ServerMessage Message = new ServerMessage("GK");
            Message.AddInt(RoomId);
            Message.AddBoolean(true);
            User.SendMessage(Message);
            Updater.SQLStoExecute.Add("UPDATE users SET roomfavourites = '" + ForSave + RoomId.ToString() + ";' WHERE id = " + User.Id);

        }
        /// <summary>
        /// Entries follow RoomsData.AllRoom order, not favourites order, and favourite ids with no
        /// room in AllRoom are dropped, so the count can be below FavouriteRooms.Count.
        /// </summary>
        internal void GetFavs()
        {
            ServerMessage GetFav = new ServerMessage("GC");
            GetFav.AddStringWithBreak("QA");
            if (User.FavouriteRooms.Count > 0)
            {
                List<RoomsData> OurFav = new List<RoomsData>();
                foreach (RoomsData Room in RoomsData.AllRoom)
                {
                    foreach (int r in User.FavouriteRooms)
                    {
                        if (Room.Id == r)
                            OurFav.Add(Room);
                        else
                            continue;
                    }
                }
                GetFav.AddInt(OurFav.Count);
                foreach (RoomsData Room in OurFav)
                {
                    this.SerializeRoom(GetFav, Room);
                }
            }
            else
            {
                GetFav.AddInt(0);
            }
            GetFav.AddInt(0);
            User.SendMessage(GetFav);
        }
        /// <summary>
        /// VisitedRooms is a ';'-separated id string; without any ';' an empty list is sent. Empty
        /// pieces are skipped and repeats kept once, so '5;7;5;' yields 5 and 7; a non-numeric
        /// piece makes int.Parse throw.
        /// </summary>
        internal void GetRecentRooms()
        {
            ServerMessage GetRecent = new ServerMessage("GC");
            GetRecent.AddStringWithBreak("QA");
            List<int> VisitedR = new List<int>();
            if (User.VisitedRooms.Contains(";"))
            {
                string[] RecentsIdList = User.VisitedRooms.Split(';');// a;c;d;f;f;w;t
                foreach (string id in RecentsIdList)
                {
                    if (id == "")
                    {
                    }
                    else
                    {
                        if (VisitedR.Contains(int.Parse(id)))
                            continue;//its already added so we continue
                        VisitedR.Add(int.Parse(id));
                    }
                }

                // As in GetFavs, results follow AllRoom order and ids with no room in AllRoom are
                // dropped.
                List<RoomsData> OurRecents = new List<RoomsData>();
                foreach (RoomsData Room in RoomsData.AllRoom)
                {
                    foreach (int Visited in VisitedR)
                    {
                        if (Room.Id == Visited)
                            OurRecents.Add(Room);
                        else
                            continue;
                    }
                }
                GetRecent.AddInt(OurRecents.Count);
                foreach (RoomsData Room in OurRecents)
                {
                    this.SerializeRoom(GetRecent, Room);
                }
            }
            else
            {
                GetRecent.AddInt(0);
            }
            GetRecent.AddInt(0);
            User.SendMessage(GetRecent);
        }
        /// <summary>
        /// Lists each room in AllRoom whose OwnerId is this user's id, in AllRoom order.
        /// </summary>
        internal void GetMyRooms()
        {
            ServerMessage GetMyRooms = new ServerMessage("GC");
            GetMyRooms.AddStringWithBreak("QA");
            List<RoomsData> SerializeR = new List<RoomsData>();
            foreach (RoomsData Room in RoomsData.AllRoom)
            {
                if (Room.OwnerId == User.Id)
                    SerializeR.Add(Room);
            }
            GetMyRooms.AddInt(SerializeR.Count);
            foreach (RoomsData Room in SerializeR)
            {
                this.SerializeRoom(GetMyRooms, Room);
            }
            GetMyRooms.AddInt(0);
            User.SendMessage(GetMyRooms);
        }
        /// <summary>
        /// Appends one room entry, or nothing for a null room. SerializeEvent shares this field
        /// order, putting the event's title, description, category, start time and tags in the
        /// name, description, category, password and tag slots.
        /// </summary>
        internal void SerializeRoom(ServerMessage Message, RoomsData Data)
        {
            if (Data == null)
                return;
            Message.AddInt(Data.Id);
            Message.AddBoolean(false);//no event on this room
            Message.AddStringWithBreak(Data.Name);
            Message.AddStringWithBreak(Data.OwnerName);//owner name
            Message.AddInt(Data.State);
            Message.AddInt(Data.CurrentUsersInRoom);
            Message.AddInt(Data.MaxUsers);
            Message.AddStringWithBreak(Data.Description);//desc of the room
            Message.AddInt(0);
            Message.AddBoolean(Data.Category == 3);
            Message.AddInt(Data.Score);
            Message.AddInt(Data.Category);//CATEGORY
            Message.AddStringWithBreak("");//contraseña
            Message.AddInt(Data.TagList.Count);
            foreach (string Tag in Data.TagList)//tags
            {
                Message.AddStringWithBreak(Tag);
            }

            Message.AddInt(Data.IconBackground); // fondo del icono
            Message.AddInt(Data.IconForeground); // fore del icono
            // Icons go out as a count, then key and value ints for each entry; with none, only the
            // zero count is written.
            Message.AddInt(Data.Icons.Count);
            if (Data.Icons.Count > 0)
            {
                foreach (KeyValuePair<int, int> kvp in Data.Icons)//if any icon...
                {
                    Message.AddInt(kvp.Key);
                    Message.AddInt(kvp.Value);
                }
            }
            Message.AddBoolean(false);
            Message.AddBoolean(true);
        }
        /// <summary>
        /// Sends 'C]' with the categories whose MinRank is at or below User.Rank; the count from
        /// CountCategoriesForMyRank has to equal the entries this loop writes. Category 8 is
        /// written as false plus caption with no id, others as true, id and caption; the reply ends
        /// with AddChar(2).
        /// </summary>
        internal void SerializeCategories()
        {
            ServerMessage List = new ServerMessage("C]");
            int Count = RoomCategory.CountCategoriesForMyRank(User.Rank);
            List.AddInt(Count);
            foreach(RoomCategory Category in RoomCategory.Categories)
            {
                if (Category.MinRank > User.Rank)
                {
                }
                else
                {
                    if (Category.Id != 8)
                    {
                        List.AddBoolean(true);
                        List.AddInt(Category.Id);
                    }
                    else
                        List.AddBoolean(false);
                    List.AddStringWithBreak(Category.Caption);
                }
            }
            List.AddChar(2);
            User.SendMessage(List);
        }
        /// <summary>
        /// The room supplies owner, state, user counts, score and icons, the event supplies the
        /// rest; Data is read without a null check.
        /// </summary>
        internal void SerializeEvent(ServerMessage Message, RoomsData Data,RoomEvent Event)
        {
            Message.AddInt(Data.Id);
            Message.AddBoolean(true);//only with events...
            Message.AddStringWithBreak(Event.Title);//Title of the event
            Message.AddStringWithBreak(Data.OwnerName);
            Message.AddInt(Data.State);
            Message.AddInt(Data.CurrentUsersInRoom);
            Message.AddInt(Data.MaxUsers);
            Message.AddStringWithBreak(Event.Description);//description of the event...
            Message.AddInt(0);
            Message.AddBoolean(Data.Category == 3);
            Message.AddInt(Data.Score);
            Message.AddInt(Event.CategoryId);
            Message.AddStringWithBreak(Event.StartTime.ToString());
            Message.AddInt(Event.Tags.Count);
            foreach (string Tag in Event.Tags)
            {
                Message.AddStringWithBreak(Tag);
            }
            Message.AddInt(Data.IconBackground);
            Message.AddInt(Data.IconForeground);
            Message.AddInt(Data.Icons.Count);
            if (Data.Icons.Count > 0)
            {
                foreach (KeyValuePair<int, int> kvp in Data.Icons)//if any icon...
                {
                    Message.AddInt(kvp.Key);
                    Message.AddInt(kvp.Value);
                }
            }
            Message.AddBoolean(false);
            Message.AddBoolean(true);
        }
    }
}
