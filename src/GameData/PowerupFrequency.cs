/*
 * Four byte-backed powerup frequency levels, where None is zero and the default.
 */
namespace InsaneGame4.GameData
{
    public enum PowerupFrequency : byte { None, Low, Medium, High }
}
