/*
 * Builds a client packet as a string: the header, then the body in the order the Add calls were
 * made, then character 1 added by ToString. Integers are written in VL64 form and a bool as VL64 1
 * or 0. Strings go in raw, or followed by character 2 as a separator.
 */
using System.Text;

namespace Blizzard
{
    /// <summary>
    /// A packet for the client: its two-character header, its body and the character 1.
    /// </summary>
    public class ServerMessage
    {
        private string Header;
        private StringBuilder Body = new StringBuilder();

        internal ServerMessage(string Header)
        {
            this.Header = Header;
        }

        /// <summary>
        /// A numeric header is turned into its two-character B64 form.
        /// </summary>
        internal ServerMessage(int Header)
            : this(HabboEncode.encodeB64(Header, 2))
        {
        }

        internal void AddInt(int Value)
        {
            Body.Append(HabboEncode.encodeVL64(Value));
        }

        internal void AddBoolean(bool Value)
        {
            AddInt(Value ? 1 : 0);
        }

        internal void AddString(string Value)
        {
            Body.Append(Value);
        }

        internal void AddStringWithBreak(string Value)
        {
            AddStringWithChar(Value, 2);
        }

        internal void AddStringWithChar(string Value, int Char)
        {
            Body.Append(Value);
            AddChar(Char);
        }

        internal void AddChar(int Char)
        {
            Body.Append((char)Char);
        }

        internal void AddBreak()
        {
            AddChar(2);
        }

        public override string ToString()
        {
            // ToString leaves the body in place, so calling it twice gives the same packet.
            return Header + Body.ToString() + (char)1;
        }
    }
}
