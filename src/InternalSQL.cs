/*
 * Wraps one static MySqlConnection that every helper shares. A connect method builds the
 * connection string, replaces the shared connection and tests it by opening and closing it once.
 * Each query helper attaches a new MySqlCommand to that connection, opens it, runs the query and
 * closes it again in finally, so the connection stays closed between calls. Read failures are
 * caught and returned as defaults (0, an empty string or an empty detached row), so a caller
 * cannot tell a failed query from an empty result.
 */
using System;

using System.Data;

using MySql.Data;
using MySql.Data.MySqlClient;

namespace Blizzard
{
    public class InternalSQL
    {
        /// <summary>
        /// This is null until one of the three connect methods runs, and every query helper needs
        /// it set first.
        /// </summary>
        internal static MySqlConnection mConnection = null;
        private static String mConnectionForm = "";


        /// <summary>
        /// Only Connect and ConnectWithForm set this; TestConnect leaves it unchanged.
        /// </summary>
        public static Boolean Connected = false;

        public static void Connect(String Host, String User, String Pass, String Name)
        {
            mConnectionForm = "Database=" + Name + ";Data Source=" + Host + ";User Id=" + User + ";Password=" + Pass;


            try
            {
                mConnection = new MySqlConnection(mConnectionForm);
                mConnection.Open();
                mConnection.Close();
                Connected = true;

                BlizzardSystem.WriteLine("Blizzard connect to internet!");
            }
            catch
            {
                // The red console colour is not reset here, so later console output stays red.
                Connected = false;

                Console.ForegroundColor = ConsoleColor.Red;

                BlizzardSystem.WriteLine("iEmulator can verify the internet connection, try later...");
            }
        }

        public static void ConnectWithForm(String Host, String User, String Pass, String Name)
        {
            mConnectionForm = "Database=" + Name + ";Data Source=" + Host + ";User Id=" + User + ";Password=" + Pass;

            try
            {
                mConnection = new MySqlConnection(mConnectionForm);
                mConnection.Open();
                mConnection.Close();
                Connected = true;
            }
            catch
            {
                Connected = false;
            }
        }

        /// <summary>
        /// Runs the same open-and-close test as ConnectWithForm but returns the outcome instead of
        /// setting Connected. It still replaces mConnection, so later queries use these settings.
        /// </summary>
        public static Boolean TestConnect(String Host, String User, String Pass, String Name)
        {
            Boolean Conn = false;

            mConnectionForm = "Database=" + Name + ";Data Source=" + Host + ";User Id=" + User + ";Password=" + Pass;

            try
            {
                mConnection = new MySqlConnection(mConnectionForm);
                mConnection.Open();
                mConnection.Close();
                Conn = true;
            }
            catch
            {
                Conn = false;
            }

            return Conn;
        }

        public static void ExecuteQuery(String query)
        {
            MySqlCommand cmd = new MySqlCommand();

            try
            {
                cmd.Connection = mConnection;
                cmd.CommandText = query;

                // Open needs the shared connection to be closed, and every helper restores that
                // state in its finally block.
                mConnection.Open();
                cmd.ExecuteNonQuery();
            }
            catch
            {
                BlizzardSystem.WriteLine("SQL don't work:");
                BlizzardSystem.WriteLine(query);
            }
            finally
            {
                mConnection.Close();
                cmd.Parameters.Clear();
                cmd.Connection.Close();
            }
        }


        public static Int32 ReadInt32(String query)
        {
            MySqlCommand cmd = new MySqlCommand();
            Int32 result = 0;

            try
            {
                cmd.Connection = mConnection;
                cmd.CommandText = query;

                mConnection.Open();
                // The scalar is converted through its string form, so 42 gives 42. A null result
                // or non-numeric text throws, and the catch leaves result at 0.
                result = Convert.ToInt32(cmd.ExecuteScalar().ToString());
            }
            catch
            {
            }
            finally
            {
                mConnection.Close();
                cmd.Parameters.Clear();
                cmd.Connection.Close();
            }

            return result;
        }

        public static String ReadString(String query)
        {
            MySqlCommand cmd = new MySqlCommand();
            String result = "";

            try
            {
                cmd.Connection = mConnection;
                cmd.CommandText = query;

                mConnection.Open();
                // A query that returns no rows gives a null scalar, so ToString throws and result
                // stays empty.
                result = cmd.ExecuteScalar().ToString();
            }
            catch
            {
            }
            finally
            {
                mConnection.Close();
                cmd.Parameters.Clear();
                cmd.Connection.Close();
            }

            return result;
        }

        public static void AddParamWithValue(String Param, Object value)
        {
            MySqlCommand cmd = new MySqlCommand();

            cmd.Parameters.AddWithValue(Param, value);
        }


        public static DataRow ReadDataRow(String query)
        {
            MySqlCommand cmd = new MySqlCommand();
            MySqlDataAdapter adapter;
            DataSet sqlResult = new DataSet();
            // This placeholder row comes from a new empty table and is returned when the query
            // fails or yields no rows.
            DataRow found = new DataTable().NewRow();

            try
            {
                cmd.Connection = mConnection;
                cmd.CommandText = query;

                mConnection.Open();

                adapter = new MySqlDataAdapter(cmd);
                adapter.Fill(sqlResult);

                // Only the first row of the first result table is returned.
                found = sqlResult.Tables[0].Rows[0];
            }
            catch
            {
            }
            finally
            {
                mConnection.Close();
                cmd.Parameters.Clear();
                cmd.Connection.Close();
            }
           
            return found;
        }


        public static Int32 QueryCount(String query)
        {
            DataRow found = ReadDataRow(query);

            try
            {
                // Counts the rows of the table the returned row belongs to. The placeholder row
                // was never added to its table, so a failed or empty query gives 0.
                return found.Table.Rows.Count;
            }
            catch
            {
                return 0;
            }
        }


        public static void Kill()
        {
            // Later helpers reopen the connection themselves, so queries made after this call
            // still run.
            mConnection.Close();
        }
    }
}
