using System;
using Blizzard.HabboHotel.Users;

namespace Blizzard.HabboHotel.Wired
{
    class WiredEffects
    {
        internal WiredEffects(RoomItem Item, Habbo User)
        {
        }

        internal void DoWiredEffects()
        {
            throw new NotImplementedException();
        }
    }
}
