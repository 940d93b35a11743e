/*
 * Sets the user's current effect and builds a "Ge" message holding the user's virtual id, then the
 * effect id. ShowEffect sends it to the user's room, while ServerShowEffect hands it back for the
 * caller to send.
 */
namespace Blizzard.HabboHotel.Users
{
    internal class EffectsInventory
    {
        internal void ShowEffect(Habbo User, int EffectId)
        {
            User.CurrentEffect = EffectId;
            ServerMessage MyMessage = new ServerMessage("Ge");
            MyMessage.AddInt(User.VirtualId);
            MyMessage.AddInt(EffectId);
            StaticGame.SendPacketToAllRoom(User, MyMessage);
        }
        /// <summary>
        /// This makes the same state change as ShowEffect but sends nothing.
        /// </summary>
        internal ServerMessage ServerShowEffect(Habbo User, int EffectId)
        {
            User.CurrentEffect = EffectId;
            ServerMessage MyMessage = new ServerMessage("Ge");
            MyMessage.AddInt(User.VirtualId);
            MyMessage.AddInt(EffectId);
            return MyMessage;
        }
    }
}
