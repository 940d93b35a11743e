/*
 * Plays the room 70 games with live clients and checks the effects on items, users and the shared
 * game registries of StaticGame. The covered cases are football goals, Battle Banzai patches and
 * its counter, Freeze balls, lives, thawing and exits. The constructor starts the server and
 * Dispose stops it for every test. Walk sends a move and waits for the user to stop on the target,
 * and WaitLong repeats the ordinary wait for long walks and counters. Some item states are set
 * directly in RoomItem.RegisteredItems to shorten a game or to load a box before play.
 */
using System;
using Blizzard.HabboHotel.Users;
using Xunit;

namespace Blizzard.Tests
{
    /// <summary>
    /// The games in room 70 (database/games.sql): football at the top, Battle Banzai in the
    /// middle and Freeze below.
    /// </summary>
    public class GameTests : IDisposable
    {
        public GameTests()
        {
            TestServer.Start();
        }

        public void Dispose()
        {
            TestServer.Stop();
        }

        /// <summary>
        /// Waits until the user has stopped exactly on X,Y; passing through the tile while still
        /// walking does not count.
        /// </summary>
        private static void Walk(TestClient Client, Habbo User, int X, int Y)
        {
            Client.Send("AK", TestClient.Int(X) + TestClient.Int(Y));
            WaitLong(() => !User.IsWalking && User.X == X && User.Y == Y);
        }

        /// <summary>
        /// Up to 12 seconds, for long walks and game counters.
        /// </summary>
        private static void WaitLong(Func<bool> Condition)
        {
            // Four calls to WaitUntil in a row stretch its single limit fourfold.
            for (int i = 0; i < 4; i++)
                TestClient.WaitUntil(Condition);
        }

        [Fact]
        public void WalkingOntoTheBallKicksItIntoTheGoalAndScores()
        {
            using (TestClient Admin = TestClient.Enter("admin-sso", 70))
            {
                Habbo Me = StaticGame.VirtualUser[1];
                // Stepping east from 7,2 to 8,2 must leave ball 70 at 9,2 and score on goal 73
                // alone.
                Walk(Admin, Me, 7, 2);
                Walk(Admin, Me, 8, 2);
                TestClient.WaitUntil(() => RoomItem.RegisteredItems[73].ExtraData == "1");
                Assert.Equal(new[] { 9, 2 }, new[] { RoomItem.RegisteredItems[70].X, RoomItem.RegisteredItems[70].Y });
                Assert.Equal("1", RoomItem.RegisteredItems[73].ExtraData);
                Assert.Equal("0", RoomItem.RegisteredItems[74].ExtraData);
            }
        }

        [Fact]
        public void BanzaiPatchesLockWithPointsAPausedCounterStopsAndAllLockedEndsTheGame()
        {
            // A ball machine at 11,6 runs while the game does.
            TestServer.Query("INSERT INTO furniture (id, name, type, spriteid, length, width, height, can_sit, can_walk, interactor) VALUES (97, 'bb_apparatus', 's', 97, 1, 1, 1.0, '0', '0', 'default')");
            TestServer.Query("INSERT INTO rooms_items (id, room_id, furni_id, extradata, x, y, rot) VALUES (100, 70, 97, '0', 11, 6, 0)");
            // Item 100 exists only in the database, so items, room items and rooms are reloaded
            // before entering.
            ItemsData.InitItems();
            RoomItem.InitRoomItems();
            RoomsData.InitRooms();
            using (TestClient Admin = TestClient.Enter("admin-sso", 70))
            {
                Habbo Me = StaticGame.VirtualUser[1];
                RoomItem Counter = RoomItem.RegisteredItems[75];
                // Tile 4,3 gives the player the Banzai effect 33.
                Walk(Admin, Me, 4, 3);
                Assert.Equal(33, Me.CurrentEffect);
                Walk(Admin, Me, 7, 4);
                // FH with 2 on counter 75 changes its time until it shows 30; FH with 1 starts the
                // game, which turns patch 78 to 1 and the ball machine 100 on.
                Admin.Send("FH", TestClient.Int(75) + TestClient.Int(2));
                TestClient.WaitUntil(() => Counter.ExtraData == "30");
                Admin.Send("FH", TestClient.Int(75) + TestClient.Int(1));
                TestClient.WaitUntil(() => RoomItem.RegisteredItems[78].ExtraData == "1");
                Assert.Equal("1", RoomItem.RegisteredItems[100].ExtraData);

                // Each return to 8,4 raises patch 78 by one state, to 3, 4 and then 5. Stepping
                // back to 7,4 in between makes every return count.
                foreach (string Step in new[] { "3", "4", "5" })
                {
                    Walk(Admin, Me, 8, 4);
                    Assert.Equal(Step, RoomItem.RegisteredItems[78].ExtraData);
                    Walk(Admin, Me, 7, 4);
                }
                Assert.Equal("1", RoomItem.RegisteredItems[80].ExtraData);

                // FH with 1 during play pauses the game, and the shown time must then stay the
                // same for 1.5 seconds; the next FH with 1 lets it run again.
                Admin.Send("FH", TestClient.Int(75) + TestClient.Int(1));
                TestClient.WaitUntil(() => RoomsData.Rooms[70].BattlePause);
                string Left = Counter.ExtraData;
                System.Threading.Thread.Sleep(1500);
                Assert.Equal(Left, Counter.ExtraData);
                Admin.Send("FH", TestClient.Int(75) + TestClient.Int(1));

                // Locking the last patch ends the game with red shown as the winner.
                Walk(Admin, Me, 8, 6);
                Walk(Admin, Me, 8, 5);
                Walk(Admin, Me, 8, 6);
                Walk(Admin, Me, 8, 5);
                Walk(Admin, Me, 8, 6);
                Assert.Equal("2", RoomItem.RegisteredItems[80].ExtraData);
                // Ga carries the winning player's virtual id.
                Assert.Equal("Ga" + TestClient.Int(Me.VirtualId), Admin.Expect("Ga"));
                // When the game ends, counter 75 leaves CounterSystem and the ball machine 100
                // goes back to 0.
                WaitLong(() => !StaticGame.CounterSystem.ContainsKey(75));
                Assert.False(StaticGame.CounterSystem.ContainsKey(75));
                Assert.Equal("0", RoomItem.RegisteredItems[100].ExtraData);
            }
        }

        [Fact]
        public void FreezeBallFreezesAndCostsALifeAndTheCounterEndsWithTheHighestScoreWinning()
        {
            using (TestClient Admin = TestClient.Enter("admin-sso", 70))
            {
                Habbo Me = StaticGame.VirtualUser[1];
                // Tiles 4,13 and 10,13 give the Freeze effects 40 and 41, one per player. The
                // other player then moves to 8,10, next to the ball.
                Walk(Admin, Me, 4, 13);
                using (TestClient User = TestClient.Enter("user1-sso", 70))
                {
                    Habbo Other = StaticGame.VirtualUser[2];
                    Walk(User, Other, 10, 13);
                    Walk(User, Other, 8, 10);
                    Assert.Equal(new[] { 40, 41 }, new[] { Me.CurrentEffect, Other.CurrentEffect });

                    // Counter 82 is set to 8 directly so the game ends within the waits; FH with 1
                    // starts it.
                    RoomItem.RegisteredItems[82].ExtraData = "8";
                    Admin.Send("FH", TestClient.Int(82) + TestClient.Int(1));
                    TestClient.WaitUntil(() => RoomsData.Rooms[70].FreezeOnGame);
                    // A box that gives a life and points to its team, red.
                    RoomItem.RegisteredItems[88].ExtraData = "6000";
                    Walk(Admin, Me, 6, 11);
                    // Opening box 88 on 6,11 shows as four lives.
                    Assert.Equal(4, Me.FreezeLives);

                    // The ball on 7,10 bursts along its lines, over 8,10.
                    Admin.Send("FH", TestClient.Int(94) + TestClient.Int(0));
                    WaitLong(() => Other.IsFreeze);
                    // The hit costs a life. While frozen, the player ignores the move to 9,10 and
                    // stays on 8,10.
                    Assert.Equal(2, Other.FreezeLives);
                    User.Send("AK", TestClient.Int(9) + TestClient.Int(10));
                    System.Threading.Thread.Sleep(1000);
                    Assert.Equal(new[] { 8, 10 }, new[] { Other.X, Other.Y });

                    WaitLong(() => !RoomsData.Rooms[70].FreezeOnGame);
                    Assert.Equal("Ga" + TestClient.Int(Me.VirtualId), User.Expect("Ga"));
                    // Once time runs out, counter 82 is back at 0, score 85 holds 10 and score 86
                    // holds 0, and Ga names admin as the winner.
                    Assert.Equal(new[] { "0", "10", "0" }, new[] { RoomItem.RegisteredItems[82].ExtraData, RoomItem.RegisteredItems[85].ExtraData, RoomItem.RegisteredItems[86].ExtraData });
                    Assert.False(StaticGame.CounterSystem.ContainsKey(82));
                    // The frozen user's thread would still run for seconds after the test.
                    // The thaw still running ends when the player leaves.
                    TestClient.Leave(User, 2);
                    Assert.False(StaticGame.FreezeWaitSystem.ContainsKey(2));
                }
            }
        }

        [Fact]
        public void FreezeBallThatHitsTwoPlayersThawsBoth()
        {
            using (TestClient Admin = TestClient.Enter("admin-sso", 70))
            {
                Walk(Admin, StaticGame.VirtualUser[1], 4, 13);
                using (TestClient User = TestClient.Enter("user1-sso", 70))
                using (TestClient Friend = TestClient.Enter("user2-sso", 70))
                {
                    Habbo Other = StaticGame.VirtualUser[2];
                    Habbo Amigo = StaticGame.VirtualUser[3];
                    Walk(User, Other, 10, 13);
                    Walk(User, Other, 8, 10);
                    Walk(Friend, Amigo, 10, 13);
                    Walk(Friend, Amigo, 6, 10);
                    // A counter of 10 leaves time for both players to be frozen and to thaw before
                    // the game ends.
                    RoomItem.RegisteredItems[82].ExtraData = "10";
                    Admin.Send("FH", TestClient.Int(82) + TestClient.Int(1));
                    TestClient.WaitUntil(() => RoomsData.Rooms[70].FreezeOnGame);

                    // The ball on 7,10 bursts over 8,10 and 6,10; each player thaws after six seconds.
                    Admin.Send("FH", TestClient.Int(94) + TestClient.Int(0));
                    // Both players must be frozen at the same time before both thaw.
                    WaitLong(() => Other.IsFreeze && Amigo.IsFreeze);
                    WaitLong(() => !Other.IsFreeze && !Amigo.IsFreeze);
                    Assert.False(Other.IsFreeze || Amigo.IsFreeze);
                    WaitLong(() => !RoomsData.Rooms[70].FreezeOnGame);
                    // The entries are still in FreezeWaitSystem after the thaw, so they are
                    // aborted before the players leave.
                    StaticGame.FreezeWaitSystem[2].Abort();
                    StaticGame.FreezeWaitSystem[3].Abort();
                    TestClient.Leave(Friend, 3);
                    TestClient.Leave(User, 2);
                }
            }
        }

        [Fact]
        public void FreezePlayerWithoutLivesGoesToTheExitAndTheLastTeamWithLivesEndsTheGame()
        {
            using (TestClient Admin = TestClient.Enter("admin-sso", 70))
            {
                Habbo Me = StaticGame.VirtualUser[1];
                Walk(Admin, Me, 4, 13);
                using (TestClient User = TestClient.Enter("user1-sso", 70))
                {
                    Habbo Other = StaticGame.VirtualUser[2];
                    Walk(User, Other, 10, 13);
                    Walk(User, Other, 8, 10);
                    // A counter of 30 cannot end the game within the waits, so the end must come
                    // from the lives.
                    RoomItem.RegisteredItems[82].ExtraData = "30";
                    Admin.Send("FH", TestClient.Int(82) + TestClient.Int(1));
                    TestClient.WaitUntil(() => RoomsData.Rooms[70].FreezeOnGame);
                    // J} reaches the other player once the game starts.
                    Assert.NotNull(User.Expect("J}"));
                    // With one life left, a single hit takes the player to 0, which leaves one
                    // team with lives and ends the game.
                    Other.FreezeLives = 1;

                    Admin.Send("FH", TestClient.Int(94) + TestClient.Int(0));
                    WaitLong(() => !RoomsData.Rooms[70].FreezeOnGame);
                    Assert.Equal(0, Other.FreezeLives);
                    Assert.Equal("0", RoomItem.RegisteredItems[82].ExtraData);
                    Assert.False(StaticGame.CounterSystem.ContainsKey(82));
                    // The walk to the exit runs under FreezeMoveSystem; once it is done the player
                    // stands at 4,8.
                    WaitLong(() => !StaticGame.FreezeMoveSystem.ContainsKey(2));
                    Assert.False(StaticGame.FreezeMoveSystem.ContainsKey(2));
                    Assert.Equal(new[] { 4, 8 }, new[] { Other.X, Other.Y });
                    TestClient.Leave(User, 2);
                }
            }
        }
    }
}
