/*
 * Reacts to a user arriving on a floor item or on an empty tile. It fires linked walk-off and
 * walk-on wired triggers, seats or turns the user, and slides them along queue tiles. It also
 * kicks balls toward goals and score boards and runs the tile, gate and box rules of two team
 * games, whose state lives in each item's ExtraData string. WalkOnFurni needs every constructor
 * argument, while WalkWithoutFurni needs only the user plus the live room it is given. Queue tiles
 * call back into both methods for the next tile, and a shield pickup runs ThreadShield on its own
 * thread, tracked per user id in StaticGame.FreezeShieldsSystem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Blizzard.HabboHotel.Users;

namespace Blizzard.HabboHotel.Items
{
    class FurniInteractor
    {
        private ItemsData ItemData;
        private RoomItem Item;
        private Habbo User;
        /// <summary>
        /// cRoom is the room's stored data, used for its FloorItems list and the game flags; Room
        /// is the live room, used for tile lookups, heights and moving items.
        /// </summary>
        private RoomsData cRoom;
        private Rooms.Room Room;

        /// <summary>
        /// Every argument but the user is optional because WalkWithoutFurni reads only User; a
        /// WalkOnFurni call needs itemData, item, roomData and room all set, since it dereferences
        /// each of them.
        /// </summary>
        internal FurniInteractor(Habbo user, ItemsData itemData = null, RoomItem item = null, RoomsData roomData = null, Rooms.Room room = null)
        {
            ItemData = itemData;
            Item = item;
            User = user;
            cRoom = roomData;
            Room = room;
        }

        internal void WalkOnFurni()
        {
            // Any exception below is caught at the end and only logged, so a step that throws
            // skips every later step of this walk.
            try
            {
                #region Walk Enter, Walk In, Walk Off
                // A missing item or a zero id ends the walk with no effect; ItemData, cRoom and
                // Room are not checked here.
                if (Item == null || Item.Id == 0 || Item.Id.ToString() == "")
                    return;

                if (User == null || User.Id == 0 || User.Id.ToString() == "")
                    return;

                // Walk-off triggers run first. A trigger fires when one of the items on the user's
                // previous tile (LastX, LastY) is in its WiredItems list, and then every item on
                // the trigger's own tile is run as a wired effect.
                foreach (RoomItem I in cRoom.FloorItems)
                {
                    if (I.GetBaseItem().Name == "wf_trg_walks_off_furni")
                    {
                        foreach (RoomItem RItem in Room.GetItemsForXY(User.LastX, User.LastY))
                        {
                            if (I.WiredItems.Contains(RItem.Id))
                            {
                                foreach (RoomItem DItem in Room.GetItemsForXY(I.X, I.Y))
                                {
                                    // A new WiredEffects is built for each item and each firing,
                                    // tied to the walking user.
                                    Wired.WiredEffects T = new Wired.WiredEffects(DItem, User);
                                    T.DoWiredEffects();
                                }
                            }
                        }
                    }
                }

                // A rare_stand only turns the user's head and body to the item's rotation, without
                // seating them.
                if (ItemData.Name == "rare_stand")
                {
                    User.RotBody = Item.Rot;
                    User.RotHead = Item.Rot;
                    User.UpdateState();
                }

                if (ItemData.CanSit)
                {
                    User.IsSit = true;
                    User.RotHead = Item.Rot;
                    User.RotBody = Item.Rot;
                    // The seat height is sent with a dot as decimal mark whatever the culture: 1,5
                    // becomes "1.5", and a whole 1 becomes "1.0".
                    string Height = Room.GetHForXY(Item.X, Item.Y, Item).ToString().Replace(',', '.');
                    if (!Height.Contains(".")) Height += ".0";
                    User.UpdateMyState("sit", Height);
                    // IsSit set above is what WalkWithoutFurni checks later to stand the user up
                    // again.
                    User.CurrentState = "sit";
                }

                // Walk-on triggers fire only when they link to this exact item id. The trigger's
                // ExtraData is set to 1 and pushed before its tile's effects run, then set back to
                // 0 and pushed again, so it shows as active only while they run.
                foreach (RoomItem I in cRoom.FloorItems)
                {
                    if (I.GetBaseItem().Name == "wf_trg_walks_on_furni")
                    {
                        if (I.WiredItems.Contains(Item.Id))
                        {
                            I.ExtraData = "1";
                            I.UpdateState(User);
                            foreach (RoomItem RItem in Room.GetItemsForXY(I.X, I.Y))
                            {
                                Wired.WiredEffects T = new Wired.WiredEffects(RItem, User);
                                T.DoWiredEffects();
                            }
                            I.ExtraData = "0";
                            I.UpdateState(User);
                        }
                    }
                }
                #endregion
                #region Queue

                // Any item whose base name starts with queue carries the user one tile onward, to
                // its SquareInFront.
                if (Item.GetBaseItem().Name.StartsWith("queue"))
                {
                    // A user who asked to walk elsewhere but is not yet moving is left where they
                    // are.
                    if (User.RequestToWalk && !User.IsWalking) return;

                    // Height of the destination tile, written with a dot decimal and a ".0" for
                    // whole numbers, as for seats.
                    string Height = Room.GetStackHeightForXY(Item.SquareInFront.X, Item.SquareInFront.Y).ToString().Replace(',', '.');
                    if (!Height.Contains(".")) Height += ".0";

                    // The message carries the start and end squares, the queue item id, the body
                    // rotation, the user's virtual id and both heights; it is sent before the
                    // server-side position changes.
                    ServerMessage Msg = new ServerMessage("Cf");
                    Msg.AddInt(User.X);
                    Msg.AddInt(User.Y);
                    Msg.AddInt(Item.SquareInFront.X);
                    Msg.AddInt(Item.SquareInFront.Y);
                    Msg.AddBoolean(false);
                    Msg.AddInt(Item.Id);
                    Msg.AddInt(User.RotBody);
                    Msg.AddInt(User.VirtualId);
                    Msg.AddStringWithBreak(User.Z);
                    Msg.AddStringWithBreak(Height);
                    User.SendMessage(Msg);
                    // Both sleeps block this thread, about 1.2 seconds per queue tile: 300 ms
                    // before the position is updated and 900 ms before the new tile is handled.
                    System.Threading.Thread.Sleep(300);

                    User.X = Item.SquareInFront.X;
                    User.Y = Item.SquareInFront.Y;
                    User.Z = Height;
                    User.UpdateState();

                    System.Threading.Thread.Sleep(900);

                    // The tile reached is handled like any step: each item there gets its own
                    // FurniInteractor, so a line of queue tiles recurses one call per tile.
                    List<RoomItem> CI = Room.GetItemsForXY(Item.SquareInFront.X, Item.SquareInFront.Y);
                    if (CI.Count > 0)
                    {
                        foreach (RoomItem i in CI)
                        {
                            RoomItem CItem = i;
                            ItemsData ItemUse = CItem.GetBaseItem();

                            FurniInteractor IUse = new FurniInteractor(User, ItemUse, CItem, cRoom, Room);
                            IUse.WalkOnFurni();
                        }
                    }
                    else
                    {
                        // With no items on the new tile, a user-only instance is built and given
                        // the live room.
                        FurniInteractor IUse = new FurniInteractor(User);
                        IUse.WalkWithoutFurni(Room);
                    }
                }
                #endregion
                #region Football

                // Only items whose name starts with fball_ and contains _ball are kicked; stepping
                // on other fball_ items does nothing here.
                if (Item.GetBaseItem().Name.StartsWith("fball_"))
                {
                    if (Item.GetBaseItem().Name.Contains("_ball"))
                    {
                        // The ball travels 1 to 4 steps (moving it on its own tile, under the
                        // kicker, would kick it again without end).
                        int multipliedBy = new Random().Next(2, 6);
                        int x = Item.X, y = Item.Y, tempX = Item.X, tempY = Item.Y;
                        // The ball's ExtraData is 1 while it rolls and is set back to 0 after the
                        // last step; the returns on an invalid tile or a goal leave it at 1.
                        Item.ExtraData = "1";
                        Item.UpdateState(User);

                        // Each step i places the ball i tiles from where it started, in the
                        // kicker's body rotation. Rotation 0 lowers y, 2 raises x, 4 raises y, 6
                        // lowers x, and odd rotations move diagonally; rotation 3 with three steps
                        // visits (X+1,Y+1), (X+2,Y+2) and (X+3,Y+3).
                        for (int i = 1; i != multipliedBy; i++)
                        {
                            if (User.RotBody == 4)
                                y = tempY + i;
                            else if (User.RotBody == 0)
                                y = tempY - i;
                            else if (User.RotBody == 6)
                                x = tempX - i;
                            else if (User.RotBody == 2)
                                x = tempX + i;
                            else if (User.RotBody == 3)
                            {
                                x = tempX + i;
                                y = tempY + i;
                            }
                            else if (User.RotBody == 7)
                            {
                                x = tempX - i;
                                y = tempY - i;
                            }
                            else if (User.RotBody == 1) //upper
                            {
                                x = tempX + i;
                                y = tempY - i;
                            }
                            else if (User.RotBody == 5) //lower
                            {
                                x = tempX - i;
                                y = tempY + i;
                            }
                            // The ball stops at the first invalid tile and stays on the last tile
                            // it was moved to.
                            if (!Room.IsValidTile(x, y)) return; //no valid

                            List<RoomItem> getItems = Room.GetItemsForXY(x, y);
                            // Pitch items on the tile are ignored; a goal ends the roll on its
                            // tile after scoring.
                            foreach (RoomItem FootballGoal in getItems)
                            {
                                if (FootballGoal.GetBaseItem().Name.StartsWith("fball_ptch")) { } //nothing
                                else if (FootballGoal.GetBaseItem().Name.StartsWith("fball_goal"))
                                {
                                    // The third underscore part of a goal's name must equal that
                                    // of a score board: fball_goal_x adds one to every
                                    // fball_score_x, and each match also calls Greet on the
                                    // kicker.
                                    string goal = FootballGoal.GetBaseItem().Name.Split('_')[2];
                                    foreach (RoomItem fScoreObj in cRoom.FloorItems)
                                    {
                                        if (fScoreObj.GetBaseItem().Name.StartsWith("fball_score"))
                                        {
                                            string score = fScoreObj.GetBaseItem().Name.Split('_')[2];
                                            if (goal == score)
                                            {
                                                // Empty ExtraData counts as 0 so that int.Parse can
                                                // read it.
                                                if (fScoreObj.ExtraData == "")
                                                    fScoreObj.ExtraData = "0";

                                                int toScore = int.Parse(fScoreObj.ExtraData);
                                                toScore++;
                                                fScoreObj.ExtraData = toScore.ToString();
                                                fScoreObj.UpdateState(User);
                                                User.Greet();
                                            }
                                        }
                                    }
                                    // A goal always ends the kick: the ball moves onto the goal's
                                    // tile and the method returns.
                                    Room.MoveItemToXY(Item, x, y, Item.Rot, 0);
                                    return;
                                }
                            }
                            // With no goal on the tile the ball moves there at its own rotation,
                            // and the loop takes the next step.
                            Room.MoveItemToXY(Item, x, y, Item.Rot, 0);
                            // 80 ms between steps, blocking this thread, moves the ball one tile
                            // at a time.
                            System.Threading.Thread.Sleep(80);
                        }
                        Item.ExtraData = "0";
                        Item.UpdateState(User);
                    }
                }
                #endregion
                #region Battle Banzai
                if (Item.GetBaseItem().Name.StartsWith("bb_"))
                {
                    #region Patchs
                    if (Item.GetBaseItem().Name.Contains("patch"))
                    {
                        // Tiles only change during a running, unpaused game, and only for a user
                        // wearing effect 33, 34, 35 or 36, which the code maps to the letters r,
                        // g, b and y.
                        if (!cRoom.BattleOnGame) return;
                        if (cRoom.BattlePause) return;
                        if (User.CurrentEffect != 33 && User.CurrentEffect != 34 && User.CurrentEffect != 35 && User.CurrentEffect != 36) return;
                        if (Item.ExtraData == "") Item.ExtraData = "0";
                        // int.Parse throws on any non-numeric state, which ends the walk through
                        // the outer catch.
                        int effectS = int.Parse(Item.ExtraData);
                        string color = "r";
                        if (User.CurrentEffect == 34) color = "g";
                        else if (User.CurrentEffect == 35) color = "b";
                        else if (User.CurrentEffect == 36) color = "y";

                        // Tile states: 1 is neutral, and each letter owns three states from a base
                        // of 3 for r, 6 for g, 9 for b and 12 for y (base, base+1, base+2). State
                        // 0 and the base+2 states 5, 8, 11 and 14 are left unchanged.
                        if (effectS > 0 && effectS != 5 && effectS != 8 && effectS != 11 && effectS != 14)
                        {
                            int toPut = 0;
                            if (effectS == 1 || (effectS == 3 && color != "r") || (effectS == 6 && color != "g") || (effectS == 9 && color != "b") || (effectS == 12 && color != "y"))
                            {
                                // A neutral tile, or a tile at another letter's base state, takes
                                // the walker's base state; for example, effect 34 on state 3 gives
                                // 6.
                                toPut = 3;
                                if (color == "g") toPut = 6;
                                else if (color == "b") toPut = 9;
                                else if (color == "y") toPut = 12;
                            }
                            else if ((effectS == 4 && color != "r") || (effectS == 7 && color != "g") || (effectS == 10 && color != "b") || (effectS == 13 && color != "y"))
                            {
                                // A tile at another letter's second state also goes straight to
                                // the walker's base: state 4 walked with effect 36 becomes 12.
                                toPut = 3;
                                if (color == "g") toPut = 6;
                                else if (color == "b") toPut = 9;
                                else if (color == "y") toPut = 12;
                            }
                            else if (effectS == 3 || effectS == 6 || effectS == 9 || effectS == 12)
                            {
                                // Walking on one's own base state moves it to the second state: 9
                                // walked by b becomes 10.
                                toPut = 4;
                                if (color == "g") toPut = 7;
                                else if (color == "b") toPut = 10;
                                else if (color == "y") toPut = 13;
                            }
                            else if (effectS == 4 || effectS == 7 || effectS == 10 || effectS == 13)
                            {
                                // Walking on one's own second state locks the tile at base+2, so
                                // 13 with y becomes 14, and adds one point to the first bb_score
                                // item whose third name part is the walker's letter.
                                toPut = 5;
                                if (color == "g") toPut = 8;
                                else if (color == "b") toPut = 11;
                                else if (color == "y") toPut = 14;
                                //+ puntos
                                foreach (RoomItem roomI in cRoom.FloorItems)
                                {
                                    if (roomI.GetBaseItem().Name.Contains("bb_score"))
                                    {
                                        string _color = roomI.GetBaseItem().Name.Split('_')[2];
                                        if (_color == color)
                                        {
                                            if (roomI.ExtraData == "") { roomI.ExtraData = "0"; }
                                            int score = int.Parse(roomI.ExtraData);
                                            score++;
                                            roomI.ExtraData = score.ToString();
                                            roomI.UpdateState(User);
                                            break;
                                        }
                                    }
                                    else continue;
                                }
                            }
                            // A state that no branch matches, such as 2, gets toPut's initial 0
                            // written back.
                            Item.ExtraData = toPut.ToString();
                            Item.UpdateState(User);
                        }
                    }
                    #endregion
                    #region gate
                    if (Item.GetBaseItem().Name.Contains("gate"))
                    {
                        // The gate's letter is the third part of its name; it gives effect 33 for
                        // r, 34 for g, 35 for b, 36 for y, and -1 for any other letter.
                        string color = Item.GetBaseItem().Name.Split('_')[2];
                        int effect = -1;
                        if (color == "r") { effect = 33; }
                        else if (color == "b") { effect = 35; }
                        else if (color == "y") { effect = 36; }
                        else if (color == "g") { effect = 34; }

                        // A user without this gate's effect joins its team; a user who already has
                        // it leaves and loses the effect.
                        if (User.CurrentEffect != effect)
                        {
                            // A user switching from another of the four team effects is refused
                            // when this gate's count is 5; otherwise every bb_gate of the old
                            // letter is counted down by one. The cap is only checked for a
                            // switching user.
                            if (User.CurrentEffect == 33 || User.CurrentEffect == 34 || User.CurrentEffect == 35 || User.CurrentEffect == 36)
                            {
                                if (Item.ExtraData == "")
                                {
                                    Item.ExtraData = "0";
                                }
                                int effects = int.Parse(Item.ExtraData);
                                if (effects == 5) return;
                                string _color = "r";
                                if (User.CurrentEffect == 34) _color = "g";
                                else if (User.CurrentEffect == 35) _color = "b";
                                else if (User.CurrentEffect == 36) _color = "y";

                                // Inside this loop Item is the loop variable, each gate in the
                                // room, and hides the field; after the loop Item is again the gate
                                // walked on.
                                foreach (RoomItem Item in cRoom.FloorItems)
                                {
                                    if (Item.GetBaseItem().Name.Contains("bb_gate"))
                                    {
                                        string _color2 = Item.GetBaseItem().Name.Split('_')[2];
                                        if (_color2 == _color)
                                        {
                                            if (Item.ExtraData == "")
                                            {
                                                Item.ExtraData = "0";

                                            }
                                            int _effects = int.Parse(Item.ExtraData);
                                            _effects--;
                                            Item.ExtraData = _effects.ToString();
                                            Item.UpdateState(User);
                                        }
                                        else continue;
                                    }
                                }
                            }
                            // This gate's ExtraData counts its team: it goes up by one on joining,
                            // and then the gate's effect is shown on the user.
                            if (Item.ExtraData == "")
                            {
                                Item.ExtraData = "0";
                            }
                            int eff = int.Parse(Item.ExtraData);
                            eff++;
                            Item.ExtraData = eff.ToString();
                            Item.UpdateState(User);
                            new EffectsInventory().ShowEffect(User, effect);
                        }
                        else
                        {
                            // Leaving counts the gate down by one and clears the effect with -1;
                            // here ExtraData is parsed without the empty-string default.
                            int eff = int.Parse(Item.ExtraData);
                            eff--;
                            Item.ExtraData = eff.ToString();
                            Item.UpdateState(User);
                            new EffectsInventory().ShowEffect(User, -1);
                        }
                    }
                    #endregion
                }
                #endregion
                #region Freeze
                if (Item.GetBaseItem().Name.StartsWith("es_"))
                {
                    #region gate
                    // These gates follow the same rules as the bb_ gates above, with effects 40
                    // for r, 41 for g, 42 for b and 43 for y, es_gate items, and the same cap of
                    // 5.
                    if (Item.GetBaseItem().Name.Contains("gate"))
                    {
                        string color = Item.GetBaseItem().Name.Split('_')[2];
                        int effect = -1;
                        if (color == "r") { effect = 40; }
                        else if (color == "b") { effect = 42; }
                        else if (color == "y") { effect = 43; }
                        else if (color == "g") { effect = 41; }

                        if (User.CurrentEffect != effect)
                        {
                            if (User.CurrentEffect == 40 || User.CurrentEffect == 41 || User.CurrentEffect == 42 || User.CurrentEffect == 43)
                            {
                                if (Item.ExtraData == "")
                                {
                                    Item.ExtraData = "0";
                                }
                                int effects = int.Parse(Item.ExtraData);
                                if (effects == 5) return;
                                string _color = "r";
                                if (User.CurrentEffect == 41) _color = "g";
                                else if (User.CurrentEffect == 42) _color = "b";
                                else if (User.CurrentEffect == 43) _color = "y";

                                // As above, Item here is each es_gate in the room, not the field.
                                foreach (RoomItem Item in cRoom.FloorItems)
                                {
                                    if (Item.GetBaseItem().Name.Contains("es_gate"))
                                    {
                                        string _color2 = Item.GetBaseItem().Name.Split('_')[2];
                                        if (_color2 == _color)
                                        {
                                            if (Item.ExtraData == "")
                                            {
                                                Item.ExtraData = "0";

                                            }
                                            int _effects = int.Parse(Item.ExtraData);
                                            _effects--;
                                            Item.ExtraData = _effects.ToString();
                                            Item.UpdateState(User);
                                        }
                                        else continue;
                                    }
                                }
                            }
                            if (Item.ExtraData == "")
                            {
                                Item.ExtraData = "0";
                            }
                            int eff = int.Parse(Item.ExtraData);
                            eff++;
                            Item.ExtraData = eff.ToString();
                            Item.UpdateState(User);
                            new EffectsInventory().ShowEffect(User, effect);
                        }
                        else
                        {
                            int eff = int.Parse(Item.ExtraData);
                            eff--;
                            Item.ExtraData = eff.ToString();
                            Item.UpdateState(User);
                            new EffectsInventory().ShowEffect(User, -1);
                        }
                    }
                    #endregion
                    // The gate step above runs whether or not a game is on; the box step below
                    // needs FreezeOnGame.
                    if (!cRoom.FreezeOnGame) return;
                    if (Item.GetBaseItem().Name == "es_box")
                    {
                        if (Item.ExtraData == "") Item.ExtraData = "0";
                        // A box whose ExtraData is 0 or empty holds nothing; only a user wearing
                        // effect 40 to 43 can take what it holds.
                        if (Item.ExtraData != "0")
                        {
                            if (User.CurrentEffect != 40 && User.CurrentEffect != 41 && User.CurrentEffect != 42 && User.CurrentEffect != 43) return;
                            #region item
                            // Each code from 2000 to 7000 becomes itself plus 10000, a value no
                            // branch matches, so stepping on the box again gives nothing. 3000
                            // adds a freeze ball, 4000 sets the diagonal flag, 6000 adds a life
                            // and points, 7000 starts a shield, and 2000 and 5000 only change the
                            // box's state.
                            if (Item.ExtraData == "2000")
                            {
                                Item.ExtraData = "12000";
                                Item.UpdateState(User);
                            }
                            else if (Item.ExtraData == "3000")
                            {
                                User.FreezeBalls++;
                                Item.ExtraData = "13000";
                                Item.UpdateState(User);
                            }
                            else if (Item.ExtraData == "4000")
                            {
                                User.HasFreezeDiagonal = true;
                                Item.ExtraData = "14000";
                                Item.UpdateState(User);
                            }
                            else if (Item.ExtraData == "5000")
                            {
                                Item.ExtraData = "15000";
                                Item.UpdateState(User);
                            }
                            else if (Item.ExtraData == "6000")
                            {
                                Item.ExtraData = "16000";
                                Item.UpdateState(User);
                                User.FreezeLives++;
                                User.SeeMyFreezeLives();
                                string color = "r";
                                if (User.CurrentEffect == 41) color = "g";
                                else if (User.CurrentEffect == 42) color = "b";
                                else if (User.CurrentEffect == 43) color = "y";
                                // Points go to the first es_score item named with the user's
                                // letter, which is found from their current effect as at the
                                // gates.
                                foreach (RoomItem roomI in cRoom.FloorItems)
                                {
                                    if (roomI.GetBaseItem().Name == "es_score_" + color)
                                    {
                                        User.AddPoints(roomI, color);
                                        break;
                                    }
                                }
                            }
                            else if (Item.ExtraData == "7000")
                            {
                                Item.ExtraData = "17000";
                                Item.UpdateState(User);
                                // A running shield thread for this user is aborted and removed
                                // before the new one is added, because Dictionary.Add throws on an
                                // id that is already a key.
                                System.Threading.Thread thr = new System.Threading.Thread(new System.Threading.ThreadStart(ThreadShield));
                                if (StaticGame.FreezeShieldsSystem.ContainsKey(User.Id))
                                {
                                    System.Threading.Thread thr2 = StaticGame.FreezeShieldsSystem[User.Id];
                                    thr2.Abort();
                                    StaticGame.FreezeShieldsSystem.Remove(User.Id);
                                }
                                StaticGame.FreezeShieldsSystem.Add(User.Id, thr);
                                thr.Start();
                                System.Threading.Thread.Sleep(1);
                            }
                            #endregion
                        }
                    }
                }
                #endregion
            }
            catch (Exception e)
            {
                BlizzardSystem.WriteLine("Error walking: " + e.ToString());
            }
        }

        /// <summary>
        /// Runs on its own thread for one shield pickup. It shows a shield effect, sets
        /// HasFreezeShield for 15 seconds and then restores the effect. Effects 49 to 52 are kept
        /// as they are, and any other effect E becomes E+9, so 41 shows as 50. On restore, 49 to 52
        /// drop by 9, so 50 goes back to 41.
        /// </summary>
        internal void ThreadShield()
        {
            int Effect = User.CurrentEffect;
            if (Effect == 49 || Effect == 50 || Effect == 51 || Effect == 52) new EffectsInventory().ShowEffect(User, Effect);
            else new EffectsInventory().ShowEffect(User, Effect + 9);

            User.HasFreezeShield = true;
            // The effect read at the start is the one restored, even if the user's effect changed
            // during these 15 seconds.
            System.Threading.Thread.Sleep(15000);
            if (Effect == 49 || Effect == 50 || Effect == 51 || Effect == 52) new EffectsInventory().ShowEffect(User, Effect - 9);
            else new EffectsInventory().ShowEffect(User, Effect);

            User.HasFreezeShield = false;
            System.Threading.Thread thr = StaticGame.FreezeShieldsSystem[User.Id];
            thr.Abort();
            StaticGame.FreezeShieldsSystem.Remove(User.Id);
        }

        /// <summary>
        /// Handles a step onto a tile with no items. It fires walk-off triggers for the tile just
        /// left, stands a seated user up, and resets their height to the tile's stack height.
        /// </summary>
        internal void WalkWithoutFurni(Rooms.Room CRoom)
        {
            try
            {
                // Room data comes from RoomsData.Rooms by the user's current room id rather than
                // from cRoom, so this works on an instance built with only the user; this local
                // Room hides the field of that name.
                RoomsData Room = RoomsData.Rooms[User.CurrentRoomId];
                foreach (RoomItem I in Room.FloorItems)
                {
                    if (I.GetBaseItem().Name == "wf_trg_walks_off_furni")
                    {
                        foreach (RoomItem RItem in CRoom.GetItemsForXY(User.LastX, User.LastY))
                        {
                            if (I.WiredItems.Contains(RItem.Id))
                            {
                                foreach (RoomItem DItem in CRoom.GetItemsForXY(I.X, I.Y))
                                {
                                    Wired.WiredEffects T = new Wired.WiredEffects(DItem, User);
                                    T.DoWiredEffects();
                                }
                            }
                        }
                    }
                }

                // Standing up clears IsSit and the sit state, and sends an empty state pair
                // through UpdateMyState.
                if (User.IsSit)
                {
                    User.CurrentState = "";
                    User.IsSit = false;
                    User.UpdateMyState("", "");
                }

                // A user in the mv state keeps their height; otherwise Z is reset with a dot
                // decimal, so 0,5 becomes "0.5", and unlike seats and queues a whole number gets
                // no ".0".
                if (User.CurrentState != "mv")
                {
                    User.Z = CRoom.GetStackHeightForXY(User.X, User.Y).ToString().Replace(",", ".");
                    User.UpdateState();
                }
            }
            catch (Exception e)
            {
                BlizzardSystem.WriteLine("Error walking: " + e.ToString());
            }
        }
    }
}
