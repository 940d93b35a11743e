using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Blizzard.HabboHotel.Rooms;
using Blizzard.HabboHotel.Users;

namespace Blizzard.HabboHotel.Wired
{
    /// <summary>
    /// One item on the square of a fired trigger, for the user who set the trigger off. Only the
    /// wf_act_ effects act; the trigger itself and plain furniture do nothing. The settings are
    /// those Habbo.SaveWiredEffect stores.
    /// </summary>
    class WiredEffects
    {
        private static readonly Random Random = new Random();
        private RoomItem Item;
        private Habbo User;

        internal WiredEffects(RoomItem Item, Habbo User)
        {
            this.Item = Item;
            this.User = User;
        }

        internal void DoWiredEffects()
        {
            string Name = Item.GetBaseItem().Name;
            if (Name == "wf_act_show_message")
            {
                User.WhisperToMe(Item.WiredString);
            }
            else if (Name == "wf_act_teleport_to")
            {
                List<RoomItem> Targets = GetTargets();
                if (Targets.Count == 0)
                    return;
                RoomItem Target = Targets[Random.Next(Targets.Count)];
                // A walk under way ends where the user lands.
                User.IsWalking = false;
                User.SetPos(Target.X, Target.Y, "");
            }
            else if (Name == "wf_act_toggle_state")
            {
                Keep(StaticGame.WiredUpdateItemsSystem, Item.Id, ToggleState);
            }
            else if (Name == "wf_act_move_rotate" && Item.WiredString.Contains("|"))
            {
                Keep(StaticGame.WiredMoveSystem, Item.Id, MoveRotate);
            }
        }

        /// <summary>
        /// The items of WiredItems that are in the effect's room.
        /// </summary>
        private List<RoomItem> GetTargets()
        {
            return RoomsData.Rooms[Item.RoomId].FloorItems.ToArray().Where(Target => Item.WiredItems.Contains(Target.Id)).ToList();
        }

        /// <summary>
        /// After the delay (ms in WiredString), switches each item between "0" and "1" for
        /// everyone in the room, as a click on plain furniture does.
        /// </summary>
        private void ToggleState()
        {
            Thread.Sleep(Item.WiredString == "" ? 0 : int.Parse(Item.WiredString));
            foreach (RoomItem Target in GetTargets())
            {
                if (Target.ExtraData == "") Target.ExtraData = "0";

                if (Target.ExtraData == "0") Target.ExtraData = "1";
                else if (Target.ExtraData == "1") Target.ExtraData = "0";
                Target.UpdateState(User);
            }
            RoomsData.Rooms[Item.RoomId].GenerateMatrix();
        }

        /// <summary>
        /// After the delay (WiredString "movement|rotation|delay"), each item takes its step on
        /// its own thread, so that they all slide at once.
        /// </summary>
        private void MoveRotate()
        {
            string[] Settings = Item.WiredString.Split('|');
            int Movement = int.Parse(Settings[0]);
            int Turn = int.Parse(Settings[1]);
            Thread.Sleep(int.Parse(Settings[2]));
            foreach (RoomItem Target in GetTargets())
            {
                RoomItem Moved = Target;
                Keep(StaticGame.WiredMoveItemsSystem, Moved.Id, () => Step(Moved, Movement, Turn));
            }
        }

        /// <summary>
        /// Movement: 0 none, 1 random, 2 up or down, 3 left or right, 4 up, 5 right, 6 down, 7
        /// left. Turn: 0 none, 1 clockwise, 2 counter-clockwise, 3 random. A square off the model
        /// or under furniture that cannot be walked on keeps the item where it is.
        /// </summary>
        private void Step(RoomItem Moved, int Movement, int Turn)
        {
            int Direction = -1;
            if (Movement == 1) Direction = Random.Next(4) * 2;
            else if (Movement == 2) Direction = Random.Next(2) * 4;
            else if (Movement == 3) Direction = Random.Next(2) * 4 + 2;
            else if (Movement >= 4 && Movement <= 7) Direction = (Movement - 4) * 2;

            int Rot = Moved.Rot;
            if (Turn == 1) Rot = (Rot + 2) % 8;
            else if (Turn == 2) Rot = (Rot + 6) % 8;
            else if (Turn == 3) Rot = Random.Next(4) * 2;

            Room Room = new Room(User);
            int X = Moved.X;
            int Y = Moved.Y;
            if (Direction >= 0)
            {
                int NextX = X + Rotation.StepX[Direction];
                int NextY = Y + Rotation.StepY[Direction];
                RoomModel Model = RoomsData.Rooms[Moved.RoomId].GetRoomModel();
                bool Free = NextX >= 0 && NextY >= 0 && NextX < Model.MapSizeX && NextY < Model.MapSizeY && Model.SquareStates[NextX, NextY] != SquareState.BLOCKED
                    && Room.GetItemsForXY(NextX, NextY).All(Other => Other == Moved || Other.GetBaseItem().CanWalk);
                if (Free)
                {
                    X = NextX;
                    Y = NextY;
                }
            }
            Room.MoveItemToXY(Moved, X, Y, Rot, Item.Id);
        }

        /// <summary>
        /// Runs the work on a new thread kept under the key until it ends.
        /// </summary>
        private static void Keep(Dictionary<int, Thread> Threads, int Key, ThreadStart Work)
        {
            Thread Worker = null;
            Worker = new Thread(() =>
            {
                try
                {
                    Work();
                }
                catch (Exception Exception)
                {
                    BlizzardSystem.WriteLine("Error on wired: " + Exception.ToString());
                }
                lock (Threads)
                {
                    if (Threads.ContainsKey(Key) && Threads[Key] == Worker)
                        Threads.Remove(Key);
                }
            });
            lock (Threads)
            {
                Threads[Key] = Worker;
            }
            Worker.Start();
        }
    }
}
