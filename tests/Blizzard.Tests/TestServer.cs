using System;
using System.IO;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Blizzard.Tests
{
    /// <summary>
    /// Starts the server the way its window does, against a fresh blizzard_test database loaded
    /// from database/*.sql, on a new port each time.
    /// </summary>
    internal static class TestServer
    {
        private const string Connection = "Data Source=localhost;User Id=blizzard;Password=blizzard";
        private static int NextPort = 30400;
        internal static int Port;

        internal static void Start()
        {
            ResetDatabase();
            Port = NextPort++;
            string Settings = Path.Combine(Path.GetTempPath(), "blizzard-test.ini");
            File.WriteAllText(Settings, "mysql.host=localhost\nmysql.name=blizzard_test\nmysql.user=blizzard\nmysql.password=blizzard\ngame.port=" + Port + "\n");
            BlizzardSystem.InitServer(Settings);
        }

        /// <summary>
        /// Lets the server see the test's clients go, then shuts it down.
        /// </summary>
        internal static void Stop()
        {
            TestClient.WaitUntil(() => StaticGame.TheardSystem.Count == 0);
            BlizzardSystem.EndServer();
        }

        internal static void ResetDatabase()
        {
            string Folder = FindDatabaseFolder();
            Execute("DROP DATABASE IF EXISTS blizzard_test; CREATE DATABASE blizzard_test;", Connection);
            Execute(File.ReadAllText(Path.Combine(Folder, "schema.sql")), Connection + ";Database=blizzard_test");
            foreach (string File in Directory.GetFiles(Folder, "*.sql"))
            {
                if (Path.GetFileName(File) != "schema.sql")
                    Execute(System.IO.File.ReadAllText(File), Connection + ";Database=blizzard_test");
            }
        }

        /// <summary>
        /// Runs SQL straight against the test database, around the server.
        /// </summary>
        internal static object Query(string Sql)
        {
            using (MySqlConnection Db = new MySqlConnection(Connection + ";Database=blizzard_test"))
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
