using System;
using System.Collections.Generic;

namespace Blizzard.HabboHotel.Rooms
{
    class iPoint
    {
        internal int X;
        internal int Y;

        internal iPoint(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    class Pathfinder
    {
        internal bool FoundPath;

        internal Pathfinder(int RoomId, MatrixState[,] Matrix, double[,] HeightMap, RoomModel Model, Room Room)
        {
        }

        internal List<iPoint> GeneratePath(iPoint Start, iPoint Goal)
        {
            throw new NotImplementedException();
        }
    }

    class Rotation
    {
        internal int Calculate(int X1, int Y1, int X2, int Y2)
        {
            throw new NotImplementedException();
        }
    }
}
