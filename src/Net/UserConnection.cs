using System;
using System.Net.Sockets;
using System.Text;
using Blizzard.Connections;
using Blizzard.HabboHotel.Users;

namespace Blizzard.Net
{
    /// <summary>
    /// One client socket. Text goes over it one byte a character.
    /// </summary>
    class UserConnection
    {
        private static readonly Encoding Encoding = Encoding.GetEncoding("iso-8859-1");

        internal int Id;
        internal Habbo User;
        internal RequestMessages Messages;
        private Socket Socket;
        private bool Closed;

        internal UserConnection(int Id, Socket Socket)
        {
            this.Id = Id;
            this.Socket = Socket;
        }

        internal void SendPacket(string Data)
        {
            try
            {
                Socket.Send(Encoding.GetBytes(Data));
            }
            catch (Exception)
            {
                // A closed socket; its reader ends the connection.
            }
        }

        internal void SendPackets(string Data)
        {
            SendPacket(Data);
        }

        /// <summary>
        /// Reads frames until the socket closes: a three-character B64 length, then the packet.
        /// A socket closed by the client, or failing, disconnects its user.
        /// </summary>
        internal void ReadPackets()
        {
            try
            {
                string Length;
                while ((Length = Read(3)) != null)
                {
                    string Packet = Read(HabboEncode.decodeB64(Length));
                    if (Packet == null)
                        break;
                    Messages.ProcessPackets(Packet);
                }
            }
            catch (Exception)
            {
                // A failed or closed socket ends the connection below.
            }
            if (!Closed && User.IsConnected)
                User.DisconnectMe();
            OnDisconnect();
            lock (StaticGame.ConnectionThreads)
                StaticGame.ConnectionThreads.Remove(Id);
        }

        private string Read(int Count)
        {
            byte[] Buffer = new byte[Count];
            int Received = 0;
            while (Received < Count)
            {
                int Got = Socket.Receive(Buffer, Received, Count - Received, SocketFlags.None);
                if (Got == 0)
                    return null;
                Received += Got;
            }
            return Encoding.GetString(Buffer);
        }

        internal void Close()
        {
            if (Closed)
                return;
            Closed = true;
            try
            {
                Socket.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException)
            {
            }
            Socket.Close();
        }

        /// <summary>
        /// Closes the socket, which ends the reading thread, and has the manager forget it.
        /// </summary>
        internal void OnDisconnect()
        {
            Close();
            BlizzardSystem.Net.DeleteConnection(Id);
        }
    }
}
