using System;
using System.Collections.Generic;
using System.Data;

namespace Blizzard.HabboHotel.Rooms
{
    /// <summary>
    /// One rooms_models row: the door and the heightmap of a room layout. Each heightmap row is a
    /// line of squares: 'x' is no floor, a digit a floor square at that height.
    /// </summary>
    class RoomModel
    {
        internal string Name;
        internal int DoorX;
        internal int DoorY;
        internal int DoorZ;
        internal int DoorDir;
        internal string Heightmap;
        internal int MapSizeX;
        internal int MapSizeY;
        internal SquareState[,] SquareStates;
        internal double[,] SquareHeights;
        private string[] Rows;

        public static Dictionary<string, RoomModel> Models;

        public static void InitModels()
        {
            Models = new Dictionary<string, RoomModel>();

            DataRow ThisRow = BlizzardSystem.MySQL.ReadDataRow("SELECT * FROM rooms_models");
            foreach (DataRow row in ThisRow.Table.Rows)
            {
                RoomModel Model = new RoomModel();
                Model.Name = (string)row["name"];
                Model.DoorX = (int)row["door_x"];
                Model.DoorY = (int)row["door_y"];
                Model.DoorZ = (int)row["door_z"];
                Model.DoorDir = (int)row["door_dir"];
                Model.Heightmap = (string)row["heightmap"];
                Model.LoadSquares();
                Models.Add(Model.Name, Model);
            }
            BlizzardSystem.WriteLine("@Server >> " + Models.Count + " room models loaded");
        }

        /// <summary>
        /// Reads the map size and each square's state and height from the heightmap. A row
        /// shorter than the longest one is blocked past its end.
        /// </summary>
        internal void LoadSquares()
        {
            Rows = Heightmap.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            MapSizeY = Rows.Length;
            MapSizeX = 0;
            foreach (string Row in Rows)
                MapSizeX = Math.Max(MapSizeX, Row.Length);
            SquareStates = new SquareState[MapSizeX, MapSizeY];
            SquareHeights = new double[MapSizeX, MapSizeY];
            for (int Y = 0; Y < MapSizeY; Y++)
            {
                for (int X = 0; X < MapSizeX; X++)
                {
                    if (X >= Rows[Y].Length || !char.IsDigit(Rows[Y][X]))
                        SquareStates[X, Y] = SquareState.BLOCKED;
                    else
                        SquareHeights[X, Y] = Rows[Y][X] - '0';
                }
            }
        }

        /// <summary>
        /// The heightmap of the @_ packet: each row ended by char 13.
        /// </summary>
        internal string GetPrimaryParams()
        {
            return string.Join("\r", Rows) + "\r";
        }

        /// <summary>
        /// The map of the GV packet: the same rows as GetPrimaryParams.
        /// </summary>
        internal string GetSecondaryParams()
        {
            return GetPrimaryParams();
        }
    }
}
