/*
 * Holds a fixed set of game mutators and rolls which ones are switched on for a game. The
 * constructor rolls at once, reading each mutator's frequency from the current game settings in
 * Globals. resetAll clears every flag, and the queries read the same array either by MutatorType
 * or as a list of active entries. getName gives the display text for a type.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace InsaneGame4.GameData
{
    public class Mutators
    {
        /// <summary>
        /// isActive and the terrain check index this array with (int)MutatorType, so entries must
        /// stay in the enum's numeric order. The roll below adds each entry's
        /// ProbabilityOfAppearing to its base chance.
        /// </summary>
        private Mutator[] mutators =
        {
            new Mutator(MutatorType.OneShotKills, 0),
            new Mutator(MutatorType.BouncyBullets, 0),
            new Mutator(MutatorType.ReverseGravity, 0),
            new Mutator(MutatorType.InvisiblePlayers, -0.05),
            new Mutator(MutatorType.RandomFireRate, 0.05),
            new Mutator(MutatorType.HighVelocityGuns, -0.05),
            new Mutator(MutatorType.KingOfTheHill, 0),
            new Mutator(MutatorType.VampireMode, 0),
            new Mutator(MutatorType.RocketMatch, 0),
            new Mutator(MutatorType.InvisibleTerrain, -0.05)
        };

        public Mutators()
        {
            generateRandomMutators();
        }

        /// <summary>
        /// Turns mutators on but never off, except invisible terrain, so an entry left active by an
        /// earlier roll stays active unless resetAll runs first.
        /// </summary>
        public void generateRandomMutators()
        {
            for (int i = 0; i < mutators.Length; i++)
            {
                double probabilityOfAppearing = 0;

                // Low gives 0.1 and High 0.2, each plus the entry's adjustment. Always gives 1,
                // and any other frequency leaves 0, so the mutator is not picked. For example,
                // InvisiblePlayers at Low gets 0.1 - 0.05 = 0.05, and RandomFireRate at High gets
                // 0.2 + 0.05 = 0.25.
                switch (Globals.get().CurrentGameInfo.CurrentGameSettings.getGameModeFrequency(mutators[i].Type))
                {
                    case GameModeFrequency.Low:
                        probabilityOfAppearing = 0.1 + mutators[i].ProbabilityOfAppearing;
                        break;
                    case GameModeFrequency.High:
                        probabilityOfAppearing = 0.2 + mutators[i].ProbabilityOfAppearing;
                        break;
                    case GameModeFrequency.Always:
                        probabilityOfAppearing = 1;
                        break;
                }

                if (Util.getRandomDouble() < probabilityOfAppearing)
                {
                    mutators[i].IsActive = true;
                }
            }

            //turn off invisible terrain if terrain is off
            if (!Globals.get().CurrentGameInfo.CurrentGameSettings.HasTerrain)
            {
                // Runs after the roll, so it overrides even an Always setting for invisible
                // terrain.
                mutators[(int)MutatorType.InvisibleTerrain].IsActive = false;
            }
        }

        public void resetAll()
        {
            for (int i = 0; i < mutators.Length; i++)
            {
                mutators[i].IsActive = false;
            }
        }

        public bool isActive(MutatorType type)
        {
            return mutators[(int)type].IsActive;
        }

        public List<Mutator> getActiveMutators()
        {
            List<Mutator> activeMutators = new List<Mutator>();

            for (int i = 0; i < mutators.Length; i++)
            {
                if (mutators[i].IsActive)
                {
                    activeMutators.Add(mutators[i]);
                }
            }

            return activeMutators;
        }

        /// <summary>
        /// Returns the internal array itself, so changes to its entries change this object's state.
        /// </summary>
        public Mutator[] getAllMutators()
        {
            return mutators;
        }

        public static string getName(MutatorType type)
        {
            switch (type)
            {
                case MutatorType.BouncyBullets:
                    return "Bouncy bullets";
                case MutatorType.HighVelocityGuns:
                    return "High velocity guns";
                case MutatorType.InvisiblePlayers:
                    return "Invisible players";
                case MutatorType.InvisibleTerrain:
                    return "Invisible terrain";
                case MutatorType.KingOfTheHill:
                    return "King of the hill";
                case MutatorType.OneShotKills:
                    return "One shot kills";
                case MutatorType.RandomFireRate:
                    return "Random fire rate";
                case MutatorType.ReverseGravity:
                    return "Reverse gravity";
                case MutatorType.RocketMatch:
                    return "Rocket match";
                case MutatorType.VampireMode:
                    return "Vampire mode";
            }
            // Reached for any value without a case above.
            return "Unknown";
        }
    }
}
