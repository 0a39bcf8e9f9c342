/*
 * Lists how a player died, with StillAlive as the zero default value.
 */
namespace InsaneGame4.GameData
{
    public enum KillMethod : int { StillAlive, Shot, Rammed, Hill }
}
