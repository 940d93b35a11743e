/*
 * Gives a square one of three states; BLOCKED is 1 here but 0 in MatrixState.
 */
namespace Blizzard
{
    public enum SquareState
    {
        OPEN = 0,
        BLOCKED = 1,
        SEAT = 2,
    }
}
