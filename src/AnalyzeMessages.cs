/*
 * Splits a string into VL64-encoded pieces and reads them back. SepareOnVL64Vars returns the
 * pieces with a trailing empty entry, which the other two methods use as their end marker.
 */
using System;
using System.Text;

namespace Blizzard
{
    public class AnalyzeMessages
    {
        internal String[] SepareOnVL64Vars(string Message)
        {
            try
            {
                StringBuilder Vars = new StringBuilder();
                int length = 1;
                int widened = 0;
                for (int i = 0; i < Message.Length; i++)
                {
                    // The window always ends at index i, so it grows one character per step. A
                    // window that decodes to 0 is taken as incomplete unless it is exactly "H".
                    if (HabboEncode.decodeVL64(Message.Substring(i - widened, length)) == 0 && Message.Substring(i - widened, length) != "H")
                    {
                        length++;
                        widened++;
                    }
                    else
                    {
                        Vars.Append(Message.Substring(i - widened, length) + ";");
                        length = 1;
                        widened = 0;
                    }
                }

                // Every piece ends in ";", so the split yields a final empty entry, and an
                // incomplete tail is dropped.
                return Vars.ToString().Split(';');
            }

            catch (Exception err)
            {
                Console.WriteLine(err.ToString());
                return null;
            }
        }

        internal String PrintAllForASplit(String[] Split)
        {
            StringBuilder PrintAll = new StringBuilder();
            for (int i = 0; Split[i].Length > 0; i++)
            {
                PrintAll.AppendLine(HabboEncode.decodeVL64(Split[i]).ToString());
            }

            return PrintAll.ToString();
        }

        internal int CountAllForASplit(String[] Split)
        {
            int i = 0;
            for (i = 0; Split[i].Length > 0; i++);
            return i;
        }
    }
}
