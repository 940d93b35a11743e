/*
 * Two enums give the same three tile states the matching values 0, 1 and 2, in different casing.
 */
namespace Blizzard.HabboHotel.Rooms
{
    #region Map engine

    public enum MatrixState
    {
        BLOCKED = 0,
        WALKABLE = 1,
        WALKABLE_LASTSTEP = 2,
    }



    internal enum TileState
    {
        Blocked = 0,
        Walkable = 1,
        Walkable_laststep = 2
    }

    #endregion
}
