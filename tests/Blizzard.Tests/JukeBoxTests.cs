/*
 * Checks two music features against the seeded songs. The catalog preview C] answers with the
 * song's name and data, or with nothing for an unknown id. A music player sends its list of disks
 * only to the room's owner.
 */
using System;
using Xunit;

namespace Blizzard.Tests
{
    /// <summary>
    /// The catalog song preview and the disks a music player shows its owner.
    /// </summary>
    public class JukeBoxTests : IDisposable
    {
        public JukeBoxTests()
        {
            TestServer.Start();
        }

        public void Dispose()
        {
            TestServer.Stop();
        }

        [Fact]
        public void PreviewSendsTheSongAndAnUnknownIdNothing()
        {
            using (TestClient Client = new TestClient().Login("user1-sso"))
            {
                Client.Send("C]", TestClient.Int(1));
                Assert.Equal("DlIPrimera cancion\u00021:4:8:2;2:6:4:2\u0002", Client.Expect("Dl"));
                Client.Send("C]", TestClient.Int(99));
                // A null here is the passing case: no Dl arrives for id 99.
                Assert.Null(Client.Expect("Dl"));
            }
        }

        [Fact]
        public void MusicPlayerShowsTheOwnerHisDisksAndOthersNothing()
        {
            using (TestClient Owner = new TestClient().Login("admin-sso"))
            using (TestClient Other = new TestClient().Login("user1-sso"))
            {
                // Both clients take the same steps, FG 1, A~ and then FH 0 on item 130; only
                // admin, the owner, receives Dm with the two songs.
                foreach (TestClient Client in new[] { Owner, Other })
                {
                    Client.Send("FG", TestClient.Int(1));
                    Client.Send("A~");
                    Client.Send("FH", TestClient.Int(130) + TestClient.Int(0));
                }
                Assert.Equal("DmJIPrimera cancion\u0002JSegunda cancion\u0002", Owner.Expect("Dm"));
                Assert.Null(Other.Expect("Dm"));
                TestClient.Leave(Other, 2);
            }
        }
    }
}
