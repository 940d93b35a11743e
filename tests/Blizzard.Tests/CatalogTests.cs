/*
 * Runs catalog scenarios against a live test server through TestClient connections logged in by
 * SSO ticket. Each test checks the reply packets and also the server's in-memory state or database
 * rows. xUnit creates a new instance for each test, so every test starts the server in the
 * constructor and stops it in Dispose. Tests that query the database stop the server first and
 * start it again before returning, so Dispose still finds it running.
 */
using System;
using Xunit;

namespace Blizzard.Tests
{
    /// <summary>
    /// The catalog, buying, the club and its gifts, vouchers and pets.
    /// </summary>
    public class CatalogTests : IDisposable
    {
        public CatalogTests()
        {
            TestServer.Start();
        }

        public void Dispose()
        {
            TestServer.Stop();
        }

        /// <summary>
        /// Body of a buy request: the page id, then the offer id, each in TestClient's integer
        /// encoding. For example, Buy(3, 2) is Int(3) followed by Int(2).
        /// </summary>
        private static string Buy(int PageId, int OfferId)
        {
            return TestClient.Int(PageId) + TestClient.Int(OfferId);
        }

        [Fact]
        public void IndexAndPagesFollowTheRank()
        {
            using (TestClient User = new TestClient().Login("user1-sso"))
            using (TestClient Admin = new TestClient().Login("admin-sso"))
            {
                User.Send("Ae");
                string Index = User.Expect("Ag");
                Assert.StartsWith("Ag" + TestClient.Int(4) + TestClient.Int(1) + "Portada\u0002", Index);
                Assert.Contains(TestClient.Int(3) + "Básicos\u0002", Index);
                Assert.DoesNotContain("Staff", Index);
                User.Send("Af", TestClient.Int(3));
                Assert.StartsWith("Ah" + TestClient.Int(3) + "default\u0002" + TestClient.Int(1) + "Sillas, mesas y sofás\u0002" + TestClient.Int(6) + TestClient.Int(1) + "chair_norja\u0002", User.Expect("Ah"));
                // Page 8 is the one the admin opens at 695; the test expects Expect to return null
                // here, so the plain user gets no Ah reply for it.
                User.Send("Af", TestClient.Int(8));
                Assert.Null(User.Expect("Ah"));

                Admin.Send("Ae");
                Assert.Contains("Staff", Admin.Expect("Ag"));
                Admin.Send("Af", TestClient.Int(8));
                Assert.StartsWith("Ah" + TestClient.Int(8), Admin.Expect("Ah"));
            }
        }

        [Fact]
        public void BuyingFurniturePaysAndFillsTheInventory()
        {
            using (TestClient Client = new TestClient().Login("user1-sso"))
            {
                Client.Send("Ad", Buy(3, 2));
                Assert.Equal("@F92.0\u0002", Client.Expect("@F"));
                // The new item ids 3, 4 and 5 in this reply must match the database rows checked
                // at 711.
                Assert.Equal("Ai" + TestClient.Int(2) + "chair_norja_pack\u0002" + TestClient.Int(3) + TestClient.Int(3) + TestClient.Int(4) + TestClient.Int(5), Client.Expect("Ai"));
                Assert.Equal(2, UserItemsData.UserItemsbyId[5].UserId);
            }
            // Credits drop from 100 to 92, and the three rows for item 100 must be stored for user
            // id 2.
            TestServer.Stop();
            Assert.Equal("3,4,5", TestServer.Query("SELECT GROUP_CONCAT(id ORDER BY id) FROM users_items WHERE userid = 2 AND itemid = 100"));
            Assert.Equal(92, TestServer.Query("SELECT credits FROM users WHERE id = 2"));
            TestServer.Start();
        }

        [Fact]
        public void BuyingIsRefusedForRankCreditsAndPixels()
        {
            using (TestClient Client = new TestClient().Login("user1-sso"))
            {
                // Three refusal codes are checked in turn: 1 after the page-8 buy, 2 after
                // repeating offer 18, and 3 after the third buy of offer 5.
                Client.Send("Ad", Buy(8, 20));
                Assert.Equal("Aj" + TestClient.Int(1), Client.Expect("Aj"));
                Client.Send("Ad", Buy(7, 18));
                Client.Send("Ad", Buy(7, 18));
                Assert.Equal("Aj" + TestClient.Int(2), Client.Expect("Aj"));
                Client.Send("Ad", Buy(3, 5));
                Client.Send("Ad", Buy(3, 5));
                Client.Send("Ad", Buy(3, 5));
                Assert.Equal("Aj" + TestClient.Int(3), Client.Expect("Aj"));
                // The totals left by the accepted buys are pinned down: 40 credits, 10 pixels and
                // two items owned by user id 2.
                Client.Send("@H");
                Assert.Equal("@F40.0\u0002", Client.Expect("@F"));
                Assert.Equal(10, StaticGame.VirtualUser[2].Pixels);
                Assert.Equal(2, UserItemsData.UserItems.FindAll(Item => Item.UserId == 2).Count);
            }
        }

        [Fact]
        public void BuyingClubOpensClubDancesAndGifts()
        {
            using (TestClient Client = new TestClient().Login("user1-sso"))
            {
                Client.Send("GY");
                Assert.Equal("Al" + TestClient.Int(0) + TestClient.Int(0), Client.Expect("Al"));
                Client.Send("FG", TestClient.Int(1));
                Client.Send("A]", TestClient.Int(3));
                // Before club, dance 3 leaves DanceId at 0, and this @G reply is kept to compare
                // with the one after buying.
                Client.Send("@Z");
                string NoClub = Client.Expect("@G");
                Assert.Equal(0, StaticGame.VirtualUser[2].DanceId);

                // Offer 17 on page 7 is the club purchase; its Ai reply carries the value 17.
                Client.Send("Ad", Buy(7, 17));
                Assert.NotNull(Client.Expect("Ai" + TestClient.Int(17)));
                Client.Send("@Z");
                Assert.NotEqual(NoClub, Client.Expect("@G"));
                Client.Send("A]", TestClient.Int(3));
                // DanceId may not be set by the time Send returns, so the test polls before
                // asserting.
                TestClient.WaitUntil(() => StaticGame.VirtualUser[2].DanceId == 3);
                Assert.Equal(3, StaticGame.VirtualUser[2].DanceId);
                Client.Send("GY");
                string Gifts = Client.Expect("Al");
                // After the purchase, the gift list starts with 1 and 2 and must not offer
                // vip_throne.
                Assert.StartsWith("Al" + TestClient.Int(1) + TestClient.Int(2), Gifts);
                Assert.DoesNotContain("vip_throne", Gifts);
            }
        }

        [Fact]
        public void ExtendingClubLeavesTheUsersOtherSubscription()
        {
            // Adds a second subscription for user id 2 that the club purchases must leave alone,
            // then restarts the server before the login.
            TestServer.Query("INSERT INTO users_subscriptions (userid, subscription_id, sub_activated, sub_finished) VALUES (2, 'habbo_vip', 0, 2000000000)");
            TestServer.Stop();
            TestServer.Start(false);
            using (TestClient Client = new TestClient().Login("user1-sso"))
            {
                Client.Send("Ad", Buy(7, 17));
                Client.Send("Ad", Buy(7, 17));
                // Two club purchases must together bring 100 credits down to 50.
                Assert.NotNull(Client.Expect("@F50.0"));
            }
            TestServer.Stop();
            // The habbo_vip end time must still be 2000000000 after the club was extended twice.
            Assert.Equal(2000000000, TestServer.Query("SELECT sub_finished FROM users_subscriptions WHERE subscription_id = 'habbo_vip'"));
            TestServer.Start();
        }

        [Fact]
        public void CanGiftTellsWhetherTheFurnitureTrades()
        {
            using (TestClient Client = new TestClient().Login("user1-sso"))
            {
                Client.Send("oV", TestClient.Int(1));
                // Furniture 1 is answered with 1 and furniture 5 with 0.
                Assert.Equal("Ak" + TestClient.Int(1) + TestClient.Int(1), Client.Expect("Ak"));
                Client.Send("oV", TestClient.Int(5));
                Assert.Equal("Ak" + TestClient.Int(5) + TestClient.Int(0), Client.Expect("Ak"));
            }
        }

        [Fact]
        public void InitialDataGivesThePetNameLimits()
        {
            using (TestClient Client = new TestClient().Login("user1-sso"))
            {
                Client.Send("oC");
                // The limits 3 and 15 are what PetNameRules tests against.
                Assert.Equal("Am" + TestClient.Int(3) + TestClient.Int(15), Client.Expect("Am"));
            }
        }

        [Fact]
        public void VoucherPaysOnceAndUnknownCodesFail()
        {
            using (TestClient Client = new TestClient().Login("user1-sso"))
            {
                // The first use adds 50 credits, taking 100 to 150, and deletes the code. A second
                // use therefore gets Ao, the same as an unknown code. COUNT(*) comes back as a
                // long, hence 0L.
                Client.Send("BA", TestClient.Str("BIENVENIDA"));
                Assert.Equal("An" + TestClient.Int(50), Client.Expect("An"));
                Assert.Equal("@F150.0\u0002", Client.Expect("@F"));
                Client.Send("BA", TestClient.Str("BIENVENIDA"));
                Assert.Equal("Ao", Client.Expect("Ao"));
                Client.Send("BA", TestClient.Str("NOEXISTE"));
                Assert.Equal("Ao", Client.Expect("Ao"));
                Assert.Equal(150, StaticGame.VirtualUser[2].Credits);
                Assert.Equal(0L, TestServer.Query("SELECT COUNT(*) FROM catalog_vouchers WHERE code = 'BIENVENIDA'"));
            }
        }

        [Fact]
        public void PetRacesComeFromTheTable()
        {
            using (TestClient Client = new TestClient().Login("user1-sso"))
            {
                // This request has no letter header, so its numeric id is encoded to two B64
                // characters, as ServerMessage does for numeric headers.
                Client.Send(HabboEncode.encodeB64(3007, 2), TestClient.Int(2));
                Assert.Equal("Ap" + TestClient.Int(2) + TestClient.Int(2) + TestClient.Int(0) + TestClient.Int(1), Client.Expect("Ap"));
            }
        }

        [Fact]
        public void PetNameRules()
        {
            using (TestClient Client = new TestClient().Login("user1-sso"))
            {
                foreach (string Name in new[] { "Toby", "To", "Tobyelperrogrande", "To-by" })
                    Client.Send("@j", TestClient.Str(Name));
                for (int Rule = 0; Rule < 4; Rule++)
                    Assert.Equal("Aq" + TestClient.Int(Rule), Client.Expect("Aq"));
            }
        }

        [Fact]
        public void UpdateCatalogCommandReloads()
        {
            // A page inserted while the server runs shows in the index only after the admin sends
            // the :update_catalog chat command and an Fy reply comes back.
            TestServer.Query("INSERT INTO catalog_pages (id, parent_id, caption, texts) VALUES (9, 0, 'Novedades', 'Lo nuevo')");
            using (TestClient Client = new TestClient().Login("admin-sso"))
            {
                Client.Send("FG", TestClient.Int(1));
                Client.Send("@t", TestClient.Str(":update_catalog"));
                Assert.NotNull(Client.Expect("Fy"));
                Client.Send("Ae");
                Assert.Contains("Novedades", Client.Expect("Ag"));
            }
        }
    }
}
