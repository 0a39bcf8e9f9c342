/*
 * Enumerates ten byte-backed mutator kinds, numbered from zero in declaration order with
 * OneShotKills first.
 */
namespace InsaneGame4.GameData
{
    public enum MutatorType : byte
    {
        OneShotKills,
        BouncyBullets,
        ReverseGravity,
        InvisiblePlayers,
        RandomFireRate,
        HighVelocityGuns,
        KingOfTheHill,
        VampireMode,
        RocketMatch,
        InvisibleTerrain,
    }
}
