/*
 * Drives furniture handling in room 1 through live clients and checks the results in four places:
 * the room matrix, the item registries, user credits and the database. The constructor starts the
 * server, inserts inventory and room rows, and reloads UserItemsData, RoomItem and RoomsData so
 * their caches include those rows; Dispose stops the server. Tests that inspect tables stop the
 * server first and call Start(false) afterwards.
 */
using System;
using Blizzard.HabboHotel.Rooms;
using Blizzard.HabboHotel.Users;
using Xunit;

namespace Blizzard.Tests
{
    /// <summary>
    /// Furniture in room 1 (owner admin) and the inventory. Inventory: admin's chair 1,
    /// poster 2, papers 5-7 and lamp 8 (the highest id), usuario's lamp 3 and wallpaper 4. Room: a
    /// lamp 201 at 8,8, a gate 202 at 6,8, an ice-cream machine 203, a stand 204 at 4,7 facing east,
    /// queue tiles 205-206 at 5,8 and 5,9 facing south, credit furniture 211-217.
    /// </summary>
    public class FurnitureTests : IDisposable
    {
        /// <summary>
        /// The three Init calls come after the inserts so that the caches are loaded with the
        /// seeded items.
        /// </summary>
        public FurnitureTests()
        {
            TestServer.Start();
            TestServer.Query("INSERT INTO users_items (id, userid, itemid, extradata) VALUES (3, 2, 44, ''), (4, 2, 30, '7'), (5, 1, 30, '101'), (6, 1, 31, '202'), (7, 1, 32, '1.5'), (8, 1, 44, '')");
            TestServer.Query("INSERT INTO rooms_items (id, room_id, furni_id, x, y, rot) VALUES (201, 1, 44, 8, 8, 0), (202, 1, 12, 6, 8, 0), (203, 1, 41, 10, 4, 4), (204, 1, 42, 4, 7, 2), (205, 1, 43, 5, 8, 4), (206, 1, 43, 5, 9, 4),"
                + " (211, 1, 33, 10, 10, 0), (212, 1, 34, 10, 10, 0), (213, 1, 35, 10, 10, 0), (214, 1, 36, 10, 10, 0), (215, 1, 37, 10, 10, 0), (216, 1, 38, 10, 10, 0), (217, 1, 39, 10, 10, 0)");
            UserItemsData.InitUserItems();
            RoomItem.InitRoomItems();
            RoomsData.InitRooms();
        }

        public void Dispose()
        {
            TestServer.Stop();
        }

        /// <summary>
        /// Predicts the id the next placed item gets as the highest rooms_items id plus one. It
        /// must be read before anything is placed, since tests compare it with the id in A].
        /// </summary>
        private static int NextItemId()
        {
            return Convert.ToInt32(TestServer.Query("SELECT MAX(id) FROM rooms_items")) + 1;
        }

        [Fact]
        public void PlacedItemsReachTheRoomAndPickedUpOnesTheInventory()
        {
            RoomsData Room = RoomsData.Rooms[1];
            int Lamp = NextItemId();
            using (TestClient Admin = TestClient.Enter("admin-sso", 1))
            using (TestClient User = TestClient.Enter("user1-sso", 1))
            {
                // The body is the text "item x y rot": admin's lamp 8 (itemid 44) goes to 7,7
                // facing 2, and the other client sees A] with the new room id.
                Admin.Send("AZ", TestClient.Str("8 7 7 2"));
                Assert.StartsWith("A]" + TestClient.Int(Lamp) + TestClient.Int(44) + TestClient.Int(7) + TestClient.Int(7) + TestClient.Int(2) + "0.0\u0002", User.Expect("A]"));
                // The matrix can change after the packet arrives, so it is polled before
                // asserting.
                TestClient.WaitUntil(() => Room.Matrix[7, 7] == MatrixState.BLOCKED);
                Assert.Equal(MatrixState.BLOCKED, Room.Matrix[7, 7]);
                Admin.Send("FT");
                // With lamp 8 placed, the expected counts fit one floor item left (chair 1) and
                // four wall items (poster 2 and papers 5-7).
                Assert.StartsWith("BLS\u0002" + TestClient.Int(1) + TestClient.Int(1) + TestClient.Int(1) + TestClient.Int(1) + "S\u0002", Admin.Expect("BL"));
                Assert.StartsWith("BLI\u0002" + TestClient.Int(1) + TestClient.Int(1) + TestClient.Int(4), Admin.Expect("BL"));

                // AC takes 1 and then the room item id; the room hears A^ and tile 7,7 frees
                // again.
                Admin.Send("AC", TestClient.Int(1) + TestClient.Int(Lamp));
                Assert.Equal("A^" + Lamp + "\u0002H", User.Expect("A^"));
                TestClient.WaitUntil(() => Room.Matrix[7, 7] == MatrixState.WALKABLE);
                Assert.Equal(MatrixState.WALKABLE, Room.Matrix[7, 7]);
                Admin.Send("FT");
                // The lamp comes back under the new inventory id 9, still itemid 44.
                Assert.Contains(TestClient.Int(9) + "S\u0002" + TestClient.Int(9) + TestClient.Int(44), Admin.Expect("BL"));

                // Placed and picked up again, then a wall item, all before the queued SQL is
                // written: each takes the next id, the one the table will give its row.
                Admin.Send("AZ", TestClient.Str("9 5 5 0"));
                Assert.StartsWith("A]" + TestClient.Int(Lamp + 1), User.Expect("A]"));
                Admin.Send("AC", TestClient.Int(1) + TestClient.Int(Lamp + 1));
                Assert.NotNull(User.Expect("A^"));
                // A wall item is sent as its inventory id followed by its wall position text,
                // which comes back unchanged in AS.
                Admin.Send("AZ", TestClient.Str("2 :w=3,2 l=10,20 r"));
                Assert.Equal("AS" + (Lamp + 2) + "\u0002" + TestClient.Int(4001) + ":w=3,2 l=10,20 r\u0002\u0002H", User.Expect("AS"));
                Admin.Send("FT");
                // The wall list drops from 4 to 3 once poster 2 is on the wall.
                Assert.NotNull(Admin.Expect("BLI\u0002" + TestClient.Int(1) + TestClient.Int(1) + TestClient.Int(3)));
                TestClient.Leave(User, 2);
            }
            TestServer.Stop();
            // Column w keeps the wall position text as sent.
            Assert.Equal(":w=3,2 l=10,20 r", TestServer.Query("SELECT w FROM rooms_items WHERE id = " + (Lamp + 2)));
            // The two pickups took the lamp from inventory id 8 to 9 and then to 10, so only 10
            // may remain among those rows.
            Assert.Equal("10", TestServer.Query("SELECT GROUP_CONCAT(id) FROM users_items WHERE userid = 1 AND itemid IN (2, 44)"));
            TestServer.Start(false);
        }

        [Fact]
        public void PlacingIsRefusedToANonOwnerWithAnotherUsersItemAndAtABadWallPosition()
        {
            int Items = RoomItem.Items.Count;
            using (TestClient Admin = TestClient.Enter("admin-sso", 1))
            using (TestClient User = TestClient.Enter("user1-sso", 1))
            {
                // usuario owns item 3 but not room 1, so the placement is ignored and item 3 is
                // still listed in his inventory.
                User.Send("AZ", TestClient.Str("3 7 7 0"));
                User.Send("FT");
                Assert.Contains(TestClient.Int(3) + "S\u0002", User.Expect("BL"));
                // Neither attempt may add an item: admin is placing item 3, which is not his, and
                // a wall text ending in x rather than r draws HD with 11.
                Admin.Send("AZ", TestClient.Str("3 7 7 0"));
                Admin.Send("AZ", TestClient.Str("2 :w=3,2 l=10,20 x"));
                Assert.Equal("HD" + TestClient.Int(11), Admin.Expect("HD"));
                // Both refusals show as an unchanged item count and items 2 and 3 still in the
                // inventory register.
                Assert.Equal(Items, RoomItem.Items.Count);
                Assert.True(UserItemsData.UserItemsbyId.ContainsKey(2) && UserItemsData.UserItemsbyId.ContainsKey(3));
                TestClient.Leave(User, 2);
            }
            // amigo, in his own room 2, moves and picks up nothing from room 1.
            using (TestClient Amigo = TestClient.Enter("user2-sso", 2))
            {
                // From room 2, amigo sends a move (AI) and a pickup (AC) for item 201 of room 1.
                // The GQ reply to FP gives a point to wait on before checking that 201 is still
                // registered at x 8.
                Amigo.Send("AI", TestClient.Int(201) + TestClient.Int(3) + TestClient.Int(3) + TestClient.Int(0));
                Amigo.Send("AC", TestClient.Int(1) + TestClient.Int(201));
                Amigo.Send("FP", TestClient.Int(2));
                Assert.NotNull(Amigo.Expect("GQ"));
                Assert.True(RoomItem.RegisteredItems.ContainsKey(201));
                Assert.Equal(8, RoomItem.RegisteredItems[201].X);
            }
        }

        [Fact]
        public void MovedItemStandsOnThoseBelowAndKeepsItsPlaceAfterARestart()
        {
            int Lamp = NextItemId();
            using (TestClient Admin = TestClient.Enter("admin-sso", 1))
            using (TestClient User = TestClient.Enter("user1-sso", 1))
            {
                Admin.Send("AZ", TestClient.Str("8 7 7 0"));
                Assert.NotNull(User.Expect("A]"));
                // Onto the seven credit furniture of 0.5 each.
                Admin.Send("AI", TestClient.Int(Lamp) + TestClient.Int(10) + TestClient.Int(10) + TestClient.Int(6));
                // Seven credit items of 0.5 each lie on 10,10, so the lamp stands at 7 * 0.5 =
                // 3.5.
                Assert.StartsWith("A_" + TestClient.Int(Lamp) + TestClient.Int(44) + TestClient.Int(10) + TestClient.Int(10) + TestClient.Int(6) + "3.5\u0002", User.Expect("A_"));
                TestClient.Leave(User, 2);
            }
            // Checking after a restart shows that the move was stored, not just held in memory.
            TestServer.Stop();
            TestServer.Start(false);
            RoomItem Moved = RoomItem.RegisteredItems[Lamp];
            Assert.Equal(new[] { 10, 10, 6 }, new[] { Moved.X, Moved.Y, Moved.Rot });
        }

        [Fact]
        public void PapersAreAppliedByTheOwnerOnlyAndUsedUp()
        {
            using (TestClient Admin = TestClient.Enter("admin-sso", 1))
            using (TestClient User = TestClient.Enter("user1-sso", 1))
            {
                // AB applies a paper from the inventory: items 5, 6 and 7 hold the values 101, 202
                // and 1.5 in extradata, and each @n reply names the kind and the value.
                Admin.Send("AB", TestClient.Int(5));
                Assert.NotNull(Admin.Expect("@nwallpaper\u0002101\u0002"));
                Admin.Send("AB", TestClient.Int(6));
                Assert.NotNull(Admin.Expect("@nfloor\u0002202\u0002"));
                Admin.Send("AB", TestClient.Int(7));
                Assert.NotNull(Admin.Expect("@nlandscape\u00021.5\u0002"));
                // Item 4 is usuario's wallpaper. He is refused because the room is not his, and
                // admin is refused because the paper is not his.
                User.Send("AB", TestClient.Int(4));
                Assert.NotNull(User.Expect("LjINo tienes derechos"));
                Admin.Send("AB", TestClient.Int(4));
                Assert.NotNull(Admin.Expect("LjINo tienes derechos"));
                TestClient.Leave(User, 2);
            }
            TestServer.Stop();
            // Room 1 keeps the three applied values. Among inventory items 4 to 7 only the refused
            // paper 4 remains, since applied papers are used up.
            Assert.Equal("101 202 1.5", TestServer.Query("SELECT CONCAT_WS(' ', wall, floor, landscape) FROM rooms WHERE id = 1"));
            Assert.Equal("4", TestServer.Query("SELECT GROUP_CONCAT(id) FROM users_items WHERE id BETWEEN 4 AND 7"));
            TestServer.Start(false);
        }

        [Fact]
        public void CreditFurnitureIsExchangedForTheCreditsInItsName()
        {
            using (TestClient Admin = TestClient.Enter("admin-sso", 1))
            {
                // A visitor gets nothing for the owner's credit furniture.
                using (TestClient User = TestClient.Enter("user1-sso", 1))
                {
                    // Bw from a visitor for the owner's item changes nothing, so his credits stay
                    // at 100.
                    User.Send("Bw", TestClient.Int(211));
                    User.Send("FP", TestClient.Int(1));
                    Assert.NotNull(User.Expect("GQ"));
                    Assert.Equal(100, StaticGame.VirtualUser[2].Credits);
                    TestClient.Leave(User, 2);
                }
                Habbo Me = StaticGame.VirtualUser[1];
                int[] Paid = new int[7];
                // Each exchange removes the item for the room with A^ and sends @F. The change in
                // credits is stored at the item's offset from 211.
                for (int Id = 211; Id <= 217; Id++)
                {
                    int Before = Me.Credits;
                    Admin.Send("Bw", TestClient.Int(Id));
                    Assert.Equal("A^" + Id + "\u0002H", Admin.Expect("A^"));
                    Assert.NotNull(Admin.Expect("@F"));
                    Paid[Id - 211] = Me.Credits - Before;
                }
                // Furni ids 33 to 39 pay 1 to 500, in the order of their ids.
                Assert.Equal(new[] { 1, 5, 20, 50, 100, 200, 500 }, Paid);
                // No exchanged item is left in the room.
                Assert.DoesNotContain(RoomItem.Items, Item => Item.Id >= 211);
            }
        }

        [Fact]
        public void UsingTogglesLampsAndGatesForEveryoneAndTheIcecreamMachineHandsAnIcecream()
        {
            RoomsData Room = RoomsData.Rooms[1];
            using (TestClient Admin = TestClient.Enter("admin-sso", 1))
            using (TestClient User = TestClient.Enter("user1-sso", 1))
            {
                Habbo Other = StaticGame.VirtualUser[2];
                // FH with 0 uses an item. Lamp 201 turns to 1 for the whole room, and tile 6,8
                // under gate 202 stays blocked until the gate is used.
                User.Send("FH", TestClient.Int(201) + TestClient.Int(0));
                Assert.Equal("AX201\u00021\u0002", Admin.Expect("AX"));
                Assert.Equal(MatrixState.BLOCKED, Room.Matrix[6, 8]);
                User.Send("FH", TestClient.Int(202) + TestClient.Int(0));
                Assert.Equal("AX202\u00021\u0002", Admin.Expect("AX"));
                TestClient.WaitUntil(() => Room.Matrix[6, 8] == MatrixState.WALKABLE);
                Assert.Equal(MatrixState.WALKABLE, Room.Matrix[6, 8]);
                // The walk onto 6,8 confirms that the opened gate lets users through.
                User.Send("AK", TestClient.Int(6) + TestClient.Int(8));
                TestClient.WaitUntil(() => Other.X == 6 && Other.Y == 8);
                Assert.Equal(new[] { 6, 8 }, new[] { Other.X, Other.Y });

                User.Send("FH", TestClient.Int(203) + TestClient.Int(0));
                Assert.Equal("AX203\u00021\u0002", Admin.Expect("AX"));
                // The ice-cream machine 203 answers the room with a Gb packet ending in the VL64
                // value 4.
                Assert.EndsWith(TestClient.Int(4), Admin.Expect("Gb"));
                TestClient.Leave(User, 2);
            }
        }

        [Fact]
        public void TheStandTurnsTheUserAndTheQueueCarriesIt()
        {
            using (TestClient User = TestClient.Enter("user1-sso", 1))
            {
                Habbo Me = StaticGame.VirtualUser[2];
                // Stand 204 at 4,7 faces east (rot 2); a user who stops on it turns body and head
                // to 2.
                User.Send("AK", TestClient.Int(4) + TestClient.Int(7));
                TestClient.WaitUntil(() => !Me.IsWalking && Me.X == 4 && Me.Y == 7);
                Assert.Equal(new[] { 2, 2 }, new[] { Me.RotBody, Me.RotHead });
                // Queue tiles 5,8 and 5,9 face south, so the user is carried one tile at a time,
                // to 5,9 and then 5,10; each Y is polled in turn.
                User.Send("AK", TestClient.Int(5) + TestClient.Int(8));
                TestClient.WaitUntil(() => Me.Y == 9);
                TestClient.WaitUntil(() => Me.Y == 10);
                Assert.Equal(new[] { 5, 10 }, new[] { Me.X, Me.Y });
                Assert.NotNull(User.Expect("Cf"));
            }
        }
    }
}
