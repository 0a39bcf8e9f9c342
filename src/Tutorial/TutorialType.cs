/*
 * Lists tutorial topics; the ten members from OneShot onward follow the order of MutatorType's ten
 * members.
 */
namespace InsaneGame4.Tutorial
{
    public enum TutorialType { Controls, BlackHoles, Terrain, InsaneMode, Ramming, Drill, DoubleFire, SlowTime, Shotgun, Rockets, OneShot, Bouncy, ReverseGravity, InvisiblePlayers, RandomFireRate, HighVelocityGuns, KingOfTheHill, VampireMode, RocketMatch, InvisibleTerrain }
}
