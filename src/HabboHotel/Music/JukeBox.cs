using System;
using Blizzard.HabboHotel.Users;

namespace Blizzard.HabboHotel.Music
{
    class JukeBox
    {
        internal JukeBox(Habbo User)
        {
        }

        internal void ShowMyDisk()
        {
            throw new NotImplementedException();
        }

        internal void PlayPreviewFromCatalog()
        {
            throw new NotImplementedException();
        }
    }
}
