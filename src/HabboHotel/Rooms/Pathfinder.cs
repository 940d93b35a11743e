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

    /// <summary>
    /// Finds a walk over a room's matrix in eight directions. Squares holding a user are passed
    /// only where Room.CanWalk allows it; a last-step square is only taken as the goal.
    /// </summary>
    class Pathfinder
    {
        internal bool FoundPath;
        private MatrixState[,] Matrix;
        private Room Room;
        private int MapSizeX;
        private int MapSizeY;

        internal Pathfinder(int RoomId, MatrixState[,] Matrix, double[,] HeightMap, RoomModel Model, Room Room)
        {
            this.Matrix = Matrix;
            this.Room = Room;
            MapSizeX = Model.MapSizeX;
            MapSizeY = Model.MapSizeY;
        }

        /// <summary>
        /// The squares after Start up to Goal, or null when either lies off the map. FoundPath is
        /// false, with an empty list, when Goal cannot be reached.
        /// </summary>
        internal List<iPoint> GeneratePath(iPoint Start, iPoint Goal)
        {
            List<iPoint> Path = new List<iPoint>();
            FoundPath = false;
            if (!OnMap(Start.X, Start.Y) || !OnMap(Goal.X, Goal.Y))
                return null;
            if ((Start.X == Goal.X && Start.Y == Goal.Y) || !CanStep(Goal.X, Goal.Y, true))
                return Path;

            // Distance map: steps from the goal, spread outwards until the start is reached.
            Squares[,] Map = new Squares[MapSizeX, MapSizeY];
            for (int X = 0; X < MapSizeX; X++)
                for (int Y = 0; Y < MapSizeY; Y++)
                    Map[X, Y] = new Squares(X, Y);
            Queue<Squares> Open = new Queue<Squares>();
            Map[Goal.X, Goal.Y].DistanceSteps = 0;
            Open.Enqueue(Map[Goal.X, Goal.Y]);
            while (Open.Count > 0 && Map[Start.X, Start.Y].DistanceSteps == 100)
            {
                Squares Square = Open.Dequeue();
                foreach (Squares Next in Neighbours(Map, Square.X, Square.Y))
                {
                    if (Next.DistanceSteps != 100 || Square.DistanceSteps + 1 >= 100)
                        continue;
                    bool IsStart = Next.X == Start.X && Next.Y == Start.Y;
                    if (!IsStart && !CanStep(Next.X, Next.Y, false))
                        continue;
                    Next.DistanceSteps = Square.DistanceSteps + 1;
                    Open.Enqueue(Next);
                }
            }
            if (Map[Start.X, Start.Y].DistanceSteps == 100)
                return Path;

            // Walk down the distance map from the start, one step nearer the goal each time.
            Squares Current = Map[Start.X, Start.Y];
            while (Current.DistanceSteps > 0)
            {
                Squares Best = null;
                foreach (Squares Next in Neighbours(Map, Current.X, Current.Y))
                {
                    if (Best == null || Next.DistanceSteps < Best.DistanceSteps)
                        Best = Next;
                }
                Current = Best;
                Current.IsPath = true;
                Path.Add(new iPoint(Current.X, Current.Y));
            }
            FoundPath = true;
            return Path;
        }

        private bool OnMap(int X, int Y)
        {
            return X >= 0 && Y >= 0 && X < MapSizeX && Y < MapSizeY;
        }

        private bool CanStep(int X, int Y, bool LastStep)
        {
            MatrixState State = Matrix[X, Y];
            if (State == MatrixState.BLOCKED || (State == MatrixState.WALKABLE_LASTSTEP && !LastStep))
                return false;
            return Room.CanWalk(new iPoint(X, Y));
        }

        private IEnumerable<Squares> Neighbours(Squares[,] Map, int X, int Y)
        {
            for (int Direction = 0; Direction < 8; Direction++)
            {
                int NextX = X + Rotation.StepX[Direction];
                int NextY = Y + Rotation.StepY[Direction];
                if (OnMap(NextX, NextY))
                    yield return Map[NextX, NextY];
            }
        }
    }

    /// <summary>
    /// Rotations 0 to 7: 0 is north (y decreases), 2 east, 4 south, 6 west, odd values the
    /// diagonals between them.
    /// </summary>
    class Rotation
    {
        internal static readonly int[] StepX = { 0, 1, 1, 1, 0, -1, -1, -1 };
        internal static readonly int[] StepY = { -1, -1, 0, 1, 1, 1, 0, -1 };

        /// <summary>
        /// The rotation facing from the first square to the second, to the nearest of the eight.
        /// </summary>
        internal int Calculate(int X1, int Y1, int X2, int Y2)
        {
            double Angle = Math.Atan2(X2 - X1, Y1 - Y2);
            return ((int)Math.Round(Angle / (Math.PI / 4)) + 8) % 8;
        }
    }
}
