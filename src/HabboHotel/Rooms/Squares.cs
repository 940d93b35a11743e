/*
 * Holds one grid coordinate with a step distance that starts at 100 and a path flag that starts
 * false.
 */
namespace Blizzard.HabboHotel.Rooms
{
    internal class Squares
    {
        internal int X;
        internal int Y;
        internal int DistanceSteps = 100;
        internal bool IsPath = false;

        public Squares(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }
    }
}
