using Blizzard.HabboHotel.Users;

namespace Blizzard.HabboHotel.Music
{
    /// <summary>
    /// Songs for one user: the catalog preview and the disks shown by a music player.
    /// </summary>
    class JukeBox
    {
        internal Habbo User;

        internal JukeBox(Habbo User)
        {
            this.User = User;
        }

        /// <summary>
        /// Sends the soundtracks this user created: their count, then id and title of each.
        /// </summary>
        internal void ShowMyDisk()
        {
            ServerMessage Disks = new ServerMessage("Dm");
            int Count = 0;
            foreach (SoundTrackData Data in SoundTrackData.SoundTracks)
            {
                if (Data.CreatorId == User.Id)
                    Count++;
            }
            Disks.AddInt(Count);
            foreach (SoundTrackData Data in SoundTrackData.SoundTracks)
            {
                if (Data.CreatorId == User.Id)
                {
                    Disks.AddInt(Data.Id);
                    Disks.AddStringWithBreak(Data.Title);
                }
            }
            User.SendMessage(Disks);
        }

        /// <summary>
        /// Sends the song asked for (id, title, track data) so the client can play it; an unknown
        /// id sends nothing.
        /// </summary>
        internal void PlayPreviewFromCatalog()
        {
            SoundTrackData Data = SoundTrackData.GetSoundTrack(User.ActualClientMessage.GetNextInt());
            if (Data == null)
            {
                return;
            }
            ServerMessage Preview = new ServerMessage("Dl");
            Preview.AddInt(Data.Id);
            Preview.AddStringWithBreak(Data.Title);
            Preview.AddStringWithBreak(Data.SoundTrack);
            User.SendMessage(Preview);
        }
    }
}
