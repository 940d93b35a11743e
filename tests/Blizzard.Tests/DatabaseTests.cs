/*
 * Checks the MySQL access layer against the test database in two ways. Rows written through
 * connections taken from MySQLManager must read back in order. SQL strings that another thread
 * adds to Updater.SQLStoExecute while Updater.EndUpdater runs must be neither lost nor doubled.
 */
using System;
using System.Data;
using System.Threading;
using Xunit;

namespace Blizzard.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void MySQLManagerWritesAndReadsRows()
        {
            // The assertion of exactly two rows below only holds if wordfilter is empty
            // beforehand.
            TestServer.ResetDatabase();
            // The builder settings are static fields, assigned here before the manager is built
            // from a new builder.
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

            // ReadDataRow hands back one row, but Row.Table still holds every row the query
            // returned; with ORDER BY word, index 1 is 'tonto1'.
            DataRow Row = Manager.ReadDataRow("SELECT * FROM wordfilter ORDER BY word");
            Assert.Equal(2, Row.Table.Rows.Count);
            Assert.Equal("tonto1", (string)Row.Table.Rows[1]["word"]);
        }

        [Fact]
        public void QueriesQueuedDuringTheFlushAreWrittenOnce()
        {
            TestServer.Start();
            Thread Game = new Thread(() =>
            {
                for (int i = 0; i < 400; i++)
                {
                    Updater.SQLStoExecute.Add("INSERT INTO wordfilter (word) VALUES ('w" + i + "')");
                    Thread.Sleep(1);
                }
            });
            Game.Start();
            // Waits until more than 20 of the 400 inserts exist, written or still queued, so
            // EndUpdater starts only once queuing is under way.
            TestClient.WaitUntil(() => Convert.ToInt32(TestServer.Query("SELECT COUNT(*) FROM wordfilter WHERE word LIKE 'w%'")) + Updater.SQLStoExecute.Count > 20);
            Updater.EndUpdater();
            Game.Join();
            // What the flush left is still queued, never dropped.
            int Written = Convert.ToInt32(TestServer.Query("SELECT COUNT(*) FROM wordfilter WHERE word LIKE 'w%'"));
            // Each insert counts once, either as a written row or as a queue entry. A lost one
            // makes the sum smaller and a doubled one makes it larger.
            Assert.Equal(400, Written + Updater.SQLStoExecute.Count);
            TestServer.Stop();
        }
    }
}
