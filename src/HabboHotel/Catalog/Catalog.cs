using System;
using Blizzard.HabboHotel.Users;

namespace Blizzard.HabboHotel.Catalog
{
    class Catalog
    {
        internal Catalog(Habbo User)
        {
        }

        internal void InitTheCatalog() { throw new NotImplementedException(); }
        internal void GetPage() { throw new NotImplementedException(); }
        internal void CanGift() { throw new NotImplementedException(); }
        internal void BuyItem() { throw new NotImplementedException(); }
        internal void GetGiftData() { throw new NotImplementedException(); }
        internal void InitialData() { throw new NotImplementedException(); }
        internal void UseVoucher() { throw new NotImplementedException(); }
        internal void GetPetRace() { throw new NotImplementedException(); }
        internal void CheckPetName() { throw new NotImplementedException(); }
    }
}
