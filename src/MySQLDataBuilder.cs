/*
 * Formats its four static settings into a MySQL connection string with the same shape InternalSQL
 * builds.
 */
namespace Blizzard
{
    class MySQLDataBuilder
    {
        public static string Host;
        public static string Name;
        public static string User;
        public static string Pass;

        public override string ToString()
        {
            return "Database=" + Name + ";Data Source=" + Host + ";User Id=" + User + ";Password=" + Pass;
        }
    }
}
