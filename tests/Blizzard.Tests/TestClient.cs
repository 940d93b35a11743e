using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Blizzard.Tests
{
    /// <summary>
    /// A game client over a real socket: frames packets as the client does and collects the
    /// packets that come back.
    /// </summary>
    internal class TestClient : IDisposable
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");
        private TcpClient Client;
        private NetworkStream Stream;
        private string Pending = "";
        internal List<string> Received = new List<string>();

        internal TestClient()
        {
            Client = new TcpClient("localhost", TestServer.Port);
            Stream = Client.GetStream();
            Stream.ReadTimeout = 3000;
        }

        internal static string Int(int Value)
        {
            return HabboEncode.encodeVL64(Value);
        }

        internal static string Str(string Value)
        {
            return HabboEncode.encodeB64(Value.Length, 2) + Value;
        }

        internal void Send(string Header, string Body = "")
        {
            string Packet = Header + Body;
            byte[] Bytes = Latin1.GetBytes(HabboEncode.encodeB64(Packet.Length, 3) + Packet);
            Stream.Write(Bytes, 0, Bytes.Length);
        }

        /// <summary>
        /// Logs in with the ticket (the server reads its characters 2 to 10) and waits for the
        /// welcome bundle.
        /// </summary>
        internal TestClient Login(string Ticket)
        {
            Send("F_", Str("_" + Ticket));
            Expect("@C");
            // The server lists the user online only after the welcome bundle has gone out, from its
            // own thread, so a look at the list may catch it halfway through the change.
            UsersData User = UsersData.UsersRegistered.Find(Data => Data.ConnectionTicket == Ticket);
            if (User != null)
                WaitUntil(() => { try { return StaticGame.VirtualUser.ContainsKey(User.Id); } catch (Exception) { return false; } });
            return this;
        }

        /// <summary>
        /// The next packet with this header (header and body, without the terminator), or null
        /// when none comes within the timeout. Packets passed over stay in Received.
        /// </summary>
        internal string Expect(string Header)
        {
            int Seen = 0;
            while (true)
            {
                for (; Seen < Received.Count; Seen++)
                {
                    if (Received[Seen].StartsWith(Header))
                    {
                        string Packet = Received[Seen];
                        Received.RemoveAt(Seen);
                        return Packet;
                    }
                }
                if (!ReadMore())
                    return null;
            }
        }

        /// <summary>
        /// True when the server closes the connection within the timeout.
        /// </summary>
        internal bool ClosedByServer()
        {
            while (true)
            {
                try
                {
                    byte[] Buffer = new byte[4096];
                    if (Stream.Read(Buffer, 0, Buffer.Length) == 0)
                        return true;
                }
                catch (IOException Exception)
                {
                    return !(Exception.InnerException is SocketException) || ((SocketException)Exception.InnerException).SocketErrorCode != SocketError.TimedOut;
                }
            }
        }

        private bool ReadMore()
        {
            byte[] Buffer = new byte[8192];
            int Got;
            try
            {
                Got = Stream.Read(Buffer, 0, Buffer.Length);
            }
            catch (IOException)
            {
                return false;
            }
            if (Got == 0)
                return false;
            Pending += Latin1.GetString(Buffer, 0, Got);
            int End;
            while ((End = Pending.IndexOf((char)1)) >= 0)
            {
                Received.Add(Pending.Substring(0, End));
                Pending = Pending.Substring(End + 1);
            }
            return true;
        }

        /// <summary>
        /// Logs in and enters the room (FG, FF, A~), then waits until the server has built its
        /// walking matrix.
        /// </summary>
        internal static TestClient Enter(string Ticket, int RoomId)
        {
            TestClient Client = new TestClient().Login(Ticket);
            Client.Send("FG", Int(RoomId));
            Client.Send("FF");
            Client.Send("A~");
            Xunit.Assert.NotNull(Client.Expect("GF"));
            WaitUntil(() => RoomsData.Rooms[RoomId].Matrix != null);
            return Client;
        }

        /// <summary>
        /// Disconnects one user and waits until the server has let it go, so that two users never
        /// leave the same room at once.
        /// </summary>
        internal static void Leave(TestClient Client, int UserId)
        {
            Client.Dispose();
            WaitUntil(() => !StaticGame.VirtualUser.ContainsKey(UserId));
        }

        internal static void WaitUntil(Func<bool> Condition)
        {
            for (int i = 0; i < 60 && !Condition(); i++)
                Thread.Sleep(50);
        }

        public void Dispose()
        {
            Client.Close();
        }
    }
}
