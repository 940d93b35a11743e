using System.Collections.Generic;
using System.Data;
using Blizzard.HabboHotel.Users;

namespace Blizzard.HabboHotel.Catalog
{
    /// <summary>
    /// The catalog handlers of one user. Each reads its request from the user's ActualClientMessage.
    /// </summary>
    class Catalog
    {
        private Habbo User;

        // A pet name has this many characters, each a letter or a digit.
        private const int PetNameMin = 3;
        private const int PetNameMax = 15;

        internal Catalog(Habbo User)
        {
            this.User = User;
        }

        /// <summary>
        /// The index as a tree: the pages the user's rank may see, each followed by its own.
        /// </summary>
        internal void InitTheCatalog()
        {
            ServerMessage Message = new ServerMessage("Ag");
            SerializeIndex(Message, 0);
            User.SendMessage(Message);
        }

        private void SerializeIndex(ServerMessage Message, int ParentId)
        {
            List<CatalogData> Children = new List<CatalogData>();
            foreach (CatalogData Page in CatalogData.Pages.Values)
            {
                if (Page.ParentId == ParentId && Page.MinRank <= User.Rank)
                    Children.Add(Page);
            }
            Message.AddInt(Children.Count);
            foreach (CatalogData Page in Children)
            {
                Message.AddInt(Page.Id);
                Message.AddStringWithBreak(Page.Caption);
                Message.AddInt(Page.Icon);
                SerializeIndex(Message, Page.Id);
            }
        }

        /// <summary>
        /// One page with its layout, texts and offers. An unknown page, or one above the user's
        /// rank, sends nothing.
        /// </summary>
        internal void GetPage()
        {
            CatalogData Page;
            if (!CatalogData.Pages.TryGetValue(User.ActualClientMessage.GetNextInt(), out Page) || Page.MinRank > User.Rank)
                return;

            List<CatalogItemData> Offers = new List<CatalogItemData>();
            foreach (CatalogItemData Offer in CatalogItemData.Items.Values)
            {
                if (Offer.PageId == Page.Id)
                    Offers.Add(Offer);
            }

            ServerMessage Message = new ServerMessage("Ah");
            Message.AddInt(Page.Id);
            Message.AddStringWithBreak(Page.Layout);
            Message.AddInt(Page.Texts.Length);
            foreach (string Text in Page.Texts)
                Message.AddStringWithBreak(Text);
            Message.AddInt(Offers.Count);
            foreach (CatalogItemData Offer in Offers)
            {
                ItemsData Furni = Offer.Subscription == "" ? ItemsData.RegisteredFurnis[Offer.FurniId] : null;
                Message.AddInt(Offer.Id);
                Message.AddStringWithBreak(Offer.Name);
                Message.AddInt(Offer.CostCredits);
                Message.AddInt(Offer.CostPixels);
                Message.AddInt(Offer.Amount);
                Message.AddStringWithBreak(Furni == null ? "" : Furni.Type);
                Message.AddInt(Furni == null ? 0 : Furni.SpriteId);
                Message.AddInt(Offer.SubscriptionDays);
            }
            User.SendMessage(Message);
        }

        /// <summary>
        /// Whether an offer may be bought as a gift: its furniture can be traded.
        /// </summary>
        internal void CanGift()
        {
            CatalogItemData Offer;
            if (!CatalogItemData.Items.TryGetValue(User.ActualClientMessage.GetNextInt(), out Offer))
                return;

            ServerMessage Message = new ServerMessage("Ak");
            Message.AddInt(Offer.Id);
            Message.AddBoolean(Offer.Subscription == "" && ItemsData.RegisteredFurnis[Offer.FurniId].CanTrade);
            User.SendMessage(Message);
        }

        /// <summary>
        /// Buys an offer of a page: a club offer adds or extends the club, any other puts Amount
        /// new items into the inventory.
        /// </summary>
        internal void BuyItem()
        {
            CatalogData Page;
            CatalogItemData Offer;
            if (!CatalogData.Pages.TryGetValue(User.ActualClientMessage.GetNextInt(), out Page) || !CatalogItemData.Items.TryGetValue(User.ActualClientMessage.GetNextInt(), out Offer) || Offer.PageId != Page.Id)
                return;

            // 1: rank too low, 2: not enough credits, 3: not enough pixels.
            int Refused = 0;
            if (Page.MinRank > User.Rank)
                Refused = 1;
            else if (Offer.CostCredits > User.Credits)
                Refused = 2;
            else if (Offer.CostPixels > User.Pixels)
                Refused = 3;
            if (Refused > 0)
            {
                ServerMessage Refusal = new ServerMessage("Aj");
                Refusal.AddInt(Refused);
                User.SendMessage(Refusal);
                return;
            }

            if (Offer.CostCredits > 0)
                User.UpdateCredits(User.Credits - Offer.CostCredits, true);
            if (Offer.CostPixels > 0)
                User.UpdatePixels(User.Pixels - Offer.CostPixels, -Offer.CostPixels, true);

            ServerMessage Bought = new ServerMessage("Ai");
            Bought.AddInt(Offer.Id);
            Bought.AddStringWithBreak(Offer.Name);
            if (Offer.Subscription != "")
            {
                new Subscription(User).AddOrExtendSubscription(Offer.Subscription, Offer.SubscriptionDays * 86400);
                Bought.AddInt(0);
                User.SendMessage(Bought);
                User.SerializeClub();
                return;
            }

            Bought.AddInt(Offer.Amount);
            for (int i = 0; i < Offer.Amount; i++)
            {
                // Queued like the other inventory rows, so the ids agree with the database's.
                Updater.SQLStoExecute.Add("INSERT INTO users_items (id, userid, itemid, extradata) VALUES (NULL, " + User.Id + ", " + Offer.FurniId + ", '');");
                UserItemsData Data = new UserItemsData();
                Data.Id = UserItemsData.CalculateLastId() + 1;
                Data.UserId = User.Id;
                Data.FurniId = Offer.FurniId;
                Data.ExtraData = "";
                UserItemsData.UserItems.Add(Data);
                UserItemsData.UserItemsbyId.Add(Data.Id, Data);
                Bought.AddInt(Data.Id);
            }
            User.SendMessage(Bought);
        }

        /// <summary>
        /// The club gifts the user's club level may take (VIP gifts need habbo_vip) and how many
        /// are waiting.
        /// </summary>
        internal void GetGiftData()
        {
            Subscription Club = new Subscription(User);
            string SubscriptionId = Club.LoadMySubscription();
            // The levels of the login: habbo_vip 2, habbo_club 1, none 0.
            int Level = SubscriptionId == "habbo_vip" ? 2 : SubscriptionId == "habbo_club" ? 1 : 0;

            List<GiftData> Gifts = new List<GiftData>();
            foreach (GiftData Gift in GiftData.Gifts)
            {
                if (Level == 2 || (Level == 1 && !Gift.IsVIP))
                    Gifts.Add(Gift);
            }

            ServerMessage Message = new ServerMessage("Al");
            Message.AddInt(Level > 0 ? Club.GetActualGifts(SubscriptionId) : 0);
            Message.AddInt(Gifts.Count);
            foreach (GiftData Gift in Gifts)
            {
                Message.AddInt(Gift.Id);
                Message.AddStringWithBreak(Gift.Name);
                Message.AddStringWithBreak(Gift.Type);
                Message.AddInt(Gift.SpriteId);
                Message.AddBoolean(Gift.IsVIP);
                Message.AddInt(Gift.Days);
            }
            User.SendMessage(Message);
        }

        /// <summary>
        /// The catalog's settings: the length limits of a pet name.
        /// </summary>
        internal void InitialData()
        {
            ServerMessage Message = new ServerMessage("Am");
            Message.AddInt(PetNameMin);
            Message.AddInt(PetNameMax);
            User.SendMessage(Message);
        }

        /// <summary>
        /// A voucher code pays its credits once: only the use that deletes its row pays.
        /// </summary>
        internal void UseVoucher()
        {
            DataRow Voucher = null;
            using (MySQLConnection Connection = BlizzardSystem.MySQL.GetConnection())
            {
                Connection.AddParameterWithValue("@code", User.ActualClientMessage.GetNextString());
                DataTable Found = Connection.ExecuteDataSet("SELECT credits FROM catalog_vouchers WHERE code = @code").Tables[0];
                if (Found.Rows.Count > 0 && Connection.ExecuteNonQuery("DELETE FROM catalog_vouchers WHERE code = @code") > 0)
                    Voucher = Found.Rows[0];
            }
            if (Voucher == null)
            {
                User.SendMessage(new ServerMessage("Ao"));
                return;
            }

            int Credits = (int)Voucher["credits"];
            User.UpdateCredits(User.Credits + Credits, true);
            ServerMessage Message = new ServerMessage("An");
            Message.AddInt(Credits);
            User.SendMessage(Message);
        }

        /// <summary>
        /// The races of the asked pet type.
        /// </summary>
        internal void GetPetRace()
        {
            int PetType = User.ActualClientMessage.GetNextInt();
            DataTable Races;
            using (MySQLConnection Connection = BlizzardSystem.MySQL.GetConnection())
            {
                Connection.AddParameterWithValue("@type", PetType);
                Races = Connection.ExecuteDataSet("SELECT race FROM catalog_pet_races WHERE pet_type = @type ORDER BY race").Tables[0];
            }

            ServerMessage Message = new ServerMessage("Ap");
            Message.AddInt(PetType);
            Message.AddInt(Races.Rows.Count);
            foreach (DataRow Race in Races.Rows)
                Message.AddInt((int)Race["race"]);
            User.SendMessage(Message);
        }

        /// <summary>
        /// 0 when the pet name is acceptable, else the rule it breaks: 1 too short, 2 too long,
        /// 3 a character that is not a letter or a digit.
        /// </summary>
        internal void CheckPetName()
        {
            string Name = User.ActualClientMessage.GetNextString();
            int Rule = 0;
            if (Name.Length < PetNameMin)
                Rule = 1;
            else if (Name.Length > PetNameMax)
                Rule = 2;
            else
            {
                foreach (char Character in Name)
                {
                    if (!char.IsLetterOrDigit(Character))
                        Rule = 3;
                }
            }

            ServerMessage Message = new ServerMessage("Aq");
            Message.AddInt(Rule);
            User.SendMessage(Message);
        }
    }
}
