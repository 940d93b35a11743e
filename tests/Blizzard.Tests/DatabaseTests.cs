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

            MySQLConnection Connection = Manager.GetConnection();
            Connection.ExecuteNonQuery("INSERT INTO wordfilter (word) VALUES ('tonto')");
            Connection.Dispose();

            // The connection given back is handed out again, opened.
            DataRow Row = Manager.GetConnection().ReadDataRow("SELECT * FROM wordfilter");
            Assert.Equal(1, Row.Table.Rows.Count);
            Assert.Equal("tonto", (string)Row["word"]);
        }
    }
}
