/*
 * Runs one round of a tile-claiming game in a room. StartGame clears the pause flag, sets the
 * on-game flag, resets scoreboards, apparatus and patch tiles, and fires game-start wired
 * triggers. StartCounter ticks a counter item down and calls End when the count reaches zero or no
 * unclaimed patches remain. End tallies claimed patches per team, flashes the single winner's
 * tiles to the room, fires game-end triggers, and removes and aborts the counter thread held in
 * StaticGame.CounterSystem. All three methods share the constructor's items, the room data flags
 * and the acting user, who is passed to every state update and wired effect.
 */
using System;
using System.Collections.Generic;

using Blizzard.HabboHotel.Users;
using Blizzard.HabboHotel.Rooms;

namespace Blizzard.HabboHotel.Rooms
{
    class BattleBanzai
    {
        /// <summary>
        /// Counter item: StartCounter reads and writes its ExtraData as the remaining count, and
        /// End uses its Id as the key into StaticGame.CounterSystem.
        /// </summary>
        RoomItem Item;
        /// <summary>
        /// Items scanned by StartGame and by End's tally and counter cleanup; End's trigger pass
        /// uses cRoom.FloorItems instead.
        /// </summary>
        List<RoomItem> Items;
        /// <summary>
        /// Acting user handed to every UpdateState call, every WiredEffects instance and the effect
        /// broadcasts in End.
        /// </summary>
        Habbo User;

        /// <summary>
        /// Room data that holds the BattlePause and BattleOnGame flags and the FloorItems list End
        /// walks for end triggers.
        /// </summary>
        RoomsData cRoom;
        /// <summary>
        /// Live room, used only to find the items stacked on a trigger's tile.
        /// </summary>
        Room Room;

        internal BattleBanzai(RoomItem cItem, List<RoomItem> cItems, Habbo cUser, RoomsData sRoom, Room zRoom)
        {
            Item = cItem;
            Items = cItems;
            User = cUser;
            cRoom = sRoom;
            Room = zRoom;
        }

        internal void StartGame()
        {
            // Both flags live on the shared room data, so the round is marked running before any
            // tile is reset.
            cRoom.BattlePause = false;
            cRoom.BattleOnGame = true;
            foreach (RoomItem GameItem in Items)
            {
                // Each item gets its own empty catch, so one item that throws does not stop the
                // reset of the rest.
                try
                {
                    // Every item on the start trigger's tile gets its wired effects run with the
                    // acting user.
                    if (GameItem.GetBaseItem().Name == "wf_trg_game_starts")
                    {
                        foreach (RoomItem i in Room.GetItemsForXY(GameItem.X, GameItem.Y))
                        {
                            Wired.WiredEffects effects = new Wired.WiredEffects(i, User);
                            effects.DoWiredEffects();
                        }
                    }

                    // Scoreboards go to "0", apparatus and patches to "1"; the inequality checks
                    // skip UpdateState for items already in the target state, so unchanged items
                    // send no update.
                    if (GameItem.GetBaseItem().Name.Contains("bb_score"))
                    {
                        if (GameItem.ExtraData != "0")
                        {
                            GameItem.ExtraData = "0";
                            GameItem.UpdateState(User);
                        }
                    }
                    if (GameItem.GetBaseItem().Name.Contains("bb_apparatus"))
                    {
                        if (GameItem.ExtraData != "1")
                        {
                            GameItem.ExtraData = "1";
                            GameItem.UpdateState(User);
                        }
                    }
                    if (GameItem.GetBaseItem().Name.Contains("bb_patch"))
                    {
                        if (GameItem.ExtraData != "1")
                        {
                            GameItem.ExtraData = "1";
                            GameItem.UpdateState(User);
                        }
                    }
                }
                catch { }
            }
        }

        internal void End()
        {
            // The flags are cleared first, so the round no longer counts as running while the
            // tally and the flashing take their time.
            cRoom.BattlePause = false;
            cRoom.BattleOnGame = false;

            List<RoomItem> ItemsRedTeam = new List<RoomItem>();
            List<RoomItem> ItemsGreenTeam = new List<RoomItem>();
            List<RoomItem> ItemsBlueTeam = new List<RoomItem>();
            List<RoomItem> ItemsYellowTeam = new List<RoomItem>();

            foreach (RoomItem cItems in Items)
            {
                RoomItem Tile = cItems;
                // Only patch tiles are counted; states "5", "8", "11" and "14" are the values this
                // method files under green, blue, red and yellow, and any other state is unclaimed
                // and counted for no team.
                if (Tile.GetBaseItem().Name.Contains("bb_patch"))
                {
                    if (Tile.ExtraData == "5") { ItemsGreenTeam.Add(Tile); }
                    else if (Tile.ExtraData == "8") { ItemsBlueTeam.Add(Tile); }
                    else if (Tile.ExtraData == "11") { ItemsRedTeam.Add(Tile); }
                    else if (Tile.ExtraData == "14") { ItemsYellowTeam.Add(Tile); }
                    else { continue; }
                }
            }

            int RedTeamCount = ItemsRedTeam.Count;
            int GreenTeamCount = ItemsGreenTeam.Count;
            int BlueTeamCount = ItemsBlueTeam.Count;
            int YellowTeamCount = ItemsYellowTeam.Count;

            // A winner needs strictly more patches than each of the other three; on a tie for
            // first, such as red 6, green 6, blue 2, yellow 0, none of the four branches runs, so
            // no effect messages and no flashing go out.
            if (RedTeamCount > GreenTeamCount && RedTeamCount > BlueTeamCount && RedTeamCount > YellowTeamCount)
            {
                // Every user in StaticGame.VirtualUser whose CurrentEffect is 35, the value this
                // branch checks, gets a "Ga" message with their VirtualId sent to the room through
                // the acting user.
                foreach (KeyValuePair<int, Habbo> UsersRed in StaticGame.VirtualUser)
                {
                    Habbo HUserRed = UsersRed.Value;

                    if (HUserRed.CurrentEffect == 35)
                    {
                        ServerMessage EffUserBB = new ServerMessage("Ga");
                        EffUserBB.AddInt(HUserRed.VirtualId);
                        StaticGame.SendPacketToAllRoom(User, EffUserBB);
                    }
                }
                // Each round sends one "GY" packet setting every red patch to "1", waits 500 ms,
                // then one restoring each patch's own ExtraData and waits again; four rounds block
                // the calling thread for about 4 seconds.
                for (int i = 0; i != 4; i++)
                {
                    ServerMessage DataPatch = new ServerMessage("GY");
                    // The leading count tells the receiver how many id/state pairs follow, so it
                    // must equal the number of patches appended.
                    DataPatch.AddInt(ItemsRedTeam.Count);
                    foreach (RoomItem ItemAddRed in ItemsRedTeam)
                    {
                        RoomItem Patch = ItemAddRed;
                        DataPatch.AddInt(Patch.Id);
                        DataPatch.AddStringWithBreak("1");
                    }
                    StaticGame.SSendPacketToAllRoom(cRoom.Id, DataPatch);
                    System.Threading.Thread.Sleep(500);
                    ServerMessage DataPatch2 = new ServerMessage("GY");
                    // RedTeamCount was taken from ItemsRedTeam.Count, so both packets in a round
                    // declare the same number of pairs.
                    DataPatch2.AddInt(RedTeamCount);
                    foreach (RoomItem ItemAddRed in ItemsRedTeam)
                    {
                        RoomItem Patch = ItemAddRed;
                        DataPatch2.AddInt(Patch.Id);
                        DataPatch2.AddStringWithBreak(Patch.ExtraData);
                    }
                    StaticGame.SSendPacketToAllRoom(cRoom.Id, DataPatch2);
                    System.Threading.Thread.Sleep(500);
                }
            }
            else if (GreenTeamCount > RedTeamCount && GreenTeamCount > BlueTeamCount && GreenTeamCount > YellowTeamCount)
            {
                // Same effect broadcast and patch flashing as the red branch, checking effect 33
                // and using the green patches.
                foreach (KeyValuePair<int, Habbo> UsersRed in StaticGame.VirtualUser)
                {
                    Habbo HUserRed = UsersRed.Value;

                    if (HUserRed.CurrentEffect == 33)
                    {
                        ServerMessage EffUserBB = new ServerMessage("Ga");
                        EffUserBB.AddInt(HUserRed.VirtualId);
                        StaticGame.SendPacketToAllRoom(User, EffUserBB);
                    }
                }
                for (int i = 0; i != 4; i++)
                {
                    ServerMessage DataPatch = new ServerMessage("GY");
                    DataPatch.AddInt(ItemsGreenTeam.Count);
                    foreach (RoomItem ItemAddGreen in ItemsGreenTeam)
                    {
                        RoomItem Patch = ItemAddGreen;
                        DataPatch.AddInt(Patch.Id);
                        DataPatch.AddStringWithBreak("1");
                    }
                    StaticGame.SSendPacketToAllRoom(cRoom.Id, DataPatch);
                    System.Threading.Thread.Sleep(500);
                    ServerMessage DataPatch2 = new ServerMessage("GY");
                    DataPatch2.AddInt(GreenTeamCount);
                    foreach (RoomItem ItemAddGreen in ItemsGreenTeam)
                    {
                        RoomItem Patch = ItemAddGreen;
                        DataPatch2.AddInt(Patch.Id);
                        DataPatch2.AddStringWithBreak(Patch.ExtraData);
                    }
                    StaticGame.SSendPacketToAllRoom(cRoom.Id, DataPatch2);
                    System.Threading.Thread.Sleep(500);
                }
            }
            else if (BlueTeamCount > RedTeamCount && BlueTeamCount > GreenTeamCount && BlueTeamCount > YellowTeamCount)
            {
                // Same effect broadcast and patch flashing as the red branch, checking effect 34
                // and using the blue patches.
                foreach (KeyValuePair<int, Habbo> UsersRed in StaticGame.VirtualUser)
                {
                    Habbo HUserRed = UsersRed.Value;

                    if (HUserRed.CurrentEffect == 34)
                    {
                        ServerMessage EffUserBB = new ServerMessage("Ga");
                        EffUserBB.AddInt(HUserRed.VirtualId);
                        StaticGame.SendPacketToAllRoom(User, EffUserBB);
                    }
                }
                for (int i = 0; i != 5; i++)
                {
                    ServerMessage DataPatch = new ServerMessage("GY");
                    DataPatch.AddInt(ItemsBlueTeam.Count);
                    foreach (RoomItem ItemAddBlue in ItemsBlueTeam)
                    {
                        RoomItem Patch = ItemAddBlue;
                        DataPatch.AddInt(Patch.Id);
                        DataPatch.AddStringWithBreak("1");
                    }
                    StaticGame.SSendPacketToAllRoom(cRoom.Id, DataPatch);
                    System.Threading.Thread.Sleep(500);
                    ServerMessage DataPatch2 = new ServerMessage("GY");
                    DataPatch2.AddInt(BlueTeamCount);
                    foreach (RoomItem ItemAddBlue in ItemsBlueTeam)
                    {
                        RoomItem Patch = ItemAddBlue;
                        DataPatch2.AddInt(Patch.Id);
                        DataPatch2.AddStringWithBreak(Patch.ExtraData);
                    }
                    StaticGame.SSendPacketToAllRoom(cRoom.Id, DataPatch2);
                    System.Threading.Thread.Sleep(500);
                }
            }
            else if (YellowTeamCount > RedTeamCount && YellowTeamCount > GreenTeamCount && YellowTeamCount > BlueTeamCount)
            {
                // Same effect broadcast and patch flashing as the red branch, checking effect 36
                // and using the yellow patches.
                foreach (KeyValuePair<int, Habbo> UsersRed in StaticGame.VirtualUser)
                {
                    Habbo HUserRed = UsersRed.Value;

                    if (HUserRed.CurrentEffect == 36)
                    {
                        ServerMessage EffUserBB = new ServerMessage("Ga");
                        EffUserBB.AddInt(HUserRed.VirtualId);
                        StaticGame.SendPacketToAllRoom(User, EffUserBB);
                    }
                }
                for (int i = 0; i != 4; i++)
                {
                    ServerMessage DataPatch = new ServerMessage("GY");
                    DataPatch.AddInt(ItemsYellowTeam.Count);
                    foreach (RoomItem ItemAddYellow in ItemsYellowTeam)
                    {
                        RoomItem Patch = ItemAddYellow;
                        DataPatch.AddInt(Patch.Id);
                        DataPatch.AddStringWithBreak("1");
                    }
                    StaticGame.SSendPacketToAllRoom(cRoom.Id, DataPatch);
                    System.Threading.Thread.Sleep(500);
                    ServerMessage DataPatch2 = new ServerMessage("GY");
                    DataPatch2.AddInt(YellowTeamCount);
                    foreach (RoomItem ItemAddYellow in ItemsYellowTeam)
                    {
                        RoomItem Patch = ItemAddYellow;
                        DataPatch2.AddInt(Patch.Id);
                        DataPatch2.AddStringWithBreak(Patch.ExtraData);
                    }
                    StaticGame.SSendPacketToAllRoom(cRoom.Id, DataPatch2);
                    System.Threading.Thread.Sleep(500);
                }
            }


            // End triggers come from every floor item in the room rather than from Items; each
            // item on an end trigger's tile has its wired effects run, and apparatus go back to
            // "0".
            foreach (RoomItem FloorItem in cRoom.FloorItems)
            {
                if (FloorItem.GetBaseItem().Name == "wf_trg_game_ends")
                {
                    foreach (RoomItem i in Room.GetItemsForXY(FloorItem.X, FloorItem.Y))
                    {
                        Wired.WiredEffects effects = new Wired.WiredEffects(i, User);
                        effects.DoWiredEffects();
                    }
                }

                if (FloorItem.GetBaseItem().Name.Contains("bb_apparatus"))
                {
                    if (FloorItem.ExtraData != "0")
                    {
                        FloorItem.ExtraData = "0";
                        FloorItem.UpdateState(User);
                    }
                }
            }

            foreach (RoomItem GameItem in Items)
            {
                if (GameItem.GetBaseItem().Name == "bb_counter")
                {
                    // The thread is found under this instance's counter Item.Id, not under the id
                    // of the loop's GameItem, then removed from StaticGame.CounterSystem and
                    // aborted.
                    System.Threading.Thread CounterThread = StaticGame.CounterSystem[Item.Id];
                    StaticGame.CounterSystem.Remove(Item.Id);
                    CounterThread.Abort();
                    CounterThread = null;
                }
            }
        }

        internal void StartCounter()
        {
            // Loops until the else branch breaks; each pass reads the remaining count back from
            // the counter's ExtraData, so the shown value is also the stored state.
            while (true)
            {
                if (Item == null || Item.Id == 0) { continue; }
                // int.Parse throws on non-numeric ExtraData, and nothing in this method catches
                // it.
                int num = int.Parse(Item.ExtraData);
                if (num > 0)
                {
                    // Counts patches in the counter's own room, looked up through RoomsData.Rooms
                    // by Item.RoomId, whose state is none of the four team values.
                    int PatchLeft = 0;
                    foreach (RoomItem i in RoomsData.Rooms[Item.RoomId].FloorItems)
                    {
                        if (i.GetBaseItem().Name.Contains("bb_patch"))
                        {
                            if (i.ExtraData != "5" && i.ExtraData != "8" && i.ExtraData != "11" && i.ExtraData != "14")
                                PatchLeft++;
                        }
                    }
                    // With every patch claimed the count drops straight to zero; for example, a
                    // count of 30 with 3 free patches becomes 29, while 30 with none free becomes
                    // 0 and ends the round.
                    if (PatchLeft == 0)
                        num = 0;
                    else
                        num--;
                    Item.ExtraData = num.ToString();
                    Item.UpdateState(User);
                    // The 950 ms sleep plus the tick's work paces the count at roughly one step
                    // per second.
                    System.Threading.Thread.Sleep(950);
                    // End runs on this same thread, so the counter loop waits through End's
                    // flashing sleeps.
                    if (num == 0)
                        End();
                }
                else
                {
                    // A count already at zero or below ends the round and leaves the loop; an
                    // exception from End is logged before leaving.
                    try { End(); } catch (Exception ex) { BlizzardSystem.WriteLine(ex.ToString()); break; }
                    break;
                }
            }
        }
    }
}
