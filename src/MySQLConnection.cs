/*
 * Wraps one MySQL connection and a single reusable command for a MySQLManager. Callers queue
 * parameters with AddParameterWithValue and then call ExecuteDataSet, ExecuteNonQuery or
 * ExecuteReader; these copy the queued parameters onto the command, run the text and clear the
 * command's own parameter collection. The queued list itself is emptied only by Dispose, which
 * disposes the command and connection and passes this object to the manager's ReleaseConnection.
 */
using System;
using System.Data;
using System.Collections.Generic;
using MySql.Data.MySqlClient;

namespace Blizzard
{
    class MySQLConnection : IDisposable
    {
        private MySQLManager Manager;
        private MySqlConnection Connection;
        private MySqlCommand Command;
        private List<MySqlParameter> Parameters;

        public MySQLConnection(MySQLManager mgr, string con)
        {
            Manager = mgr;
            Connection = new MySqlConnection(con);
            Command = Connection.CreateCommand();
            Parameters = new List<MySqlParameter>(5);
        }

        /// <summary>
        /// A failure to open is printed to the console and not rethrown, so the caller gets no sign
        /// of it here.
        /// </summary>
        public void Open()
        {
            try
            {
                Connection.Open();
            }
            catch (MySqlException e)
            {
                Console.WriteLine("[MySQL]: " + e.Message);
            }
        }

        /// <summary>
        /// This is the only place the queued parameter list is emptied; ReleaseConnection receives
        /// this object after its command and connection are disposed.
        /// </summary>
        public void Dispose()
        {
            Command.Dispose();
            Connection.Dispose();
            Parameters.Clear();
            Manager.ReleaseConnection(this);
        }

        public void AddParameterWithValue(string param, object val)
        {
            Parameters.Add(new MySqlParameter(param, val));
        }

        /// <summary>
        /// MySqlDataAdapter.Fill opens the connection if it is closed and closes it again
        /// afterwards.
        /// </summary>
        public DataSet ExecuteDataSet(string commandText)
        {
            Command.CommandText = commandText;

            if (Parameters.Count > 0)
            {
                foreach (MySqlParameter param in Parameters)
                {
                    Command.Parameters.Add(param);
                }
            }

            MySqlDataAdapter adapter = new MySqlDataAdapter(Command);
            DataSet result = new DataSet();
            adapter.Fill(result);

            Command.CommandText = string.Empty;
            Command.Parameters.Clear();
            return result;
        }

        /// <summary>
        /// Runs the query without the queued parameters and returns its first row; any error,
        /// including a result with no rows, yields a new detached row from an empty DataTable with
        /// no columns.
        /// </summary>
        public DataRow ReadDataRow(String query)
        {
            try
            {
                Command.CommandText = query;
                MySqlDataAdapter adapter = new MySqlDataAdapter(Command);
                DataSet data = new DataSet();
                adapter.Fill(data);
                return data.Tables[0].Rows[0];
            }
            catch { return new DataTable().NewRow(); }
            finally { Command.Parameters.Clear(); }
        }

        /// <summary>
        /// Queued parameters are taken off the command afterwards, as in ExecuteDataSet, so the
        /// connection can run another query once it is handed out again.
        /// </summary>
        public int ExecuteNonQuery(string commandText)
        {
            Command.CommandText = commandText;

            if (Parameters.Count > 0)
            {
                foreach (MySqlParameter param in Parameters)
                {
                    Command.Parameters.Add(param);
                }
            }

            try
            {
                // An empty or null command text returns 0 without running anything.
                if (!string.IsNullOrEmpty(commandText))
                    return Command.ExecuteNonQuery();
                else return 0;
            }
            finally { Command.Parameters.Clear(); }
        }

        public MySqlDataReader ExecuteReader(string commandText)
        {
            Command.CommandText = commandText;

            if (Parameters.Count > 0)
            {
                foreach (MySqlParameter param in Parameters)
                {
                    Command.Parameters.Add(param);
                }
            }

            // CloseConnection makes closing the reader close the connection too; the reader is
            // already advanced to its first row, and the result of that Read is not returned.
            MySqlDataReader reader = Command.ExecuteReader(CommandBehavior.CloseConnection);

            Command.CommandText = string.Empty;
            Command.Parameters.Clear();

            reader.Read();

            return reader;
        }
    }
}
