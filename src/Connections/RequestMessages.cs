/*
 * Routes each incoming packet of one connection to its handler by its two-character header.
 * GetClasses builds the handler objects for a user, all sharing that Habbo. It then fills the
 * RequestPacket table, indexed by the B64-decoded header, through DefineUsers, DefineCatalog and
 * DefineRooms in that order. ProcessPackets decodes each packet's header, drops unregistered ones,
 * and disconnects on certain headers sent twice in a row. Otherwise it stores the packet on the
 * Habbo and calls the handler, which takes no arguments and so gets its input from what was
 * stored.
 */
using System;
using System.Windows.Forms;
using Blizzard.HabboHotel.Catalog;
using Blizzard.HabboHotel.Users;
using Blizzard.HabboHotel.Rooms;
using Blizzard.HabboHotel.Music;

using System.Linq;

namespace Blizzard.Connections
{
    internal class RequestMessages
    {
        /// <summary>
        /// Handlers take no arguments. ProcessPackets stores the current packet on RHabbo before
        /// calling one, and that is how each receives its input.
        /// </summary>
        internal delegate void RequestPackets();

        /// <summary>
        /// Lookup table from decoded header to handler, where a null slot means the header is
        /// unregistered. When two Define methods set the same slot, the one called later in
        /// GetClasses wins.
        /// </summary>
        internal RequestMessages.RequestPackets[] RequestPacket;

        private int ConnectionId;
        /// <summary>
        /// The user this connection serves; every other handler object below is built around this
        /// same instance in GetClasses.
        /// </summary>
        private Blizzard.HabboHotel.Users.Habbo RHabbo;
        private Blizzard.HabboHotel.Users.HabboConsole RConsole;
        private Blizzard.HabboHotel.Users.Navigator RNavigator;
        private Blizzard.HabboHotel.Catalog.Catalog RCatalog;
        private Blizzard.HabboHotel.Rooms.Room RRoom;
        private Blizzard.HabboHotel.Music.JukeBox RJukeBox;


        /// <summary>
        /// Binds room and furniture headers to RRoom and three wired headers to RHabbo. It runs
        /// last in GetClasses, so its entries replace any earlier ones with the same header.
        /// </summary>
        internal void DefineRooms()
        {
            this.RequestPacket[HabboEncode.decodeB64("FG")] = new RequestMessages.RequestPackets(this.RRoom.AccessToRoom); // FG
            this.RequestPacket[HabboEncode.decodeB64("FF")] = new RequestMessages.RequestPackets(this.RRoom.GetMap); // FF
            this.RequestPacket[HabboEncode.decodeB64("FB")] = new RequestMessages.RequestPackets(this.RRoom.UpdateRoomIcon); // FB
            this.RequestPacket[HabboEncode.decodeB64("CW")] = new RequestMessages.RequestPackets(this.RRoom.GetAnnoyingMap); // CW
            this.RequestPacket[HabboEncode.decodeB64("A~")] = new RequestMessages.RequestPackets(this.RRoom.EndEnter); // A~
            this.RequestPacket[HabboEncode.decodeB64("@t")] = new RequestMessages.RequestPackets(this.RRoom.Chat); // @t
            this.RequestPacket[HabboEncode.decodeB64("@w")] = new RequestMessages.RequestPackets(this.RRoom.ShoutChat); // @w
            this.RequestPacket[HabboEncode.decodeB64("@x")] = new RequestMessages.RequestPackets(this.RRoom.Whisp); // @x
            this.RequestPacket[HabboEncode.decodeB64("AB")] = new RequestMessages.RequestPackets(this.RRoom.UpdateWall); // AB
            this.RequestPacket[HabboEncode.decodeB64("AK")] = new RequestMessages.RequestPackets(this.RRoom.Move); // AK
            this.RequestPacket[HabboEncode.decodeB64("A_")] = new RequestMessages.RequestPackets(this.RRoom.KickUser); // A_
            this.RequestPacket[HabboEncode.decodeB64("B_")] = new RequestMessages.RequestPackets(this.RRoom.GetUserBadges); // B_
            this.RequestPacket[HabboEncode.decodeB64("FP")] = new RequestMessages.RequestPackets(this.RRoom.GetRoomData); // FP
            this.RequestPacket[HabboEncode.decodeB64("@W")] = new RequestMessages.RequestPackets(this.RRoom.DeleteRoom); // @W
            this.RequestPacket[HabboEncode.decodeB64("FQ")] = new RequestMessages.RequestPackets(this.RRoom.SaveRoomData); // FQ
            this.RequestPacket[HabboEncode.decodeB64("AZ")] = new RequestMessages.RequestPackets(this.RRoom.AddItemToMyRoom); // AZ
            this.RequestPacket[HabboEncode.decodeB64("AC")] = new RequestMessages.RequestPackets(this.RRoom.PickupFurni); // AC
            this.RequestPacket[HabboEncode.decodeB64("AI")] = new RequestMessages.RequestPackets(this.RRoom.MoveItem); // AI
            this.RequestPacket[HabboEncode.decodeB64("Bw")] = new RequestMessages.RequestPackets(this.RRoom.GetCreditsForFurni); // Bw
            this.RequestPacket[HabboEncode.decodeB64("FH")] = new RequestMessages.RequestPackets(this.RRoom.ClickOnFurni); // FH
            this.RequestPacket[HabboEncode.decodeB64("EY")] = new RequestMessages.RequestPackets(this.RRoom.SerializeRoomEventPanel); // EY
            this.RequestPacket[HabboEncode.decodeB64("EZ")] = new RequestMessages.RequestPackets(this.RRoom.CreateEvent); // EZ
            this.RequestPacket[HabboEncode.decodeB64("DE")] = new RequestMessages.RequestPackets(this.RRoom.RateRoom); // DE
            // These three headers all reach the same handler.
            this.RequestPacket[HabboEncode.decodeB64("oX")] = new RequestMessages.RequestPackets(this.RHabbo.SaveWiredEffect); // oX
            this.RequestPacket[HabboEncode.decodeB64("ok")] = new RequestMessages.RequestPackets(this.RHabbo.SaveWiredEffect); // ok
            this.RequestPacket[HabboEncode.decodeB64("oj")] = new RequestMessages.RequestPackets(this.RHabbo.SaveWiredEffect); // oj
        }

        /// <summary>
        /// Binds headers for the user, friend console, navigator and one jukebox preview to their
        /// handlers. It runs first in GetClasses, so a later Define method can overwrite any slot
        /// set here.
        /// </summary>
        internal void DefineUsers()
        {
            this.RequestPacket[HabboEncode.decodeB64("CN")] = new RequestMessages.RequestPackets(this.RHabbo.InitPackets); // CN
            // Login header. ProcessPackets disconnects the user if this arrives right after
            // another packet with the same header.
            this.RequestPacket[HabboEncode.decodeB64("F_")] = new RequestMessages.RequestPackets(this.RHabbo.Login); // F_
            this.RequestPacket[HabboEncode.decodeB64("CD")] = new RequestMessages.RequestPackets(this.RHabbo.RegisterPing); // CD
            this.RequestPacket[HabboEncode.decodeB64("@G")] = new RequestMessages.RequestPackets(this.RHabbo.SerializeMe); // @G
            this.RequestPacket[HabboEncode.decodeB64("@H")] = new RequestMessages.RequestPackets(this.RHabbo.GetCreditsPixelsSnowFlakesorHearts); // @H
            this.RequestPacket[HabboEncode.decodeB64("FT")] = new RequestMessages.RequestPackets(this.RHabbo.SerializeMyInventory); // FT
            this.RequestPacket[HabboEncode.decodeB64("@Z")] = new RequestMessages.RequestPackets(this.RHabbo.SerializeClub); // @Z
            this.RequestPacket[HabboEncode.decodeB64("p]")] = new RequestMessages.RequestPackets(this.RHabbo.SerializeQuests); // p]
            this.RequestPacket[HabboEncode.decodeB64("p^")] = new RequestMessages.RequestPackets(this.RHabbo.AcceptQuest); // p^
            this.RequestPacket[HabboEncode.decodeB64("A^")] = new RequestMessages.RequestPackets(this.RHabbo.Greet); // A^
            this.RequestPacket[HabboEncode.decodeB64("A]")] = new RequestMessages.RequestPackets(this.RHabbo.Dance); // A]
            this.RequestPacket[HabboEncode.decodeB64("@l")] = new RequestMessages.RequestPackets(this.RHabbo.ChangeLook); // @l
            this.RequestPacket[HabboEncode.decodeB64("Gd")] = new RequestMessages.RequestPackets(this.RHabbo.ChangeMotto); // Gd
            this.RequestPacket[HabboEncode.decodeB64("F@")] = new RequestMessages.RequestPackets(this.RHabbo.SetHomeRoom); // F@
            this.RequestPacket[HabboEncode.decodeB64("Er")] = new RequestMessages.RequestPackets(this.RHabbo.GetAchievementPanel); // Er
            // Replaced later by the DefineRooms binding of the same header, so after GetClasses
            // "oX" calls SaveWiredEffect.
            this.RequestPacket[HabboEncode.decodeB64("oX")] = new RequestMessages.RequestPackets(this.RHabbo.GetAchievementScoreMessage); // oX
            this.RequestPacket[HabboEncode.decodeB64("Ew")] = new RequestMessages.RequestPackets(this.RHabbo.GetWardrobe); // Ew
            this.RequestPacket[HabboEncode.decodeB64("Ex")] = new RequestMessages.RequestPackets(this.RHabbo.SaveWardrobe); // Ex
            this.RequestPacket[HabboEncode.decodeB64("B]")] = new RequestMessages.RequestPackets(this.RHabbo.SerializeBadges); // B]
            this.RequestPacket[HabboEncode.decodeB64("B^")] = new RequestMessages.RequestPackets(this.RHabbo.UpdateBadge); // B^
            this.RequestPacket[HabboEncode.decodeB64("@L")] = new RequestMessages.RequestPackets(this.RConsole.InitConsole); // @L
            this.RequestPacket[HabboEncode.decodeB64("@a")] = new RequestMessages.RequestPackets(this.RConsole.ConsoleChat); // @a
            this.RequestPacket[HabboEncode.decodeB64("@i")] = new RequestMessages.RequestPackets(this.RConsole.GetSearch); // @i
            this.RequestPacket[HabboEncode.decodeB64("@g")] = new RequestMessages.RequestPackets(this.RConsole.SendRequest); // @g
            this.RequestPacket[HabboEncode.decodeB64("@e")] = new RequestMessages.RequestPackets(this.RConsole.AcceptFriend); // @e
            this.RequestPacket[HabboEncode.decodeB64("@f")] = new RequestMessages.RequestPackets(this.RConsole.DeleteFriend); // @f
            this.RequestPacket[HabboEncode.decodeB64("DF")] = new RequestMessages.RequestPackets(this.RConsole.FollowFriend); // DF
            this.RequestPacket[HabboEncode.decodeB64("Gu")] = new RequestMessages.RequestPackets(this.RConsole.UseFriendStream); // Gu
            this.RequestPacket[HabboEncode.decodeB64("Fr")] = new RequestMessages.RequestPackets(this.RNavigator.GetMyRooms); // Fr
            this.RequestPacket[HabboEncode.decodeB64("E~")] = new RequestMessages.RequestPackets(this.RNavigator.GetSearchRooms); // E~
            this.RequestPacket[HabboEncode.decodeB64("Fu")] = new RequestMessages.RequestPackets(this.RNavigator.SearchByName); // Fu
            this.RequestPacket[HabboEncode.decodeB64("Fv")] = new RequestMessages.RequestPackets(this.RNavigator.SearchByTag); // Fv
            this.RequestPacket[HabboEncode.decodeB64("Fn")] = new RequestMessages.RequestPackets(this.RNavigator.GetAllRooms); // Fn
            this.RequestPacket[HabboEncode.decodeB64("Fo")] = new RequestMessages.RequestPackets(this.RNavigator.GetRoomsForScore); // Fo
            this.RequestPacket[HabboEncode.decodeB64("E|")] = new RequestMessages.RequestPackets(this.RNavigator.GetPublics); // E|
            this.RequestPacket[HabboEncode.decodeB64("FC")] = new RequestMessages.RequestPackets(this.RNavigator.CanCreateRoom); // FC
            this.RequestPacket[HabboEncode.decodeB64("@]")] = new RequestMessages.RequestPackets(this.RNavigator.CreateNewRoom); // @]
            this.RequestPacket[HabboEncode.decodeB64("FA")] = new RequestMessages.RequestPackets(this.RNavigator.GetRoomInfo); // FA
            this.RequestPacket[HabboEncode.decodeB64("Ft")] = new RequestMessages.RequestPackets(this.RNavigator.GetRecentRooms); // Ft
            this.RequestPacket[HabboEncode.decodeB64("Fs")] = new RequestMessages.RequestPackets(this.RNavigator.GetFavs); // Fs
            this.RequestPacket[HabboEncode.decodeB64("Fw")] = new RequestMessages.RequestPackets(this.RNavigator.GetEvents); // Fw
            this.RequestPacket[HabboEncode.decodeB64("@S")] = new RequestMessages.RequestPackets(this.RNavigator.AddToFavourites); // @S
            this.RequestPacket[HabboEncode.decodeB64("@T")] = new RequestMessages.RequestPackets(this.RNavigator.DeleteFromFavourites); // @T
            this.RequestPacket[HabboEncode.decodeB64("BW")] = new RequestMessages.RequestPackets(this.RNavigator.SerializeCategories); // BW
            this.RequestPacket[HabboEncode.decodeB64("C]")] = new RequestMessages.RequestPackets(this.RJukeBox.PlayPreviewFromCatalog); // C]
        }

        /// <summary>
        /// Only allocates the table. Every slot stays null until GetClasses runs, so ProcessPackets
        /// must not be called before it.
        /// </summary>
        internal RequestMessages(int ConnectionId)
        {
            this.ConnectionId = ConnectionId;
            // Slots run from 0 to 99998. A header that decodes outside this range makes the
            // indexing throw, which ProcessPackets catches and logs.
            this.RequestPacket = new RequestMessages.RequestPackets[99999];
        }

        /// <summary>
        /// Sets up the connection for ActualHabbo: it builds one handler object per area, marks the
        /// user's last activity, then fills the table. The Define calls must come after the handler
        /// objects exist, since each delegate binds to the object current at that moment.
        /// </summary>
        internal void GetClasses(Blizzard.HabboHotel.Users.Habbo ActualHabbo)
        {
            this.RHabbo = ActualHabbo;
            this.RConsole = new Blizzard.HabboHotel.Users.HabboConsole(ActualHabbo);
            this.RNavigator = new Blizzard.HabboHotel.Users.Navigator(ActualHabbo);
            this.RCatalog = new Blizzard.HabboHotel.Catalog.Catalog(ActualHabbo);
            this.RRoom = new Blizzard.HabboHotel.Rooms.Room(ActualHabbo);
            this.RJukeBox = new Blizzard.HabboHotel.Music.JukeBox(ActualHabbo);

            this.RHabbo.LastConnect = DateTime.Now;
            this.DefineUsers();
            this.DefineCatalog();
            this.DefineRooms();
        }

        /// <summary>
        /// Dispatches one raw packet whose first two characters are its header. RHabbo is used
        /// before the try block, so GetClasses must already have run.
        /// </summary>
        internal void ProcessPackets(String Packet)
        {
            // Parsed before the try block, so an exception from the ClientMessage constructor is
            // not caught here.
            ClientMessage Reader = new ClientMessage(Packet);
            // Logged before the registration check, so every packet, registered or not, is written
            // with the user's GameId.
            BlizzardSystem.WriteServerLines("[" + this.RHabbo.GameId + "] REQUESTED: " + Packet);
            try
            {
                this.RHabbo.LastConnect = DateTime.Now;
                // Headers that may not arrive twice in a row. If the previous packet had the same
                // header and it is in this list, the user is disconnected instead of served.
                String[] NoRepeatHeaders = { "F_", "FG", "@]" };

                // Compares with the last dispatched packet; ActualPacket is only updated after the
                // registration check passes, so unregistered packets never count as the previous
                // one. Example: "F_..." followed by "F_..." disconnects, while "F_..." then
                // "CD..." then "F_..." does not.
                if (this.RHabbo.ActualPacket != "" && Packet.Substring(0, 2) == this.RHabbo.ActualPacket.Substring(0, 2))
                {
                    String Header = Packet.Substring(0, 2);
                    if (NoRepeatHeaders.Contains(Header))
                    {
                        this.RHabbo.DisconnectMe();
                        return;
                    }                        
                }

                // A packet shorter than two characters makes Substring throw and ends in the catch
                // below. A header whose slot is null is logged as unregistered and dropped,
                // leaving ActualPacket unchanged.
                if (this.RequestPacket[HabboEncode.decodeB64(Packet.Substring(0, 2))] == null)
                {
                    BlizzardSystem.WriteServerLine(" [UNREGISTERED!]");
                    return;
                }

                BlizzardSystem.WriteServerLine("");
                // Must come before the handler call below. It also makes this packet the one that
                // the next packet's repeat check compares against.
                this.RHabbo.ActualClientMessage = Reader;
                this.RHabbo.ActualPacket = Packet;

                // Any exception thrown by the handler is caught below and logged rather than
                // leaving this method.
                this.RequestPacket[HabboEncode.decodeB64(Packet.Substring(0, 2))]();
            }
            catch (Exception Exception)
            {
                BlizzardSystem.WriteLine("iEmulator ha encontrado un error en el código: " + Exception.ToString());
            }
        }

        /// <summary>
        /// Binds catalog headers to RCatalog. Three slots are set by literal numbers rather than
        /// decoded headers, and any header that decodes to one of those numbers reaches that
        /// handler.
        /// </summary>
        internal void DefineCatalog() 
        {
            this.RequestPacket[101] = new RequestMessages.RequestPackets(this.RCatalog.InitTheCatalog);
            this.RequestPacket[102] = new RequestMessages.RequestPackets(this.RCatalog.GetPage);
            this.RequestPacket[HabboEncode.decodeB64("oV")] = new RequestMessages.RequestPackets(this.RCatalog.CanGift); // oV
            this.RequestPacket[HabboEncode.decodeB64("Ad")] = new RequestMessages.RequestPackets(this.RCatalog.BuyItem); // Ad
            this.RequestPacket[HabboEncode.decodeB64("GY")] = new RequestMessages.RequestPackets(this.RCatalog.GetGiftData); // GY
            this.RequestPacket[HabboEncode.decodeB64("oC")] = new RequestMessages.RequestPackets(this.RCatalog.InitialData); // oC
            this.RequestPacket[HabboEncode.decodeB64("BA")] = new RequestMessages.RequestPackets(this.RCatalog.UseVoucher); // BA
            this.RequestPacket[3007] = new RequestMessages.RequestPackets(this.RCatalog.GetPetRace);
            this.RequestPacket[HabboEncode.decodeB64("@j")] = new RequestMessages.RequestPackets(this.RCatalog.CheckPetName); // @j
        }
    }
}
