/*
 * Room behaviour is tested over a socket, and the pathfinder and room geometry are tested
 * directly. Before each room test, the constructor adds a seat and a table to room 1 and reloads
 * the item and room caches, so every matrix, heightmap and pathfinder sees that furniture. The
 * tests move users with Walk, chat commands and packets, then read the live Habbo, RoomsData and
 * RoomItem objects, and stop the server when they need to see stored rows. RoomGeometryTests needs
 * no server: it checks rotation, the squares around an item and the model's parsing of the map
 * text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Blizzard.HabboHotel.Rooms;
using Blizzard.HabboHotel.Users;
using Xunit;

namespace Blizzard.Tests
{
    /// <summary>
    /// Rooms over a socket, in room 1 (model_a, door 3,5) with a seat at
    /// 5,4 and a 2x1 table at 5,6 turned east (5,6 and 6,6).
    /// </summary>
    public class RoomTests : IDisposable
    {
        /// <summary>
        /// Start has already loaded the caches, so the two item rows go in afterwards and both
        /// caches are rebuilt, items before rooms. Without the rebuild, room 1 would have no
        /// furniture.
        /// </summary>
        public RoomTests()
        {
            TestServer.Start();
            // Item 1 (furni 10) is the seat at 5,4 with rot 4. Item 2 (furni 11) is the table at
            // 5,6 with rot 2, which covers 5,6 and 6,6.
            TestServer.Query("INSERT INTO rooms_items (id, room_id, furni_id, x, y, rot) VALUES (1, 1, 10, 5, 4, 4), (2, 1, 11, 5, 6, 2)");
            RoomItem.InitRoomItems();
            RoomsData.InitRooms();
        }

        public void Dispose()
        {
            TestServer.Stop();
        }

        /// <summary>
        /// Sends a walk request and waits until the user stands still on the goal square. If it
        /// never gets there, the wait gives up after about 3 s and the caller's asserts report the
        /// failure.
        /// </summary>
        private static void Walk(TestClient Client, Habbo User, int X, int Y)
        {
            Client.Send("AK", TestClient.Int(X) + TestClient.Int(Y));
            TestClient.WaitUntil(() => !User.IsWalking && User.X == X && User.Y == Y);
        }

        [Fact]
        public void EnteringSendsMapItemsUsersAndRightsAndOthersSeeTheNewcomer()
        {
            using (TestClient Admin = TestClient.Enter("admin-sso", 1))
            {
                Assert.Equal("@_" + TestServer.Query("SELECT heightmap FROM rooms_models WHERE name = 'model_a'") + "\u0002", Admin.Expect("@_"));
                Assert.StartsWith("@`K", Admin.Expect("@`"));
                // The rights packet ends differently for the room owner (here) and for a visitor
                // (below), so it shows that rights are checked per user.
                Assert.Equal("GWIII", Admin.Expect("GW"));
                using (TestClient User = TestClient.Enter("user1-sso", 1))
                {
                    // The user already inside must be told of the newcomer, whose name is usuario.
                    Assert.NotNull(Admin.Expect("@\\IJusuario"));
                    Assert.Equal("GWIIH", User.Expect("GW"));
                    // The visitor leaves through Leave before the admin's using block ends, so the
                    // two users never leave the room at the same moment.
                    TestClient.Leave(User, 2);
                }
            }
        }

        [Fact]
        public void ChatIsFilteredWithEmotionsShoutedAndWhispered()
        {
            // The filter caches its words, so the new word counts only after InitFilter reloads
            // it.
            TestServer.Query("INSERT INTO wordfilter (word) VALUES ('tonto')");
            WordFilter.InitFilter();
            using (TestClient Admin = TestClient.Enter("admin-sso", 1))
            using (TestClient User = TestClient.Enter("user1-sso", 1))
            {
                User.Send("@t", TestClient.Str("eres tonto :)"));
                // The five letters of "tonto" become five asterisks, and the rest of the line,
                // smiley included, is kept.
                Assert.EndsWith("eres ***** :)\u0002I", Admin.Expect("@X"));
                User.Send("@w", TestClient.Str("hola :("));
                // A shout is relayed with its own header and ending, and the whisper below goes to
                // the user named by its first word, with only the rest of the line, "secreto",
                // sent on.
                Assert.EndsWith("hola :(\u0002PA", Admin.Expect("@Z"));
                User.Send("@x", TestClient.Str("admin secreto"));
                Assert.EndsWith("secreto\u0002H", Admin.Expect("@Y"));
                // A seventh line within four seconds of the last is flood.
                for (int i = 0; i < 5; i++)
                    User.Send("@t", TestClient.Str("hola"));
                // Three lines have been sent already, so the loop's fourth send is the seventh
                // line. The user then gets the flood packet carrying Int(30).
                Assert.Equal("@[" + TestClient.Int(30), User.Expect("@["));
                TestClient.Leave(User, 2);
            }
        }

        [Fact]
        public void WalkingSitsOnTheSeatAndTheDoorLeavesTheRoom()
        {
            using (TestClient Admin = TestClient.Enter("admin-sso", 1))
            {
                Habbo Me = StaticGame.VirtualUser[1];
                // Stopping on the seat square at 5,4 must put the user in the "sit" state.
                Walk(Admin, Me, 5, 4);
                Assert.Equal("sit", Me.CurrentState);
                // Console output is captured while the user walks onto the door at 3,5, so any
                // exception the server prints while removing the user fails the test. The old
                // writer is restored before the asserts run.
                StringWriter Log = new StringWriter();
                TextWriter Out = Console.Out;
                Console.SetOut(Log);
                Admin.Send("AK", TestClient.Int(3) + TestClient.Int(5));
                TestClient.WaitUntil(() => !Me.IsOnRoom && !Me.IsWalking);
                Console.SetOut(Out);
                Assert.False(Me.IsOnRoom);
                // The user who left through the door must be sent the @R packet.
                Assert.NotNull(Admin.Expect("@R"));
                Assert.DoesNotContain("Exception", Log.ToString());
            }
        }

        [Fact]
        public void KickWalksTheUserToTheDoorAndOut()
        {
            using (TestClient User = TestClient.Enter("user1-sso", 1))
            using (TestClient Admin = TestClient.Enter("admin-sso", 1))
            {
                // The visitor stands at 4,4 and the owner at 4,6, so any kick would move the owner
                // away from column 4.
                Walk(User, StaticGame.VirtualUser[2], 4, 4);
                Habbo Owner = StaticGame.VirtualUser[1];
                Walk(Admin, Owner, 4, 6);
                // A visitor without rights kicks no one.
                User.Send("A_", TestClient.Int(1));
                // If the kick is refused, as expected, this wait runs its whole 3 s, and the
                // assert below then finds the owner still on 4,6.
                TestClient.WaitUntil(() => Owner.X != 4);
                Assert.Equal(new[] { 4, 6 }, new[] { Owner.X, Owner.Y });
                Admin.Send("A_", TestClient.Int(2));
                Habbo Kicked = StaticGame.VirtualUser[2];
                TestClient.WaitUntil(() => !Kicked.IsOnRoom);
                Assert.False(Kicked.IsOnRoom);
                // A kicked user is walked to the door at 3,5 and only then leaves the room, and
                // the visitor receives @R.
                Assert.Equal(new[] { 3, 5 }, new[] { Kicked.X, Kicked.Y });
                Assert.NotNull(User.Expect("@R"));
            }
        }

        [Fact]
        public void WaveDanceDrinkAndEffectReachTheRoom()
        {
            // The room's first visitor has gone: the drink must still reach the room.
            TestClient.Leave(TestClient.Enter("user2-sso", 1), 3);
            // Raising user 2 to rank 2 lets its :drink and :effect commands run instead of being
            // relayed as plain talk.
            UsersData.UsersRegister[2].Rank = 2;
            using (TestClient Admin = TestClient.Enter("admin-sso", 1))
            using (TestClient User = TestClient.Enter("user1-sso", 1))
            {
                User.Send("A^");
                Assert.NotNull(Admin.Expect("Ga"));
                User.Send("A]", TestClient.Int(1));
                // Dances 1 and 3 must reach the other user with different endings, so the dance
                // number is passed on.
                Assert.EndsWith("I", Admin.Expect("G`"));
                User.Send("A]", TestClient.Int(3));
                Assert.EndsWith("H", Admin.Expect("G`"));
                User.Send("@t", TestClient.Str(":drink 5"));
                Assert.EndsWith("QA", Admin.Expect("Gb"));
                User.Send("@t", TestClient.Str(":effect 4"));
                Assert.EndsWith("PA", Admin.Expect("Ge"));
                TestClient.Leave(User, 2);
            }
        }

        [Fact]
        public void StaffChatCommandsWorkAndAreOnlyTalkBelowTheirRank()
        {
            using (TestClient Admin = TestClient.Enter("admin-sso", 1))
            using (TestClient User = TestClient.Enter("user1-sso", 1))
            {
                Habbo Me = StaticGame.VirtualUser[1];
                // Teleport lands even on the table, where no walk goes.
                Admin.Send("@t", TestClient.Str(":teleport on"));
                Admin.Send("AK", TestClient.Int(6) + TestClient.Int(6));
                // The server-side position is polled until it reaches 6,6, a table square that the
                // matrix marks BLOCKED.
                TestClient.WaitUntil(() => Me.X == 6 && Me.Y == 6);
                Assert.Equal(new[] { 6, 6 }, new[] { Me.X, Me.Y });
                Admin.Send("@t", TestClient.Str(":teleport off"));
                Admin.Send("@t", TestClient.Str(":moonwalk on"));
                Walk(Admin, Me, 7, 7);
                // Z is a string, so the height reached at 7,7 is compared as the text "1.0".
                Assert.Equal("1.0", Me.Z);
                Admin.Send("@t", TestClient.Str(":move 8 9"));
                // The wait checks only X, so Y is asserted on its own afterwards.
                TestClient.WaitUntil(() => Me.X == 8);
                Assert.Equal(9, Me.Y);
                Admin.Send("@t", TestClient.Str(":ha 2 hola a todos"));
                // The other user gets the :ha text as a BK packet, without the command word or its
                // number.
                Assert.Equal("BKhola a todos", User.Expect("BK"));
                Admin.Send("@t", TestClient.Str(":givebadge 2 ADM"));
                Assert.Contains("ADM", User.Expect("Ce"));
                Admin.Send("@t", TestClient.Str(":userdata usuario"));
                // A lookup by name must find user 2 and answer in an info packet.
                Assert.Contains("usuario (ID - 2)", Admin.Expect("BKInformación"));

                // User 2 ranks below this command, so its text is relayed as talk and its teleport
                // flag stays off.
                User.Send("@t", TestClient.Str(":teleport on"));
                Assert.Contains(":teleport on", Admin.Expect("@X"));
                Assert.False(StaticGame.VirtualUser[2].IsTeleportOn);
                User.Send("@t", TestClient.Str(":about"));
                // :about answers a user of any rank, here rank-less user 2, with the server
                // information packet.
                Assert.NotNull(User.Expect("LjIInformación del Servidor"));
                TestClient.Leave(User, 2);
            }
        }

        [Fact]
        public void RoomSettingsRatingEventsIconsAreSavedAndTheRoomDeleted()
        {
            // The cached room object is held before the packets are sent, because the settings
            // packet changes this same object.
            RoomsData Room = RoomsData.Rooms[1];
            using (TestClient Admin = TestClient.Enter("admin-sso", 1))
            {
                // Saves name "Nueva", description "Desc" and tag "fiesta". The effect of the raw
                // A@A@ flags is what the next assert checks: pets allowed, pets eating off,
                // walking on users on, walls shown.
                Admin.Send("FQ", TestClient.Int(1) + TestClient.Str("Nueva") + TestClient.Str("Desc") + TestClient.Int(0) + TestClient.Str("") + TestClient.Int(25)
                    + TestClient.Int(2) + TestClient.Int(1) + TestClient.Str("fiesta") + "A@A@" + TestClient.Int(0) + TestClient.Int(0));
                Assert.NotNull(Admin.Expect("GS"));
                Assert.Equal(new[] { true, false, true, false }, new[] { Room.Pets, Room.PetsEat, Room.WalkOnOtherUsers, Room.HideWalls });
                Admin.Send("FP", TestClient.Int(1));
                Assert.StartsWith("GQINueva\u0002Desc\u0002", Admin.Expect("GQ"));
                using (TestClient User = new TestClient().Login("user1-sso"))
                {
                    // A user who is not the owner tries to save the name "Otra". The next read
                    // must still show "Nueva".
                    User.Send("FQ", TestClient.Int(1) + TestClient.Str("Otra") + TestClient.Str("") + TestClient.Int(0) + TestClient.Str("") + TestClient.Int(25)
                        + TestClient.Int(2) + TestClient.Int(0) + "HHHH" + TestClient.Int(0) + TestClient.Int(0));
                    User.Send("FP", TestClient.Int(1));
                    Assert.StartsWith("GQINueva\u0002", User.Expect("GQ"));
                    TestClient.Leave(User, 2);
                }

                Admin.Send("DE", TestClient.Int(1));
                // The second vote from the same user is not counted, so the score stays at 1.
                Admin.Send("DE", TestClient.Int(1));
                Admin.Send("EY");
                Assert.Equal("EoIH", Admin.Expect("Eo"));
                Assert.Equal(1, Room.Score);
                Admin.Send("EZ", TestClient.Int(4) + TestClient.Str("Evento") + TestClient.Str("Fiesta") + TestClient.Int(1) + TestClient.Str("baile"));
                Assert.Contains("Evento\u0002Fiesta", Admin.Expect("Er1"));
                // The event is stored on another thread, so the test waits for HasEvent before
                // reading its single tag.
                TestClient.WaitUntil(() => RoomEvent.HasEvent(1));
                Assert.Equal("baile", RoomEvent.GetEventForRoom(1).Tags.Single());
                // Saves the room icons. The trailing pairs (0,5), (1,6) and (2,7) are read as
                // position and item, so the row for itempos 2 must hold item 7.
                Admin.Send("FB", TestClient.Int(1) + TestClient.Int(3) + TestClient.Int(5) + TestClient.Int(3) + TestClient.Int(0) + TestClient.Int(5) + TestClient.Int(1) + TestClient.Int(6) + TestClient.Int(2) + TestClient.Int(7));
                Assert.NotNull(Admin.Expect("GI"));
            }
            TestServer.Stop();
            Assert.Equal("Nueva", TestServer.Query("SELECT name FROM rooms WHERE id = 1"));
            Assert.Equal("1", TestServer.Query("SELECT walkonusers FROM rooms WHERE id = 1"));
            Assert.Equal(1, TestServer.Query("SELECT score FROM rooms WHERE id = 1"));
            Assert.Equal(7, TestServer.Query("SELECT itemid FROM rooms_icons WHERE roomid = 1 AND itempos = 2"));

            TestServer.Start(false);
            using (TestClient Admin = new TestClient().Login("admin-sso"))
            {
                Admin.Send("@W", TestClient.Int(1));
                TestClient.WaitUntil(() => !RoomsData.Rooms.ContainsKey(1));
            }
            TestServer.Stop();
            // COUNT(*) comes back as a long, so the expected value is 0L. Room 1's row is gone
            // once @W has removed the room from the cache.
            Assert.Equal(0L, TestServer.Query("SELECT COUNT(*) FROM rooms WHERE id = 1"));
            TestServer.Start(false);
        }

        [Fact]
        public void TurnedTableChangesTheMatrixAndKeepsItsPlaceAfterARestart()
        {
            RoomsData Room = RoomsData.Rooms[1];
            using (TestClient Admin = TestClient.Enter("admin-sso", 1))
            {
                // The seat can be a walk's last step only. The table blocks both squares it
                // covers, leaves 5,7 free and raises 6,6 to height 1.0.
                Assert.Equal(MatrixState.WALKABLE_LASTSTEP, Room.Matrix[5, 4]);
                Assert.Equal(new[] { MatrixState.BLOCKED, MatrixState.BLOCKED, MatrixState.WALKABLE }, new[] { Room.Matrix[5, 6], Room.Matrix[6, 6], Room.Matrix[5, 7] });
                Assert.Equal(1.0, Room.HeightMap[6, 6]);

                // Turns item 2 to rot 0 without moving it. The table now covers 5,6 and 5,7, so
                // 6,6 becomes walkable and 5,7 becomes blocked.
                Admin.Send("AI", TestClient.Int(2) + TestClient.Int(5) + TestClient.Int(6) + TestClient.Int(0));
                TestClient.WaitUntil(() => Room.Matrix[5, 7] == MatrixState.BLOCKED);
                Assert.Equal(new[] { MatrixState.BLOCKED, MatrixState.WALKABLE, MatrixState.BLOCKED }, new[] { Room.Matrix[5, 6], Room.Matrix[6, 6], Room.Matrix[5, 7] });
            }
            TestServer.Stop();
            TestServer.Start(false);
            // After a restart, the item cache reloads the table with rot 0, which shows the turn
            // was saved.
            Assert.Equal(0, RoomItem.RegisteredItems[2].Rot);
        }

        [Fact]
        public void PathGoesRoundFurnitureAndUsersTakesSeatsLastAndFailsWhenUnreachable()
        {
            using (TestClient Admin = TestClient.Enter("admin-sso", 1))
            {
                RoomsData Data = RoomsData.Rooms[1];
                // Builds a pathfinder over any matrix, so the tests can pass changed copies while
                // the heightmap, model and room stay the live ones.
                Func<MatrixState[,], Pathfinder> Finder = Matrix => new Pathfinder(1, Matrix, Data.HeightMap, Data.GetRoomModel(), StaticGame.VirtualRooms[1]);
                // Prints a path as "x,y" steps separated by spaces, "" for an empty list and
                // "null" for no list at all, so the three outcomes read differently.
                Func<List<iPoint>, string> Text = Path => Path == null ? "null" : string.Join(" ", Path.Select(P => P.X + "," + P.Y));

                Pathfinder Pathfinder = Finder(Data.Matrix);
                // The straight line from 5,5 to 5,7 crosses the table at 5,6, so the path goes
                // around it through 4,6. A path lists the goal but not the start.
                Assert.Equal("4,6 5,7", Text(Pathfinder.GeneratePath(new iPoint(5, 5), new iPoint(5, 7))));
                Assert.True(Pathfinder.FoundPath);
                // The seat at 5,4 is a goal, never a way through a wall.
                Assert.Equal("5,4", Text(Pathfinder.GeneratePath(new iPoint(5, 3), new iPoint(5, 4))));
                // A copy blocks every square of row 4 except the seat at 5,4, so 5,5 on the far
                // side can be reached only through the seat, and the result is an empty path.
                MatrixState[,] Wall = (MatrixState[,])Data.Matrix.Clone();
                for (int X = 0; X < 12; X++)
                    if (X != 5)
                        Wall[X, 4] = MatrixState.BLOCKED;
                Assert.Equal("", Text(Finder(Wall).GeneratePath(new iPoint(5, 3), new iPoint(5, 5))));

                // The user on the door blocks it unless the room lets users walk on each other.
                Assert.Equal("", Text(Pathfinder.GeneratePath(new iPoint(4, 5), new iPoint(3, 5))));
                Assert.False(Pathfinder.FoundPath);
                // The admin stands on the door, so the square opens only once the room lets users
                // walk on each other. The setting is reset for the rest of the test.
                Data.WalkOnOtherUsers = true;
                Assert.Equal("3,5", Text(Pathfinder.GeneratePath(new iPoint(4, 5), new iPoint(3, 5))));
                Data.WalkOnOtherUsers = false;

                // A blocked goal, a goal walled in, and one off the map.
                Assert.Equal("", Text(Pathfinder.GeneratePath(new iPoint(4, 5), new iPoint(6, 6))));
                MatrixState[,] Walled = (MatrixState[,])Data.Matrix.Clone();
                for (int X = 7; X <= 9; X++)
                    for (int Y = 7; Y <= 9; Y++)
                        if (X != 8 || Y != 8)
                            Walled[X, Y] = MatrixState.BLOCKED;
                // The blocked ring around 8,8 leaves the goal open but unreachable, which gives an
                // empty path with FoundPath false.
                Pathfinder = Finder(Walled);
                Assert.Equal("", Text(Pathfinder.GeneratePath(new iPoint(4, 5), new iPoint(8, 8))));
                Assert.False(Pathfinder.FoundPath);
                // A goal off the map gives null, not an empty list.
                Assert.Null(Pathfinder.GeneratePath(new iPoint(4, 5), new iPoint(20, 5)));
            }
        }
    }

    /// <summary>
    /// The room geometry: rotations, the squares round an item and the model's map text.
    /// </summary>
    public class RoomGeometryTests
    {
        /// <summary>
        /// Column offsets indexed by rotation, clockwise from 0 = (0,-1): rot 2 is +X, rot 4 is +Y
        /// and rot 6 is -X.
        /// </summary>
        private static readonly int[,] Neighbours = { { 0, -1 }, { 1, -1 }, { 1, 0 }, { 1, 1 }, { 0, 1 }, { -1, 1 }, { -1, 0 }, { -1, -1 } };

        [Fact]
        public void RotationAndTheSquareInFrontFollowTheCompass()
        {
            for (int Rot = 0; Rot < 8; Rot++)
            {
                // For example, rot 3 points from 5,5 to 6,6. Calculate must return 3 for that
                // step, and an item with rot 3 must have 6,6 in front.
                Assert.Equal(Rot, new Rotation().Calculate(5, 5, 5 + Neighbours[Rot, 0], 5 + Neighbours[Rot, 1]));
                RoomItem Item = new RoomItem { X = 5, Y = 5, Rot = Rot };
                Assert.True(Item.SquareInFront == new Coord(5 + Neighbours[Rot, 0], 5 + Neighbours[Rot, 1]));
            }
            RoomItem North = new RoomItem { X = 5, Y = 5, Rot = 0 };
            // With rot 0, the square behind is 5,6, SquareDer is 6,5 and SquareIzq is 4,5.
            Assert.True(North.SquareBehind == new Coord(5, 6) && North.SquareDer == new Coord(6, 5) && North.SquareIzq == new Coord(4, 5));
        }

        [Fact]
        public void SmallModelGivesItsSizeSquaresAndMapText()
        {
            // Rows end in \r. "x" marks a blocked square and each digit is a height, giving 3
            // columns and 2 rows, indexed [x, y].
            RoomModel Model = new RoomModel { Heightmap = "x01\r002\r" };
            Model.LoadSquares();
            Assert.Equal("x01\r002\r", Model.GetPrimaryParams());
            Assert.Equal(3, Model.MapSizeX);
            Assert.Equal(2, Model.MapSizeY);
            Assert.Equal(SquareState.BLOCKED, Model.SquareStates[0, 0]);
            Assert.Equal(SquareState.OPEN, Model.SquareStates[0, 1]);
            // [2, 1] is the third character of the second row, "2", so its height is 2.0, while
            // [0, 1] is the "0" square and is open.
            Assert.Equal(2.0, Model.SquareHeights[2, 1]);
        }
    }
}
