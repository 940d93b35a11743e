using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Blizzard.Connections;
using Blizzard.HabboHotel.Users;

namespace Blizzard.Net
{
    /// <summary>
    /// Listens on the game port. Each accepted socket gets a connection id, a UserConnection, a
    /// Habbo with its packet handlers and a thread that reads its packets.
    /// </summary>
    class ConnectionManager
    {
        private int Port;
        private TcpListener Listener;
        private Dictionary<int, UserConnection> Connections = new Dictionary<int, UserConnection>();
        private static int LastConnectionId;

        internal ConnectionManager(int Port)
        {
            this.Port = Port;
            Listener = new TcpListener(IPAddress.Any, Port);
        }

        internal void Start()
        {
            Listener.Start();
            Thread ListenThread = new Thread(Listen);
            ListenThread.IsBackground = true;
            ListenThread.Start();
            BlizzardSystem.WriteLine("@Server >> Listening on port " + Port);
        }

        private void Listen()
        {
            try
            {
                while (true)
                {
                    Socket Socket = Listener.AcceptSocket();
                    int Id = ++LastConnectionId;
                    UserConnection Connection = new UserConnection(Id, Socket);
                    Habbo User = new Habbo(Connection, Id);
                    RequestMessages Messages = new RequestMessages(Id);
                    Messages.GetClasses(User);
                    Connection.User = User;
                    Connection.Messages = Messages;

                    Thread Reader = new Thread(Connection.ReadPackets);
                    Reader.IsBackground = true;
                    lock (Connections)
                        Connections.Add(Id, Connection);
                    lock (StaticGame.ConnectionThreads)
                        StaticGame.ConnectionThreads.Add(Id, Reader);
                    // Logged before the reader starts: a refused login may close the socket at once.
                    BlizzardSystem.WriteLine("[" + Id + "] Nueva conexión desde " + Socket.RemoteEndPoint);
                    Reader.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
        }

        /// <summary>
        /// Closes the connection's socket, which ends its thread, and forgets it.
        /// </summary>
        internal void DeleteConnection(int ConnectionId)
        {
            UserConnection Connection;
            lock (Connections)
            {
                if (!Connections.TryGetValue(ConnectionId, out Connection))
                    return;
                Connections.Remove(ConnectionId);
            }
            Connection.Close();
        }

        internal void Stop()
        {
            Listener.Stop();
            foreach (int Id in new List<int>(Connections.Keys))
                DeleteConnection(Id);
        }
    }
}
