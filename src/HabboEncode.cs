using System;

namespace Blizzard
{
    /// <summary>
    /// The wire encodings of the game client: B64 for headers and lengths, VL64 for integers and
    /// booleans.
    /// </summary>
    static class HabboEncode
    {
        /// <summary>
        /// Six bits a character, each the character code minus 64, most significant first.
        /// </summary>
        internal static string encodeB64(int Value, int Length)
        {
            char[] Chars = new char[Length];
            for (int i = 0; i < Length; i++)
            {
                Chars[i] = (char)(64 + ((Value >> ((Length - 1 - i) * 6)) & 63));
            }
            return new string(Chars);
        }

        internal static int decodeB64(string Data)
        {
            int Value = 0;
            foreach (char Char in Data)
            {
                Value = Value * 64 + (Char - 64);
            }
            return Value;
        }

        /// <summary>
        /// The first character holds the length, the sign and the two lowest bits; each following
        /// character the next six bits, lowest first.
        /// </summary>
        internal static string encodeVL64(int Value)
        {
            char[] Chars = new char[6];
            int Rest = Math.Abs(Value);
            int Length = 1;
            int First = Rest & 3;
            Rest >>= 2;
            while (Rest != 0)
            {
                Chars[Length++] = (char)(64 + (Rest & 63));
                Rest >>= 6;
            }
            Chars[0] = (char)(64 + (Length << 3) + (Value < 0 ? 4 : 0) + First);
            return new string(Chars, 0, Length);
        }

        /// <summary>
        /// Reads one value from the start of Data. Data shorter than the length its first character
        /// gives decodes to 0, which AnalyzeMessages uses to widen its window.
        /// </summary>
        internal static int decodeVL64(string Data)
        {
            if (Data.Length == 0)
                return 0;
            int Length = (Data[0] >> 3) & 7;
            if (Length == 0 || Data.Length < Length)
                return 0;
            int Value = Data[0] & 3;
            for (int i = 1; i < Length; i++)
            {
                Value |= (Data[i] & 63) << (2 + (i - 1) * 6);
            }
            return (Data[0] & 4) == 4 ? -Value : Value;
        }
    }
}
