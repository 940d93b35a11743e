using System.Data;

namespace Blizzard
{
    /// <summary>
    /// Hands out opened MySQLConnections built from the MySQLDataBuilder settings, and keeps the
    /// ones given back in its pool for the next caller. Its own queries take a connection each, so
    /// that threads never share one.
    /// </summary>
    class MySQLManager
    {
        private string ConnectionString;
        private MySQLConnectionPool Pool = new MySQLConnectionPool(5);

        internal MySQLManager(MySQLDataBuilder Builder)
        {
            ConnectionString = Builder.ToString();
        }

        internal MySQLConnection GetConnection()
        {
            MySQLConnection Connection = Pool.Pop();
            if (Connection == null)
                Connection = new MySQLConnection(this, ConnectionString);
            Connection.Open();
            return Connection;
        }

        internal DataRow ReadDataRow(string Query)
        {
            using (MySQLConnection Connection = GetConnection())
                return Connection.ReadDataRow(Query);
        }

        internal int ExecuteNonQuery(string Query)
        {
            using (MySQLConnection Connection = GetConnection())
                return Connection.ExecuteNonQuery(Query);
        }

        internal void ReleaseConnection(MySQLConnection Connection)
        {
            Pool.Push(Connection);
        }
    }
}
