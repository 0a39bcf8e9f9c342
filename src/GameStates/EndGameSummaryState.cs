/*
 * Shows the results screen after a game. It ranks players by score, draws each ship with its
 * points, animates a winner or draw message, and runs a particle show in a fresh World with two
 * gravity sources. The constructor sorts player indexes once into playerScoreOrder, and update and
 * draw then read it from the highest end. In the trial tutorial, the first update hands over once
 * to TutorialTrialEndState. After four seconds, X or B starts the exit, and once the transition
 * ends update returns either a new GameplayState with scores reset or the main menu.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InsaneGame4.Transition;
using InsaneGame4.Menu;
using InsaneGame4.ContentManagement;
using InsaneGame4.WorldObjects;
using InsaneGame4.Input;
using Microsoft.Xna.Framework.GamerServices;
    
namespace InsaneGame4.GameStates
{
    public class EndGameSummaryState : GameState
    {
        public override string Name()
        {
            return "EndGameSummaryState";
        }

        MenuTextBox playAgain;

        MenuTextBox generatingTerrain;

        /// <summary>
        /// Set by X before destroy. It makes the Inactive branch of update start a new game instead
        /// of returning to the menu, and lets destroy decide about the terrain message.
        /// </summary>
        bool playingAgain;

        ParticleTimer particleTimer;

        /// <summary>
        /// True when no trial upsell is pending. It starts false only when trial mode and tutorial
        /// mode are both on.
        /// </summary>
        bool shownTutorialTrialEndState;

        /// <summary>
        /// Player indexes in ascending score order, so the last entry is the leader and equal
        /// scores sit next to each other.
        /// </summary>
        int[] playerScoreOrder;

        public EndGameSummaryState()
        {
            transitionTimer = new TransitionTimer(0.4);

            playerScoreOrder = new int[Globals.get().CurrentGameInfo.PlayerData.Count];
            for (int i = 0; i < playerScoreOrder.Length; ++i)
            {
                playerScoreOrder[i] = i;
            }

            // Bubble sort by score, ascending. Swapping only on a strictly greater score keeps
            // equal scores in index order, e.g. scores {5, 2, 5} give the order {1, 0, 2}.
            for (int i = 0; i < playerScoreOrder.Length; ++i)
            {
                for (int j = 0; j < playerScoreOrder.Length - 1; ++j)
                {
                    int score = Globals.get().CurrentGameInfo.getPlayerData(playerScoreOrder[j]).Score;
                    int nextScore = Globals.get().CurrentGameInfo.getPlayerData(playerScoreOrder[j + 1]).Score;
                    if (score > nextScore)
                    {
                        int temp = playerScoreOrder[j];
                        playerScoreOrder[j] = playerScoreOrder[j + 1];
                        playerScoreOrder[j + 1] = temp;
                    }
                }
            }

            MusicManager.startSong("endgame");

            playAgain = new MenuTextBox(new Vector2(960, 612), "#pic:X_button# Play again   #pic:B_button# Back to menu", Vector2.Zero, Color.Gray, "font", 4);

            particleTimer = new ParticleTimer(0.1, 0.4);

            // Replaces the current world with an empty one for the celebration, then adds gravity
            // sources at (320, 480) and (960, 240) to it.
            Globals.get().WorldInfo.NextWorld = new World();
            Globals.get().WorldInfo.switchToNextWorld();
            Globals.get().WorldInfo.CurrentWorld.addGravitySource(new GravitySource(new Vector2(320, 480), 2000, Globals.get().WorldInfo.CurrentWorld));
            Globals.get().WorldInfo.CurrentWorld.addGravitySource(new GravitySource(new Vector2(960, 240), 2000, Globals.get().WorldInfo.CurrentWorld));

            // Opening burst of 200 particles in the colour of the leading player's ship.
            Globals.get().WorldInfo.CurrentWorld.createParticles(200, new Vector2(384, 144), Vector2.Zero, 500, Globals.get().ShipInfo.getShipColour(Globals.get().CurrentGameInfo.getPlayerData(playerScoreOrder[playerScoreOrder.Length - 1]).ShipIndex), 4.0);

            Globals.get().BackgroundTerrain.setColourCycling(true);

            if (!Guide.IsTrialMode ||
                !Globals.get().CurrentGameInfo.IsTutorialMode)
            {
                shownTutorialTrialEndState = true;
            }

            // Centred in the world and kept disabled here. destroy resets it only when the next
            // game will have terrain.
            generatingTerrain = new MenuTextBox(Globals.get().WorldInfo.WorldBoundaryVector * 0.5f, "Generating random terrain...", Vector2.Zero, Color.Gray, "bigfont", 0);
            generatingTerrain.disable();
        }

        /// <summary>
        /// Called from update on X or B to begin leaving. update picks the next state once
        /// CurrentTransitionState reaches Inactive.
        /// </summary>
        public override void destroy()
        {
            transitionTimer.destroy();
            playAgain.destroy(0);

            // The terrain message is reset only for a non-tutorial replay whose settings have
            // terrain.
            if (playingAgain && !Globals.get().CurrentGameInfo.IsTutorialMode &&
                Globals.get().CurrentGameInfo.CurrentGameSettings.HasTerrain)
            {
                generatingTerrain.reset();
            }
        }

        public override GameState update(double seconds, bool isTopScreen)
        {
            timer += seconds;
            transitionTimer.update(seconds);

            // The flag is set before returning, so the upsell state is returned at most once.
            if (!shownTutorialTrialEndState)
            {
                shownTutorialTrialEndState = true;
                return new TutorialTrialEndState();
            }

            switch (CurrentTransitionState)
            {
                case TransitionState.Active:
                    for (int i = 0; i < Globals.get().Controllers.Length; ++i)
                    {
                        XboxController c = Globals.get().Controllers[i];
                        // Both buttons are ignored until timer reaches 4 seconds and act only
                        // while this is the top screen. Every controller is checked, so any player
                        // can choose.
                        if (c.X.JustPressed && timer >= 4)
                        {
                            if (isTopScreen)
                            {
                                playingAgain = true;
                                destroy();
                            }
                        }

                        if (c.B.JustPressed && timer >= 4)
                        {
                            if (isTopScreen)
                            {
                                destroy();
                            }
                        }
                    }

                    Globals.get().InsaneParameters.applyControls(Globals.get().Controllers);
                    break;
                // Reached after the exit transition. playingAgain decides which state replaces
                // this one.
                case TransitionState.Inactive:
                    if (playingAgain)
                    {
                        // A replay keeps the same players and settings but clears rounds played,
                        // every player's scores and the tutorial progress.
                        Globals.get().CurrentGameInfo.NumRoundsPlayed = 0;
                        for (int i = 0; i < Globals.get().CurrentGameInfo.PlayerData.Count; ++i)
                        {
                            Globals.get().CurrentGameInfo.getPlayerData(i).resetScores();                            
                        }

                        Globals.get().TutorialManager.reset();

                        MusicManager.startSong("ingame");
                        return new GameplayState();
                    }
                    else
                    {
                        return new MainMenuState(false);
                    }
                default:
                    break;
            }

            // particleTimer gives the number of bursts for this frame's elapsed time. Each burst
            // is 15 particles at a random point in the world.
            int numParticlesToEmit = particleTimer.numParticlesToEmit(seconds);
            for (int i = 0; i < numParticlesToEmit; ++i)
            {
                Color particleColour = Color.Lerp(Globals.get().ShipInfo.getShipColour(Globals.get().CurrentGameInfo.getPlayerData(playerScoreOrder[playerScoreOrder.Length - 1]).ShipIndex), Color.White, Util.getRandomFloat(0.5f));
                // Equal top two scores mean a draw, so bursts take random colours instead of the
                // leader's.
                if (Globals.get().CurrentGameInfo.getPlayerData(playerScoreOrder[playerScoreOrder.Length - 1]).Score == Globals.get().CurrentGameInfo.getPlayerData(playerScoreOrder[playerScoreOrder.Length - 2]).Score)
                {
                    particleColour = Util.getRandomColour();
                }
                Globals.get().WorldInfo.CurrentWorld.createParticles(15, Globals.get().WorldInfo.getRandomVectorWithinWorld(), Vector2.Zero, 400, particleColour, 3.0);
            }

            // Advances only the world's particles, not a full world update.
            Globals.get().WorldInfo.CurrentWorld.updateParticlesOnly(seconds);
            playAgain.update(seconds);
            generatingTerrain.update(seconds);

            return null;
        }

        public override void draw(SpriteBatch spriteBatch)
        {
            Globals.get().WorldInfo.CurrentWorld.draw(spriteBatch);

            SpriteFont victoryFont = MediaStore.getFont("bigfont");
            Texture2D shipTexture;
            string result;

            // Ships are spaced 256 apart and centred on x = 640, because the first += 256 puts the
            // first ship at 768 - n*128. For example, with 3 players the ships sit at 384, 640 and
            // 896.
            Vector2 position = new Vector2(512 - playerScoreOrder.Length * 128, 288);

            playAgain.draw(spriteBatch);

            // Walks from the highest score down, grouping equal scores. Starting lastScore at -1
            // makes the first player open group 1, and each later change of score opens a new
            // group 36 lower.
            int lastScore = -1;
            int numEqualScore = 1;
            int playerGroupNum = 0;
            for (int i = playerScoreOrder.Length - 1; i >= 0; --i)
            {
                position.X += 256;
                int currentPlayerScore = Globals.get().CurrentGameInfo.getPlayerData(playerScoreOrder[i]).Score;
                if (currentPlayerScore == lastScore)
                {
                    numEqualScore++;
                }
                else
                {
                    // The top group has just ended, so its size is known. One player means the
                    // winner is at i + 1, the last player of that group; several mean a draw. The
                    // text then pushes the remaining rows a further 72 down.
                    if (playerGroupNum == 1)
                    {
                        result = "";
                        Color c;

                        if (numEqualScore == 1)
                        {
                            result = string.Format("{0} player wins!", Globals.get().ShipInfo.getShipColourName(Globals.get().CurrentGameInfo.getPlayerData(playerScoreOrder[i + 1]).ShipIndex));
                            c = Color.Lerp(Globals.get().ShipInfo.getShipColour(Globals.get().CurrentGameInfo.getPlayerData(playerScoreOrder[i + 1]).ShipIndex), Color.White, Util.getRandomFloat(0.5f));
                        }
                        else
                        {
                            result = "It's a draw!";
                            c = Util.getRandomColour();
                        }

                        switch (CurrentTransitionState)
                        {
                            case TransitionState.TransitionOn:
                            case TransitionState.TransitionOff:
                                // During transitions, the colour is scaled by a factor derived
                                // from the transition timer.
                                c *= (float)Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.5, 1.0);
                                break;
                            default:
                                break;
                        }

                        // Centres the text over the top group. Its first ship is at 768 - n*128,
                        // and a group of k ships spans (k - 1)*256, so a single winner among 3
                        // players gets x = 384.
                        Vector2 victoryTextPosition = new Vector2(768 - playerScoreOrder.Length * 128 + (numEqualScore - 1) * 128, 144);
                        // The text swings up to 36 degrees either way at 1.5 Hz, and its scale
                        // pulses between 0.6 and 1.4 about every 3.3 seconds.
                        spriteBatch.DrawString(victoryFont, result, victoryTextPosition, c, (float)Math.Sin(timer * MathHelper.TwoPi * 1.5) * MathHelper.PiOver4 * 0.8f, victoryFont.MeasureString(result) * 0.5f, 1.0f + (float)Math.Sin(timer * MathHelper.TwoPi * 0.3f) * 0.4f, SpriteEffects.None, 0);

                        position.Y += 72;
                    }
                    
                    playerGroupNum++;
                    numEqualScore = 1;

                    position.Y += 36;
                }

                lastScore = Globals.get().CurrentGameInfo.getPlayerData(playerScoreOrder[i]).Score;

                // Top-group ships are drawn at three times size and the second group at 1.5; all
                // others stay at 1.
                float placeScale = 1.0f;
                if (playerGroupNum == 1)
                {
                    placeScale = 3;
                }
                else if (playerGroupNum == 2)
                {
                    placeScale = 1.5f;
                }

                float dyOffset = 0;
                Vector2 scale = new Vector2();
                // Top-group ships squash and bounce. With A as the fast phase and E = 0.5 -
                // 0.5cos(slower phase) in 0..1, X is 1 + (1 - cos A)E/4, Y is 1 + cos A·E/4, and
                // the offset is -cos A·E·5·placeScale. The small i terms keep the ships out of
                // step.
                if (playerGroupNum == 1)
                {
                    scale.X = 1.0f + (1.0f - (float)Math.Cos(i + timer * MathHelper.TwoPi * (2.0f + (3 - i) * 0.025))) * (0.5f - 0.5f * (float)Math.Cos(i * 0.5f + timer * MathHelper.TwoPi * (1.0f + (3 - i) * 0.025))) * 0.25f;
                    scale.Y = 1.0f + (0.0f + (float)Math.Cos(i + timer * MathHelper.TwoPi * (2.0f + (3 - i) * 0.025))) * (0.5f - 0.5f * (float)Math.Cos(i * 0.5f + timer * MathHelper.TwoPi * (1.0f + (3 - i) * 0.025))) * 0.25f;
                    dyOffset = (0.0f - (float)Math.Cos(i + timer * MathHelper.TwoPi * (2.0f + (3 - i) * 0.025))) * (0.5f - 0.5f * (float)Math.Cos(i * 0.5f + timer * MathHelper.TwoPi * (1.0f + (3 - i) * 0.025))) * 5 * placeScale;
                }
                else
                {
                    // Other ships breathe slowly. X = 1 + sin²/4 and Y = 1 + cos²/4 of the same
                    // phase, so one stretches as the other shrinks, with a vertical offset of
                    // -2.5·cos²·placeScale.
                    scale.X = 1.0f + (float)Math.Sin(i + timer * MathHelper.TwoPi * (0.2 + i * 0.025)) * 0.5f * ((float)Math.Sin(i + timer * MathHelper.TwoPi * (0.2 + i * 0.025)) * 0.5f);
                    scale.Y = 1.0f + (float)Math.Cos(i + timer * MathHelper.TwoPi * (0.2 + i * 0.025)) * 0.5f * ((float)Math.Cos(i + timer * MathHelper.TwoPi * (0.2 + i * 0.025)) * 0.5f);
                    dyOffset = 0.0f - (float)Math.Cos(i + timer * MathHelper.TwoPi * (0.2 + i * 0.025)) * 0.5f * ((float)Math.Cos(i + timer * MathHelper.TwoPi * (0.2 + i * 0.025)) * 5 * placeScale);
                }
                
                // Applied after the wobble, so placeScale enlarges the whole animated shape.
                scale *= placeScale;
                shipTexture = Globals.get().ShipInfo.getShipTexture(Globals.get().CurrentGameInfo.getPlayerData(playerScoreOrder[i]).ShipIndex);
                spriteBatch.Draw(shipTexture, position + new Vector2(0, dyOffset), null,
                    Globals.get().ShipInfo.getShipColour(Globals.get().CurrentGameInfo.getPlayerData(playerScoreOrder[i]).ShipIndex),
                    0, Util.textureCentre(shipTexture), scale, SpriteEffects.None, 0);

                // Singular only for exactly 1, so a score of 0 shows "0 points".
                result = Globals.get().CurrentGameInfo.getPlayerData(playerScoreOrder[i]).Score.ToString() +
                    " point" + (Globals.get().CurrentGameInfo.getPlayerData(playerScoreOrder[i]).Score == 1 ? "" : "s");
                spriteBatch.DrawString(victoryFont, result, position + new Vector2(0, 72), Color.White, 0, victoryFont.MeasureString(result) * 0.5f, 1.0f, SpriteEffects.None, 0);
            }

            // Still being in group 1 after the loop means every player had the same score, so the
            // in-loop text never ran. numEqualScore is n here, which puts this draw text at x =
            // 640.
            if (playerGroupNum == 1)
            {
                string victory = "It's a draw!";

                Color c = Util.getRandomColour();

                switch (CurrentTransitionState)
                {
                    case TransitionState.TransitionOn:
                    case TransitionState.TransitionOff:
                        c *= (float)Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.5, 1.0);
                        break;
                    default:
                        break;
                }

                Vector2 victoryTextPosition = new Vector2(768 - playerScoreOrder.Length * 128 + (numEqualScore - 1) * 128, 144);
                spriteBatch.DrawString(victoryFont, victory, victoryTextPosition, c, (float)Math.Sin(timer * MathHelper.TwoPi * 1.5) * MathHelper.PiOver4 * 0.8f, victoryFont.MeasureString(victory) * 0.5f, 1.0f + (float)Math.Sin(timer * MathHelper.TwoPi * 0.3f) * 0.4f, SpriteEffects.None, 0);
            }

            // Fades to black during the exit; the alpha is 1 minus the normalised transition
            // timer.
            if (transitionTimer.State == TransitionState.TransitionOff)
            {
                spriteBatch.Draw(MediaStore.getTexture2D("lineblank"), new Rectangle(0, 0, 1280, 720), null, Color.Black * (1.0f - (float)transitionTimer.NormalisedTransitionTimer), 0, Vector2.Zero, SpriteEffects.None, 1);            
            }

            generatingTerrain.draw(spriteBatch);
        }

        public override void drawSimulation(SpriteBatch spriteBatch)
        {
            Globals.get().WorldInfo.CurrentWorld.drawSimulation(spriteBatch);
        }
    }
}
