/*
 * Keeps the ordered list of tutorials, chooses which one the next tutorial game shows, and
 * rewrites the current game settings to match it. The first four entries play in order. After
 * them, each nextTutorial call marks the current entry shown and picks a random unshown one,
 * holding Rocket Match back until Rockets has been shown. modifyGameSettings turns off terrain,
 * insane mode, and every slot-0 powerup and game mode, then enables only what the chosen tutorial
 * needs. reset clears all shown flags and returns to before the first tutorial.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InsaneGame4.GameData;
using InsaneGame4.WorldObjects;
using InsaneGame4.AI;
using Microsoft.Xna.Framework.GamerServices;

namespace InsaneGame4.Tutorial
{
    public class TutorialManager
    {
        /// <summary>
        /// Each entry's Index must equal its position in this list. nextTutorial stores an entry's
        /// Index in currentTutorial, and getCurrentTutorial uses that value as a list position.
        /// </summary>
        List<TutorialObject> tutorials;
        /// <summary>
        /// -1 means no tutorial is current; any other value is treated as a position in tutorials.
        /// </summary>
        int currentTutorial;

        /// <summary>
        /// Last index of the fixed-order basic tutorials, so indices 0 through 3 are shown in
        /// sequence.
        /// </summary>
        const int baseTutorialsEnd = 3;

        /// <summary>
        /// The six powerup entries are numbered begin + 0 to begin + 5, which gives indices 4 to 9.
        /// </summary>
        const int powerupTutorialsBegin = 4;
        const int powerupTutorialsEnd = 9;

        /// <summary>
        /// The ten game mode entries are numbered 10 to 19; the last one uses gameModeTutorialsEnd
        /// directly, which equals begin + 9.
        /// </summary>
        const int gameModeTutorialsBegin = 10;
        const int gameModeTutorialsEnd = 19;

        public List<TutorialObject> Tutorials
        {
            get { return tutorials; }
        }

        public TutorialManager()
        {
            tutorials = new List<TutorialObject>();
            // Entries are added in index order so that list positions match their Index values.
            // The number of trailing string arguments varies from none to three per entry.
            tutorials.Add(new TutorialObject("Controls", 0, TutorialType.Controls, "Use the left stick to move\nand the right stick to shoot!\nDestroy the other players!", "tutorial1_1", "tutorial1_2"));
            tutorials.Add(new TutorialObject("Black holes", 1, TutorialType.BlackHoles, "Black holes suck! Don't fall in!\nIf you fall in and survive, you\ncan escape after a few seconds", "tutorial2_1", "tutorial2_2"));
            tutorials.Add(new TutorialObject("Terrain", 2, TutorialType.Terrain, "Terrain can be used as cover,\nbut it can be blasted away!\nShoot the terrain at point blank\nrange to dig bigger holes", "tutorial3_1", "tutorial3_2"));
            tutorials.Add(new TutorialObject("Insane mode", 3, TutorialType.InsaneMode, "In Insane mode, mash the controls\nafter you have been destroyed.\nThe other players will love you for it!", "tutorial4_1"));

            // Powerup titles come from PowerupContainer.getName and game mode titles from
            // Mutators.getName, rather than being written out here.
            tutorials.Add(new TutorialObject(PowerupContainer.getName(PowerupType.TouchKill), powerupTutorialsBegin + 0, TutorialType.Ramming, "Collect a white powerup for Ramming power!\nSimply ram into other players to destroy them!\nYou can't shoot while you have Ramming power", "tutorial5_1", "tutorial5_2", "tutorial5_3"));
            tutorials.Add(new TutorialObject(PowerupContainer.getName(PowerupType.Drill), powerupTutorialsBegin + 1, TutorialType.Drill, "Collect an orange powerup for Drill power!\nDrill through the terrain with ease!", "tutorial6_1", "tutorial6_2"));
            tutorials.Add(new TutorialObject(PowerupContainer.getName(PowerupType.DoubleFireRate), powerupTutorialsBegin + 2, TutorialType.DoubleFire, "Collect a blue powerup for Double Fire power!\nShoot twice as quickly!", "tutorial7_1", "tutorial7_2"));
            tutorials.Add(new TutorialObject(PowerupContainer.getName(PowerupType.Shotgun), powerupTutorialsBegin + 3, TutorialType.Shotgun, "Collect a grey powerup for Shotgun power!\nWhile you are not shooting, the shotgun charges.\nThe longer you charge, the more bullets will fire at once!", "tutorial8_1", "tutorial8_2", "tutorial8_3"));
            tutorials.Add(new TutorialObject(PowerupContainer.getName(PowerupType.TimeSlow), powerupTutorialsBegin + 4, TutorialType.SlowTime, "Collect a red powerup for Time Slow power!\nWhile you are not shooting, you can\ndodge bullets in slow motion!", "tutorial9_1", "tutorial9_2"));
            tutorials.Add(new TutorialObject(PowerupContainer.getName(PowerupType.Laser), powerupTutorialsBegin + 5, TutorialType.Rockets, "Collect a green powerup for Laser-Guided Rocket power!\nAim the laser at another player to fire a homing rocket!\nAll rockets in flight turn towards the targeted player!", "tutorial10_1", "tutorial10_2", "tutorial10_3"));

            tutorials.Add(new TutorialObject(Mutators.getName(MutatorType.OneShotKills), gameModeTutorialsBegin + 0, TutorialType.OneShot, "In One Shot Kills mode, the\nname is self-explanatory!\nYou can only fire half as quickly\nso make your shots count!", "tutorial11_1", "tutorial11_2"));
            tutorials.Add(new TutorialObject(Mutators.getName(MutatorType.BouncyBullets), gameModeTutorialsBegin + 1, TutorialType.Bouncy, "In Bouncy Bullets mode, bullets bounce\noff terrain and the arena edges!\nYou can still dig terrain if you are close enough", "tutorial12_1", "tutorial3_2"));
            tutorials.Add(new TutorialObject(Mutators.getName(MutatorType.ReverseGravity), gameModeTutorialsBegin + 2, TutorialType.ReverseGravity, "In Reverse Gravity mode, black holes\nblow instead of sucking!", "tutorial13_1"));
            tutorials.Add(new TutorialObject(Mutators.getName(MutatorType.InvisiblePlayers), gameModeTutorialsBegin + 3, TutorialType.InvisiblePlayers, "In Invisible Players mode, you can\nonly be seen while you're shooting!", "tutorial14_1", "tutorial14_2"));
            tutorials.Add(new TutorialObject(Mutators.getName(MutatorType.RandomFireRate), gameModeTutorialsBegin + 4, TutorialType.RandomFireRate, "In Random Fire Rate mode, all players\neither fire quicker or slower than usual!\nDefinitely not the normal speed, at any rate...", "tutorial15_1", "tutorial15_2"));
            tutorials.Add(new TutorialObject(Mutators.getName(MutatorType.HighVelocityGuns), gameModeTutorialsBegin + 5, TutorialType.HighVelocityGuns, "In High Velocity Guns mode,\nbullets travel twice as quickly!", "tutorial16_1"));
            tutorials.Add(new TutorialObject(Mutators.getName(MutatorType.KingOfTheHill), gameModeTutorialsBegin + 6, TutorialType.KingOfTheHill, "In King Of The Hill mode, you can win by\nstaying inside the hill until the countdown!\nfinishes! Only one player can be king!", "tutorial17_1", "tutorial17_2", "tutorial17_3"));
            tutorials.Add(new TutorialObject(Mutators.getName(MutatorType.VampireMode), gameModeTutorialsBegin + 7, TutorialType.VampireMode, "In Vampire mode, you grow bigger\nevery time you shoot someone else!", "tutorial18_1", "tutorial18_2"));
            tutorials.Add(new TutorialObject(Mutators.getName(MutatorType.RocketMatch), gameModeTutorialsBegin + 8, TutorialType.RocketMatch, "In Rocket Match mode, everyone has laser-guided rockets!\nAim the laser at another player to fire a homing rocket!\nAll rockets in flight turn towards the targeted player!", "tutorial19_1", "tutorial19_2"));
            tutorials.Add(new TutorialObject(Mutators.getName(MutatorType.InvisibleTerrain), gameModeTutorialsEnd, TutorialType.InvisibleTerrain, "In Invisible Terrain mode, you might bump into things!\nWhat was that? Something's blocking my bullets! Ouch!"));

            reset();
        }

        /// <summary>
        /// Linear search that returns the shown flag of the first entry with this type, or false if
        /// no entry has that type.
        /// </summary>
        public bool hasBeenShown(TutorialType type)
        {
            for (int i = 0; i < tutorials.Count; i++)
            {
                if (tutorials[i].Type == type)
                    return tutorials[i].HasBeenShown;
            }
            return false;
        }

        public void reset()
        {
            // Starting at -1 means the first nextTutorial call marks nothing and moves to index 0.
            currentTutorial = -1;
            for (int i = 0; i < tutorials.Count; i++)
                tutorials[i].setShown(false);
        }

        /// <summary>
        /// Trace from reset: calls move -1→0→1→2→3, and the fifth call is the first random pick.
        /// The test uses the index before incrementing, so index 3 is still reached in order.
        /// </summary>
        public void nextTutorial()
        {
            // The guard skips marking when currentTutorial is -1, so calls made before the first
            // tutorial, or after the last one, mark nothing.
            if (currentTutorial >= 0 && currentTutorial < tutorials.Count)
            {
                tutorials[currentTutorial].setShown(true);
            }

            if (currentTutorial < baseTutorialsEnd)
            {
                currentTutorial++;
            }
            else
            {
                // The pool is rebuilt from the shown flags on every call, so no entry repeats
                // until reset. Entries 0 to 3 are already marked by this point and never enter it.
                List<TutorialObject> unshownTutorials = new List<TutorialObject>();
                for (int i = 0; i < tutorials.Count; i++)
                {
                    if (!tutorials[i].HasBeenShown)
                    {
                        // Rocket Match stays out of the pool until the Rockets entry has been
                        // marked shown, and becomes eligible on the calls after that.
                        if (tutorials[i].Type == TutorialType.RocketMatch && !hasBeenShown(TutorialType.Rockets))
                            continue;
                        unshownTutorials.Add(tutorials[i]);
                    }
                }

                if (unshownTutorials.Count > 0)
                {
                    int pick = Util.getRandomInt(unshownTutorials.Count);
                    // Stores the chosen entry's Index, not its position in the pool, which is why
                    // Index must match the list position.
                    currentTutorial = unshownTutorials[pick].Index;
                }
                else
                {
                    // When no eligible entry is left, -1 ends the sequence and getCurrentTutorial
                    // returns null. A further call finds -1 below baseTutorialsEnd and steps to 0
                    // again.
                    currentTutorial = -1;
                }
            }
        }

        public TutorialObject getCurrentTutorial()
        {
            // Any value outside the list, including -1, gives null.
            if (currentTutorial >= 0 && currentTutorial < tutorials.Count)
            {
                return tutorials[currentTutorial];
            }
            return null;
        }

        /// <summary>
        /// Reads the current index: false for -1 and for the first (Controls) entry, true from
        /// index 1 onward, including every random pick.
        /// </summary>
        public bool nextTutorialHasTerrain()
        {
            if (currentTutorial >= 1)
                return true;
            return false;
        }

        /// <summary>
        /// The defaults below run on every call before the tutorial check. With no current
        /// tutorial, the game has no terrain, no insane mode, easy AI, a kill limit of 0, and every
        /// slot-0 powerup and game mode off.
        /// </summary>
        public void modifyGameSettings()
        {
            GameSettings settings = Globals.get().CurrentGameInfo.CurrentGameSettings;
            TutorialObject tutorial = getCurrentTutorial();

            settings.HasTerrain = false;
            settings.HasInsaneMode = false;
            settings.AIDifficulty = AIDifficulty.Easy;
            settings.setKillLimit(0);
            // Guide.IsTrialMode comes from the XNA GamerServices API; trial mode gets a round
            // limit of 6 and the full game 8.
            if (Guide.IsTrialMode)
                settings.setRoundLimit(6);
            else
                settings.setRoundLimit(8);

            // Slot 0 is selected and set to high frequency, so the single powerup enabled below
            // appears often.
            settings.setCustomPowerupSlot(0);
            settings.setCustomPowerupSlotFrequency(0, PowerupFrequency.High);
            settings.setCustomPowerupEnabled(0, PowerupType.DoubleFireRate, false);
            settings.setCustomPowerupEnabled(0, PowerupType.Drill, false);
            settings.setCustomPowerupEnabled(0, PowerupType.Laser, false);
            settings.setCustomPowerupEnabled(0, PowerupType.Shotgun, false);
            settings.setCustomPowerupEnabled(0, PowerupType.TimeSlow, false);
            settings.setCustomPowerupEnabled(0, PowerupType.TouchKill, false);

            settings.setCustomGameModeSlot(0);
            settings.setCustomGameModeEnabled(0, MutatorType.BouncyBullets, false);
            settings.setCustomGameModeEnabled(0, MutatorType.HighVelocityGuns, false);
            settings.setCustomGameModeEnabled(0, MutatorType.InvisiblePlayers, false);
            settings.setCustomGameModeEnabled(0, MutatorType.InvisibleTerrain, false);
            settings.setCustomGameModeEnabled(0, MutatorType.KingOfTheHill, false);
            settings.setCustomGameModeEnabled(0, MutatorType.OneShotKills, false);
            settings.setCustomGameModeEnabled(0, MutatorType.RandomFireRate, false);
            settings.setCustomGameModeEnabled(0, MutatorType.ReverseGravity, false);
            settings.setCustomGameModeEnabled(0, MutatorType.RocketMatch, false);
            settings.setCustomGameModeEnabled(0, MutatorType.VampireMode, false);

            if (tutorial == null)
                return;

            // Terrain stays on for the Terrain tutorial itself and for every tutorial after it has
            // been marked shown.
            if (hasBeenShown(TutorialType.Terrain) || tutorial.Type == TutorialType.Terrain)
                settings.HasTerrain = true;

            // Insane mode is enabled only for its own tutorial and is off in every other one.
            if (tutorial.Type == TutorialType.InsaneMode)
                settings.HasInsaneMode = true;

            //Powerups
            switch (tutorial.Type)
            {
                // At most one powerup or game mode is enabled here. The Rockets tutorial maps to
                // PowerupType.Laser, and Controls, BlackHoles, Terrain and InsaneMode have no
                // case, so they keep everything disabled.
                case TutorialType.Ramming:
                    settings.setCustomPowerupEnabled(0, PowerupType.TouchKill, true);
                    break;
                case TutorialType.Drill:
                    settings.setCustomPowerupEnabled(0, PowerupType.Drill, true);
                    break;
                case TutorialType.DoubleFire:
                    settings.setCustomPowerupEnabled(0, PowerupType.DoubleFireRate, true);
                    break;
                case TutorialType.SlowTime:
                    settings.setCustomPowerupEnabled(0, PowerupType.TimeSlow, true);
                    break;
                case TutorialType.Shotgun:
                    settings.setCustomPowerupEnabled(0, PowerupType.Shotgun, true);
                    break;
                case TutorialType.Rockets:
                    settings.setCustomPowerupEnabled(0, PowerupType.Laser, true);
                    break;

                case TutorialType.OneShot:
                    settings.setCustomGameModeEnabled(0, MutatorType.OneShotKills, true);
                    break;

                case TutorialType.Bouncy:
                    settings.setCustomGameModeEnabled(0, MutatorType.BouncyBullets, true);
                    break;

                case TutorialType.ReverseGravity:
                    settings.setCustomGameModeEnabled(0, MutatorType.ReverseGravity, true);
                    break;

                case TutorialType.InvisiblePlayers:
                    settings.setCustomGameModeEnabled(0, MutatorType.InvisiblePlayers, true);
                    break;

                case TutorialType.RandomFireRate:
                    settings.setCustomGameModeEnabled(0, MutatorType.RandomFireRate, true);
                    break;

                case TutorialType.HighVelocityGuns:
                    settings.setCustomGameModeEnabled(0, MutatorType.HighVelocityGuns, true);
                    break;

                case TutorialType.KingOfTheHill:
                    settings.setCustomGameModeEnabled(0, MutatorType.KingOfTheHill, true);
                    break;

                case TutorialType.VampireMode:
                    settings.setCustomGameModeEnabled(0, MutatorType.VampireMode, true);
                    break;

                case TutorialType.RocketMatch:
                    settings.setCustomGameModeEnabled(0, MutatorType.RocketMatch, true);
                    break;

                case TutorialType.InvisibleTerrain:
                    settings.setCustomGameModeEnabled(0, MutatorType.InvisibleTerrain, true);
                    break;
            }
        }
    }
}
