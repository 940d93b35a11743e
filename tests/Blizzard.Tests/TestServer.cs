using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Blizzard.Tests
{
    /// <summary>
    /// Starts the server the way its window does, against a fresh test database (blizzard_test, or
    /// BLIZZARD_TEST_DB) loaded from database/*.sql, on a free port each time.
    /// </summary>
    internal static class TestServer
    {
        private const string Connection = "Data Source=localhost;User Id=blizzard;Password=blizzard";
        internal static readonly string Database = Environment.GetEnvironmentVariable("BLIZZARD_TEST_DB") ?? "blizzard_test";
        internal static int Port;

        /// <summary>
        /// FreshDatabase false keeps what the last run stored, as a restart of the program does.
        /// </summary>
        internal static void Start(bool FreshDatabase = true)
        {
            if (FreshDatabase)
                ResetDatabase();
            TcpListener Free = new TcpListener(IPAddress.Loopback, 0);
            Free.Start();
            Port = ((IPEndPoint)Free.LocalEndpoint).Port;
            Free.Stop();
            string Settings = Path.Combine(Path.GetTempPath(), Database + ".ini");
            File.WriteAllText(Settings, "mysql.host=localhost\nmysql.name=" + Database + "\nmysql.user=blizzard\nmysql.password=blizzard\ngame.port=" + Port + "\n");
            BlizzardSystem.InitServer(Settings);
        }

        /// <summary>
        /// Lets the server see the test's clients go, then shuts it down.
        /// </summary>
        internal static void Stop()
        {
            TestClient.WaitUntil(() => StaticGame.ConnectionThreads.Count == 0);
            BlizzardSystem.EndServer();
        }

        internal static void ResetDatabase()
        {
            string Folder = FindDatabaseFolder();
            Execute("DROP DATABASE IF EXISTS " + Database + "; CREATE DATABASE " + Database + ";", Connection);
            Execute(File.ReadAllText(Path.Combine(Folder, "schema.sql")), Connection + ";Database=" + Database);
            foreach (string File in Directory.GetFiles(Folder, "*.sql"))
            {
                if (Path.GetFileName(File) != "schema.sql")
                    Execute(System.IO.File.ReadAllText(File), Connection + ";Database=" + Database);
            }
        }

        /// <summary>
        /// Runs SQL straight against the test database, around the server.
        /// </summary>
        internal static object Query(string Sql)
        {
            using (MySqlConnection Db = new MySqlConnection(Connection + ";Database=" + Database))
            {
                Db.Open();
                return new MySqlCommand(Sql, Db).ExecuteScalar();
            }
        }

        private static void Execute(string Sql, string ConnectionString)
        {
            using (MySqlConnection Db = new MySqlConnection(ConnectionString))
            {
                Db.Open();
                new MySqlCommand(Sql, Db).ExecuteNonQuery();
            }
        }

        private static string FindDatabaseFolder()
        {
            DirectoryInfo Dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(Dir.FullName, "database", "schema.sql")))
                Dir = Dir.Parent;
            return Path.Combine(Dir.FullName, "database");
        }
    }
}
