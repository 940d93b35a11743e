/*
 * Sends the user an "HS" message with no fields added.
 */
namespace Blizzard.HabboHotel.Users
{
    class MOD
    {
        public static void Init(Habbo User)
        {
            ServerMessage MyMessage = new ServerMessage("HS");
            User.SendMessage(MyMessage);
        }
    }
}
