/*
 * Serves the messenger side of one user's session: the friend list and pending requests at login,
 * sending, accepting and deleting friends, user search, following a friend into a room, private
 * chat and a friend-stream packet. Request data comes from the session's raw packet or parsed
 * client message. Each change to a friendship updates the FriendsData.AllFriends entries of both
 * users in memory and queues matching SQL text on Updater.SQLStoExecute instead of running it.
 * Online users are found in StaticGame.VirtualUser and sent ServerMessage packets. InitConsole,
 * AddFriend and UpdateMyFriends list the same friend fields in the same order.
 */
using System;
using System.Collections.Generic;


namespace Blizzard.HabboHotel.Users
{
    class HabboConsole
    {
        /// <summary>
        /// Session user that every method acts for; its Id keys FriendsData.AllFriends and
        /// UsersData.UsersRegister.
        /// </summary>
        internal Habbo User;

        internal HabboConsole(Habbo cUser)
        {
            User = cUser;
        }

        internal void InitConsole()
        {
            // The outer empty catch means a user without an AllFriends entry, or any other failure
            // outside the per-friend try, gets neither packet.
            try
            {
                FriendsData Friends = FriendsData.AllFriends[User.Id];
                BuildMessage Builder = new BuildMessage();
                ServerMessage ConsoleR = new ServerMessage("@L");
                ConsoleR.AddInt(900);
                ConsoleR.AddInt(200);
                ConsoleR.AddInt(500);
                ConsoleR.AddInt(900);
                // Categories are written as a count followed by id/name pairs, and friends as a
                // count followed by one field group per friend.
                ConsoleR.AddInt(Friends.Categories.Count);
                if (Friends.Categories.Count > 0)
                {
                    foreach (KeyValuePair<int, string> Friend in Friends.Categories)
                    {
                        ConsoleR.AddInt(Friend.Key);
                        ConsoleR.AddStringWithBreak(Friend.Value);
                    }
                }
                ConsoleR.AddInt(Friends.Friends.Count);
                if (Friends.Friends.Count > 0)
                {
                    foreach (KeyValuePair<int, int> Friend in Friends.Friends)
                    {
                        // A failure on one friend, such as an id missing from
                        // UsersData.UsersRegister, is logged and the loop moves on to the next
                        // friend.
                        try
                        {
                            int Id = Friend.Key;
                            int Category = Friend.Value;
                            UsersData Friendly = UsersData.UsersRegister[Id];
                            Habbo Vfriend = null;
                            // The live Habbo is looked up only for friends marked online, so
                            // offline friends always report not being in a room.
                            if (Friendly.IsOnline) { Vfriend = StaticGame.VirtualUser[Id]; }
                            ConsoleR.AddInt(Id);
                            ConsoleR.AddStringWithBreak(Friendly.UserName);
                            ConsoleR.AddBoolean(true);
                            ConsoleR.AddBoolean(Friendly.IsOnline);
                            if (Vfriend != null) { ConsoleR.AddBoolean(Vfriend.IsOnRoom); } else { ConsoleR.AddBoolean(false); }
                            ConsoleR.AddStringWithBreak(Friendly.Look);
                            ConsoleR.AddInt(Category);
                            ConsoleR.AddStringWithBreak(Friendly.Motto);
                            ConsoleR.AddStringWithBreak(Friendly.LastAccess);
                            ConsoleR.AddStringWithBreak(Friendly.RealName);
                            ConsoleR.AddChar(2);
                        }
                        catch (Exception ee)
                        {
                            BlizzardSystem.WriteLine("Console Error: " + ee.ToString());
                        }
                    }
                }
                // The friend list and the request list go into one BuildMessage and leave in a
                // single SendBuilder call.
                Builder.AddPacket(ConsoleR);
                ServerMessage ConsoleRq = new ServerMessage("Dz");
                // The request count is written twice, then each pending request as its id, its
                // name and the id again as text.
                ConsoleRq.AddInt(Friends.Request.Count);
                ConsoleRq.AddInt(Friends.Request.Count);
                if (Friends.Request.Count > 0)
                {
                    foreach (KeyValuePair<int, int> Friend in Friends.Request)
                    {
                        int Id = Friend.Key;
                        UsersData Friendly = UsersData.UsersRegister[Id];
                        ConsoleRq.AddInt(Friendly.Id);
                        ConsoleRq.AddStringWithBreak(Friendly.UserName);
                        ConsoleRq.AddStringWithBreak(Friendly.Id.ToString());
                    }
                }
                Builder.AddPacket(ConsoleRq);
                User.SendBuilder(Builder);
            }
            catch { }
        }

        internal void FollowFriend()
        {
            // The friend id comes from the parsed client message; an offline friend, or one not in
            // a room, gets no reply, otherwise the room's id and name are sent back.
            int Id = User.ActualClientMessage.GetNextInt();
            if (!StaticGame.VirtualUser.ContainsKey(Id)) return;
            Habbo Friend = StaticGame.VirtualUser[Id];
            if (Friend.IsOnRoom)
            {
                RoomsData Room = RoomsData.Rooms[Friend.CurrentRoomId];
                if (Room == null) return;
                ServerMessage Message = new ServerMessage("@{");
                Message.AddInt(Room.Id);
                Message.AddStringWithBreak(Room.Name);
                User.SendMessage(Message);
            }
        }

        internal void SendRequest()
        {
            FriendsData Friends = FriendsData.AllFriends[User.Id];
            // The target name is the raw packet split on '@', merged from index 2 by MergeParams,
            // with its first character dropped.
            string Data = User.ActualPacket; string[] Param = Data.Split('@');
            string Name = BlizzardSystem.MergeParams(Param, 2); Name = Name.Substring(1);
            ServerMessage ConsoleR = new ServerMessage("BD");
            UsersData Usr = null;
            // The scan has no break, so when several registered users share the name the last one
            // wins; no match returns without sending or queuing anything.
            foreach (UsersData Registered in UsersData.UsersRegistered)
            {
                if (Registered.UserName == Name) { Usr = Registered; }
            }
            if (Usr == null) return;
            ConsoleR.AddInt(User.Id);
            ConsoleR.AddStringWithBreak(User.UserName);
            ConsoleR.AddStringWithBreak(User.Id.ToString());
            FriendsData Target = FriendsData.AllFriends[Usr.Id];
            // The request is stored on the target's map under the sender's id, so a repeated
            // request does not add a second entry; the "BD" packet reaches the target only while
            // online.
            if (!Target.Request.ContainsKey(User.Id)) { Target.Request.Add(User.Id, 0); }
            if (StaticGame.VirtualUser.ContainsKey(Usr.Id))
            {
                Habbo Send = StaticGame.VirtualUser[Usr.Id];
                Send.SendMessage(ConsoleR);
            }
            // One row is queued per direction, both with category 0 and flagged as a request.
            Updater.SQLStoExecute.Add("INSERT INTO users_friends (userid, friendid, categoryid, is_request) VALUES (" + User.Id + ", " + Usr.Id + ", 0, '1');");
            Updater.SQLStoExecute.Add("INSERT INTO users_friends (userid, friendid, categoryid, is_request) VALUES (" + Usr.Id + ", " + User.Id + ", 0, '1');");
        }

        internal void AcceptFriend()
        {
            FriendsData Friends = FriendsData.AllFriends[User.Id];
            string Data = User.ActualPacket;
            // The requester's id is VL64-decoded starting at the fourth character of the raw
            // packet.
            int Id = HabboEncode.decodeVL64(Data.Substring(3));
            // Only ids with a pending request are accepted; the request is then cleared from both
            // users' maps.
            if (!Friends.Request.ContainsKey(Id)) return;
            Friends.Request.Remove(Id);
            FriendsData.AllFriends[Id].Request.Remove(User.Id);
            // Only this user's side of the friendship is added here; AddFriend adds the reverse
            // side and notifies both users.
            if (!Friends.Friends.ContainsKey(Id)) { Friends.Friends.Add(Id, 0); }
            // Both directional rows are switched from request to friendship.
            Updater.SQLStoExecute.Add("UPDATE users_friends SET is_request = '0' WHERE userid = '" + User.Id + "' AND friendid = '" + Id + "' LIMIT 1;");
            Updater.SQLStoExecute.Add("UPDATE users_friends SET is_request = '0' WHERE userid = '" + Id + "' AND friendid = '" + User.Id + "' LIMIT 1;");
            AddFriend(Id);
        }

        internal void DeleteFriend()
        {
            FriendsData Friends = FriendsData.AllFriends[User.Id];
            string Data = User.ActualPacket;
            // The friend id is decoded from the fifth character onward; both rows are queued for
            // deletion and both in-memory lists are updated, but neither user is sent a packet.
            int Id = HabboEncode.decodeVL64(Data.Substring(4));
            Updater.SQLStoExecute.Add("DELETE FROM users_friends WHERE userid = '" + User.Id + "' AND friendid = '" + Id + "' LIMIT 1;");
            Updater.SQLStoExecute.Add("DELETE FROM users_friends WHERE userid = '" + Id + "' AND friendid = '" + User.Id + "' LIMIT 1;");
            Friends.Friends.Remove(Id);
            FriendsData.AllFriends[Id].Friends.Remove(User.Id);
        }

        internal void AddFriend(int Id)
        {
            FriendsData Frs = FriendsData.AllFriends[Id];
            if (!Frs.Friends.ContainsKey(User.Id)) { Frs.Friends.Add(User.Id, 0); }
            if (StaticGame.VirtualUser.ContainsKey(Id))
            {
                Habbo ToUpdate = StaticGame.VirtualUser[Id];
                ServerMessage ConsoleR = new ServerMessage("@M");
                // Each "@M" opens with the receiving user's own categories, so the friend gets
                // theirs and this user gets this user's.
                ConsoleR.AddInt(Frs.Categories.Count);
                if (Frs.Categories.Count > 0)
                {
                    foreach (KeyValuePair<int, string> Category in Frs.Categories)
                    {
                        ConsoleR.AddInt(Category.Key);
                        ConsoleR.AddStringWithBreak(Category.Value);
                    }
                }
                UsersData MyData = UsersData.UsersRegister[User.Id];
                ConsoleR.AddInt(1);
                ConsoleR.AddInt(0);
                ConsoleR.AddInt(MyData.Id);
                ConsoleR.AddStringWithBreak(MyData.UserName);
                ConsoleR.AddBoolean(true);
                ConsoleR.AddBoolean(MyData.IsOnline);
                ConsoleR.AddBoolean(User.IsOnRoom);
                ConsoleR.AddStringWithBreak(MyData.Look);
                ConsoleR.AddInt(0);//FriendData
                ConsoleR.AddStringWithBreak(MyData.Motto);
                ConsoleR.AddStringWithBreak(MyData.LastAccess);
                ConsoleR.AddStringWithBreak(MyData.RealName);
                ConsoleR.AddBoolean(false);
                ToUpdate.SendMessage(ConsoleR);

                // Second packet, the mirror of the first: this user receives an entry describing
                // the friend, with the friend's in-room flag taken from their live Habbo.
                FriendsData Friends = FriendsData.AllFriends[User.Id];
                ServerMessage ConsoleR2 = new ServerMessage("@M");
                ConsoleR2.AddInt(Friends.Categories.Count);
                if (Friends.Categories.Count > 0)
                {
                    foreach (KeyValuePair<int, string> Category in Friends.Categories)
                    {
                        ConsoleR2.AddInt(Category.Key);
                        ConsoleR2.AddStringWithBreak(Category.Value);
                    }
                }
                UsersData FriendData = UsersData.UsersRegister[Id];
                Habbo VToUpdate = StaticGame.VirtualUser[Id];
                ConsoleR2.AddInt(1);
                ConsoleR2.AddInt(0);
                ConsoleR2.AddInt(FriendData.Id);
                ConsoleR2.AddStringWithBreak(FriendData.UserName);
                ConsoleR2.AddBoolean(true);
                ConsoleR2.AddBoolean(FriendData.IsOnline);
                ConsoleR2.AddBoolean(VToUpdate.IsOnRoom);
                ConsoleR2.AddStringWithBreak(FriendData.Look);
                ConsoleR2.AddInt(0);//FriendData
                ConsoleR2.AddStringWithBreak(FriendData.Motto);
                ConsoleR2.AddStringWithBreak(FriendData.LastAccess);
                ConsoleR2.AddStringWithBreak(FriendData.RealName);
                ConsoleR2.AddBoolean(false);
                User.SendMessage(ConsoleR2);

            }
        }

        internal void GetSearch()
        {
            FriendsData Friends = FriendsData.AllFriends[User.Id];
            // The search text is the raw packet from the fifth character; usernames match it
            // case-insensitively as a substring, and the searching user is left out.
            string Data = User.ActualPacket.Substring(4);
            ServerMessage ConsoleR = new ServerMessage("Fs");
            try
            {
                List<int> Friend = new List<int>();
                List<int> NotFriend = new List<int>();
                foreach (UsersData Found in UsersData.UsersRegistered)
                {
                    if (Found.UserName.ToLower().Contains(Data.ToLower()) && Found.Id != User.Id)
                    {
                        // A match joins Friend as soon as a friend id equals it, and NotFriend
                        // only when the last friend has been checked without a hit; with friends 7
                        // and 9, user 9 joins Friend on the second pass, while user 4 skips the
                        // first pass and joins NotFriend on the second.
                        int i = 0;
                        foreach (KeyValuePair<int, int> Fri in Friends.Friends)
                        {
                            i++;
                            if (!Friend.Contains(Found.Id) && !NotFriend.Contains(Found.Id))
                            {
                                int Id = Fri.Key;
                                if (Found.Id == Id) { Friend.Add(Found.Id); }
                                else
                                {
                                    if (i < Friends.Friends.Count) { continue; }
                                    NotFriend.Add(Found.Id);
                                }
                            }
                        }
                        // With an empty friend list the inner loop never runs, so every match goes
                        // into NotFriend here.
                        if (Friends.Friends.Count == 0) { NotFriend.Add(Found.Id); }
                    }
                }
                // The reply holds the count and entries of matching friends first, then the count
                // and entries of the other matches.
                ConsoleR.AddInt(Friend.Count);
                if (Friend.Count > 0)
                {
                    foreach (int FoundId in Friend)
                    {
                        GetUserForSearch(ConsoleR, FoundId);
                    }
                }
                //NotFriends
                ConsoleR.AddInt(NotFriend.Count);
                if (NotFriend.Count > 0)
                {
                    foreach (int FoundId in NotFriend)
                    {
                        GetUserForSearch(ConsoleR, FoundId);
                    }
                }
            }
            catch { }
            User.SendMessage(ConsoleR);
        }

        internal void GetUserForSearch(ServerMessage ConsoleR, int UserId)
        {
            // Inside this method User is the looked-up UsersData record, which hides the session's
            // Habbo field of the same name.
            UsersData User = UsersData.UsersRegister[UserId];
            Habbo VirtualUser = null; if (User.IsOnline) { VirtualUser = StaticGame.VirtualUser[UserId]; }
            ConsoleR.AddInt(User.Id);
            ConsoleR.AddStringWithBreak(User.UserName);
            ConsoleR.AddStringWithBreak(User.Motto);
            ConsoleR.AddBoolean(User.IsOnline);
            if (VirtualUser != null) { ConsoleR.AddBoolean(VirtualUser.IsOnRoom); } else { ConsoleR.AddBoolean(false); }
            ConsoleR.AddChar(2);
            ConsoleR.AddInt(0);
            ConsoleR.AddStringWithBreak(User.Look);
            ConsoleR.AddStringWithBreak(User.LastAccess);
            ConsoleR.AddChar(2);
        }

        internal void UpdateMyFriends()
        {
            // Sends every online user who is in this user's friend list an "@M" entry describing
            // this user, checking every online user against every friend.
            FriendsData Friends = FriendsData.AllFriends[User.Id];
            foreach (KeyValuePair<int, Habbo> VirtualFriends in StaticGame.VirtualUser)
            {
                int vId = VirtualFriends.Key;
                Habbo VirtualFriend = VirtualFriends.Value;
                foreach (KeyValuePair<int, int> fri in Friends.Friends)
                {
                    int FriendsID = fri.Key;
                    if (vId == FriendsID)
                    {
                        ServerMessage ConsoleR = new ServerMessage("@M");
                        ConsoleR.AddInt(Friends.Categories.Count);
                        if (Friends.Categories.Count > 0)
                        {
                            foreach (KeyValuePair<int, string> Category in Friends.Categories)
                            {
                                ConsoleR.AddInt(Category.Key);
                                ConsoleR.AddStringWithBreak(Category.Value);
                            }
                        }
                        UsersData MyData = UsersData.UsersRegister[User.Id];
                        ConsoleR.AddInt(1);//True
                        ConsoleR.AddInt(0);//False
                        ConsoleR.AddInt(User.Id);
                        ConsoleR.AddStringWithBreak(User.UserName);
                        ConsoleR.AddBoolean(true);
                        ConsoleR.AddBoolean(User.IsOnline);
                        ConsoleR.AddBoolean(User.IsOnRoom);
                        ConsoleR.AddStringWithBreak(MyData.Look);
                        // The category is the one this user filed that friend under, and the
                        // categories listed are this user's own.
                        ConsoleR.AddInt(fri.Value);
                        ConsoleR.AddStringWithBreak(MyData.Motto);
                        ConsoleR.AddStringWithBreak(MyData.LastAccess);
                        ConsoleR.AddStringWithBreak(MyData.RealName);
                        ConsoleR.AddBoolean(false);
                        VirtualFriend.SendMessage(ConsoleR);
                    }
                }
            }
        }

        internal void ConsoleChat()
        {
            string packet = User.ActualPacket;
            // The recipient id is VL64-decoded from the third character, and the text is the raw
            // packet merged from the second '@'-split part with its first character dropped.
            int ToUser = HabboEncode.decodeVL64(packet.Substring(2));
            string[] TParam = packet.Split('@'); string SMS = BlizzardSystem.MergeParams(TParam, 2); SMS = SMS.Substring(1);
            ServerMessage ConsoleR = new ServerMessage("BF");
            try
            {
                // The message reaches the recipient only while online; nothing is stored for
                // offline users, and no reply goes back to the sender.
                if (StaticGame.VirtualUser.ContainsKey(ToUser))
                {
                    Habbo Receiver = StaticGame.VirtualUser[ToUser];
                    ConsoleR.AddInt(User.Id);
                    ConsoleR.AddString(SMS);
                    Receiver.SendMessage(ConsoleR);
                }
            }
            catch { }
        }

        internal void UseFriendStream()
        {
            // A packet containing '@' gets no reply; otherwise a fixed "Nv" packet is sent.
            if (User.ActualPacket.Contains("@")){}else{
            ServerMessage ConsoleR = new ServerMessage("Nv");
            // Three entries follow, all about this user and built from their id, name, lower-cased
            // gender, look and motto; no friend data is read.
            ConsoleR.AddInt(3);
            UsersData MyData = UsersData.UsersRegister[User.Id];
            ConsoleR.AddInt(User.Id);
            ConsoleR.AddInt(2);
            ConsoleR.AddStringWithBreak(User.Id.ToString());
            ConsoleR.AddStringWithBreak(User.UserName);
            ConsoleR.AddStringWithBreak(MyData.Gender.ToLower());
            ConsoleR.AddStringWithBreak("http://www.habbo.com/habbo-imaging/badge/ACH_RespectEarned1cac0bb4e40fef936b80a44dc12e5cf8d.png");
            ConsoleR.AddInt(1);
            ConsoleR.AddInt(3);
            ConsoleR.AddStringWithBreak("ACH_RespectEarned1");
            ConsoleR.AddInt(User.Id);
            ConsoleR.AddInt(3);
            ConsoleR.AddStringWithBreak(User.Id.ToString());
            ConsoleR.AddStringWithBreak(User.UserName);
            ConsoleR.AddStringWithBreak(MyData.Gender.ToLower());
            ConsoleR.AddStringWithBreak("http://imaging.example/head.gif?figure=" + MyData.Look + ".gif");
            ConsoleR.AddInt(6);
            ConsoleR.AddInt(4);
            ConsoleR.AddStringWithBreak(User.Motto);
            ConsoleR.AddInt(User.Id);
            ConsoleR.AddInt(1);
            ConsoleR.AddStringWithBreak(User.Id.ToString());
            ConsoleR.AddStringWithBreak(User.UserName);
            ConsoleR.AddStringWithBreak(MyData.Gender.ToLower());
            ConsoleR.AddStringWithBreak("http://imaging.example/head.gif?figure=" + MyData.Look + ".gif");
            ConsoleR.AddInt(15);
            ConsoleR.AddInt(2);
            ConsoleR.AddStringWithBreak("1");
            ConsoleR.AddStringWithBreak("Garnerio's room");
            User.SendMessage(ConsoleR);
            }
        }
    }
}
