using System;
using System.Collections.Generic;
using System.Data;

namespace Blizzard.HabboHotel.Rooms
{
    /// <summary>
    /// One rooms_models row: the door and the heightmap of a room layout.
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
                Models.Add(Model.Name, Model);
            }
            BlizzardSystem.WriteLine("@Server >> " + Models.Count + " room models loaded");
        }

        internal string GetPremairParams()
        {
            throw new NotImplementedException();
        }

        internal string GetSecondairParams()
        {
            throw new NotImplementedException();
        }
    }
}
