/*
 * Defines four byte-backed game mode frequency levels, from Never up to Always.
 */
namespace InsaneGame4.GameData
{
    public enum GameModeFrequency : byte { Never, Low, High, Always }
}
