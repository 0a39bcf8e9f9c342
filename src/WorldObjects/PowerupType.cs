namespace InsaneGame4.WorldObjects
{
    /// <summary>
    /// The sbyte backing lets None be -1, while real powerups take 0 to 5.
    /// </summary>
    public enum PowerupType : sbyte
    {
        None = -1,
        TouchKill = 0,
        Drill = 1,
        DoubleFireRate = 2,
        Shotgun = 3,
        TimeSlow = 4,
        Laser = 5,
        // Named only by the AI's preference tables; no container ever holds them.
        Invalid = 10,
        BlackHole = 11,
        Invisibility = 12,
        MachineGun = 13,
        Mines = 14
    }
}
