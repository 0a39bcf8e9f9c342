using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using InsaneGame4.AI;
using InsaneGame4.GameData;
using InsaneGame4.GameStates;
using InsaneGame4.Transition;
using InsaneGame4.Tutorial;
using InsaneGame4.WorldObjects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace InsaneGame4.Tests
{
    /// <summary>
    /// Playing the tutorial through the pad: what each lesson is about, and a pilot that wins a
    /// round by shooting the AI ship.
    /// </summary>
    static class TutorialPlay
    {
        public static readonly Dictionary<TutorialType, PowerupType> PowerupOf = new Dictionary<TutorialType, PowerupType>
        {
            { TutorialType.Ramming, PowerupType.TouchKill }, { TutorialType.Drill, PowerupType.Drill },
            { TutorialType.DoubleFire, PowerupType.DoubleFireRate }, { TutorialType.SlowTime, PowerupType.TimeSlow },
            { TutorialType.Shotgun, PowerupType.Shotgun }, { TutorialType.Rockets, PowerupType.Laser },
        };

        public static readonly Dictionary<TutorialType, MutatorType> GameModeOf = new Dictionary<TutorialType, MutatorType>
        {
            { TutorialType.OneShot, MutatorType.OneShotKills }, { TutorialType.Bouncy, MutatorType.BouncyBullets },
            { TutorialType.ReverseGravity, MutatorType.ReverseGravity }, { TutorialType.InvisiblePlayers, MutatorType.InvisiblePlayers },
            { TutorialType.RandomFireRate, MutatorType.RandomFireRate }, { TutorialType.HighVelocityGuns, MutatorType.HighVelocityGuns },
            { TutorialType.KingOfTheHill, MutatorType.KingOfTheHill }, { TutorialType.VampireMode, MutatorType.VampireMode },
            { TutorialType.RocketMatch, MutatorType.RocketMatch }, { TutorialType.InvisibleTerrain, MutatorType.InvisibleTerrain },
        };

        /// <summary>
        /// The screens, top first, read on the game thread (inside a call or an until condition).
        /// </summary>
        public static Stack<GameState> states(GameDriver game)
        {
            return (Stack<GameState>)typeof(Game1).GetField("gameStates", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.Game1);
        }

        public static GameState top(GameDriver game)
        {
            return states(game).Count > 0 ? states(game).Peek() : null;
        }

        /// <summary>
        /// Whether the screen on top is of the given kind, open and past its first seconds.
        /// </summary>
        public static bool openFor<T>(GameDriver game, double seconds) where T : GameState
        {
            GameState state = top(game);
            return state is T && state.CurrentTransitionState == TransitionState.Active
                && (double)typeof(GameState).GetField("timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(state) > seconds;
        }

        /// <summary>
        /// From the main menu in trial mode, where the cursor starts on Learn to play: A, then the opener readies and starts in the lobby.
        /// </summary>
        public static void startTutorial(GameDriver game)
        {
            game.press(Buttons.A);
            game.waitFor<PlayerSelectState3>();
            game.press(Buttons.A);
            game.press(Buttons.A);
        }

        /// <summary>
        /// Waits for the round's tip to take input (2 s) and closes it with A; returns its lesson.
        /// </summary>
        public static TutorialObject closeTip(GameDriver game)
        {
            game.waitFor<TutorialState>();
            TutorialObject lesson = game.call(() => Globals.get().TutorialManager.getCurrentTutorial());
            Assert.True(game.until(() => openFor<TutorialState>(game, 2), 120));
            game.press(Buttons.A);
            Assert.True(game.until(() => top(game) is GameplayState, 120));
            return lesson;
        }

        /// <summary>
        /// The pad's ship holds still and fires along the x axis; the AI ship is held in that line
        /// of fire (or on the ship, when it rams) until the game ends the round.
        /// </summary>
        public static void winRound(GameDriver game)
        {
            Assert.True(game.until(() =>
            {
                if (top(game) is EndGameState)
                    return true;
                List<Ship> ships = Globals.get().WorldInfo.CurrentWorld.Ships.Cast<Ship>().ToList();
                Ship pilot = ships.First(s => !(s.Controller is AIController));
                Ship ai = ships.First(s => s.Controller is AIController);
                Vector2 aim = new Vector2(Math.Sign(Globals.get().WorldInfo.WorldBoundaryVector.X * 0.5f - pilot.Position.X), 0);
                pilot.Velocity = Vector2.Zero;
                ai.Velocity = Vector2.Zero;
                ai.Position = pilot.Position + aim * (pilot.CurrentPowerup == PowerupType.TouchKill ? 0 : 70);
                game.Pad.setRightStick(aim);
                return false;
            }, 300), "the round did not end");
            game.call(() => game.Pad.setRightStick(Vector2.Zero));
        }

        /// <summary>
        /// Presses A on the round's score screen once it takes input.
        /// </summary>
        public static void continueFromScores(GameDriver game)
        {
            Assert.True(game.until(() => openFor<EndGameState>(game, 4), 120));
            game.press(Buttons.A);
        }
    }
}
