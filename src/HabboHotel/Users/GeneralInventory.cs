using System;

namespace Blizzard.HabboHotel.Users
{
    class GeneralInventory
    {
        internal GeneralInventory(Habbo User)
        {
        }

        internal void DeleteItem(int ItemId)
        {
            throw new NotImplementedException();
        }
    }
}
