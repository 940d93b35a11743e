using System;
using System.Collections.Generic;
using Blizzard.HabboHotel.Users;

namespace Blizzard.HabboHotel.Rooms
{
    class Freeze
    {
        internal Freeze(RoomItem cItem, List<RoomItem> cItems, Habbo cUser, RoomsData sRoom, Room zRoom)
        {
        }

        internal void StartGame()
        {
            throw new NotImplementedException();
        }

        internal void StartCounter()
        {
            throw new NotImplementedException();
        }
    }
}
