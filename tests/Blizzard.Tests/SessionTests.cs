/*
 * Covers the server's start-up, its windows and one client session over a real socket. Each test
 * starts a fresh server and logs clients in with TestClient. The tests check the user caches
 * (UsersData, StaticGame.VirtualUser, ConnectionThreads), the ConnectedUsers counter, the
 * users-connected label and the connected column in the database. Window tests create the forms
 * directly and work their controls by name, and Dispose clears BlizzardSystem.Form so no window
 * stays set for the next test.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Blizzard.Environments;
using Xunit;

namespace Blizzard.Tests
{
    /// <summary>
    /// The start, the window and its windows, and a client session over a socket.
    /// </summary>
    public class SessionTests : IDisposable
    {
        public SessionTests()
        {
            TestServer.Start();
        }

        public void Dispose()
        {
            BlizzardSystem.Form = null;
            TestServer.Stop();
        }

        [Fact]
        public void StartLoadsCachesAndLoginWorksOverTheSocket()
        {
            // The start-up load must have read the three seeded users and room 1, and must have
            // set the start time within the last minute.
            Assert.Equal(3, UsersData.UsersRegistered.Count);
            Assert.True(RoomsData.Rooms.ContainsKey(1));
            Assert.True(BlizzardSystem.ServerStarted > DateTime.Now.AddMinutes(-1));

            using (TestClient Client = new TestClient())
            {
                // A CN request sent before any login must still get a DA answer.
                Client.Send("CN");
                Assert.NotNull(Client.Expect("DA"));
                Client.Login("admin-sso");
                Assert.Contains("admin", Client.Expect("Lj"));
                Assert.NotNull(Client.Expect("HS"));
                Assert.True(StaticGame.VirtualUser.ContainsKey(1));
                Assert.Equal(1, BlizzardSystem.ConnectedUsers);
                // After login, the user is listed online and the connected column is stored as the
                // string "1".
                Assert.Equal("1", TestServer.Query("SELECT connected FROM users WHERE id = 1"));
            }
        }

        [Fact]
        public void WrongTicketLogsInNobody()
        {
            using (TestClient Client = new TestClient())
            {
                Client.Send("F_", TestClient.Str("_wrong-sso"));
                // No @C must come back within the 3 s read timeout, and no user is added.
                Assert.Null(Client.Expect("@C"));
                Assert.Empty(StaticGame.VirtualUser);
            }
        }

        [Fact]
        public void RepeatedLoginDropsTheConnectionAndUnknownHeadersAreIgnored()
        {
            using (TestClient Client = new TestClient().Login("user1-sso"))
            {
                // The unknown XX header is dropped without closing the connection, because the
                // later @H request is still answered.
                Client.Send("XX", TestClient.Int(1));
                Client.Send("@H");
                Assert.Equal("@F100.0\u0002", Client.Expect("@F"));

                // Two more logins on a connection that is already logged in must make the server
                // close the socket and drop user 2.
                Client.Send("F_", TestClient.Str("_user1-sso"));
                Client.Send("F_", TestClient.Str("_user1-sso"));
                Assert.True(Client.ClosedByServer());
                Assert.False(StaticGame.VirtualUser.ContainsKey(2));
            }
        }

        [Fact]
        public void RefusedSecondLoginKeepsTheFirstSession()
        {
            using (TestClient Admin = new TestClient().Login("admin-sso"))
            {
                using (TestClient Second = new TestClient())
                {
                    Second.Send("F_", TestClient.Str("_admin-sso"));
                    Assert.Equal("BKYa estás conectad@ al hotel!", Second.Expect("BK"));
                }
                // The refused connection closes, and the first session, its counter and its
                // connected flag must all stay as they were.
                TestClient.WaitUntil(() => StaticGame.ConnectionThreads.Count == 1);
                Assert.True(StaticGame.VirtualUser.ContainsKey(1));
                Assert.Equal(1, BlizzardSystem.ConnectedUsers);
                Assert.Equal("1", TestServer.Query("SELECT connected FROM users WHERE id = 1"));
            }
        }

        [Fact]
        public void DisconnectRemovesTheUser()
        {
            // The test sets a form on BlizzardSystem, so the server updates its users-connected
            // label. The label is looked up by name.
            BlizzardSystem.Form = new BlizzardForm();
            Label Count = (Label)BlizzardSystem.Form.Controls.Find("UsersConnected", true)[0];
            TestClient Client = new TestClient().Login("user1-sso");
            Assert.Equal("Usuarios conectados: 1", Count.Text);

            Client.Dispose();
            // The client is closed without Leave, so the wait is on the connection list emptying,
            // after which the user, the label and the connected column must all be cleared.
            TestClient.WaitUntil(() => StaticGame.ConnectionThreads.Count == 0);
            Assert.False(StaticGame.VirtualUser.ContainsKey(2));
            Assert.Equal("Usuarios conectados: 0", Count.Text);
            Assert.Equal("0", TestServer.Query("SELECT connected FROM users WHERE id = 2"));
        }

        [Fact]
        public void ProfileAndMottoAreSavedAtShutdown()
        {
            using (TestClient Client = new TestClient().Login("user1-sso"))
            {
                Client.Send("@G");
                Assert.StartsWith("@E2\u0002usuario\u0002", Client.Expect("@E"));
                // The body is given raw instead of through Str, and the new motto shows in the
                // cache before it is checked in the table after Stop.
                Client.Send("Gd", "@Enuevo");
                TestClient.WaitUntil(() => UsersData.UsersRegister[2].Motto == "nuevo");
            }
            TestServer.Stop();
            Assert.Equal("nuevo", TestServer.Query("SELECT motto FROM users WHERE id = 2"));
            TestServer.Start();
        }

        [Fact]
        public void HomeRoomIsSentAtTheNextLogin()
        {
            TestClient Usuario = new TestClient().Login("user1-sso");
            // Sets room 1 as home. After a full logout, the next login must send the same home
            // room.
            Usuario.Send("F@", TestClient.Int(1));
            Assert.NotNull(Usuario.Expect("GG" + TestClient.Int(1)));
            TestClient.Leave(Usuario, 2);
            using (TestClient Again = new TestClient().Login("user1-sso"))
                Assert.Equal("GG" + TestClient.Int(1), Again.Expect("GG"));
        }

        [Fact]
        public void WornBadgesAreOnlyTheUsersOwn()
        {
            // The seeded badge belongs to user 2, and BadgesData is reloaded so the server sees
            // it. The admin's request to wear badges must then be answered with no badges worn.
            TestServer.Query("INSERT INTO users_badges (userid, badgeid, badgeslot) VALUES (2, 'ZZZ', 1)");
            BadgesData.InitBadges();
            using (TestClient Admin = new TestClient().Login("admin-sso"))
            {
                Admin.Send("B^", "I@@J@@K@@PA@@QA@@");
                Assert.Equal("CdH", Admin.Expect("Cd"));
            }
        }

        [Fact]
        public void InventoryListsFloorAndWallItems()
        {
            using (TestClient Client = new TestClient().Login("admin-sso"))
            {
                Client.Send("FT");
                Assert.StartsWith("BLS\u0002IIIIS\u0002II", Client.Expect("BLS"));
                Assert.StartsWith("BLI\u0002IIIJI\u0002J", Client.Expect("BLI"));
            }
        }

        [Fact]
        public void TypedCommandsAnswerInTheLog()
        {
            BlizzardForm Form = new BlizzardForm();
            new CommandProcessor().ProcessCommand(Form, "lol");
            new CommandProcessor().ProcessCommand(Form, "Reboot now");
            // The unknown command is logged lower-cased as "reboot", without its argument. The
            // expected text uses Environment.NewLine to match the log box.
            Assert.Equal("Hi Garnerio :D\r\nInvalid Command: reboot!\r\n".Replace("\r\n", Environment.NewLine), Form.Controls.Find("Log", true)[0].Text);
        }

        [Fact]
        public void AlertsReachOnlineUsersAboveTheRank()
        {
            using (TestClient Admin = new TestClient().Login("admin-sso"))
            using (TestClient User = new TestClient().Login("user1-sso"))
            {
                Alerts Window = new Alerts();
                Window.Show();
                ((ComboBox)Window.Controls.Find("Options", true)[0]).SelectedItem = "Alerta Normal";
                Window.Controls.Find("AlertContent", true)[0].Text = "hola";
                ((CheckBox)Window.Controls.Find("OnlyStaff", true)[0]).Checked = true;
                ((Button)Window.Controls.Find("button1", true)[0]).PerformClick();
                Window.Close();

                Assert.Equal("BKAlerta General: (Solo Staffs)\n\nhola", Admin.Expect("BK"));
                Assert.Null(User.Expect("BK"));
            }
        }

        [Fact]
        public void LicenceWindowListsTheSerials()
        {
            TestServer.Query("INSERT INTO serials (user, serial, licensetype) VALUES ('pepe', 'AAA-111', 'full')");
            // The window fills its list from the serials table when it is built, one formatted
            // line per row.
            ListBox Licences = (ListBox)new Manage_Licences().Controls.Find("Licences", true)[0];
            Assert.Equal(new object[] { "User: pepe [Serial: AAA-111) [Type: full]" }, Licences.Items.Cast<object>());
        }
    }
}
