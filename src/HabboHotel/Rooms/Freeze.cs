using System;
using System.Collections.Generic;
using System.Linq;
using Blizzard.HabboHotel.Users;

namespace Blizzard.HabboHotel.Rooms
{
    /// <summary>
    /// The Freeze game of a room, run from its es_counter as BattleBanzai is run from its bb_counter.
    /// Teams are the effects 40 to 43 (red, green, blue, yellow), 49 to 52 while shielded.
    /// </summary>
    class Freeze
    {
        RoomItem Item;
        List<RoomItem> Items;
        Habbo User;

        RoomsData cRoom;
        Room Room;

        internal Freeze(RoomItem item, List<RoomItem> items, Habbo user, RoomsData roomData, Room room)
        {
            Item = item;
            Items = items;
            User = user;
            cRoom = roomData;
            Room = room;
        }

        /// <summary>
        /// Clears the scores, tiles and boxes and gives each player on a team three lives and a ball.
        /// </summary>
        internal void StartGame()
        {
            cRoom.FreezePause = false;
            cRoom.FreezeOnGame = true;
            foreach (RoomItem GameItem in Items)
            {
                string Name = GameItem.GetBaseItem().Name;
                if (Name == "wf_trg_game_starts")
                {
                    foreach (RoomItem i in Room.GetItemsForXY(GameItem.X, GameItem.Y))
                        new Wired.WiredEffects(i, User).DoWiredEffects();
                }
                else if ((Name.StartsWith("es_score_") || Name == "es_tile" || Name == "es_box") && GameItem.ExtraData != "0")
                {
                    GameItem.ExtraData = "0";
                    GameItem.UpdateState(User);
                }
            }
            foreach (Habbo Player in cRoom.UserList)
            {
                if (Player.CurrentEffect >= 40 && Player.CurrentEffect <= 43)
                {
                    Player.FreezeLives = 3;
                    Player.FreezeBalls = 1;
                    Player.SeeMyFreezeLives();
                }
            }
        }

        /// <summary>
        /// Shows the team with the highest es_score_ (none on a tie) and fires the game end triggers.
        /// </summary>
        internal void End()
        {
            cRoom.FreezePause = false;
            cRoom.FreezeOnGame = false;

            string[] Colors = { "r", "g", "b", "y" };
            int[] Scores = new int[4];
            foreach (RoomItem GameItem in Items)
            {
                if (GameItem.GetBaseItem().Name.StartsWith("es_score_") && GameItem.ExtraData != "")
                {
                    int Team = Array.IndexOf(Colors, GameItem.GetBaseItem().Name.Split('_')[2]);
                    if (Team >= 0)
                        Scores[Team] = Math.Max(Scores[Team], int.Parse(GameItem.ExtraData));
                }
            }
            int Winner = Array.IndexOf(Scores, Scores.Max());
            if (Scores.Count(Score => Score == Scores[Winner]) == 1)
            {
                foreach (Habbo Player in cRoom.UserList)
                {
                    if (Player.CurrentEffect == 40 + Winner || Player.CurrentEffect == 49 + Winner)
                    {
                        ServerMessage Wave = new ServerMessage("Ga");
                        Wave.AddInt(Player.VirtualId);
                        StaticGame.SendPacketToAllRoom(User, Wave);
                    }
                }
            }

            foreach (RoomItem FloorItem in cRoom.FloorItems)
            {
                if (FloorItem.GetBaseItem().Name == "wf_trg_game_ends")
                {
                    foreach (RoomItem i in Room.GetItemsForXY(FloorItem.X, FloorItem.Y))
                        new Wired.WiredEffects(i, User).DoWiredEffects();
                }
            }
            StaticGame.CounterSystem.Remove(Item.Id);
        }

        /// <summary>
        /// Counts the counter's seconds down once a second, to 0 at once when no team but one has
        /// players with lives, then ends the game. A pause aborts this thread.
        /// </summary>
        internal void StartCounter()
        {
            int Seconds = int.Parse(Item.ExtraData);
            while (Seconds > 0)
            {
                if (TeamsWithLives() < 2)
                {
                    Seconds = 0;
                }
                else
                {
                    System.Threading.Thread.Sleep(1000);
                    Seconds--;
                }
                Item.ExtraData = Seconds.ToString();
                Item.UpdateState(User);
            }
            End();
        }

        /// <summary>
        /// A frozen player's team is hidden behind effect 12, so frozen players count as one more team.
        /// </summary>
        private int TeamsWithLives()
        {
            List<int> Teams = new List<int>();
            foreach (Habbo Player in cRoom.UserList)
            {
                int Team = Player.CurrentEffect >= 49 && Player.CurrentEffect <= 52 ? Player.CurrentEffect - 9 : Player.CurrentEffect;
                if (Player.FreezeLives > 0 && ((Team >= 40 && Team <= 43) || Player.IsFreeze) && !Teams.Contains(Team))
                    Teams.Add(Team);
            }
            return Teams.Count;
        }
    }
}
