/*
 * Drives the navigator and quest handlers through TestClient over a real socket, then checks the
 * server's in-memory caches (RoomsData.Rooms, StaticGame.VirtualUser) and the database. xUnit
 * builds a new instance per test, so each Fact runs between its own TestServer.Start and Stop. To
 * check stored values, tests stop the server, query the tables and start it again, so Dispose
 * still has a running server to stop. Later steps often wait with TestClient.WaitUntil, which
 * polls every 50 ms for at most 60 tries (about 3 s) and returns without failing, so the asserts
 * that follow are what catch a timeout.
 */
using System;
using Xunit;

namespace Blizzard.Tests
{
    /// <summary>
    /// The navigator, and quests advanced by room actions.
    /// </summary>
    public class NavigatorTests : IDisposable
    {
        public NavigatorTests()
        {
            TestServer.Start();
        }

        public void Dispose()
        {
            TestServer.Stop();
        }

        [Fact]
        public void CreatedRoomIsFoundByNameAndStoredWithTheIdSent()
        {
            // The top room is deleted first, so the table's counter runs ahead of the rooms left.
            int Top = (int)TestServer.Query("SELECT MAX(id) FROM rooms");
            using (TestClient Admin = new TestClient().Login("admin-sso"))
                Admin.Send("@W", TestClient.Int(Top));
            // The deletion is applied on the server's side after the admin's connection is closed,
            // so the test polls the cache rather than reading it once.
            TestClient.WaitUntil(() => !RoomsData.Rooms.ContainsKey(Top));
            using (TestClient Usuario = new TestClient().Login("user1-sso"))
            {
                Usuario.Send("FC");
                // The reply to FC must arrive before the room is created, so later Expect calls
                // don't pick up an earlier packet.
                Assert.Equal("H@H", Usuario.Expect("H@"));
                Usuario.Send("@]", TestClient.Str("Nueva sala") + TestClient.Str("model_a"));
                // With Top = 5, the reply must carry Int(6), the counter's next value, and not the
                // next id after the rooms that are left.
                Assert.Equal("@{" + TestClient.Int(Top + 1) + "Nueva sala\u0002", Usuario.Expect("@{"));
                // A search for only part of the name, "Nueva", must return the room named "Nueva
                // sala" with the same id and the creator's name.
                Usuario.Send("Fu", TestClient.Str("Nueva"));
                Assert.StartsWith("GCPB\u0002I" + TestClient.Int(Top + 1) + "HNueva sala\u0002usuario\u0002", Usuario.Expect("GC"));
            }
            // The name is read from the rooms table only once the server has stopped, and the
            // server is started again before Dispose stops it.
            TestServer.Stop();
            Assert.Equal("Nueva sala", TestServer.Query("SELECT name FROM rooms WHERE id = " + (Top + 1)));
            TestServer.Start();
        }

        [Fact]
        public void DeletedRoomTakesItsEventAlong()
        {
            // Enter logs in, walks into room 1 and waits until the room's matrix exists, so the
            // event below is made inside a loaded room.
            using (TestClient Admin = TestClient.Enter("admin-sso", 1))
            {
                // Creates an event in category 4 for room 1, and @W then deletes room 1. The
                // Str("4") query below lists that same category.
                Admin.Send("EZ", TestClient.Int(4) + TestClient.Str("Evento") + TestClient.Str("Fiesta") + TestClient.Int(1) + TestClient.Str("baile"));
                Admin.Send("@W", TestClient.Int(1));
                Admin.Send("Fw", TestClient.Str("4"));
                // The listing for category 4 must match the reply expected once the event has gone
                // with its room.
                Assert.Equal("GC" + TestClient.Int(4) + "PC\u0002HH", Admin.Expect("GC"));
            }
        }

        [Fact]
        public void CategoriesFollowTheRankAndRoomsTheCategoryWithUsersIn()
        {
            using (TestClient Amigo = new TestClient().Login("user2-sso"))
            using (TestClient Usuario = new TestClient().Login("user1-sso"))
            {
                // The friend enters room 2 with FG and A~ only, without the FF that Enter also
                // sends. The wait makes sure the room counts one user before the lists are asked
                // for.
                Amigo.Send("FG", TestClient.Int(2));
                Amigo.Send("A~");
                TestClient.WaitUntil(() => RoomsData.Rooms[2].CurrentUsersInRoom == 1);

                Usuario.Send("BW");
                // For a user below staff rank, the category list must not offer the Staff
                // category.
                string Categories = Usuario.Expect("C]");
                Assert.StartsWith("C]RA", Categories);
                Assert.DoesNotContain("Staff", Categories);
                // The occupied room 2 is listed both for category "0" and for "-1", while "1" gets
                // a reply that lists no room.
                Usuario.Send("Fn", TestClient.Str("0"));
                Assert.StartsWith("GCQA\u0002IJHSala de amigo\u0002", Usuario.Expect("GC"));
                Usuario.Send("Fn", TestClient.Str("-1"));
                Assert.StartsWith("GCQA\u0002IJHSala de amigo\u0002", Usuario.Expect("GC"));
                Usuario.Send("Fn", TestClient.Str("1"));
                Assert.Equal("GCQA\u0002HH", Usuario.Expect("GC"));
            }
        }

        [Fact]
        public void FavouriteAddedTwiceIsStoredOnce()
        {
            using (TestClient Usuario = new TestClient().Login("user1-sso"))
            {
                // The same room is added to favourites twice, and only the first add is answered
                // with GK. The favourite list that follows shows room 2.
                Usuario.Send("@S", TestClient.Int(2));
                Assert.Equal("GKJI", Usuario.Expect("GK"));
                Usuario.Send("@S", TestClient.Int(2));
                Usuario.Send("Fs");
                Assert.StartsWith("GCQA\u0002IJHSala de amigo\u0002", Usuario.Expect("GC"));
            }
            // The first session must be gone from VirtualUser before logging in again, since a
            // second login with a ticket already online is refused.
            TestClient.WaitUntil(() => !StaticGame.VirtualUser.ContainsKey(2));
            using (TestClient Usuario = new TestClient().Login("user1-sso"))
                Assert.NotNull(Usuario.Expect("GJRGIJ"));
            TestServer.Stop();
            // After a restart the stored list must hold room 2 once, "2;", not "2;2;".
            Assert.Equal("2;", TestServer.Query("SELECT roomfavourites FROM users WHERE id = 2"));
            TestServer.Start();
        }

        [Fact]
        public void AcceptedQuestIsCompletedByEnteringSomeoneElsesRoom()
        {
            using (TestClient Usuario = new TestClient().Login("user1-sso"))
            {
                // The quest list must offer the explore quest whose task is
                // ENTER_OTHER_USERS_ROOM, before quest 3 is accepted with p^.
                Usuario.Send("p]");
                Assert.Contains("explore\u0002HIHKHENTER_OTHER_USERS_ROOM", Usuario.Expect("L`"));
                Usuario.Send("p^", TestClient.Int(3));
                Assert.NotNull(Usuario.Expect("Lb"));
                // Entering room 1, which belongs to another user, completes the accepted quest.
                // The La packet reports the completion and the Fv packet reports the new pixels.
                Usuario.Send("FG", TestClient.Int(1));
                Usuario.Send("A~");
                Assert.StartsWith("Laexplore\u0002", Usuario.Expect("La"));
                Assert.Equal("FvPORB", Usuario.Expect("Fv"));
            }
            TestClient.WaitUntil(() => !StaticGame.VirtualUser.ContainsKey(2));
            using (TestClient Usuario = new TestClient().Login("user1-sso"))
            {
                Usuario.Send("p]");
                // After a fresh login, the explore entry must show a changed state, which proves
                // the completion outlives the session.
                Assert.Contains("explore\u0002IIH", Usuario.Expect("L`"));
            }
            TestServer.Stop();
            // Once stopped, the user row must record quest 3 as completed with 60 pixels, and the
            // quest row must list user 2 among its active users.
            Assert.Equal("3;", TestServer.Query("SELECT questcompleted FROM users WHERE id = 2"));
            Assert.Equal(60, TestServer.Query("SELECT pixels FROM users WHERE id = 2"));
            Assert.Equal("2;", TestServer.Query("SELECT usersactive FROM quests WHERE id = 3"));
            TestServer.Start();
        }
    }
}
