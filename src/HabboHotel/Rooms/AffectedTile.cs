/*
 * Holds a tile position X, Y and a third integer I, set once in the constructor and exposed only
 * through read-only properties.
 */
namespace Blizzard.HabboHotel.Rooms
{
    public class AffectedTile
    {
        int mX;
        int mY;

        int mI;

        public AffectedTile(int x, int y, int i)
        {
            this.mX = x;
		    this.mY = y;
		    this.mI = i;
	    }

	    public int X
        {
		    get
            {
			    return this.mX;
		    }
	    }

	    public int Y
        {
		    get
            {
			    return this.mY;
		    }
	    }

	    public int I
        {
		    get
            {
			    return this.mI;
		    }
	    }
    }
}
