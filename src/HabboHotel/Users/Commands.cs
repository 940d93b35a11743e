/*
 * Turns a chat line that begins with a prefix character into a hotel action, replying through
 * alerts to the sender or to every online user. A Commands object holds the sender and the raw
 * text. ThereIsACommand tells whether a message names a command the sender may use, and
 * ProcessCommands splits the stored text on spaces and dispatches on the first token. Staff
 * actions sit in a first switch that is entered only from rank 2 upward and carry their own higher
 * rank checks. A second switch then serves the commands open to everyone. Online users come from
 * StaticGame.VirtualUser, which is indexed by the same integer Id that UsersData carries.
 */
using System;
using System.Collections.Generic;
namespace Blizzard.HabboHotel.Users
{
    /// <summary>
    /// Each instance serves one command message: the constructor stores the sender and text, and
    /// ProcessCommands reads both. ThereIsACommand takes its own message argument and uses only the
    /// stored user's rank.
    /// </summary>
    public class Commands
    {
        /// <summary>
        /// Sender of the command. Its Rank gates every staff case, and it receives most replies.
        /// </summary>
        private Habbo User;
        /// <summary>
        /// Full message with the prefix still on. It is never lowercased, so command names match
        /// case-sensitively.
        /// </summary>
        private string MyCommand;

        /// <summary>
        /// Stores both values without checks. A null or empty Command makes the Substring in
        /// ProcessCommands throw before its try block, so that exception reaches the caller instead
        /// of being swallowed.
        /// </summary>
        internal Commands(Habbo cUser, string Command)
        {
            User = cUser;
            MyCommand = Command;
        }

        /// <summary>
        /// Params[0] is the command name after the leading prefix character; later entries are its
        /// space-separated arguments.
        /// </summary>
        internal void ProcessCommands()
        {
            // Assumes the message is at least one character long, with the first character being
            // the command prefix.
            string toTrim = MyCommand.Substring(1);
            // Splits on single spaces only, so doubled spaces give empty tokens. For example,
            // ":move  3 4" yields Params[1] as an empty string, and int.Parse then throws into the
            // catch.
            string[] Params = toTrim.Split(' ');

            // Any exception, such as a missing argument, a non-numeric id or an offline target, is
            // swallowed so a bad command never reaches the caller.
            try
            {
                // A rank below 2 skips this whole switch, so such users reach only the commands in
                // the second switch.
                if (User.Rank >= 2)
                {
                    // Matched exactly. A name with no case here simply breaks out and is tried
                    // again by the second switch.
                    switch (Params[0])
                    {
                        // Rank 9 only. Pages are reloaded before items, then every online user is
                        // sent "Fy".
                        case "update_catalog":
                        case "resetcatalog":
                            // Both aliases share this branch. Any rank other than 9 reaches break
                            // with no reply at all.
                            if (User.Rank == 9)
                            {
                                CatalogData.InitCatalogPages();
                                CatalogItemData.InitCatalogItems();

                                foreach (var KVP in StaticGame.VirtualUser)
                                {
                                    Habbo UserHabbo = KVP.Value;

                                    // A new message is built for each recipient, carrying only the
                                    // "Fy" string given to its constructor.
                                    ServerMessage Message = new ServerMessage("Fy");
                                    UserHabbo.SendMessage(Message);
                                }
                            }
                            break;
                        case "update_furniture":
                        case "resetfurniture":
                            // Rank 9 only, like the other reload commands. Lower ranks get no
                            // reply.
                            if (User.Rank == 9)
                            {
                                // Every online user gets an alert after the reload, since rooms
                                // keep showing the old furniture until re-entered.
                                ItemsData.InitItems();

                                foreach (var KVP in StaticGame.VirtualUser)
                                {
                                    Habbo UserHabbo = KVP.Value;
                                    UserHabbo.SendAlert("Los muebles han sido actualizados, ¡reinicia tu sala!", 0);
                                }
                            }
                            break;
                        case "update_quests":
                            if (User.Rank == 9)
                            {
                                // Reloads quest definitions first, then SerializeQuests runs once
                                // for each online user, so each one is called after the reload has
                                // finished.
                                QuestData.InitQuests();

                                foreach (var KVP in StaticGame.VirtualUser)
                                {
                                    Habbo UserHabbo = KVP.Value;
                                    UserHabbo.SerializeQuests();
                                }
                            }
                            break;
                        // Both on and off are accepted but change nothing. Any other argument gets
                        // an alert back.
                        case "invisible":
                            if (User.Rank >= 7)
                            {
                                // A bare ":invisible" has no Params[1], so the index throws into
                                // the catch and not even the usage alert is sent.
                                switch (Params[1])
                                {
                                    case "on":

                                        break;
                                    case "off":

                                        break;
                                    default:
                                        User.SendAlert("Solo puedes introducir 'on' u 'off', no hay más parámetros", 1);
                                        break;
                                }
                            }
                            break;
                        case "givebadge":
                            if (User.Rank >= 6)
                            {
                                // Target is looked up by online virtual id; if that id is not
                                // online the dictionary throws and the command is silently
                                // dropped.
                                int Id = int.Parse(Params[1]);
                                // The badge id is taken as typed and is not validated here.
                                string badgeid = Params[2];

                                Habbo VirtualHabbo = StaticGame.VirtualUser[Id];
                                // The alert goes out before GiveBadge. If GiveBadge throws, the
                                // target has already been told about a badge they may not have
                                // received.
                                VirtualHabbo.SendAlert(User.UserName + " te ha enviado una placa: " + badgeid + ", ¡disfrútala!", 2);

                                VirtualHabbo.GiveBadge(badgeid);
                                // Runs after GiveBadge, so it is called with the new badge already
                                // given.
                                VirtualHabbo.SerializeBadges();
                            }
                            break;
                        case "givebadgetouser":
                            if (User.Rank >= 6)
                            {
                                string TargetName = Params[1];
                                // Target name must exist in UsersData and be online; otherwise the
                                // null data or missing key throws into the catch.
                                UsersData FastData = UsersData.GetDataFromName(TargetName);
                                // The stored database Id doubles as the key into the online
                                // dictionary. A registered user who is offline therefore fails at
                                // the lookup below rather than here.
                                int Id = FastData.Id;
                                string badgeid = Params[2];

                                Habbo VirtualHabbo = StaticGame.VirtualUser[Id];
                                VirtualHabbo.SendAlert(User.UserName + " te ha enviado una placa: " + badgeid + ", ¡disfrútala!", 2);

                                VirtualHabbo.GiveBadge(badgeid);
                                VirtualHabbo.SerializeBadges();
                            }
                            break;
                        case "userdata":
                            if (User.Rank >= 6)
                            {
                                string TargetName = Params[1];
                                UsersData FastData = UsersData.GetDataFromName(TargetName);
                                string ToSend = "Información de Usuarios; ";
                                // Unlike givebadgetouser, an unknown name is reported back instead
                                // of failing silently.
                                if (FastData != null)
                                {
                                    // Fields are separated by carriage returns. For example, a
                                    // user with 100 credits, 20 pixels and 5 achievement points
                                    // ends with the line "100 / 20 / 5".
                                    ToSend += TargetName + " (ID - " + FastData.Id + ")\r\rRango: " + FastData.RankName + "\rNombre Real (FB): " + FastData.RealName + "\rMisión: " + FastData.Motto + "\rÚltima vez Conectado/a: " + FastData.LastAccess + "\rCreditos / Pixeles / Recompensas:\r " + FastData.Credits + " / " + FastData.Pixels + " / " + FastData.AchievementPoints;
                                }
                                else ToSend += "El usuario que buscas no existe";
                                // Sent with type 2 whether or not the user was found.
                                User.SendAlert(ToSend, 2);
                            }
                            break;
                        case "ha":
                        case "hotelalert":
                            if (User.Rank >= 6)
                            {
                                // Out target of the TryParse below. It stays 0 when Params[1] is
                                // absent, and a failed parse also leaves it at 0.
                                int Type = 0;
                                // The alert text starts at the third token, after the command and
                                // the type.
                                string Message = Params.Length > 1 ? BlizzardSystem.MergeParams(Params, 2) : "";

                                // The alert goes out whenever the type parses, so 0 and 1 reach
                                // every user too. The help text is shown when Params[1] is
                                // missing or not a number.
                                if (Params.Length > 1 && Int32.TryParse(Params[1], out Type) || Type.ToString() == "" || Type >= 2)
                                {
                                    // Worked cases: ":ha 3 hola" parses 3 and sends "hola" with
                                    // type 3 to everyone, and ":ha 0 hola" sends type 0 alike.
                                    // ":ha x hola" leaves Type at 0, so the type list is shown
                                    // instead.
                                    foreach (var KVP in StaticGame.VirtualUser)
                                    {
                                        Habbo UserHabbo = KVP.Value;

                                        UserHabbo.SendAlert(Message, Type);
                                    }
                                }
                                else
                                {
                                    // Only the caller sees this list. It is the sole reply when
                                    // the type is missing or cannot be parsed.
                                    User.SendAlert("Tipos: \r0 = Mensaje a Salas (Alerta Larga)\r1 = Mensaje de Aviso (Alerta Larga)\r2 = Alerta\r3 = Alerta MOD", 2);
                                }
                            }
                            break;
                        case "whosonline":
                            if (User.Rank >= 4)
                            {
                                // Count is read before the loop, so it can differ from the listed
                                // names if users join or leave meanwhile.
                                string Online = "Usuarios Conectados (" + StaticGame.VirtualUser.Count + "): " + "\r";

                                foreach (var KVP in StaticGame.VirtualUser)
                                {
                                    Habbo UserHabbo = KVP.Value;

                                    // Names are appended in the dictionary's enumeration order,
                                    // one per carriage return, with no sorting.
                                    Online += UserHabbo.UserName + "\r";
                                }

                                // Sent as type 0, unlike the staff list in staffsonline, which
                                // uses type 1.
                                User.SendAlert(Online, 0);
                            }
                            break;
                        case "drink":
                            if (User.Rank >= 2)
                            {
                                // A missing or non-numeric id throws into the catch. The parsed
                                // number is handed to CarryItem without any range check here.
                                int DrinkId = int.Parse(Params[1]);
                                User.CarryItem(DrinkId);
                            }
                            break;
                        case "effect":
                            if (User.Rank >= 2)
                            {
                                int EffectId = int.Parse(Params[1]);
                                // A fresh EffectsInventory is created for each call and used only
                                // to show the effect on the caller.
                                EffectsInventory MyEffectInventory = new EffectsInventory();
                                MyEffectInventory.ShowEffect(User, EffectId);

                            }
                            break;
                        case "teleport":
                            if (User.Rank >= 4)
                            {
                                // Anything other than "on", case-insensitively, turns teleport
                                // off.
                                switch (Params[1].ToLower())
                                {
                                    case "on":
                                        User.IsTeleportOn = true;
                                        break;
                                    case "off":
                                        User.IsTeleportOn = false;
                                        break;
                                    default:
                                        User.IsTeleportOn = false;
                                        break;
                                }
                            }
                            break;
                        case "moonwalk":
                            if (User.Rank >= 4)
                            {
                                // Anything other than "on", case-insensitively, turns moonwalk
                                // off.
                                switch (Params[1].ToLower())
                                {
                                    case "on":
                                        User.IsMoonWalking = true;
                                        break;
                                    case "off":
                                        User.IsMoonWalking = false;
                                        break;
                                    default:
                                        User.IsMoonWalking = false;
                                        break;
                                }
                            }
                            break;
                        case "move":

                            if (User.Rank >= 4)
                            {

                                int newx = int.Parse(Params[1]);
                                int newy = int.Parse(Params[2]);
                                // Uses the caller's current room. The target coordinates are not
                                // checked against the room here, and the height is taken from
                                // whatever is stacked at that tile.
                                Blizzard.HabboHotel.Rooms.Room FastRoom = StaticGame.VirtualRooms[User.CurrentRoomId];
                                // Height is forced to a dot decimal with at least one fractional
                                // digit, e.g. 1,5 becomes "1.5" and 2 becomes "2.0", whatever the
                                // culture.
                                string newHeight = FastRoom.GetStackHeightForXY(newx, newy).ToString().Replace(',', '.');
                                if (!newHeight.Contains(".")) newHeight += ".0";
                                // Position is set directly from the parsed coordinates and the
                                // formatted height string.
                                User.SetPos(newx, newy, newHeight);
                            }
                            break;
                        
                    }
                }
                // Open to all ranks and runs even after a staff case above has handled the
                // command.
                switch (Params[0])
                {
                    case "commands":
                    case "comandos":
                        // Lists only what the caller's rank allows, highest rank first.
                        string Commands = "";
                        // Blocks are cumulative: a rank 9 user sees every block, while a rank 2
                        // user sees only the VIP lines and the common ones.
                        if (User.Rank == 9)
                        {
                            Commands += ":update_catalog - Actualiza el catálogo\n:update_quests - Actualiza los retos\n:update_furniture - Actualiza los muebles\n";
                        }
                        if (User.Rank >= 7)
                        {
                            Commands += ":invisible <on/off> - Te hace invisible\n";
                        }
                        if (User.Rank >= 6)
                        {
                            Commands += ":givebadge <id> <badgeid> - Le da la placa <id> al usuario con la id <id>\n:givebadgetouser <nombre> <badgeid> - Igual :givebadge pero con <nombre>\n:userdata <nombre> - Información sobre <nombre>\n:ha <tipo> <alerta> - Envia <alerta> <tipo> a todos los usuarios (solo :ha para ver tipos)\n";
                        }
                        if (User.Rank >= 4)
                        {
                            Commands += ":whosonline - Usuarios conectados\n:teleport <on/off> - Activa la función del teletransporte\n:moonwalk <on/off> - Caminas hacia la luna\n:move <x> <y> - Te coloca en <x> e <y>\n";
                        }
                        if (User.Rank >= 2)
                        {
                            Commands += ":effect <id> - Da el Efecto <id> [Comando VIP]\n:drink <id> - Da la bebida <id> [Comando VIP]\n";
                        }
                        // Appended for every rank, including ranks below 2. These match the cases
                        // handled in this second switch.
                        Commands += ":staffsonline - Muestra los Staffs Conectados\n:about - Información del Emulador\n:info - Información breve del emulador\n";
                        // The list uses \n line breaks, whereas the userdata and whosonline
                        // replies use \r.
                        User.SendAlert("Comandos:\n\n" + Commands, 1);
                        break;
                    case "info":
                    // Both aliases produce the same report.
                    case "about":
                        string text = "Información del Servidor:\n";
                        // The version is read from the running assembly's metadata, not from a
                        // stored setting.
                        text += "Blizzard Emulator v" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version + " diseñado por Kestrel\n(# Más información http://retroserver.example #)\n\n";

                        DateTime startTime = DateTime.Now;
                        // Days, Hours and Minutes are the TimeSpan components, not totals. An
                        // uptime of 1 day, 3 hours and 5 minutes shows as 1, 3 and 5, and seconds
                        // are dropped.
                        TimeSpan runTime = startTime - BlizzardSystem.ServerStarted;
                        text += "SERVIDOR\nEl servidor lleva en línea " + runTime.Days + " día(s), " + runTime.Hours + " hora(s) y " + runTime.Minutes + " minuto(s)\n";

                        // The count comes from BlizzardSystem.ConnectedUsers rather than from
                        // VirtualUser.Count, which is what whosonline uses.
                        text += "Hay " + BlizzardSystem.ConnectedUsers + " usuarios conectados / bajo 1 TCP Manager\n";
                        // Session id of the caller only, not of any other user.
                        text += "El ID de tu sesión es #" + User.SessionId + "\n\n";

                        // Heap size in whole MB, e.g. 52,428,800 bytes gives 50.
                        int MemoryUsed = Convert.ToInt32(GC.GetTotalMemory(false) / 1024 / 1024);
                        text += "SISTEMA\n";
                        text += "RAM en uso: " + MemoryUsed + "MB\nSistema Operativo: " + BlizzardSystem.SO() + "\n\n";
                        text += "THREADS\n";
                        text += "Usuarios: " + StaticGame.ConnectionThreads.Count + "\n";
                        text += "Salas: " + StaticGame.RoomCycles.Count + "\n";
                        text += "Contadores: " + StaticGame.CounterSystem.Count + "\n";
                        // Each figure is a Count of StaticGame collections read at this moment.
                        // The Freeze line sums five collections, and the Wired line below sums
                        // four.
                        text += "Freeze: " + (StaticGame.FreezeShieldsSystem.Count + StaticGame.FreezeSystem.Count + StaticGame.FreezeToGetSystem.Count + StaticGame.FreezeWaitSystem.Count + StaticGame.FreezeMoveSystem.Count) + "\n";
                        text += "Wired: " + (StaticGame.WiredMoveSystem.Count + StaticGame.WiredMoveItemsSystem.Count + StaticGame.WiredUpdateItemsSystem.Count + StaticGame.WiredPeriodicallySystem.Count);
                        text += "\n\n";
                        // The whole report goes only to the caller, as a type 1 alert.
                        User.SendAlert(text, 1);
                        break;
                    case "staffsonline":
                        // Staff are gathered first so the empty case can be detected before any
                        // names are written.
                        List<Habbo> OnlineStaff = new List<Habbo>();
                        // Every online user is scanned, including the caller.
                        foreach (var KVP in StaticGame.VirtualUser)
                        {
                            Habbo Candidate = KVP.Value;
                            // Rank 4 is the same threshold that unlocks staff commands.
                            if (Candidate.Rank >= 4)
                            {
                                OnlineStaff.Add(Candidate);
                            }
                        }
                        string finalText = "Staffs Conectados:\n\n";
                        if (OnlineStaff.Count > 0)
                        {
                            // Each listed line shows the user name and the rank name stored in
                            // UsersData.UsersRegister, not the live Rank number.
                            foreach (Habbo Staff in OnlineStaff)
                            {
                                // Throws if an online staff id is missing from UsersRegister, and
                                // the whole list is then lost.
                                finalText += "- " + Staff.UserName + " (" + UsersData.UsersRegister[Staff.Id].RankName + ")\n";
                            }
                        }
                        else finalText += "Ningún Staff está conectado en este momento.";
                        // Sent whether or not any staff were found, so the caller always gets a
                        // reply.
                        User.SendAlert(finalText, 1);
                        break;
                    default:
                        break;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Decides whether a chat message counts as a command. Rank limits here must match
        /// ProcessCommands.
        /// </summary>
        internal bool ThereIsACommand(string Message)
        {
            // Same prefix stripping and splitting as ProcessCommands. A null or empty Message
            // throws here, and no catch surrounds it.
            string toTrim = Message.Substring(1);
            string[] Params = toTrim.Split(' ');
            // Only the first token is checked. Arguments play no part in deciding whether the
            // message is a command.
            string text = Params[0];
            // Unlike ProcessCommands, resetcatalog is not listed here.
            if (((text == "commands" || text == "info" || text == "about" || text == "staffsonline" || text == "comandos") || (text == "userdata" && User.Rank >= 6) ||
                        (text == "invisible" && User.Rank >= 7) || (text == "whosonline" && User.Rank >= 4) || (text == "ha" && User.Rank >= 6) || (text == "hotelalert" && User.Rank >= 6) || (text == "teleport" && User.Rank >= 4) ||
                        (text == "move" && User.Rank >= 4) || (text == "update_quests" && User.Rank == 9) || (text == "update_catalog" && User.Rank == 9) ||
                        (text == "evolvetopet" && User.Rank == 9) || (text == "clone" && User.Rank == 9) || (text == "effect" && User.Rank >= 2) ||
                        (text == "givebadge" && User.Rank >= 6) || (text == "givebadgetouser" && User.Rank >= 6) || (text == "moonwalk" && User.Rank >= 4) ||
                        (text == "update_furniture" && User.Rank == 9) || text == "resetfurniture" && User.Rank == 9) || text == "drink" && User.Rank >= 2)
            {
                // Reached when the name is open to all or the user's rank meets that name's limit.
                // A staff name typed by a lower rank falls through to the lookup below.
                return true;
            }
            else if (StaticGame.Command.ContainsKey(text))
            {
                // StaticGame.Command is consulted by key alone, so a name found there counts as a
                // command whatever the sender's rank.
                return true;
            }
            else return false;
        }
    }
}
