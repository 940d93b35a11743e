/*
 * Exercises friend requests, acceptance, removal, search and chat between logged-in clients. It
 * checks both the packets and, after TestServer.Stop, the rows in users_friends. A request to a
 * user who is offline is tracked in FriendsData.AllFriends and shown to that user at the next
 * login. Tests that stop the server start it again so Dispose has a server to stop.
 */
using System;
using System.Linq;
using Xunit;

namespace Blizzard.Tests
{
    /// <summary>
    /// The messenger between connected users.
    /// </summary>
    public class MessengerTests : IDisposable
    {
        public MessengerTests()
        {
            TestServer.Start();
        }

        public void Dispose()
        {
            TestServer.Stop();
        }

        [Fact]
        public void RequestAcceptedListsBothFriendsAndTheyChat()
        {
            using (TestClient Amigo = new TestClient().Login("user2-sso"))
            using (TestClient Usuario = new TestClient().Login("user1-sso"))
            {
                // @g asks for a friend by name; the online target gets BD with the requester's
                // name and id 2.
                Usuario.Send("@g", TestClient.Str("amigo"));
                Assert.Equal("BDJusuario\u00022\u0002", Amigo.Expect("BD"));
                // The request's rows are queued just after BD goes out: the accept's updates must follow them.
                TestClient.WaitUntil(() => Updater.SQLStoExecute.Count(Sql => Sql.StartsWith("INSERT INTO users_friends")) == 2);
                // @e sends 1 and then the requester id 2, and the requester then finds amigo in
                // @M.
                Amigo.Send("@e", TestClient.Int(1) + TestClient.Int(2));
                Assert.Contains("amigo", Usuario.Expect("@M"));
                Amigo.Send("@L");
                Assert.Contains("usuario", Amigo.Expect("@L"));
                // After the accept, Dz carries two zero values.
                Assert.Equal("DzHH", Amigo.Expect("Dz"));
                // @a sends "hola" to friend id 3; amigo gets BF with sender 2 (J) and the text.
                Usuario.Send("@a", TestClient.Int(3) + TestClient.Str("hola"));
                Assert.Equal("BFJhola", Amigo.Expect("BF"));
            }
            TestServer.Stop();
            // Two accepted rows must involve user 2.
            Assert.Equal(2L, TestServer.Query("SELECT COUNT(*) FROM users_friends WHERE is_request = '0' AND 2 IN (userid, friendid)"));
            TestServer.Start();
        }

        [Fact]
        public void DeletedFriendLeavesBothLists()
        {
            using (TestClient Amigo = new TestClient().Login("user2-sso"))
            using (TestClient Admin = new TestClient().Login("admin-sso"))
            {
                // DeleteFriend reads the id after the first two characters of the body.
                Admin.Send("@f", TestClient.Int(1) + TestClient.Int(0) + TestClient.Int(3));
                Admin.Send("@L");
                Assert.DoesNotContain("amigo", Admin.Expect("@L"));
                Amigo.Send("@L");
                Assert.DoesNotContain("admin", Amigo.Expect("@L"));
            }
        }

        [Fact]
        public void SearchAndRequestFindTheNameAndAnOfflineRequesterGetsTheFriend()
        {
            // A longer name that holds "amigo" comes after amigo in the register.
            TestServer.Query("INSERT INTO users (username, achievements, roomfavourites, questcompleted) VALUES ('amigo_dos', '', '', '')");
            // The restart makes the server load the inserted user.
            TestServer.Stop();
            TestServer.Start(false);
            using (TestClient Usuario = new TestClient().Login("user1-sso"))
            {
                Usuario.Send("@i", TestClient.Str("amigo"));
                // The answer lists the exact name amigo, id 3, first.
                Assert.StartsWith("FsHJ" + TestClient.Int(3) + "amigo\u0002", Usuario.Expect("Fs"));
                Usuario.Send("@g", TestClient.Str("amigo"));
                // amigo is offline, so the request is only counted in his AllFriends entry.
                TestClient.WaitUntil(() => FriendsData.AllFriends[3].Request.Count == 1);
            }
            // usuario's session (id 2) must be gone before amigo logs in.
            TestClient.WaitUntil(() => !StaticGame.VirtualUser.ContainsKey(2));
            using (TestClient Amigo = new TestClient().Login("user2-sso"))
            {
                Amigo.Send("@L");
                // At login amigo's Dz holds the one stored request, from usuario with id 2.
                Assert.Equal("DzIIJusuario\u00022\u0002", Amigo.Expect("Dz"));
                Amigo.Send("@e", TestClient.Int(1) + TestClient.Int(2));
                TestClient.WaitUntil(() => FriendsData.AllFriends[3].Friends.ContainsKey(2));
            }
            using (TestClient Usuario = new TestClient().Login("user1-sso"))
            {
                Usuario.Send("@L");
                Assert.Contains(TestClient.Int(3) + "amigo\u0002", Usuario.Expect("@L"));
            }
        }

        [Fact]
        public void RequestToAnUnknownNameIsStoredForNobodyAndAnOfflineUserGetsItAtLogin()
        {
            using (TestClient Usuario = new TestClient().Login("user1-sso"))
            {
                // "nadie" matches no user, while the request to the offline admin waits for his
                // login.
                Usuario.Send("@g", TestClient.Str("nadie"));
                Usuario.Send("@g", TestClient.Str("admin"));
                TestClient.WaitUntil(() => FriendsData.AllFriends[1].Request.Count == 1);
            }
            using (TestClient Admin = new TestClient().Login("admin-sso"))
            {
                Admin.Send("@L");
                Assert.Equal("DzIIJusuario\u00022\u0002", Admin.Expect("Dz"));
            }
            TestServer.Stop();
            // Both requests remain as rows with is_request '1', including the one for the unknown
            // name.
            Assert.Equal(2L, TestServer.Query("SELECT COUNT(*) FROM users_friends WHERE is_request = '1'"));
            TestServer.Start();
        }
    }
}
