namespace Blizzard
{
    /// <summary>
    /// A packet from the client. oData is its body after the header; the readers take values from
    /// its front.
    /// </summary>
    class ClientMessage
    {
        internal string oData;

        internal ClientMessage(string Packet)
        {
            oData = Packet.Length > 2 ? Packet.Substring(2) : "";
        }

        internal int GetNextInt()
        {
            int Value = HabboEncode.decodeVL64(oData);
            int Length = oData.Length > 0 ? (oData[0] >> 3) & 7 : 0;
            oData = oData.Substring(System.Math.Min(Length, oData.Length));
            return Value;
        }

        /// <summary>
        /// A string is its B64 length in two characters followed by the text.
        /// </summary>
        internal string GetNextString()
        {
            int Length = HabboEncode.decodeB64(oData.Substring(0, 2));
            string Value = oData.Substring(2, Length);
            oData = oData.Substring(2 + Length);
            return Value;
        }
    }
}
