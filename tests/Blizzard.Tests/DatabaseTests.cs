using System.Data;
using Xunit;

namespace Blizzard.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void MySQLManagerWritesAndReadsRows()
        {
            TestServer.ResetDatabase();
            MySQLDataBuilder.Host = "localhost";
            MySQLDataBuilder.Name = TestServer.Database;
            MySQLDataBuilder.User = "blizzard";
            MySQLDataBuilder.Pass = "blizzard";
            MySQLManager Manager = new MySQLManager(new MySQLDataBuilder());

            // The connection given back is handed out again, opened, and takes new parameters.
            for (int i = 0; i < 2; i++)
            {
                using (MySQLConnection Connection = Manager.GetConnection())
                {
                    Connection.AddParameterWithValue("@word", "tonto" + i);
                    Connection.ExecuteNonQuery("INSERT INTO wordfilter (word) VALUES (@word)");
                }
            }

            DataRow Row = Manager.ReadDataRow("SELECT * FROM wordfilter ORDER BY word");
            Assert.Equal(2, Row.Table.Rows.Count);
            Assert.Equal("tonto1", (string)Row.Table.Rows[1]["word"]);
        }
    }
}
