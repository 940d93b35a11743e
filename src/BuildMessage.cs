using System.Text;

namespace Blizzard
{
    /// <summary>
    /// Several packets joined so that they go out in one send.
    /// </summary>
    class BuildMessage
    {
        private StringBuilder Packets = new StringBuilder();

        internal void AddPacket(ServerMessage Message)
        {
            Packets.Append(Message.ToString());
        }

        /// <summary>
        /// A packet given as text without its terminator.
        /// </summary>
        internal void AddPacket(string Packet)
        {
            Packets.Append(Packet).Append((char)1);
        }

        public override string ToString()
        {
            return Packets.ToString();
        }
    }
}
