/*
 * Pins the text encodings of the protocol: fixed-width B64 numbers, variable-length signed VL64
 * numbers, the ClientMessage reader that takes values off a body, and the ServerMessage and
 * BuildMessage writers that join values and terminators into packet text.
 */
using Xunit;

namespace Blizzard.Tests
{
    public class EncodingTests
    {
        [Fact]
        public void B64AndVL64FollowTheProtocol()
        {
            // The expected values fit each character being worth its code minus 64, high digit
            // first: '@' is 0 and 't' is 52, while 'A' is 1 and 'e' is 37, so 64 + 37 = 101.
            Assert.Equal(52, HabboEncode.decodeB64("@t"));
            Assert.Equal(101, HabboEncode.decodeB64("Ae"));
            // 257 = 4 * 64 + 1, written as 'D' (4) then 'A' (1).
            Assert.Equal("DA", HabboEncode.encodeB64(257, 2));
            Assert.Equal(4095, HabboEncode.decodeB64(HabboEncode.encodeB64(4095, 2)));

            // In these codes the first character carries the length, the sign and the low two
            // bits. 'H' (72 - 64 = 8) is length 1 with value 0. 'M' (13) adds 4 for the sign and
            // 1, giving -1. 'P' (16) opens a two-character value whose 'A' adds 1 * 4.
            Assert.Equal("H", HabboEncode.encodeVL64(0));
            Assert.Equal("I", HabboEncode.encodeVL64(1));
            Assert.Equal("K", HabboEncode.encodeVL64(3));
            Assert.Equal("PA", HabboEncode.encodeVL64(4));
            Assert.Equal("QA", HabboEncode.encodeVL64(5));
            Assert.Equal("M", HabboEncode.encodeVL64(-1));
            foreach (int Value in new[] { 0, 2, -3, 63, 64, -4000, 123456, -2000000000 })
                Assert.Equal(Value, HabboEncode.decodeVL64(HabboEncode.encodeVL64(Value)));
            // One value is read from the front; a cut value reads as 0.
            Assert.Equal(5, HabboEncode.decodeVL64("QAIJ"));
            Assert.Equal(0, HabboEncode.decodeVL64("Q"));
        }

        [Fact]
        public void ClientMessageReadsValuesInOrder()
        {
            // After the header "@t" the body holds -300 as VL64, then "hello" led by its B64
            // length "@E" (5), then 3 as "K". Each read removes its part, so oData ends empty.
            ClientMessage Message = new ClientMessage("@t" + HabboEncode.encodeVL64(-300) + "@Ehello" + "K");
            Assert.Equal(-300, Message.GetNextInt());
            Assert.Equal("hello", Message.GetNextString());
            Assert.Equal(3, Message.GetNextInt());
            Assert.Equal("", Message.oData);
        }

        [Fact]
        public void ServerAndBuildMessagesGiveTheWireText()
        {
            ServerMessage Message = new ServerMessage("@E");
            Message.AddInt(4);
            Message.AddBoolean(true);
            Message.AddString("a");
            Message.AddStringWithBreak("b");
            Message.AddStringWithChar("c", 9);
            Message.AddChar(2);
            Message.AddBreak();
            Assert.Equal("@EPAIab\u0002c\u0009\u0002\u0002\u0001", Message.ToString());
            // A numeric header becomes two B64 characters, 257 giving DA.
            Assert.Equal("DAH\u0001", AddZero(new ServerMessage(257)).ToString());

            BuildMessage Build = new BuildMessage();
            Assert.Equal("", Build.ToString());
            Build.AddPacket(Message);
            Build.AddPacket("@C");
            Assert.Equal(Message.ToString() + "@C\u0001", Build.ToString());
        }

        private static ServerMessage AddZero(ServerMessage Message)
        {
            Message.AddInt(0);
            return Message;
        }
    }
}
