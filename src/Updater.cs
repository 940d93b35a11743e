namespace Blizzard
{
    using System;
    using System.Threading;
    using System.Collections.Generic;
    using System.Collections.Concurrent;

    using Blizzard.HabboHotel;

    /// <summary>
    /// Esta clase controla el estado del servidor. Contiene
    /// los eventos que se produce segun va transcurriendo
    /// el tiempo.
    /// </summary>
    internal class Updater
    {
        public static Boolean IsClosed = true;
        /// <summary>
        /// Queue of SQL text filled by game code. It is emptied only by InitUpdater and EndUpdater.
        /// </summary>
        public static BlockingCollection<String> SQLStoExecute;

        /// <summary>
        /// Blocks the calling thread until IsClosed is set, so it needs a thread of its own. It
        /// flushes first and then sleeps, so queued writes go out as soon as it starts.
        /// </summary>
        public static void InitUpdater()
        {
            IsClosed = false;

            SQLStoExecute = new BlockingCollection<String>();

            while (true)
            {
                // Salvamos los datos en guardados en la cache a la base de datos
                if (SQLStoExecute.Count > 0)
                {
                    String query;
                    while (SQLStoExecute.TryTake(out query))
                    {
                        BlizzardSystem.MySQL.ExecuteNonQuery(query);
                    }

                    BlizzardSystem.WriteLine("Blizzard static system updated");
                }
                RoomItem.SaveModified();

                // 100 segundos
                Thread.Sleep(100000);

                // Checked only after the sleep, so a stop can take up to 100 seconds to end the
                // loop.
                if (IsClosed == true)
                    break;
            }
        }

        /// <summary>
        /// The last flush at shutdown. The IsClosed guard makes it run only once.
        /// </summary>
        public static void EndUpdater()
        {
            if (!IsClosed)
            {
                IsClosed = true;

                // Salvamos los datos en guardados en la cache a la base de datos
                String query;
                while (SQLStoExecute.TryTake(out query))
                {
                    BlizzardSystem.MySQL.ExecuteNonQuery(query);
                }

                RoomItem.SaveModified();
                BlizzardSystem.WriteLine("Blizzard static system ended");
            }
        }
    }
}
