/*
 * Runs wired scenarios end to end against the room fixtures, sending client messages through
 * TestClient and then checking both the replies and the server's in-memory state in
 * RoomItem.RegisteredItems and the StaticGame dictionaries. The constructor starts the server on a
 * fresh database and Dispose stops it, so no test sees another's changes. Because Send does not
 * wait for the server, state checks either wait for a reply first or poll with
 * TestClient.WaitUntil.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Blizzard.HabboHotel.Users;
using Blizzard.HabboHotel.Wired;
using Xunit;

namespace Blizzard.Tests
{
    /// <summary>
    /// In room 50 (database/wired.sql): each trigger with its effect on its square, a lamp
    /// (52) on the enter square, tiles 57 and 58, and a box (63) at 7,6; room 51 holds the
    /// periodic trigger.
    /// </summary>
    public class WiredTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets a freshly reset database
        /// and its own free port.
        /// </summary>
        public WiredTests()
        {
            TestServer.Start();
        }

        /// <summary>
        /// Stop waits until no connection threads remain, so every TestClient must be disposed
        /// before the test returns, or this call blocks on the wait.
        /// </summary>
        public void Dispose()
        {
            TestServer.Stop();
        }

        /// <summary>
        /// The body the settings dialogs send for an item list: no numbers, no text, the items and
        /// the delay in half seconds.
        /// </summary>
        private static string Items(int Id, int Target, int Delay = 0)
        {
            // For example, Items(54, 52, 2) sends item 54, zero numbers, empty text, a count of 1,
            // item 52 and a delay of 2 half seconds, which the server later stores as 1000.
            return TestClient.Int(Id) + TestClient.Int(0) + TestClient.Str("") + TestClient.Int(1) + TestClient.Int(Target) + TestClient.Int(Delay);
        }

        [Fact]
        public void SavedMessageIsShownOnEnteringAfterARestart()
        {
            using (TestClient Admin = TestClient.Enter("admin-sso", 50))
            {
                Admin.Send("FH", TestClient.Int(51) + TestClient.Int(0));
                Assert.NotNull(Admin.Expect("JK"));
                Admin.Send("ok", TestClient.Int(51) + TestClient.Int(0) + TestClient.Str("Bienvenido"));
                // The settings message gets no reply here, so the test polls until the server
                // thread has applied the text before the client leaves.
                TestClient.WaitUntil(() => RoomItem.RegisteredItems[51].WiredString != "");
            }
            // The database is read directly after the stop, which shows the text was written to
            // the table and not only held in memory.
            TestServer.Stop();
            Assert.Equal("Bienvenido", TestServer.Query("SELECT wired_string FROM rooms_items WHERE id = 51"));
            // False skips the reset, so the text seen on entering can only have come back from the
            // stored row.
            TestServer.Start(false);
            using (TestClient Admin = TestClient.Enter("admin-sso", 50))
            {
                Assert.EndsWith("Bienvenido\u0002H", Admin.Expect("@Y"));
                // The lamp on the trigger's square is no effect: it stays as it was.
                Assert.Equal("0", RoomItem.RegisteredItems[52].ExtraData);
            }
        }

        [Fact]
        public void SayingTheTextTogglesTheLampAfterTheDelay()
        {
            using (TestClient Admin = TestClient.Enter("admin-sso", 50))
            {
                // Without its text the trigger lets every line through to the room.
                Admin.Send("@t", TestClient.Str("hola"));
                Assert.NotNull(Admin.Expect("@X"));
                // Gives the say trigger 53 its text; the next message makes effect 54 toggle the
                // lamp 52 two half seconds after it fires.
                Admin.Send("oj", TestClient.Int(53) + TestClient.Int(0) + TestClient.Int(0) + TestClient.Str("abre"));
                Admin.Send("ok", Items(54, 52, 2));
                Admin.Send("@t", TestClient.Str("abre ya"));
                // First the enter square's message, still empty; then the trigger repeats the text.
                Admin.Expect("@Y");
                Assert.EndsWith("abre ya\u0002H", Admin.Expect("@Y"));
                // Right after the repeated line the lamp still reads 0, because the delay has not
                // yet passed; the AX update below arrives once it has.
                Assert.Equal("0", RoomItem.RegisteredItems[52].ExtraData);
                Assert.Equal("AX52\u00021\u0002", Admin.Expect("AX52"));
                Assert.Equal("1000", RoomItem.RegisteredItems[54].WiredString);
            }
        }

        [Fact]
        public void NegativeItemCountLeavesTheConnectionFreeForTheNextSettings()
        {
            using (TestClient Admin = TestClient.Enter("admin-sso", 50))
            {
                // The item count is -1 and no item ids follow. The well-formed body sent next must
                // still be applied, which the wait and the list check confirm.
                Admin.Send("ok", TestClient.Int(54) + TestClient.Int(0) + TestClient.Str("") + TestClient.Int(-1) + TestClient.Int(2));
                Admin.Send("ok", Items(54, 52, 2));
                TestClient.WaitUntil(() => RoomItem.RegisteredItems[54].WiredItems.Count > 0);
                Assert.Equal(new List<int> { 52 }, RoomItem.RegisteredItems[54].WiredItems);
            }
        }

        [Fact]
        public void WalkingOntoTheTileTeleportsToTheOtherTile()
        {
            using (TestClient Admin = TestClient.Enter("admin-sso", 50))
            {
                Habbo Me = StaticGame.VirtualUser[1];
                Admin.Send("oj", Items(55, 57));
                Admin.Send("ok", Items(56, 58));
                // The wait ends only once the user has stopped with X at 8, and the Y of 10 shows
                // the walk ended on the other tile rather than on the square asked for.
                Admin.Send("AK", TestClient.Int(6) + TestClient.Int(8));
                TestClient.WaitUntil(() => !Me.IsWalking && Me.X == 8);
                Assert.Equal(new[] { 8, 10 }, new[] { Me.X, Me.Y });
            }
        }

        [Fact]
        public void ClickingTheLampSlidesAndTurnsTheBox()
        {
            using (TestClient Admin = TestClient.Enter("admin-sso", 50))
            {
                RoomItem Box = RoomItem.RegisteredItems[63];
                Admin.Send("oj", Items(61, 52));
                // Two numbers: movement 5 (right) and rotation 1 (clockwise); then the items and half a second.
                Admin.Send("ok", TestClient.Int(62) + TestClient.Int(2) + TestClient.Int(5) + TestClient.Int(1) + TestClient.Str("") + TestClient.Int(1) + TestClient.Int(63) + TestClient.Int(1));
                // Clicking the lamp fires the click trigger 61 set up above, which runs effect 62
                // on the box.
                Admin.Send("FH", TestClient.Int(52) + TestClient.Int(0));
                // The expected start is the old square 7,6, the new square 8,6, then 1 and the box
                // id 63.
                Assert.StartsWith("Cf" + TestClient.Int(7) + TestClient.Int(6) + TestClient.Int(8) + TestClient.Int(6) + TestClient.Int(1) + TestClient.Int(63), Admin.Expect("Cf"));
                Assert.Equal(new[] { 8, 6, 2 }, new[] { Box.X, Box.Y, Box.Rot });
                // The half-second delay sent as 1 is stored as 500 milliseconds after the two
                // numbers.
                Assert.Equal("5|1|500", RoomItem.RegisteredItems[62].WiredString);
            }
        }

        [Fact]
        public void PeriodicTriggerInRoom51StartsAgainOnTheNextVisit()
        {
            for (int Visit = 0; Visit < 2; Visit++)
            {
                using (TestClient Admin = TestClient.Enter("admin-sso", 51))
                {
                    Admin.Send("ok", TestClient.Int(69) + TestClient.Int(0) + TestClient.Str("Tic"));
                    Assert.NotNull(Admin.Expect("@Y" + TestClient.Int(StaticGame.VirtualUser[1].VirtualId) + "Tic"));
                }
                // Before the second visit, the test waits for the user to leave and for trigger 68
                // to drop out of the periodic system. The second message then shows the trigger
                // was registered again rather than left running.
                TestClient.WaitUntil(() => !StaticGame.VirtualUser.ContainsKey(1) && !StaticGame.WiredPeriodicallySystem.ContainsKey(68));
            }
        }

        [Fact]
        public void TwoPeriodicTriggersEachRunTheirOwnEffect()
        {
            // Adds a second periodic trigger, 170, with its own effect, 171, on square 7,2. Both
            // caches are then reloaded so the running server picks up the new rows without a
            // restart.
            TestServer.Query("UPDATE rooms_items SET wired_string = 'Tic' WHERE id = 69; INSERT INTO rooms_items (id, room_id, furni_id, x, y, rot, wired_string) VALUES (170, 51, 55, 7, 2, 0, ''), (171, 51, 58, 7, 2, 0, 'Tac')");
            RoomItem.InitRoomItems();
            RoomsData.InitRooms();
            using (TestClient Admin = TestClient.Enter("admin-sso", 51))
            {
                string Seen = "";
                // Six messages are collected because the two triggers fire independently and in no
                // fixed order.
                for (int i = 0; i < 6; i++)
                    Seen += Admin.Expect("@Y");
                Assert.True(Seen.Contains("Tic") && Seen.Contains("Tac"), Seen);
            }
            TestClient.WaitUntil(() => !StaticGame.WiredPeriodicallySystem.ContainsKey(68) && !StaticGame.WiredPeriodicallySystem.ContainsKey(170));
        }

        [Fact]
        public void PeriodicIntervalOfMinusOneIsNotSaved()
        {
            using (TestClient Admin = TestClient.Enter("admin-sso", 51))
            {
                Admin.Send("oj", TestClient.Int(68) + TestClient.Int(0) + TestClient.Int(-1));
                Admin.Send("ok", TestClient.Int(69) + TestClient.Int(0) + TestClient.Str("Tic"));
                // The trigger still runs with its effect, yet the -1 interval leaves the stored
                // string empty.
                Assert.NotNull(Admin.Expect("@Y" + TestClient.Int(StaticGame.VirtualUser[1].VirtualId) + "Tic"));
                Assert.Equal("", RoomItem.RegisteredItems[68].WiredString);
            }
            TestClient.WaitUntil(() => !StaticGame.WiredPeriodicallySystem.ContainsKey(68));
        }

        [Fact]
        public void EachMovementAndRotationStepsAndBlockedSquaresKeepTheBox()
        {
            using (TestClient Admin = TestClient.Enter("admin-sso", 50))
            {
                RoomItem Effect = RoomItem.RegisteredItems[62];
                RoomItem Box = RoomItem.RegisteredItems[63];
                // Sets the effect's item list directly in memory, bypassing the settings message.
                Effect.WiredItems = new List<int> { 63 };
                // One step from X,Y facing north: the box's move and its new rotation.
                Func<string, int, int, string> Run = (Settings, X, Y) =>
                {
                    Box.X = X;
                    Box.Y = Y;
                    Box.Rot = 0;
                    // The settings are movement, then rotation, then a delay of 0, so each call
                    // acts at once.
                    Effect.WiredString = Settings + "|0";
                    new WiredEffects(Effect, StaticGame.VirtualUser[1]).DoWiredEffects();
                    // The step counts as finished only when both the effect's entry and the box's
                    // entry have left the move systems.
                    TestClient.WaitUntil(() => !StaticGame.WiredMoveSystem.ContainsKey(62) && !StaticGame.WiredMoveItemsSystem.ContainsKey(63));
                    // Reports the move as deltas plus the new rotation. For example, "5|0" from
                    // 7,6 that ends at 8,6 gives "1,0,0".
                    return (Box.X - X) + "," + (Box.Y - Y) + "," + Box.Rot;
                };
                // Repeats one setting many times and keeps each distinct outcome in ordinal order,
                // so random modes can be checked by the set of results they reach.
                Func<string, int, string> Seen = (Settings, Runs) => string.Join(" ", Enumerable.Range(0, Runs).Select(i => Run(Settings, 7, 6)).Distinct().OrderBy(s => s, StringComparer.Ordinal));

                // Movements 4 to 7 step north, east, south and west. Rotation 1 turns 0 to 2, and
                // rotation 2 turns 0 to 6.
                Assert.Equal(new[] { "0,0,0", "0,-1,0", "1,0,0", "0,1,0", "-1,0,0", "0,0,2", "0,0,6" },
                    new[] { "0|0", "4|0", "5|0", "6|0", "7|0", "0|1", "0|2" }.Select(s => Run(s, 7, 6)).ToArray());
                // Random modes need many runs to reach every outcome: mode 1 covers all four
                // directions, mode 2 covers only north and south, mode 3 covers only east and
                // west, and rotation 3 gives any of 0, 2, 4 or 6.
                Assert.Equal("-1,0,0 0,-1,0 0,1,0 1,0,0", Seen("1|0", 40));
                Assert.Equal("0,-1,0 0,1,0", Seen("2|0", 16));
                Assert.Equal("-1,0,0 1,0,0", Seen("3|0", 16));
                Assert.Equal("0,0,0 0,0,2 0,0,4 0,0,6", Seen("0|3", 40));

                // Off the floor at 3,6 and onto the lamp at 10,2 it stays and only turns; the
                // trigger and effect at 10,4 can be walked on.
                Assert.Equal("0,0,0", Run("7|0", 4, 6));
                Assert.Equal("0,0,2", Run("5|1", 9, 2));
                Assert.Equal("1,0,0", Run("5|0", 9, 4));
            }
        }
    }
}
