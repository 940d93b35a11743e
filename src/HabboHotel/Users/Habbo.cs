/*
 * Holds the server-side state of one connected user and turns that state into outgoing packets.
 * Login fills the fields from the UsersData entry whose ticket matches the packet, registers the
 * user in StaticGame.VirtualUser and sends the welcome batch, and DisconnectMe undoes that
 * registration. Handlers that parse client input read it from ActualPacket or ActualClientMessage,
 * which the caller must fill before each call. Credits, pixels, badges, quests, motto, look and
 * wardrobe are changed in the shared in-memory records at once, while most SQL statements are only
 * queued on Updater.SQLStoExecute. Threads for carried items and freeze games are tracked in
 * CarryThread and in the StaticGame freeze dictionaries, so later calls can tell whether a thread
 * is still current or must be aborted.
 */
using System;
using System.Collections.Generic;
using Blizzard.Connections;
using Blizzard.HabboHotel.Rooms;
using Blizzard.HabboHotel.Items;
using System.Threading;
using Blizzard.Net;

namespace Blizzard.HabboHotel.Users
{
    /// <summary>
    /// One instance per connection. The constructor sets only the connection and the client id;
    /// every other field keeps its default until Login runs.
    /// </summary>
    public class Habbo
    {
        /// <summary>
        /// Login takes this from BlizzardSystem.Sessions and then increments that counter, so each
        /// successful login gets the next number.
        /// </summary>
        internal int SessionId;
        /// <summary>
        /// Id of the item held in hand, or 0 when the hand is empty. CarryItem sets it and
        /// WaitForCarryItem tests it.
        /// </summary>
        internal int CurrentDrink;
        /// <summary>
        /// Client id given to the constructor. It tags log lines and is used to delete the
        /// connection on disconnect.
        /// </summary>
        internal int GameId;
        /// <summary>
        /// Parsed form of the current incoming packet. SaveWiredEffect and SaveWardrobe read values
        /// from it in order, and each GetNext call consumes one value.
        /// </summary>
        internal ClientMessage ActualClientMessage;
        internal DateTime LastConnect;
        internal string UserName;
        internal string ConnectionTicket;
        internal int Id;
        internal int Rank;
        internal int Credits;
        internal int FreezeBalls = 1; // default FreezeBalls
        /// <summary>
        /// Reset to false, together with HasFreezeShield, when the user leaves a room.
        /// </summary>
        internal bool IsFreeze = false;
        internal bool HasFreezeShield = false;
        internal bool HasFreezeDiagonal = false;
        internal int HyperBalls = 0;
        /// <summary>
        /// Lives in a freeze game. DeletePoints removes one per hit and starts the freeze-out
        /// sequence when the count reaches 0.
        /// </summary>
        internal int FreezeLives = 3;
        internal int Pixels;
        /// <summary>
        /// Number that identifies this user to other clients in room packets. Login redraws it
        /// until it is absent from StaticGame.VirtualIds, and DisconnectMe releases it.
        /// </summary>
        internal int VirtualId;
        /// <summary>
        /// 0 means not in a room. RemoveUserFromRoom resets it, and GetRoom, CurrentRoom and SetPos
        /// look rooms up by it.
        /// </summary>
        internal int CurrentRoomId;
        internal int X;
        internal int Y;
        internal int LastX;
        internal int LastY;
        /// <summary>
        /// Height kept as text with a dot as decimal separator, as SetPos writes it, because
        /// UpdateMyState sends it as a string.
        /// </summary>
        internal string Z;
        internal string Motto;
        internal int RotHead;
        internal int RotBody;
        internal int GoalX;
        internal DateTime LastDateTime;
        internal int GoalY;
        /// <summary>
        /// Connection through which SendMessage and SendBuilder deliver packets. DisconnectMe calls
        /// its OnDisconnect as the last step.
        /// </summary>
        internal UserConnection ActualGame = null;
        internal bool IsConnected = false;
        internal bool IsOnline = false;
        internal bool IsOnRoom = false;
        internal bool IsDancing = false;
        internal int DanceId = 0;
        /// <summary>
        /// Raw text of the current incoming packet. Login, ChangeMotto, UpdateBadge, AcceptQuest,
        /// Dance, SetHomeRoom and ChangeLook slice it at fixed offsets, so it must be set before
        /// each of them runs.
        /// </summary>
        internal string ActualPacket = "";
        /// <summary>
        /// Set only after a successful Login has sent its whole welcome batch.
        /// </summary>
        internal bool InitedPing = false;
        internal bool IsTeleportOn;
        internal string VisitedRooms;
        internal bool IsSit;
        internal bool IsMoonWalking;
        internal int MoonWalk;
        internal int CurrentEffect;
        internal string CurrentState;
        /// <summary>
        /// Built in Login from the stored ';'-separated text, without duplicates.
        /// </summary>
        internal List<int> FavouriteRooms;
        /// <summary>
        /// Ids of finished quests. CompleteQuest appends to this list and writes it back as a
        /// ';'-terminated string.
        /// </summary>
        internal List<int> QuestCompleted;
        /// <summary>
        /// Progress count for the quest in progress. UpdateQuest adds to it and CompleteQuest
        /// resets it to 0.
        /// </summary>
        internal int AwardedItems;
        /// <summary>
        /// Type of each accepted, unfinished quest, one entry per quest. AcceptQuest, InitAllQuest
        /// and CompleteQuest keep it in step with QuestSubType.
        /// </summary>
        internal List<string> QuestType;
        internal List<string> QuestSubType;
        /// <summary>
        /// Refers to the dictionary that StaticGame.VirtualUser held when this object was created.
        /// DisconnectMe removes this user from it by Id.
        /// </summary>
        private Dictionary<int, Habbo> UsersOnLine = StaticGame.VirtualUser;
        internal int HomeRoom;
        internal bool IsWalking;
        internal bool RequestToWalk;
        /// <summary>
        /// Seconds left before a carried item is dropped: 90 when an item is taken, 0 otherwise.
        /// </summary>
        internal int CarryTimer;
        /// <summary>
        /// Latest thread started by CarryItem. An older waiting thread compares itself with this
        /// one and exits without acting once it has been replaced.
        /// </summary>
        internal Thread CarryThread;
        internal List<int> RatedRooms;
        internal bool IsKicking;

        /// <summary>
        /// Stores only the connection and its id. Identity, room and quest fields stay unset until
        /// Login.
        /// </summary>
        internal Habbo(UserConnection Game, int ClientId)
        {
            this.ActualGame = Game;
            this.GameId = ClientId;
        }

        #region Packets Buildings
        /// <summary>
        /// Logs the packet text with the client id and hands it to the connection. A message whose
        /// text is empty is not sent.
        /// </summary>
        internal void SendMessage(ServerMessage Message)
        {
            if (Message.ToString().Length > 0)
            {
                if (Message == null)
                    return;
                BlizzardSystem.WriteClientLine("[" + this.GameId + "] SENDED: " + Message.ToString());
                this.ActualGame.SendPacket(Message.ToString());
            }
        }

        /// <summary>
        /// Sends the current FreezeLives count to this user only, tagged with its VirtualId.
        /// </summary>
        internal void SeeMyFreezeLives()
        {
            ServerMessage Message = new ServerMessage("J}"); // J: VirtualId, I: Lives
            Message.AddInt(this.VirtualId);
            Message.AddInt(FreezeLives);
            SendMessage(Message);
        }

        /// <summary>
        /// Runs on its own thread, started by DeletePoints. DeletePoints stores the thread in
        /// StaticGame.FreezeMoveSystem before starting it, and that order lets the lookup on the
        /// first line find it.
        /// </summary>
        internal void FreezeAndMoveMe()
        {
            // The thread object is read first because the entry is removed at the end, and this
            // thread then aborts itself through it.
            Thread ThisThread = StaticGame.FreezeMoveSystem[this.Id];
            // Shows effect 12 for six seconds, then clears it with effect 0.
            new EffectsInventory().ShowEffect(this, 12);
            Thread.Sleep(6000);
            new EffectsInventory().ShowEffect(this, 0);


            // exit
            foreach (RoomItem Item in RoomsData.Rooms[this.CurrentRoomId].FloorItems)
            {
                // Moves the user onto each floor item named es_exit in turn, setting that item's
                // ExtraData to 1 for one second and then back to 0. With two such items the user
                // ends on the last one visited.
                if (Item.GetBaseItem().Name == "es_exit")
                {
                    SetPos(Item.X, Item.Y, "");
                    Item.ExtraData = "1";
                    Item.UpdateState(this);
                    Thread.Sleep(1000);
                    Item.ExtraData = "0";
                    Item.UpdateState(this);
                }
            }

            // After the entry is removed, RemoveUserFromRoom no longer finds this thread to abort.
            StaticGame.FreezeMoveSystem.Remove(this.Id);
            ThisThread.Abort();
        }

        /// <summary>
        /// Handles a hit in a freeze game: one life is removed, the new count is sent, and then the
        /// integer kept in the item's ExtraData is lowered. The item changes only when Team is r,
        /// g, b or y, and those four branches do the same arithmetic.
        /// </summary>
        internal void DeletePoints(RoomItem It, string Team)
        {
            FreezeLives--; SeeMyFreezeLives();
            
            // On the last life the freeze-out thread starts, and the value loses 20 before the
            // decrease of 10 below. For example, ExtraData 25 becomes 5 here and then stays 5,
            // because 5 is under 10.
            if (FreezeLives == 0)
            {
                Thread Th = new Thread(new ThreadStart(FreezeAndMoveMe));
                StaticGame.FreezeMoveSystem.Add(this.Id, Th);
                Th.Start();

                if (Team.Equals("r"))
                {
                    int i = int.Parse(It.ExtraData);
                    if (i >= 20)
                        i -= 20;
                    It.ExtraData = i.ToString();
                    It.UpdateState(this);
                }
                else if (Team.Equals("g"))
                {
                    int i = int.Parse(It.ExtraData);
                    if (i >= 20)
                        i -= 20;
                    It.ExtraData = i.ToString();
                    It.UpdateState(this);
                }
                else if (Team.Equals("b"))
                {
                    int i = int.Parse(It.ExtraData);
                    if (i >= 20)
                        i -= 20;
                    It.ExtraData = i.ToString();
                    It.UpdateState(this);
                }
                else if (Team.Equals("y"))
                {
                    int i = int.Parse(It.ExtraData);
                    if (i >= 20)
                        i -= 20;
                    It.ExtraData = i.ToString();
                    It.UpdateState(this);
                }
            }

            // Every hit lowers the value by 10 when it is at least 10, so it never drops below 0:
            // 25 becomes 15 and 7 stays 7. int.Parse throws if ExtraData is not a number.
            if (Team.Equals("r"))
            {
                int i = int.Parse(It.ExtraData);
                if (i >= 10)
                    i -= 10;
                It.ExtraData = i.ToString();
                It.UpdateState(this);
            }
            else if (Team.Equals("g"))
            {
                int i = int.Parse(It.ExtraData);
                if (i >= 10)
                    i -= 10;
                It.ExtraData = i.ToString();
                It.UpdateState(this);
            }
            else if (Team.Equals("b"))
            {
                int i = int.Parse(It.ExtraData);
                if (i >= 10)
                    i -= 10;
                It.ExtraData = i.ToString();
                It.UpdateState(this);
            }
            else if (Team.Equals("y"))
            {
                int i = int.Parse(It.ExtraData);
                if (i >= 10)
                    i -= 10;
                It.ExtraData = i.ToString();
                It.UpdateState(this);
            }
        }

        /// <summary>
        /// Raises the integer in the item's ExtraData by 10 and pushes the new state, so 15 becomes
        /// 25. Any team other than r, g, b or y leaves the item unchanged.
        /// </summary>
        internal void AddPoints(RoomItem It, string Team)
        {
            if (Team.Equals("r"))
            {
                int i = int.Parse(It.ExtraData);
                i += 10;
                It.ExtraData = i.ToString();
                It.UpdateState(this);
            }
            else if (Team.Equals("g"))
            {
                int i = int.Parse(It.ExtraData);
                i += 10;
                It.ExtraData = i.ToString();
                It.UpdateState(this);
            }
            else if (Team.Equals("b"))
            {
                int i = int.Parse(It.ExtraData);
                i += 10;
                It.ExtraData = i.ToString();
                It.UpdateState(this);
            }
            else if (Team.Equals("y"))
            {
                int i = int.Parse(It.ExtraData);
                i += 10;
                It.ExtraData = i.ToString();
                It.UpdateState(this);
            }
        }

        /// <summary>
        /// Same as SendMessage, but for a batch built with BuildMessage. The batch goes out through
        /// SendPackets, so several packets leave in one call.
        /// </summary>
        internal void SendBuilder(BuildMessage Message)
        {
            if (Message.ToString().Length > 0)
            {
                if (Message == null)
                    return;
                BlizzardSystem.WriteClientLine("[" + this.GameId + "] SENDED: " + Message.ToString());
                this.ActualGame.SendPackets(Message.ToString());
            }
        }

        /// <summary>
        /// Takes the user out of room CurrentRoomId and resets room-bound state. It returns at once
        /// when IsOnRoom is false, so a second call does nothing.
        /// </summary>
        internal void RemoveUserFromRoom(bool NotifyClient, bool NotifyKick = false, bool RemoveFromUserList = true)
        {
            if (!this.IsOnRoom)
                return;
            // NotifyClient sends the leave packet to this user, preceded by a packet holding 4008
            // when NotifyKick is also set. DisconnectMe passes false for both.
            if (NotifyClient)
            {
                if (NotifyKick)
                {
                    ServerMessage Sender = new ServerMessage("@a");
                    Sender.AddInt(4008);
                    this.SendMessage(Sender);
                }
                ServerMessage LeaveRoom = new ServerMessage("@R");
                this.SendMessage(LeaveRoom);
            }
            RoomsData Rd = RoomsData.Rooms[this.CurrentRoomId];

            // When RemoveFromUserList is false the user stays in UserList, but CurrentUsersInRoom
            // is still decremented.
            if (RemoveFromUserList)
                Rd.UserList.Remove(this);

            // Substraction of user
            Rd.CurrentUsersInRoom--;

            if (Rd.CurrentUsersInRoom == 0 && Rd.Id > 0)
            {
                Thread CicleRoom = StaticGame.RoomCycles[Rd.Id];
            }
            this.IsOnRoom = false;
            HabboConsole HC = new HabboConsole(this);
            HC.UpdateMyFriends();

            // Effect and freeze flags belong to the room being left, so they are reset here and
            // the next room starts with none.
            CurrentEffect = 0;
            IsFreeze = false;
            HasFreezeShield = false;
            // A thaw or a freeze-out still running ends with the room that it shows its effects in.
            foreach (Dictionary<int, Thread> Game in new[] { StaticGame.FreezeWaitSystem, StaticGame.FreezeMoveSystem })
            {
                Thread Running;
                // The current thread is skipped, so a freeze thread that reaches this path does
                // not abort itself partway. Remove returns true only for the caller that actually
                // removed the entry, so each thread is aborted at most once.
                if (Game.TryGetValue(this.Id, out Running) && Running != Thread.CurrentThread && Game.Remove(this.Id))
                    Running.Abort();
            }

            // Other users are told only when someone is left in the room. The packet carries this
            // user's VirtualId as text.
            if (Rd.CurrentUsersInRoom > 0)
            {
                ServerMessage LogOut = new ServerMessage("@]");
                LogOut.AddString(this.VirtualId.ToString());
                StaticGame.SendPacketToAllRoom(this, LogOut);
            }

            // Changement room state
            this.CurrentRoomId = 0;

            // Last step: the user is dropped from StaticGame.UsersAtRoom by user Id.
            StaticGame.UsersAtRoom.Remove(this.Id);
        }

        /// <summary>
        /// Ends a logged-in session. It leaves the room first, then clears the online flags, the
        /// counters, the database flag and the VirtualUser and VirtualIds entries, and finally
        /// closes the connection. Any exception is logged and the remaining steps are skipped.
        /// </summary>
        internal void DisconnectMe()
        {
            try
            {
                if (this.IsOnRoom)
                {
                    RemoveUserFromRoom(false, false, true);
                }

                // Changing User data
                UsersData actualData = this.GetUserData();
                actualData.IsOnline = false;
                // If StaticGame.VirtualUser has not been replaced since construction, UsersOnLine
                // is that same dictionary, and the later Remove by Id finds nothing left.
                this.UsersOnLine.Remove(this.Id);

                // The counter and the displayed total are updated together, and
                // UpdateUsersConnected receives the new value.
                BlizzardSystem.ConnectedUsers -= 1;
                BlizzardSystem.Net.DeleteConnection(this.GameId);

                BlizzardSystem.UpdateUsersConnected(BlizzardSystem.ConnectedUsers);
                BlizzardSystem.WriteLine(this.UserName + " has been disconnected");
                this.IsConnected = false;
                this.IsOnline = false;
                HabboConsole HC = new HabboConsole(this);
                HC.UpdateMyFriends();
                // Like the matching statement in Login, this one runs at once instead of being
                // queued on Updater.SQLStoExecute.
                BlizzardSystem.MySQL.ExecuteNonQuery("UPDATE users SET connected = '0' WHERE id = " + this.Id);

                StaticGame.VirtualUser.Remove(this.Id);
                StaticGame.VirtualIds.Remove(this.VirtualId);
                // The connection is torn down only after every registry entry for this user is
                // gone.
                ActualGame.OnDisconnect();
            }
            catch (Exception e)
            {
                BlizzardSystem.WriteLine("Error on disconnect: " + e.ToString());
            }
        }
        //-- End of building of packets

        #endregion

        internal void InitPackets()
        {
            // Sends message 257 with fixed integers, a date format pattern and a text banner.
            // Nothing in it depends on this user's state.
            ServerMessage PackageHandler = new ServerMessage(257); // Default Message
            PackageHandler.AddInt(9);
            PackageHandler.AddInt(0);
            PackageHandler.AddInt(0);
            PackageHandler.AddInt(1);
            PackageHandler.AddInt(1);
            PackageHandler.AddInt(3);
            PackageHandler.AddInt(0);
            PackageHandler.AddInt(2);
            PackageHandler.AddInt(1);
            PackageHandler.AddInt(4);
            PackageHandler.AddInt(0);
            PackageHandler.AddInt(5);
            PackageHandler.AddString("dd-MM-yyyy");
            PackageHandler.AddChar(2);
            PackageHandler.AddInt(8);
            PackageHandler.AddString("[EMULATOR INFO] Hi Scripters, you cant hack Blizzard losers :D! thank you Obbetra!  [Garnerio & ObbeTra RULES >:D!] [\\EMULATOR INFO]");
            PackageHandler.AddInt(9);
            this.SendMessage(PackageHandler);
        }

        /// <summary>
        /// Authenticates by ticket. The nine characters from index 5 of ActualPacket are compared
        /// ordinally with each registered user's ConnectionTicket, and the first exact match
        /// supplies the session fields. A packet shorter than 14 characters makes Substring throw,
        /// and with no match only a log line is written.
        /// </summary>
        internal void Login()
        {
            BuildMessage Act = new BuildMessage();
            string Ticket = this.ActualPacket.Substring(5, 9);
            UsersData User = null;
            LastDateTime = DateTime.Now;
            foreach (UsersData Data in UsersData.UsersRegistered)
            {
                if (string.Equals(Data.ConnectionTicket, Ticket, StringComparison.Ordinal))
                {
                    User = Data;
                    break;
                }
            }
            if (User != null)
            {
                User.IsOnline = true;
                // Sessions is a shared counter: its value is read first, then incremented.
                this.SessionId = BlizzardSystem.Sessions;
                BlizzardSystem.Sessions++;
                this.UserName = User.UserName;
                this.Id = User.Id;
                this.Rank = User.Rank;
                this.CurrentRoomId = 0;
                this.Motto = User.Motto;
                this.ConnectionTicket = User.ConnectionTicket;
                this.Credits = User.Credits;
                this.Pixels = User.Pixels;
                this.CurrentDrink = 0;
                this.IsOnline = true;
                this.IsOnRoom = false;
                this.LastConnect = System.DateTime.Now;
                // Any value from 0 to 999999999. The loop further down redraws it until it is
                // unused.
                this.VirtualId = new Random().Next(0, 1000000000);
                this.VisitedRooms = "";
                this.AwardedItems = 0;
                this.QuestType = new List<string>();
                this.QuestSubType = new List<string>();
                this.FavouriteRooms = new List<int>();
                this.HomeRoom = User.HomeRoom;
                this.IsSit = false;
                this.MoonWalk = 0;
                this.IsMoonWalking = false;
                this.CurrentState = "";
                this.IsWalking = false;
                this.IsKicking = false;
                this.RequestToWalk = false;
                this.CarryTimer = 0;
                this.RatedRooms = new List<int>();
                // Favourites are parsed only when the stored text contains ';'. "12;7;12;" gives
                // [12, 7], while a lone "12" without a separator gives an empty list. Empty pieces
                // are skipped, and non-numeric ones make int.Parse throw.
                if (User.RoomFavourites.Contains(";"))
                {
                    string[] ActualRooms = User.RoomFavourites.Split(';');
                    foreach (string rid in ActualRooms)
                    {
                        if (rid == "")
                            continue;
                        else
                    {
                        if (this.FavouriteRooms.Contains(int.Parse(rid)))
                            continue;
                        this.FavouriteRooms.Add(int.Parse(rid));
                    }
                    }
                }
                // Completed quests are parsed the same way. The format matches what CompleteQuest
                // writes, such as "3;5;".
                this.QuestCompleted = new List<int>();
                if (User.QuestCompleted.Contains(";"))
                {
                    string[] QuestCmpl = User.QuestCompleted.Split(';');
                    foreach (string Comp in QuestCmpl)
                    {
                        if (Comp == "")
                            continue;
                        else
                        {
                            if (QuestCompleted.Contains(int.Parse(Comp)))
                                continue;
                            QuestCompleted.Add(int.Parse(Comp));
                        }
                    }
                }
                // The id is redrawn until it is unique among VirtualIds and then reserved, so no
                // two registered users share one.
                while (StaticGame.VirtualIds.Contains(this.VirtualId))
                {
                    this.VirtualId = new Random().Next(0, 1000000000);
                }
                StaticGame.VirtualIds.Add(this.VirtualId);
                // A second login for an Id already in VirtualUser gets only an alert. The welcome
                // batch, the counters and the registration below are skipped.
                if (StaticGame.VirtualUser.ContainsKey(this.Id))
                {
                    SendAlert("Ya estás conectad@ al hotel!", 2);
                }
                else
                {
                    BlizzardSystem.WriteLine(this.UserName + " has been connected!");
                    this.IsConnected = true;
                    BlizzardSystem.ConnectedUsers++;
                    BlizzardSystem.UpdateUsersConnected(BlizzardSystem.ConnectedUsers);
                    BlizzardSystem.MySQL.ExecuteNonQuery("UPDATE users SET connected = '1' WHERE id = " + this.Id);
                    
                    #region Club
                    // UserClub is 2 for habbo_vip, 1 for habbo_club and 0 otherwise, and
                    // LoadMySubscription is called again for the second test. StaffLevel is 7 for
                    // any Rank of 7 or more, and 0 below that.
                    Subscription sc = new Subscription(this);
                    int UserClub = 0;
                    if (sc.LoadMySubscription() == "habbo_vip")
                    {
                        UserClub = 2;
                    }
                    else if (sc.LoadMySubscription() == "habbo_club")
                    {
                        UserClub = 1;
                    }

                    int StaffLevel = 0;
                    if (this.Rank >= 7)
                        StaffLevel = 7;

                    #endregion

                    // The whole welcome sequence, with club level, home room and favourites, is
                    // collected in one BuildMessage and sent at once by SendBuilder.
                    Act.AddPacket("@C");
                    Act.AddPacket("@B" + HabboEncode.encodeVL64(UserClub) + HabboEncode.encodeVL64(StaffLevel));
                    Act.AddPacket("GLH");
                    Act.AddPacket("GG" + HabboEncode.encodeVL64(User.HomeRoom));
                    Act.AddPacket("GJRGH");
                    Act.AddPacket("DbII");
                    Act.AddPacket("HEI");
                    // Favourites packet: the number 30 first, then the count, then each room id in
                    // list order.
                    ServerMessage FavRooms = new ServerMessage("GJ");
                    FavRooms.AddInt(30);
                    FavRooms.AddInt(this.FavouriteRooms.Count);
                    foreach (int i in FavouriteRooms)
                        FavRooms.AddInt(i);
                    Act.AddPacket(FavRooms);
                    Act.AddPacket("LjI" + "¡Bienvenido al hotel test de Blizzard Emulator, " + this.UserName + "!\n\nRecuerda que el emulador está en desarrollo, así que tiene errores.\n\n¡Gracias por venir y bienvenido!");
                    this.SendBuilder(Act);
                    // Ranks above 3 also get MOD.Init before the friend list and quests are sent.
                    if (Rank > 3)
                    {
                        MOD.Init(this);
                    }
                    HabboConsole HC = new HabboConsole(this);
                    HC.UseFriendStream();
                    HC.UpdateMyFriends();
                    // InitAllQuest needs QuestCompleted, QuestType and QuestSubType, which are all
                    // set above.
                    InitAllQuest();
                    // Registration comes last. The ContainsKey test above keeps this Add from
                    // meeting an existing key.
                    StaticGame.VirtualUser.Add(this.Id, this);
                    this.LastDateTime = System.DateTime.Now;
                    this.InitedPing = true;
                }
            }
            else
            {
                BlizzardSystem.WriteLine("Invalid user registered");
            }
        }

        /// <summary>
        /// Sends two packets in one batch. The first holds credits as text with ".0" appended, so
        /// 150 becomes "150.0". The second holds the pixel balance under type 2 and a fixed 300
        /// under type 4.
        /// </summary>
        internal void GetCreditsPixelsSnowFlakesorHearts()
        {
            BuildMessage Packets = new BuildMessage();
            ServerMessage CreditsMessage = new ServerMessage("@F");
            CreditsMessage.AddStringWithBreak(this.Credits + ".0");
            Packets.AddPacket(CreditsMessage);
            ServerMessage PointsMessage = new ServerMessage("It");
            PointsMessage.AddInt(2); // Pixels
            PointsMessage.AddInt(0);
            PointsMessage.AddInt(Pixels);
            PointsMessage.AddInt(4); // SnowFlakes
            PointsMessage.AddInt(300);
            Packets.AddPacket(PointsMessage);
            this.SendBuilder(Packets);
        }

        /// <summary>
        /// NewCredits is the new balance, not a change. The session and the shared UsersData record
        /// are both set and the client gets the credits packet; with inDatabase set, an UPDATE is
        /// queued on Updater.SQLStoExecute instead of being run directly.
        /// </summary>
        internal void UpdateCredits(int NewCredits, bool inDatabase)
        {
            this.Credits = NewCredits;
            this.GetUserData().Credits = NewCredits;
            ServerMessage NewCreditsPacket = new ServerMessage("@F");
            NewCreditsPacket.AddStringWithBreak(NewCredits + ".0");
            this.SendMessage(NewCreditsPacket);
            if (inDatabase)
            {
                Updater.SQLStoExecute.Add("UPDATE users SET credits = '" + NewCredits + "' WHERE id = '" + this.Id + "'");
            }
        }

        /// <summary>
        /// Puts Item in the user's hand, or empties it when Item is 0 or less. The change is
        /// broadcast and a timer thread is started only inside a room; outside a room CurrentDrink
        /// changes silently and no timer drops it.
        /// </summary>
        internal void CarryItem(int Item)
        {
            this.CurrentDrink = Item;
            if (Item > 0)
            {
                this.CarryTimer = 90;
            }
            else
            {
                this.CarryTimer = 0;
            }
            if (this.CurrentRoomId > 0)
            {
                ServerMessage Message = new ServerMessage("Gb");
                Message.AddInt(this.VirtualId);
                Message.AddInt(Item);
                StaticGame.SendPacketToAllRoom(this, Message);
                // Each call starts a new thread and records it in CarryThread, which makes any
                // earlier waiting thread stale. Take an item at 0s and another at 30s: the first
                // thread wakes at 90s, sees it is no longer CarryThread and returns, and the
                // second drops the item at 120s.
                Thread th = new Thread(new ThreadStart(this.WaitForCarryItem));
                this.CarryThread = th;
                th.Start();
            }
        }
        /// <summary>
        /// Thread body for CarryItem. It sleeps for CarryTimer seconds, read once at the start, and
        /// then calls CarryItem(0) only if no newer thread has replaced it. With nothing carried it
        /// returns at once.
        /// </summary>
        internal void WaitForCarryItem()
        {
            if (this.CurrentDrink > 0)
            {
                Thread.Sleep(this.CarryTimer * 1000);
                if (this.CarryThread != Thread.CurrentThread)
                    return;
                this.CarryTimer = 0;
                this.CarryItem(0);
            }
        }
        /// <summary>
        /// Scans StaticGame.VirtualRooms for the key equal to CurrentRoomId and returns null when
        /// no room has that key.
        /// </summary>
        internal Room GetRoom()
        {
            foreach (KeyValuePair<int, Room> pair in StaticGame.VirtualRooms)
            {
                if (pair.Key == this.CurrentRoomId)
                    return pair.Value;
            }
            return null;
        }
        /// <summary>
        /// Makes the same state changes and queues the same write as UpdateCredits, but returns the
        /// packet instead of sending it. The caller must send it.
        /// </summary>
        internal ServerMessage UpdateCreditsMessage(int NewCredits, bool inDatabase)
        {
            this.Credits = NewCredits;
            this.GetUserData().Credits = NewCredits;
            ServerMessage NewCreditsPacket = new ServerMessage("@F");
            NewCreditsPacket.AddStringWithBreak(NewCredits + ".0");
            if (inDatabase)
            {
                Updater.SQLStoExecute.Add("UPDATE users SET credits = '" + NewCredits + "' WHERE id = '" + this.Id + "'");
            }
            return NewCreditsPacket;
        }
        /// <summary>
        /// NewPixels is the balance stored and sent, and AddPixels is the change shown next to it.
        /// The two are independent, so callers pass both; UnlockAchievement, for example, passes a
        /// total of 120 and a change of 20.
        /// </summary>
        internal void UpdatePixels(int NewPixels, int AddPixels, bool inDatabase)
        {
            this.Pixels = NewPixels;
            this.GetUserData().Pixels = NewPixels;
            ServerMessage Message = new ServerMessage("Fv");
            Message.AddInt(NewPixels);
            Message.AddInt(AddPixels);
            SendMessage(Message);
            if (inDatabase)
            {
                Updater.SQLStoExecute.Add("UPDATE users SET pixels = '" + NewPixels + "' WHERE id = '" + this.Id + "'");
            }
        }
        /// <summary>
        /// Sends the club status packet. Without a club or VIP subscription, the body is eight
        /// false values and three fixed integers. A user who holds both subscriptions is described
        /// by the habbo_club branch, because it is tested first.
        /// </summary>
        internal void SerializeClub()
        {
            Subscription sc = new Subscription(this);
            ServerMessage Message = new ServerMessage("@G");
            Message.AddStringWithBreak("club_habbo");
            if (!sc.HasSubscription("habbo_club") && !sc.HasSubscription("habbo_vip"))
            {
                for (int i = 0; i < 8; i++)
                {
                    Message.AddBoolean(false);
                }
                Message.AddInt(1);
                Message.AddInt(20);
                Message.AddInt(15);
            }
            else
            {
                if (sc.HasSubscription("habbo_club"))
                {
                    sc.GetData("habbo_club");
                    double ExpireTime = sc.ExpireTime;
                    double SecondsLeft = ExpireTime - BlizzardSystem.GetUnixTimeStamp();
                    // Days left is rounded up, so 1 second left counts as 1 day. Whole 31-day
                    // months are split off only above 31 days: 40 days gives 1 month and 9 days,
                    // and 31 days gives 0 months and 31 days.
                    int Days = (int)Math.Ceiling(SecondsLeft / 86400);
                    int MonthsLeft;
                    if (Days > 31)
                        MonthsLeft = Days / 31;
                    else
                        MonthsLeft = 0;


                    double InitialTime = sc.InitialTime;
                    double SecondsActive = BlizzardSystem.GetUnixTimeStamp() - InitialTime;
                    int DaysActive = (int)Math.Ceiling(SecondsActive / 86400);

                    // A remainder of 0 moves one month back into days. 62 days gives 2 months and
                    // 0 days, which becomes 1 month and 31 days. At 0 days left the result is -1
                    // months and 31 days.
                    if (Days - (MonthsLeft * 31) == 0)
                    {
                        MonthsLeft = MonthsLeft - 1;
                    }

                    Message.AddInt(Days - (MonthsLeft * 31));
                    Message.AddInt(1);
                    Message.AddInt(MonthsLeft);
                    Message.AddInt(1);
                    Message.AddInt(1);
                    Message.AddBoolean(false);
                    // DaysActive counts the days since InitialTime, also rounded up.
                    Message.AddInt(DaysActive);
                    Message.AddInt(0);
                    
                    Message.AddBoolean(false);
                    Message.AddInt(15);
                    Message.AddInt(10);
                }
                else if (sc.HasSubscription("habbo_vip"))
                {
                    sc.GetData("habbo_vip");
                    double ExpireTime = sc.ExpireTime;
                    double SecondsLeft = ExpireTime - BlizzardSystem.GetUnixTimeStamp();
                    int Days = (int)Math.Ceiling(SecondsLeft / 86400);
                    int MonthsLeft;
                    // Months are split off here without the 31-day threshold. For zero or more
                    // days the zero-remainder correction below still gives the club branch's
                    // results: 31 days becomes 1 month and 0 days, then 0 months and 31 days.
                    MonthsLeft = Days / 31;


                    double InitialTime = sc.InitialTime;
                    double SecondsActive = BlizzardSystem.GetUnixTimeStamp() - InitialTime;
                    int DaysActive = (int)Math.Ceiling(SecondsActive / 86400);

                    if (Days - (MonthsLeft * 31) == 0)
                    {
                        MonthsLeft = MonthsLeft - 1;
                    }

                    Message.AddInt(Days - (MonthsLeft * 31));
                    Message.AddInt(1);
                    Message.AddInt(MonthsLeft);
                    Message.AddBoolean(true);
                    Message.AddBoolean(true);
                    Message.AddBoolean(true);
                    Message.AddInt(0);
                    Message.AddInt(DaysActive);
                    Message.AddBoolean(false);
                    Message.AddInt(15);
                    Message.AddInt(10);
                }
            }
            SendMessage(Message);
        }
        /// <summary>
        /// Takes the motto from ActualPacket after its first four characters. A motto that is
        /// empty, equal to the current one, or contains character 1 or 2 is ignored with no reply.
        /// Otherwise the session, the UsersData record and a queued UPDATE (with the text passed
        /// through EscapeSql) get the new value, and the room receives the refreshed look,
        /// lowercase gender, motto and achievement points.
        /// </summary>
        internal void ChangeMotto()
        {
            string NewMotto = ActualPacket.Substring(4);
            if (NewMotto.Length <= 0)
                return;
            if (NewMotto == this.Motto)
                return;
            if (NewMotto.Contains(Convert.ToChar(2).ToString()) || NewMotto.Contains(Convert.ToChar(1).ToString()))
                return;
            this.Motto = NewMotto;
            UsersData Info = UsersData.UsersRegister[this.Id];
            Info.Motto = NewMotto;
            Updater.SQLStoExecute.Add("UPDATE users SET motto = '" + EscapeSql(NewMotto) + "' WHERE id = " + this.Id);
            ServerMessage MessageMotto = new ServerMessage("DJ");
            MessageMotto.AddInt(this.VirtualId);
            MessageMotto.AddStringWithBreak(Info.Look);
            MessageMotto.AddStringWithBreak(Info.Gender.ToLower());
            MessageMotto.AddStringWithBreak(NewMotto);
            MessageMotto.AddInt(Info.AchievementPoints);
            StaticGame.SendPacketToAllRoom(this, MessageMotto);
        }

        /// <summary>
        /// Sends this user's own profile: the id as text and the name, then look, gender, motto and
        /// real name from the shared UsersData record, then fixed integers.
        /// </summary>
        internal void SerializeMe()
        {
            ServerMessage SerializePacket = new ServerMessage("@E");
            SerializePacket.AddStringWithBreak(this.Id.ToString());
            SerializePacket.AddStringWithBreak(this.UserName);
            UsersData us = UsersData.UsersRegister[this.Id];
            SerializePacket.AddStringWithBreak(us.Look);
            SerializePacket.AddStringWithBreak(us.Gender.ToLower());
            SerializePacket.AddStringWithBreak(us.Motto);
            SerializePacket.AddStringWithBreak(us.RealName);
            SerializePacket.AddInt(0);
            SerializePacket.AddInt(2);
            SerializePacket.AddInt(0);
            SerializePacket.AddInt(5);
            SerializePacket.AddInt(3);
            this.SendMessage(SerializePacket);
        }

        /// <summary>
        /// Replaces the worn badge layout using ActualPacket. Every slot of this user is cleared
        /// first, in memory and by a queued UPDATE, so any slot the packet leaves empty ends up
        /// empty.
        /// </summary>
        internal void UpdateBadge()
        {
            BadgesData.ResetSlots(this.Id);
            Updater.SQLStoExecute.Add("UPDATE users_badges SET badgeslot = 0 WHERE userid = " + this.Id);
            // Badges holds the pieces between '@' characters after the first two characters of the
            // packet, and Slot is the cursor into that array.
            string[] Badges = ActualPacket.Substring(2).Split('@');
            string Actual = ActualPacket.Substring(2);
            int Slot = 0;

            // Each of the five slots is tested by looking for its empty marker anywhere in the
            // packet. A filled slot advances the cursor by 1 and reads that piece; an empty slot
            // advances it by 2. The first slot always reads piece 1.
            if (!Actual.Contains("I@@"))
            {
                Slot++;
                string Badge1 = Badges[1].Substring(1);
                // Slots 1 and 2 drop the last character of the piece, slots 3 and 4 drop the last
                // two, and slot 5 keeps everything after the first character.
                Badge1 = Badge1.Substring(0, Badge1.Length - 1);
                BadgesData.UpdateBadgeSlot(this.Id, Badge1, 1);
                Updater.SQLStoExecute.Add("UPDATE users_badges SET badgeslot = 1 WHERE userid = " + this.Id + " AND badgeid = '" + EscapeSql(Badge1) + "'");
            }
            else
                Slot += 2;
            if (!Actual.Contains("J@@"))
            {
                Slot++;
                string Badge2 = Badges[Slot].Substring(1);
                Badge2 = Badge2.Substring(0, Badge2.Length - 1);
                BadgesData.UpdateBadgeSlot(this.Id, Badge2, 2);
                Updater.SQLStoExecute.Add("UPDATE users_badges SET badgeslot = 2 WHERE userid = " + this.Id + " AND badgeid = '" + EscapeSql(Badge2) + "'");
            }
            else
                Slot += 2;
            if (!Actual.Contains("K@@"))
            {
                Slot++;
                string Badge3 = Badges[Slot].Substring(1);
                Badge3 = Badge3.Substring(0, Badge3.Length - 2);
                BadgesData.UpdateBadgeSlot(this.Id, Badge3, 3);
                Updater.SQLStoExecute.Add("UPDATE users_badges SET badgeslot = 3 WHERE userid = " + this.Id + " AND badgeid = '" + EscapeSql(Badge3) + "'");
            }
            else
                Slot += 2;
            if (!Actual.Contains("PA@@"))
            {
                Slot++;
                string Badge4 = Badges[Slot].Substring(1);
                Badge4 = Badge4.Substring(0, Badge4.Length - 2);
                BadgesData.UpdateBadgeSlot(this.Id, Badge4, 4);
                Updater.SQLStoExecute.Add("UPDATE users_badges SET badgeslot = 4 WHERE userid = " + this.Id + " AND badgeid = '" + EscapeSql(Badge4) + "'");
            }
            else
                Slot += 2;
            if (!Actual.Contains("QA@@"))
            {
                Slot++;
                string Badge5 = Badges[Slot].Substring(1);
                Badge5 = Badge5.Substring(0, Badge5.Length);
                BadgesData.UpdateBadgeSlot(this.Id, Badge5, 5);
                Updater.SQLStoExecute.Add("UPDATE users_badges SET badgeslot = 5 WHERE userid = " + this.Id + " AND badgeid = '" + EscapeSql(Badge5) + "'");
            }
            else
                Slot += 2;
            // Worn badges are read back from BadgesData.Badges after the updates, so the reply
            // lists whatever slots UpdateBadgeSlot set. The full list from SerializeBadges
            // follows.
            ServerMessage Message = new ServerMessage("Cd");
            List<BadgesData> New = new List<BadgesData>();
            foreach (BadgesData BD in BadgesData.Badges)
            {
                if (BD.BadgeSlot > 0 && BD.UserId == this.Id)
                    New.Add(BD);
            }
            Message.AddInt(New.Count);
            foreach (BadgesData BD in New)
            {
                Message.AddInt(BD.Id);
                Message.AddInt(BD.BadgeSlot);
                Message.AddStringWithBreak(BD.BadgeId);
            }
            SendMessage(Message);
            SerializeBadges();
        }

        /// <summary>
        /// The database insert is queued with a NULL id. The in-memory record gets
        /// BadgesData.GetLastId() + 1 and slot 0, meaning not worn, and the client is sent that
        /// in-memory id.
        /// </summary>
        internal void GiveBadge(string BadgeId)
        {
            Updater.SQLStoExecute.Add("INSERT INTO users_badges (id, userid, badgeid, badgeslot) VALUES (NULL, " + this.Id + ", '" + EscapeSql(BadgeId) + "', 0)");
            BadgesData BD = new BadgesData();
            BD.Id = BadgesData.GetLastId() + 1;
            BD.UserId = this.Id;
            BD.BadgeId = BadgeId;
            BD.BadgeSlot = 0;
            BadgesData.Badges.Add(BD);
            ServerMessage Message = new ServerMessage("M@");
            Message.AddInt(1);
            Message.AddInt(4);
            Message.AddInt(1);
            Message.AddInt(BD.Id);
            this.SendMessage(Message);
        }

        /// <summary>
        /// Exact, case-sensitive match on BadgeId among this user's badges.
        /// </summary>
        internal bool HasBadge(string BadgeId)
        {
            List<BadgesData> Search = BadgesData.SelectBadgesForUser(this.Id);
            foreach (BadgesData BD in Search)
            {
                if(BD.BadgeId == BadgeId)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Sends every badge of this user as id and name, then only the worn ones (slot above 0)
        /// again as slot and name.
        /// </summary>
        internal void SerializeBadges()
        {
            ServerMessage Message = new ServerMessage("Ce");
            List<BadgesData> Search = BadgesData.SelectBadgesForUser(this.Id);
            List<BadgesData> New = new List<BadgesData>();
            Message.AddInt(Search.Count);
            foreach (BadgesData BD in Search)
            {
                Message.AddInt(BD.Id);
                Message.AddStringWithBreak(BD.BadgeId);
                if (BD.BadgeSlot > 0)
                    New.Add(BD);
            }
            Message.AddInt(New.Count);
            foreach (BadgesData BD in New)
            {
                Message.AddInt(BD.BadgeSlot);
                Message.AddStringWithBreak(BD.BadgeId);
            }
            this.SendMessage(Message);
        }
        // Returns the rooms :D
        internal RoomsData CurrentRoom()
        {
            // Looks up RoomsData.Rooms by CurrentRoomId, so the user must be in a room.
            RoomsData Rd = RoomsData.Rooms[CurrentRoomId];
            return Rd;
        }

        /// <summary>
        /// Stores a wired item's settings from ActualClientMessage. The first value is the item id,
        /// matched against the current room's floor items; with no match nothing changes. The
        /// branch is chosen by the item's base name, and any parsing exception is caught and logged
        /// before the item's settings are assigned.
        /// </summary>
        internal void SaveWiredEffect()
        {
            try
            {
                if (this.ActualPacket.Substring(2).Length > 0)
                {
                    int ItemId = ActualClientMessage.GetNextInt();
                    RoomItem Actual = null;
                    // The loop does not stop at a match, so with duplicate ids the last item wins.
                    foreach (RoomItem p in CurrentRoom().FloorItems)
                    {
                        if (p.Id == ItemId)
                        {
                            Actual = p;
                        }
                    }
                    if (Actual == null)
                        return;

                    // Wired Effect
                    #region Wired Type 5 (effect)
                    if (Actual.GetBaseItem().Name == "wf_trg_enter_room")
                    {
                        // For text triggers and actions, the first integer is read and discarded
                        // so the string after it can be taken. An empty string keeps the old
                        // setting.
                        int z1 = ActualClientMessage.GetNextInt();
                        string Message = ActualClientMessage.GetNextString();
                        if (Message == "")
                            return;
                        Actual.WiredString = Message;
                        Actual.IsWiredModify = true;
                    }
                    else if (Actual.GetBaseItem().Name == "wf_act_show_message")
                    {
                        int z1 = ActualClientMessage.GetNextInt();
                        string Message = ActualClientMessage.GetNextString();
                        if (Message == "")
                            return;
                        Actual.WiredString = Message;
                        Actual.IsWiredModify = true;
                    }
                    else if (Actual.GetBaseItem().Name == "wf_trg_periodically")
                    {
                        int Unknown = ActualClientMessage.GetNextInt();
                        int Miliseconds = ActualClientMessage.GetNextInt();
                        if (Miliseconds == -1)
                            return;
                        // The client's value is multiplied by 500 and stored as text, so 4 becomes
                        // "2000". A value of -1 keeps the old setting.
                        Actual.WiredString = (Miliseconds * 500).ToString();
                        Actual.IsWiredModify = true;
                    }
                    else if (Actual.GetBaseItem().Name == "wf_trg_says_something")
                    {
                        int Two = ActualClientMessage.GetNextInt();
                        int Zero = ActualClientMessage.GetNextInt();
                        string Actual2 = ActualClientMessage.GetNextString();
                        if (Actual2 == "")
                            return;
                        Actual.WiredString = Actual2;
                        Actual.IsWiredModify = true;
                    }
                    else if (Actual.GetBaseItem().Name == "wf_act_teleport_to")
                    {
                        // For list-based items the buffer is first cut to its third '@'-separated
                        // piece. A count follows, then that many item ids, and -1 entries are
                        // dropped. With fewer than three pieces the cut throws and the catch below
                        // logs it.
                        ActualClientMessage.oData = ActualClientMessage.oData.Split('@')[2];
                        // 30 [2@0057] one
                        // [2@0039] two
                        int Integer = ActualClientMessage.GetNextInt();
                        List<int> Rooms = new List<int>();
                        for (int i = 0; i < Integer; i++)
                        {
                            int r = ActualClientMessage.GetNextInt();
                            if (r == -1)
                                continue;
                            Rooms.Add(r);
                        }
                        Actual.WiredItems = Rooms;
                        Actual.IsWiredModify = true;
                    }
                    else if (Actual.GetBaseItem().Name == "wf_act_toggle_state")
                    {
                        ActualClientMessage.oData = ActualClientMessage.oData.Split('@')[2];
                        int Integer = ActualClientMessage.GetNextInt();
                        List<int> Rooms = new List<int>();
                        for (int i = 0; i < Integer; i++)
                        {
                            int r = ActualClientMessage.GetNextInt();
                            if (r == -1)
                                continue;
                            Rooms.Add(r);
                        }
                        // A delay follows the ids, multiplied by the same 500, so 3 becomes
                        // "1500".
                        int Delay = ActualClientMessage.GetNextInt() * 500;
                        // 30 [2@0057] one
                        // [2@0039] two
                        Actual.WiredString = Delay.ToString();
                        Actual.WiredItems = Rooms;
                        Actual.IsWiredModify = true;
                    }
                    else if (Actual.GetBaseItem().Name == "wf_trg_walks_on_furni")
                    {
                        ActualClientMessage.oData = ActualClientMessage.oData.Split('@')[2];
                        // 30 [2@0057] one
                        // [2@0039] two
                        int Integer = ActualClientMessage.GetNextInt();
                        List<int> Rooms = new List<int>();
                        for (int i = 0; i < Integer; i++)
                        {
                            int r = ActualClientMessage.GetNextInt();
                            if (r == -1)
                                continue;
                            Rooms.Add(r);
                        }
                        Actual.WiredItems = Rooms;
                        Actual.IsWiredModify = true;
                    }
                    else if (Actual.GetBaseItem().Name == "wf_trg_walks_off_furni")
                    {
                        ActualClientMessage.oData = ActualClientMessage.oData.Split('@')[2];
                        // 30 [2@0057] one
                        // [2@0039] two
                        int Integer = ActualClientMessage.GetNextInt();
                        List<int> Rooms = new List<int>();
                        for (int i = 0; i < Integer; i++)
                        {
                            int r = ActualClientMessage.GetNextInt();
                            if (r == -1)
                                continue;
                            Rooms.Add(r);
                        }
                        Actual.WiredItems = Rooms;
                        Actual.IsWiredModify = true;
                    }
                    else if (Actual.GetBaseItem().Name == "wf_trg_state_changed")
                    {
                        ActualClientMessage.oData = ActualClientMessage.oData.Split('@')[2];
                        // 30 [2@0057] one
                        // [2@0039] two
                        int Integer = ActualClientMessage.GetNextInt();
                        List<int> Rooms = new List<int>();
                        for (int i = 0; i < Integer; i++)
                        {
                            int r = ActualClientMessage.GetNextInt();
                            if (r == -1)
                                continue;
                            Rooms.Add(r);
                        }
                        Actual.WiredItems = Rooms;
                        Actual.IsWiredModify = true;
                    }
                    else if (Actual.GetBaseItem().Name == "wf_act_move_rotate")
                    {
                        // These three integers are read before the cut. The second and third are
                        // stored with the delay as "a|b|delay", so 2, 5 and 3 give "2|5|1500".
                        int Direction = ActualClientMessage.GetNextInt();
                        int XIH = ActualClientMessage.GetNextInt();
                        int YIH = ActualClientMessage.GetNextInt();
                        ActualClientMessage.oData = ActualClientMessage.oData.Split('@')[2];
                        // 30 [2@0057] one
                        // [2@0039] two
                        int Integer = ActualClientMessage.GetNextInt();
                        List<int> Rooms = new List<int>();
                        for (int i = 0; i < Integer; i++)
                        {
                            int r = ActualClientMessage.GetNextInt();
                            if (r == -1)
                                continue;
                            Rooms.Add(r);
                        }
                        int Delay = ActualClientMessage.GetNextInt() * 500;
                        Actual.WiredString = XIH + "|" + YIH + "|" + Delay;
                        Actual.WiredItems = Rooms;
                        Actual.IsWiredModify = true;
                    }
                    #endregion
                }
            }
            catch (Exception e)
            {
                BlizzardSystem.WriteLine("Error saving wired: " + e.ToString());
            }

        }
        /// <summary>
        /// Sends a chat line to this user only, shown as coming from the user's own VirtualId.
        /// </summary>
        internal void WhisperToMe(string Message)
        {
            ServerMessage Message2 = new ServerMessage("@Y");
            Message2.AddInt(this.VirtualId);
            Message2.AddStringWithBreak(Message);
            Message2.AddBoolean(false); // IMPORTANTE: false = antes de mostrar globito, true =  se muestra este mensaje incluso si el usuario esta ignorado o si la RoomChatProperty es: None
            SendMessage(Message2);
        }

        /// <summary>
        /// Sends the quest list as one block per category, each laid out the same way. A block
        /// holds the category name, the number completed, the number in the category, an integer
        /// that is 4 for daily and 0 otherwise, then one record per quest not in QuestCompleted. A
        /// trailing true ends the packet.
        /// </summary>
        internal void SerializeQuests()
        {
            ServerMessage Message = new ServerMessage("L`");
            Message.AddInt(8); //8 category
            Message.AddStringWithBreak("daily");
            List<QuestData> DailyQuests = QuestData.GetQuestForCategory("daily");
            Message.AddInt(QuestData.GetCompletedQuestForUserAndCategory(this, "daily").Count);
            Message.AddInt(DailyQuests.Count);
            Message.AddInt(4);
            // Each record gives the id, whether this user has accepted the quest, type, extra
            // type, award, subtype, 0, the required count and false.
            foreach (QuestData data in DailyQuests)
            {
                if (this.QuestCompleted.Contains(data.Id))
                    continue;
                Message.AddInt(data.Id);
                Message.AddBoolean(data.Users.Contains(this.Id));
                Message.AddStringWithBreak(data.Type);
                Message.AddStringWithBreak(data.ExtraType);
                Message.AddInt(data.Award);
                Message.AddStringWithBreak(data.SubType);
                Message.AddInt(0);
                Message.AddInt(data.CountFurnis);
                Message.AddBoolean(false);
            }
            // When every quest of the category is complete, a fixed filler record is appended
            // after the block.
            if (QuestData.GetCompletedQuestForUserAndCategory(this, "daily").Count == DailyQuests.Count)
            {
                Message.AddInt(0);
                Message.AddInt(0);
                Message.AddChar(2);
                Message.AddChar(2);
                Message.AddInt(0);
                Message.AddChar(2);
                Message.AddInt(0);
                Message.AddInt(0);
                Message.AddInt(1);
            }
            // The remaining categories repeat the daily block with 0 in place of 4.
            Message.AddStringWithBreak("room_builder");
            List<QuestData> RoomBuilderQuests = QuestData.GetQuestForCategory("room_builder");
            Message.AddInt(QuestData.GetCompletedQuestForUserAndCategory(this, "room_builder").Count);
            Message.AddInt(RoomBuilderQuests.Count);
            Message.AddInt(0);
            foreach (QuestData data in RoomBuilderQuests)
            {
                if (this.QuestCompleted.Contains(data.Id))
                    continue;
                Message.AddInt(data.Id);
                Message.AddBoolean(data.Users.Contains(this.Id));
                Message.AddStringWithBreak(data.Type);
                Message.AddStringWithBreak(data.ExtraType);
                Message.AddInt(data.Award);
                Message.AddStringWithBreak(data.SubType);
                Message.AddInt(0);
                Message.AddInt(data.CountFurnis);
                Message.AddBoolean(false);
            }
            if (QuestData.GetCompletedQuestForUserAndCategory(this, "room_builder").Count == RoomBuilderQuests.Count)
            {
                Message.AddInt(0);
                Message.AddInt(0);
                Message.AddChar(2);
                Message.AddChar(2);
                Message.AddInt(0);
                Message.AddChar(2);
                Message.AddInt(0);
                Message.AddInt(0);
                Message.AddInt(1);
            }
            Message.AddStringWithBreak("social");
            List<QuestData> SocialQuests = QuestData.GetQuestForCategory("social");
            Message.AddInt(QuestData.GetCompletedQuestForUserAndCategory(this, "social").Count);
            Message.AddInt(SocialQuests.Count);
            Message.AddInt(0);
            foreach (QuestData data in SocialQuests)
            {
                if (this.QuestCompleted.Contains(data.Id))
                    continue;
                Message.AddInt(data.Id);
                Message.AddBoolean(data.Users.Contains(this.Id));
                Message.AddStringWithBreak(data.Type);
                Message.AddStringWithBreak(data.ExtraType);
                Message.AddInt(data.Award);
                Message.AddStringWithBreak(data.SubType);
                Message.AddInt(0);
                Message.AddInt(data.CountFurnis);
                Message.AddBoolean(false);
            }
            if (QuestData.GetCompletedQuestForUserAndCategory(this, "social").Count == SocialQuests.Count)
            {
                Message.AddInt(0);
                Message.AddInt(0);
                Message.AddChar(2);
                Message.AddChar(2);
                Message.AddInt(0);
                Message.AddChar(2);
                Message.AddInt(0);
                Message.AddInt(0);
                Message.AddInt(1);
            }
            Message.AddStringWithBreak("identity");
            List<QuestData> IdentityQuests = QuestData.GetQuestForCategory("identity");
            Message.AddInt(QuestData.GetCompletedQuestForUserAndCategory(this, "identity").Count);
            Message.AddInt(IdentityQuests.Count);
            Message.AddInt(0);
            foreach (QuestData data in IdentityQuests)
            {
                if (this.QuestCompleted.Contains(data.Id))
                    continue;
                Message.AddInt(data.Id);
                Message.AddBoolean(data.Users.Contains(this.Id));
                Message.AddStringWithBreak(data.Type);
                Message.AddStringWithBreak(data.ExtraType);
                Message.AddInt(data.Award);
                Message.AddStringWithBreak(data.SubType);
                Message.AddInt(0);
                Message.AddInt(data.CountFurnis);
                Message.AddBoolean(false);
            }
            if (QuestData.GetCompletedQuestForUserAndCategory(this, "identity").Count == IdentityQuests.Count)
            {
                Message.AddInt(0);
                Message.AddInt(0);
                Message.AddChar(2);
                Message.AddChar(2);
                Message.AddInt(0);
                Message.AddChar(2);
                Message.AddInt(0);
                Message.AddInt(0);
                Message.AddInt(1);
            }
            Message.AddStringWithBreak("explore");
            List<QuestData> ExploreQuests = QuestData.GetQuestForCategory("explore");
            Message.AddInt(QuestData.GetCompletedQuestForUserAndCategory(this, "explore").Count);
            Message.AddInt(ExploreQuests.Count);
            Message.AddInt(0);
            foreach (QuestData data in ExploreQuests)
            {
                if (this.QuestCompleted.Contains(data.Id))
                    continue;
                Message.AddInt(data.Id);
                Message.AddBoolean(data.Users.Contains(this.Id));
                Message.AddStringWithBreak(data.Type);
                Message.AddStringWithBreak(data.ExtraType);
                Message.AddInt(data.Award);
                Message.AddStringWithBreak(data.SubType);
                Message.AddInt(0);
                Message.AddInt(data.CountFurnis);
                Message.AddBoolean(false);
            }
            if (QuestData.GetCompletedQuestForUserAndCategory(this, "explore").Count == ExploreQuests.Count)
            {
                Message.AddInt(0);
                Message.AddInt(0);
                Message.AddChar(2);
                Message.AddChar(2);
                Message.AddInt(0);
                Message.AddChar(2);
                Message.AddInt(0);
                Message.AddInt(0);
                Message.AddInt(1);
            }
            Message.AddStringWithBreak("pets");
            List<QuestData> PetsQuests = QuestData.GetQuestForCategory("pets");
            Message.AddInt(QuestData.GetCompletedQuestForUserAndCategory(this, "pets").Count);
            Message.AddInt(PetsQuests.Count);
            Message.AddInt(0);
            foreach (QuestData data in PetsQuests)
            {
                if (this.QuestCompleted.Contains(data.Id))
                    continue;
                Message.AddInt(data.Id);
                Message.AddBoolean(data.Users.Contains(this.Id));
                Message.AddStringWithBreak(data.Type);
                Message.AddStringWithBreak(data.ExtraType);
                Message.AddInt(data.Award);
                Message.AddStringWithBreak(data.SubType);
                Message.AddInt(0);
                Message.AddInt(data.CountFurnis);
                Message.AddBoolean(false);
            }
            if (QuestData.GetCompletedQuestForUserAndCategory(this, "pets").Count == PetsQuests.Count)
            {
                Message.AddInt(0);
                Message.AddInt(0);
                Message.AddChar(2);
                Message.AddChar(2);
                Message.AddInt(0);
                Message.AddChar(2);
                Message.AddInt(0);
                Message.AddInt(0);
                Message.AddInt(1);
            }
            Message.AddStringWithBreak("battleball");
            List<QuestData> BattleballQuests = QuestData.GetQuestForCategory("battleball");
            Message.AddInt(QuestData.GetCompletedQuestForUserAndCategory(this, "battleball").Count);
            Message.AddInt(BattleballQuests.Count);
            Message.AddInt(0);
            foreach (QuestData data in BattleballQuests)
            {
                if (this.QuestCompleted.Contains(data.Id))
                    continue;
                Message.AddInt(data.Id);
                Message.AddBoolean(data.Users.Contains(this.Id));
                Message.AddStringWithBreak(data.Type);
                Message.AddStringWithBreak(data.ExtraType);
                Message.AddInt(data.Award);
                Message.AddStringWithBreak(data.SubType);
                Message.AddInt(0);
                Message.AddInt(data.CountFurnis);
                Message.AddBoolean(false);
            }
            if (QuestData.GetCompletedQuestForUserAndCategory(this, "battleball").Count == BattleballQuests.Count)
            {
                Message.AddInt(0);
                Message.AddInt(0);
                Message.AddChar(2);
                Message.AddChar(2);
                Message.AddInt(0);
                Message.AddChar(2);
                Message.AddInt(0);
                Message.AddInt(0);
                Message.AddInt(1);
            }
            Message.AddStringWithBreak("freeze");
            List<QuestData> FreezeQuests = QuestData.GetQuestForCategory("freeze");
            Message.AddInt(QuestData.GetCompletedQuestForUserAndCategory(this, "freeze").Count);
            Message.AddInt(FreezeQuests.Count);
            Message.AddInt(0);
            foreach (QuestData data in FreezeQuests)
            {
                if (this.QuestCompleted.Contains(data.Id))
                    continue;
                Message.AddInt(data.Id);
                Message.AddBoolean(data.Users.Contains(this.Id));
                Message.AddStringWithBreak(data.Type);
                Message.AddStringWithBreak(data.ExtraType);
                Message.AddInt(data.Award);
                Message.AddStringWithBreak(data.SubType);
                Message.AddInt(0);
                Message.AddInt(data.CountFurnis);
                Message.AddBoolean(false);
            }
            if (QuestData.GetCompletedQuestForUserAndCategory(this, "freeze").Count == FreezeQuests.Count)
            {
                Message.AddInt(0);
                Message.AddInt(0);
                Message.AddChar(2);
                Message.AddChar(2);
                Message.AddInt(0);
                Message.AddChar(2);
                Message.AddInt(0);
                Message.AddInt(0);
                Message.AddInt(1);
            }
            Message.AddBoolean(true);
            SendMessage(Message);
        }
        /// <summary>
        /// Finishes QuestId for this user. It clears the progress count, removes one matching type
        /// and subtype entry, sends the completion packet, then records the quest and resends the
        /// whole list through SerializeQuests.
        /// </summary>
        internal void CompleteQuest(int QuestId)
        {
            AwardedItems = 0;
            QuestData Statement = QuestData.GetQuestForID(QuestId);
            this.QuestType.Remove(Statement.Type);
            this.QuestSubType.Remove(Statement.SubType);
            ServerMessage Message = new ServerMessage("La");
            Message.AddStringWithBreak(Statement.Category);
            List<QuestData> AllQuests = QuestData.GetQuestForCategory(Statement.Category);
            Message.AddInt(QuestData.GetCompletedQuestForUserAndCategory(this, Statement.Category).Count);
            Message.AddInt(AllQuests.Count);
            // Only non-daily quests pay their Award in pixels here, through UpdatePixels with a
            // queued write.
            if (Statement.Category == "daily")
                Message.AddInt(4);
            else
            {
                this.UpdatePixels(this.Pixels + Statement.Award, Statement.Award, true);
                Message.AddInt(0);
            }
            Message.AddInt(Statement.Id);
            Message.AddBoolean(Statement.Users.Contains(this.Id));
            Message.AddStringWithBreak(Statement.Type);
            Message.AddStringWithBreak(Statement.ExtraType);
            Message.AddInt(Statement.Award);
            Message.AddStringWithBreak(Statement.SubType);
            // AwardedItems was reset at the start of this method, so this field is 0 here.
            Message.AddInt(this.AwardedItems);
            Message.AddInt(Statement.CountFurnis);
            Message.AddInt(0);
            this.SendMessage(Message);
            // The stored string is rebuilt from the list plus the new id, each followed by ';'.
            // [3, 5] and quest 9 give "3;5;9;", the form Login parses back.
            string New = "";
            foreach (int i in QuestCompleted)
            {
                New += i.ToString() + ";";
            }
            QuestCompleted.Add(QuestId);
            New += QuestId + ";";
            Updater.SQLStoExecute.Add("UPDATE users SET questcompleted = '" + New + "' WHERE id = " + this.Id);
            this.GetUserData().QuestCompleted = New;
            this.SerializeQuests();
        }
        /// <summary>
        /// Restores accepted but unfinished quests after login. For each quest whose Users contains
        /// this Id and which is not in QuestCompleted, its type and subtype go back into QuestType
        /// and QuestSubType and one progress packet joins a batch. The batch is sent only if it
        /// holds anything.
        /// </summary>
        internal void InitAllQuest()
        {
            List<QuestData> Quests = QuestData.Quests;
            BuildMessage Message = new BuildMessage();
            foreach (QuestData qd in Quests)
            {
                if (this.QuestCompleted.Contains(qd.Id))
                    continue;
                if (qd.Users.Contains(this.Id) && !this.QuestCompleted.Contains(qd.Id))
                {
                    this.QuestType.Add(qd.Type);
                    this.QuestSubType.Add(qd.SubType);
                    ServerMessage generated = new ServerMessage("Lb");
                    generated.AddStringWithBreak(qd.Category);
                    List<QuestData> AllQuests = QuestData.GetQuestForCategory(qd.Category);
                    generated.AddInt(QuestData.GetCompletedQuestForUserAndCategory(this, qd.Category).Count);
                    generated.AddInt(AllQuests.Count);
                    if (qd.Category == "daily")
                        generated.AddInt(4);
                    else
                        generated.AddInt(0);
                    generated.AddInt(qd.Id);
                    generated.AddBoolean(qd.Users.Contains(this.Id));
                    generated.AddStringWithBreak(qd.Type);
                    generated.AddStringWithBreak(qd.ExtraType);
                    generated.AddInt(qd.Award);
                    generated.AddStringWithBreak(qd.SubType);
                    generated.AddInt(this.AwardedItems);
                    generated.AddInt(qd.CountFurnis);
                    generated.AddInt(0);
                    Message.AddPacket(generated);
                }
                else
                    continue;
            }
            if (Message.ToString() != "")
                this.SendBuilder(Message);
        }
        public void GetAchievementScoreMessage()
        {
            ServerMessage generated = new ServerMessage("F{");
            // The score is read from the shared UsersData record, not from a session field.
            generated.AddInt(UsersData.UsersRegister[Id].AchievementPoints);
            generated.AddBreak();
            SendMessage(generated);
        }

        internal UsersData GetUserData()
        {
            // Looks the record up by Id in UsersData.UsersRegister on each call.
            UsersData Dat = UsersData.UsersRegister[this.Id];
            return Dat;
        }

        internal void RegisterPing()
        {
            // Updates LastDateTime. Ping below updates LastConnect instead.
            LastDateTime = DateTime.Now;
        }

        internal void GetWardrobe()
        {
            // Club or VIP members get true followed by each saved outfit's slot, look and gender;
            // everyone else gets only false.
            ServerMessage Message = new ServerMessage("DK");
            if (new Subscription(this).HasSubscription("habbo_vip") || new Subscription(this).HasSubscription("habbo_club"))
            {
                Message.AddBoolean(true);
                List<WardrobeData> Wardrobe = WardrobeData.GetWardrobeForUser(this.Id);
                Message.AddInt(Wardrobe.Count);
                foreach (WardrobeData WD in Wardrobe)
                {
                    Message.AddInt(WD.Pos);
                    Message.AddStringWithBreak(WD.Look);
                    Message.AddStringWithBreak(WD.Gender);
                }
            }
            else
                Message.AddBoolean(false);
            SendMessage(Message);
        }

        internal void SaveWardrobe()
        {
            // Slot, look and gender are read in that order from ActualClientMessage.
            int Slot = ActualClientMessage.GetNextInt();
            string Look = ActualClientMessage.GetNextString();
            string Gender = ActualClientMessage.GetNextString();
            WardrobeData WD;
            #region Sort Databases
            // An existing slot is changed in memory and by two queued UPDATEs. A new slot gets a
            // new record and a queued INSERT. Either way the wardrobe is then sent again, so the
            // client sees the stored state.
            if (WardrobeData.HasWardrobePos(this.Id, Slot))
            {
                WD = WardrobeData.GetWardrobePos(this.Id, Slot);
                WD.Look = Look;
                WD.Gender = Gender;
                Updater.SQLStoExecute.Add("UPDATE users_wardrobe SET look = '" + EscapeSql(Look) + "' WHERE userid = " + this.Id + " AND pos = " + Slot);
                Updater.SQLStoExecute.Add("UPDATE users_wardrobe SET gender = '" + EscapeSql(Gender) + "' WHERE userid = " + this.Id + " AND pos = " + Slot);
            }
            else
            {
                WD = new WardrobeData();
                WD.UserId = this.Id;
                WD.Pos = Slot;
                WD.Look = Look;
                WD.Gender = Gender;
                WardrobeData.Wardrobe.Add(WD);
                Updater.SQLStoExecute.Add("INSERT INTO users_wardrobe (userid, pos, look, gender) VALUES (" + WD.UserId + ", " + WD.Pos + ", '" + EscapeSql(WD.Look) + "', '" + EscapeSql(WD.Gender) + "');");
            }
            GetWardrobe();
            #endregion
        }

        /// <summary>
        /// Decodes the quest id from the VL64 value after the packet's first two characters. A
        /// completed quest is ignored. Otherwise the user is added to the quest's Users, "Id;" is
        /// appended to UsersActive with a queued UPDATE, and the progress packet is sent with the
        /// current AwardedItems.
        /// </summary>
        internal void AcceptQuest()
        {
            int ActualQuest = HabboEncode.decodeVL64(this.ActualPacket.Substring(2));
            if (this.QuestCompleted.Contains(ActualQuest))
                return;
            QuestData Statement = QuestData.GetQuestForID(ActualQuest);
            this.QuestType.Add(Statement.Type);
            this.QuestSubType.Add(Statement.SubType);
            Statement.Users.Add(this.Id);
            Statement.UsersActive += this.Id + ";";
            Updater.SQLStoExecute.Add("UPDATE quests SET usersactive = '" + Statement.UsersActive + "' WHERE id = " + Statement.Id);
            ServerMessage Actual = new ServerMessage("Lb");
            Actual.AddStringWithBreak(Statement.Category);
            List<QuestData> AllQuests = QuestData.GetQuestForCategory(Statement.Category);
            Actual.AddInt(QuestData.GetCompletedQuestForUserAndCategory(this, Statement.Category).Count);
            Actual.AddInt(AllQuests.Count);
            if (Statement.Category == "daily")
                Actual.AddInt(4);
            else
                Actual.AddInt(0);
            Actual.AddInt(Statement.Id);
            Actual.AddBoolean(Statement.Users.Contains(this.Id));
            Actual.AddStringWithBreak(Statement.Type);
            Actual.AddStringWithBreak(Statement.ExtraType);
            Actual.AddInt(Statement.Award);
            Actual.AddStringWithBreak(Statement.SubType);
            Actual.AddInt(this.AwardedItems);
            Actual.AddInt(Statement.CountFurnis);
            Actual.AddInt(0);
            this.SendMessage(Actual);
        }

        /// <summary>
        /// Adds Awarded to the progress count and sends the updated progress. Reaching CountFurnis
        /// completes the quest, which resets the count: with CountFurnis 5, progress 4 and Awarded
        /// 1, the count becomes 5 and CompleteQuest runs.
        /// </summary>
        internal void UpdateQuest(int Awarded, int QuestId)
        {
            this.AwardedItems += Awarded;
            QuestData Statement = QuestData.GetQuestForID(QuestId);
            ServerMessage Actual = new ServerMessage("Lb");
            Actual.AddStringWithBreak(Statement.Category);
            List<QuestData> AllQuests = QuestData.GetQuestForCategory(Statement.Category);
            Actual.AddInt(QuestData.GetCompletedQuestForUserAndCategory(this, Statement.Category).Count);
            Actual.AddInt(AllQuests.Count);
            if (Statement.Category == "daily")
                Actual.AddInt(4);
            else
                Actual.AddInt(0);
            Actual.AddInt(Statement.Id);
            Actual.AddBoolean(Statement.Users.Contains(this.Id));
            Actual.AddStringWithBreak(Statement.Type);
            Actual.AddStringWithBreak(Statement.ExtraType);
            Actual.AddInt(Statement.Award);
            Actual.AddStringWithBreak(Statement.SubType);
            Actual.AddInt(this.AwardedItems);
            Actual.AddInt(Statement.CountFurnis);
            Actual.AddInt(0);
            this.SendMessage(Actual);
            if (this.AwardedItems >= Statement.CountFurnis)
                this.CompleteQuest(QuestId);
        }

        /// <summary>
        /// Splits this user's items by base item type: type s, compared case-insensitively, goes to
        /// the floor list and any other type goes to the wall list. Each list is sent as its own
        /// packet, floor first.
        /// </summary>
        internal void SerializeMyInventory()
        {
            List<UserItemsData> Floor = new List<UserItemsData>();
            List<UserItemsData> Wall = new List<UserItemsData>();

            foreach (UserItemsData Actual in UserItemsData.UserItems)
            {
                if (Actual.UserId == this.Id)
                {
                    int FurniId = Actual.FurniId;
                    ItemsData Item = ItemsData.RegisteredFurnis[FurniId];
                    if (Item.Type.ToLower() != "s")
                        Wall.Add(Actual);
                    else
                        Floor.Add(Actual);
                }
            }
            ServerMessage FloorItems = new ServerMessage("BL");
            FloorItems.AddStringWithBreak("S");
            FloorItems.AddInt(1);
            FloorItems.AddInt(1);
            FloorItems.AddInt(Floor.Count);
            foreach (UserItemsData Actual in Floor)
            {
                int Id = Actual.Id;
                int FurniId = Actual.FurniId;
                string ExtraData = Actual.ExtraData;

                ItemsData Item = ItemsData.RegisteredFurnis[FurniId];

                FloorItems.AddInt(Id);
                FloorItems.AddStringWithBreak(Item.Type.ToUpper());
                FloorItems.AddInt(Id);
                FloorItems.AddInt(Item.SpriteId);
                // The kind code is chosen by name, and the first match wins. A name containing a2
                // gives 3 even if it also contains wallpaper; then wallpaper gives 2 and landscape
                // 4; otherwise the code is 1 here and 0 in the wall list.
                if (Item.Name.Contains("a2"))
                    FloorItems.AddInt(3);
                else if (Item.Name.Contains("wallpaper"))
                    FloorItems.AddInt(2);
                else if (Item.Name.Contains("landscape"))
                    FloorItems.AddInt(4);
                else
                    FloorItems.AddInt(1);
                FloorItems.AddStringWithBreak(ExtraData);
                FloorItems.AddBoolean(Item.CanRecycle);
                FloorItems.AddBoolean(Item.CanTrade);
                FloorItems.AddBoolean(Item.CanStack);
                FloorItems.AddBoolean(Item.CanSell);
                FloorItems.AddInt(-1);
                // Every floor entry ends with an empty string and 0, because all floor entries
                // have type s.
                if (Item.Type.ToLower() == "s")
                {
                    FloorItems.AddStringWithBreak("");
                    FloorItems.AddInt(0);
                }
            }

            ServerMessage WallItems = new ServerMessage("BL");
            WallItems.AddStringWithBreak("I");
            WallItems.AddInt(1);
            WallItems.AddInt(1);
            WallItems.AddInt(Wall.Count);
            foreach (UserItemsData Actual in Wall)
            {
                int Id = Actual.Id;
                int FurniId = Actual.FurniId;
                string ExtraData = Actual.ExtraData;
                ItemsData Item = ItemsData.RegisteredFurnis[FurniId];
                if (Item.Type.ToLower() != "s")
                {
                    WallItems.AddInt(Id);
                    WallItems.AddStringWithBreak(Item.Type.ToUpper());
                    WallItems.AddInt(Id);
                    WallItems.AddInt(Item.SpriteId);
                    if (Item.Name.Contains("a2"))
                        WallItems.AddInt(3);
                    else if (Item.Name.Contains("wallpaper"))
                        WallItems.AddInt(2);
                    else if (Item.Name.Contains("landscape"))
                        WallItems.AddInt(4);
                    else
                        WallItems.AddInt(0);
                    WallItems.AddStringWithBreak(ExtraData);
                    WallItems.AddBoolean(Item.CanRecycle);
                    WallItems.AddBoolean(Item.CanTrade);
                    WallItems.AddBoolean(Item.CanStack);
                    WallItems.AddBoolean(Item.CanSell);
                    WallItems.AddInt(-1);
                }
            }
            SendMessage(FloorItems);
            SendMessage(WallItems);
        }

        /// <summary>
        /// Broadcasts a one-user status packet built from the current position, Z and rotations,
        /// with Key and Value between slashes. Key "a" and Value "b" give "/a b/" followed by a
        /// final "/". Z must already be set, as SetPos does, because Z.ToString() is called on it.
        /// </summary>
        internal void UpdateMyState(string Key, string Value)
        {
            ServerMessage Actual = new ServerMessage("@b");
            UsersData Actual2 = UsersData.UsersRegister[this.Id];
            Actual.AddInt(1);
            Actual.AddInt(this.VirtualId);
            Actual.AddInt(this.X);
            Actual.AddInt(this.Y);
            Actual.AddStringWithBreak(this.Z.ToString());
            Actual.AddInt(this.RotHead);
            Actual.AddInt(this.RotBody);
            Actual.AddString("/");
            Actual.AddString(Key);
            Actual.AddString(" ");
            Actual.AddString(Value);
            Actual.AddString("/");
            Actual.AddStringWithBreak("/");
            StaticGame.SendPacketToAllRoom(this, Actual);
        }

        internal ServerMessage UpdateMyStateMessage(string Key, string Value)
        {
            // Builds the same packet as UpdateMyState but returns it for the caller to send or
            // batch.
            ServerMessage Actual = new ServerMessage("@b");
            UsersData Actual2 = UsersData.UsersRegister[this.Id];
            Actual.AddInt(1);
            Actual.AddInt(this.VirtualId);
            Actual.AddInt(this.X);
            Actual.AddInt(this.Y);
            Actual.AddStringWithBreak(this.Z.ToString());
            Actual.AddInt(this.RotHead);
            Actual.AddInt(this.RotBody);
            Actual.AddString("/");
            Actual.AddString(Key);
            Actual.AddString(" ");
            Actual.AddString(Value);
            Actual.AddString("/");
            Actual.AddStringWithBreak("/");
            return Actual;
        }

        internal void UpdateState()
        {
            // With Key and Value both empty, the status part becomes "/ /" followed by "/".
            this.UpdateMyState("", "");
        }

        /// <summary>
        /// Dispatches on type: 0 mega alert, 1 notice, 2 plain alert, 3 moderator alert. Any other
        /// value sends nothing.
        /// </summary>
        internal void SendAlert(string Message, int type)
        {
            if (type == 0)
            {
                this.SendMegaAlert(Message);
            }
            else if (type == 2)
            {
                this.SendAlert(Message);
            }
            else if (type == 3)
            {
                this.SendMODAlert(Message);
            }
            else if (type == 1)
            {
                this.SendNoticeAlert(Message);
            }
        }

        internal void SendNoticeAlert(string Message)
        {
            // Notice packet: a leading true flag, then the text.
            ServerMessage Actual = new ServerMessage("Lj");
            Actual.AddBoolean(true);
            Actual.AddStringWithBreak(Message);
            SendMessage(Actual);
        }

        /// <summary>
        /// Reads the look from index 7 of ActualPacket. Gender becomes F when the four characters
        /// from index 3 contain F, and M otherwise. Memory and two queued UPDATEs get the new
        /// values, and the room receives the new look with the current motto and achievement
        /// points.
        /// </summary>
        internal void ChangeLook()
        {
            string Look = this.ActualPacket.Substring(7);
            string Gender = "M";
            if (this.ActualPacket.Substring(3, 4).Contains("F"))
            {
                Gender = "F";
            }

            Updater.SQLStoExecute.Add("UPDATE users SET figure = '" + EscapeSql(Look) + "' WHERE id = '" + this.Id + "'");
            Updater.SQLStoExecute.Add("UPDATE users SET gender = '" + Gender + "' WHERE id = '" + this.Id + "'");

            UsersData Data = UsersData.UsersRegister[this.Id];
            Data.Look = Look;
            Data.Gender = Gender;

            ServerMessage Message = new ServerMessage("DJ");
            Message.AddInt(this.VirtualId);
            Message.AddStringWithBreak(Look);
            Message.AddStringWithBreak(Gender);
            Message.AddStringWithBreak(Data.Motto);
            Message.AddInt(Data.AchievementPoints);
            StaticGame.SendPacketToAllRoom(this, Message);
        }

        /// <summary>
        /// Decodes the dance id. Ids outside 0..4 become 0, and users without club or VIP are held
        /// to 0 or 1, so a request for 3 from such a user stops dancing. Id 0 clears IsDancing and
        /// DanceId, any other id sets them, and the room is told either way.
        /// </summary>
        internal void Dance()
        {
            Subscription Cp = new Subscription(this);
            int DId = HabboEncode.decodeVL64(this.ActualPacket.Substring(2));
            if (DId < 0 || DId > 4 || (!Cp.HasSubscription("habbo_club") && !Cp.HasSubscription("habbo_vip") && DId > 1))
            {
                DId = 0;
            }
            if (DId != 0)
            {
                this.IsDancing = true;
                this.DanceId = DId;
            }
            else
            {
                this.IsDancing = false;
                this.DanceId = 0;
            }

            ServerMessage Message = new ServerMessage("G`");
            Message.AddInt(this.VirtualId);
            Message.AddInt(DId);
            StaticGame.SendPacketToAllRoom(this, Message);
        }
        internal void SetHomeRoom()
        {
            // The decoded room id is stored without checking, in the session, the UsersData record
            // and a queued UPDATE, and then echoed back to the client.
            int HomeR = HabboEncode.decodeVL64(this.ActualPacket.Substring(2));
            this.HomeRoom = HomeR;
            this.GetUserData().HomeRoom = HomeR;
            Updater.SQLStoExecute.Add("UPDATE users SET roomhome = " + HomeR + " WHERE id = " + this.Id);
            ServerMessage Message = new ServerMessage("GG");
            Message.AddInt(HomeR);
            SendMessage(Message);
        }

        internal void SetPos(int X, int Y, string Z)
        {
            this.X = X;
            this.Y = Y;
            // Height comes from the room's stack height at the tile, with a comma replaced by a
            // dot, so "1,5" from a comma-decimal culture becomes "1.5". The current room must be
            // in StaticGame.VirtualRooms.
            this.Z = StaticGame.VirtualRooms[this.CurrentRoomId].GetStackHeightForXY(X, Y).ToString().Replace(',', '.');
            // The position is broadcast before any furniture reacts. Each item on the tile then
            // gets a WalkOnFurni call, or WalkWithoutFurni runs when the tile is empty.
            this.UpdateMyState("", "");
            Room ActualRoom = StaticGame.VirtualRooms[this.CurrentRoomId];
            List<RoomItem> Items = ActualRoom.GetItemsForXY(X, Y);
            if (Items.Count > 0)
            {
                foreach (RoomItem it in Items)
                {
                    ItemsData ItD = it.GetBaseItem();
                    RoomsData Rd = RoomsData.Rooms[this.CurrentRoomId];
                    FurniInteractor FI = new FurniInteractor(this, ItD, it, Rd, ActualRoom);
                    FI.WalkOnFurni();
                }
            }
            else
            {
                FurniInteractor FI = new FurniInteractor(this, null, null, null, null);
                FI.WalkWithoutFurni(this.GetRoom());
            }
        }
        internal void Greet()
        {
            // Broadcasts a packet that holds only this user's VirtualId.
            ServerMessage RE = new ServerMessage("Ga");
            RE.AddInt(this.VirtualId);
            StaticGame.SendPacketToAllRoom(this, RE);
        }

        internal void SendAlert(string Message)
        {
            // SendAlert(string) and SendMODAlert build the same packet, with the text appended
            // as-is.
            ServerMessage m = new ServerMessage("BK");
            m.AddString(Message);
            SendMessage(m);
        }

        internal void SendMODAlert(string Message)
        {
            ServerMessage m = new ServerMessage("BK");
            m.AddString(Message);
            SendMessage(m);
        }
        internal void SendMoreInfoAlert(string Message, string Url)
        {
            ServerMessage m = new ServerMessage("BK");
            // The message is followed by character 2 and then the URL.
            m.AddStringWithChar(Message, 2); // EnableMoreInfo(+[CHAR:2][URL]) or [TEXT][CHAR1][TEXT]
            m.AddString(Url);
            SendMessage(m);
        }
        internal void SendMegaAlert(string Message)
        {
            ServerMessage m = new ServerMessage("Lh");
            // A fixed Spanish title is placed before the message.
            m.AddStringWithBreak("Mensaje del Hotel Manager:");
            m.AddStringWithBreak(Message);
            SendMessage(m);
        }

        /// <summary>
        /// Records AchLevel for AchId. If the user has no entry for it, one is created; otherwise
        /// the entry is updated and its progress reset to 0. The badge name is AchName with the
        /// level appended above level 1 (Name at level 1, Name3 at level 3), and it is given only
        /// if not already held. The pixel award is added last.
        /// </summary>
        internal void UnlockAchievement(int AchId, string AchName, int AchLevel, int AchPointsAward, int AchPixelsAward, string AchCategory, int AwPoints = 0, int FacebookPoints = 0)
        {
            //Achievements
            UserAchievement Uach = new UserAchievement();
            Dictionary<int, UserAchievement> Achs = Uach.GetAchievements(this.Id);
            if (Achs.ContainsKey(AchId))
            {
                UserAchievement Found = Achs[AchId];
                Uach.UpdateAchievement(AchId, Found.Level, Found.ActualValue, AchLevel, AwPoints, this.Id);
                Found.Level = AchLevel;
                Found.ActualValue = 0;
            }
            else
            {
                Uach.AddAchievement(AchId, AchLevel, AwPoints, this.Id);
            }
            ServerMessage Message = new ServerMessage("Fu");
            Message.AddInt(AchId);
            Message.AddInt(AchLevel);
            string Actual = "";

            if (AchLevel > 1)
                Actual = AchLevel.ToString();
            Message.AddInt(182);
            Message.AddStringWithBreak(AchName + Actual);
            Message.AddInt(AchPointsAward);
            Message.AddInt(AchPixelsAward);
            Message.AddBoolean(false);
            Message.AddInt(FacebookPoints);
            Message.AddInt(-1);
            Message.AddChar(2);
            Message.AddStringWithBreak(AchCategory);
            if (!this.HasBadge(AchName + Actual))
                this.GiveBadge(AchName + Actual);
            SendMessage(Message);
            // Pixels is set and UpdatePixels gets the same total, so the award counts once: 100
            // pixels plus an award of 20 store and send 120, with a change of 20.
            int pay = this.Pixels + AchPixelsAward;
            this.Pixels = pay;
            this.UpdatePixels(pay, AchPixelsAward, true);
        }

        internal void GetAchievementPanel()
        {
            // Sends one entry per achievement in AchievementsData.Achievements. Each entry uses
            // the user's stored level, or 0 with no progress, and shows the next level as Level +
            // 1.
            ServerMessage gen = new ServerMessage("Ft");
            List<AchievementsData> dt = AchievementsData.Achievements;
            gen.AddInt(dt.Count);
            UserAchievement UA = new UserAchievement();
            Dictionary<int, UserAchievement> AchUser = UA.GetAchievements(this.Id);
            foreach (AchievementsData AchData in dt)
            {
                int Level = 0;
                int ActualValue = 0;
                if (AchUser.ContainsKey(AchData.AchId))
                {
                    UserAchievement Act = AchUser[AchData.AchId];
                    Level = Act.Level;
                    ActualValue = Act.ActualValue;
                }

                int ActualLevel = Level + 1;

                //DETERMINED PACKET FOR MULTIPLE LEVELS AND NON MULTIPLE LEVELS :o

                gen.AddInt(AchData.AchId);
                gen.AddInt(ActualLevel);
                AnalyzeMessages AM = new AnalyzeMessages();
                // Badge name choice. While levels remain in a multi-level achievement, the next
                // level's name is used, such as Name3 at level 2; this case also needs
                // CountAllForASplit on Levels to exceed 2. At the top level of a multi-level
                // achievement, the top level's name is used, such as Name5 at level 5 of 5.
                // Otherwise the bare name is used.
                if (AM.CountAllForASplit(AchData.Levels) > 2 && Level != AchData.TotalLevels && AchData.TotalLevels != 1)
                    gen.AddStringWithBreak(AchData.Name.ToString() + ActualLevel.ToString());
                else if (AchData.TotalLevels == Level && AchData.TotalLevels != 1)
                    gen.AddStringWithBreak(AchData.Name.ToString() + AchData.TotalLevels.ToString());
                else
                    gen.AddStringWithBreak(AchData.Name);
                // Requirement and reward come from index Level - 1, the last level reached. With
                // no level yet, index 0 is used, so levels 0 and 1 show the same numbers.
                if (Level > 0)
                {
                    gen.AddInt(int.Parse(AchData.Levels[Level - 1]));
                    gen.AddInt(int.Parse(AchData.LevelsRewards[Level - 1]));
                }
                else
                {
                    gen.AddInt(int.Parse(AchData.Levels[0]));
                    gen.AddInt(int.Parse(AchData.LevelsRewards[0]));
                }
                gen.AddInt(0);
                gen.AddInt(ActualValue);
                gen.AddBoolean(false);
                gen.AddStringWithBreak(AchData.Category);
                gen.AddInt(AchData.TotalLevels);
            }

            SendMessage(gen);
        }

        internal void Ping()
        {
            LastConnect = DateTime.Now;
        }
        /// <summary>
        /// Returns true when a rights row for RoomId names this user, and for any Rank of 8 or more
        /// whether or not rows exist. A lower rank without a row gets false.
        /// </summary>
        internal bool HavePowersOnThisRoom(int RoomId)
        {
            foreach (RoomRights RR in RoomRights.Rights)
            {
                if (RR.RoomId == RoomId)
                {
                    if (RR.UserId == this.Id)
                        return true;
                    if (this.Rank >= 8)
                        return true;
                }
            }
            return this.Rank >= 8;
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, because the other order would also
        /// double the backslash added in front of each quote. For example, a'b\ becomes a\'b\\.
        /// Null is returned unchanged.
        /// </summary>
        private static string EscapeSql(string Value)
        {
            if (Value == null)
                return Value;
            return Value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

    }
}
