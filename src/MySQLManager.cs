using System;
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

        /// <summary>
        /// The last id the table's AUTO_INCREMENT gave out, deleted rows included.
        /// </summary>
        internal int GetLastTableId(string Table)
        {
            using (MySQLConnection Connection = GetConnection())
            {
                Connection.AddParameterWithValue("@table", Table);
                DataTable Found = Connection.ExecuteDataSet("SELECT AUTO_INCREMENT FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @table").Tables[0];
                return Convert.ToInt32(Found.Rows[0][0]) - 1;
            }
        }

        internal void ReleaseConnection(MySQLConnection Connection)
        {
            Pool.Push(Connection);
        }
    }
}
