/*
 * Shows the end-of-round screen: the winner's name in their ship colour, or "Draw", plus the score
 * table and a button prompt. It decides whether the whole game is over by comparing the top score
 * with the kill limit and the rounds played with the round limit. Input is ignored for the first
 * four seconds. After that, A sets a global flag for either the next round or the end summary.
 * Mid-game, B opens a confirmation box, whose result is read on a later update once this state is
 * on top again. destroy starts a short fade-out, shows a terrain-generation message when the next
 * round has terrain, and restores the music volume that the constructor halved.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using InsaneGame4.Transition;
using InsaneGame4.Menu;
using InsaneGame4.Input;
using InsaneGame4.GameData;
using InsaneGame4.ContentManagement;

namespace InsaneGame4.GameStates
{
    public class EndGameState : GameState
    {
        MenuTextBox congratulations;
        MenuTextBox playAgain;
        MenuTextBox generatingTerrain;

        PlayerScoreWidget scoreWidget;

        bool endOfGame;
        bool askedForEndConfirmation;

        ConfirmBoxState endConfirmation;

        public override string Name()
        {
            return "EndGameState";
        }

        public EndGameState()
        {
            blockDraw = false;
            blockUpdate = false;

            // Starts a two-second fade-in immediately. destroy later shortens this to 0.4 seconds
            // for the fade-out.
            transitionTimer = new TransitionTimer(2);

            // Building the widget adds this round's point to the winner, so it must come before
            // the score scan below.
            scoreWidget = new PlayerScoreWidget(false);

            string winText;
            Color winTextColour;

            // RoundWinner is a player index. A negative value means nobody won the round, which is
            // shown as a draw.
            if (Globals.get().CurrentRoundInfo.RoundWinner >= 0)
            {
                winText = String.Format("{0} player wins!", Globals.get().ShipInfo.getShipColourName(Globals.get().CurrentGameInfo.PlayerData[Globals.get().CurrentRoundInfo.RoundWinner].ShipIndex));
                winTextColour = Globals.get().ShipInfo.getShipColour(Globals.get().CurrentGameInfo.PlayerData[Globals.get().CurrentRoundInfo.RoundWinner].ShipIndex);
            }
            else
            {
                winText = "Draw";
                winTextColour = Color.Gray;
            }

            congratulations = new MenuTextBox(new Vector2(640, 144), winText, Vector2.Zero, winTextColour, "bigfont", 0.2);

            // Because the widget above has already credited the winner, this scan sees updated
            // totals. For example, a winner moving from 4 to 5 points against a kill limit of 5
            // ends the game here.
            int highestScore = 0;
            for (int index = 0; index < Globals.get().CurrentRoundInfo.PlayerData.Count; index++)
            {
                int score = Globals.get().CurrentGameInfo.getPlayerData(index).Score;
                if (score > highestScore)
                {
                    highestScore = score;
                }
            }

            // A limit of -1 means no limit. Reaching either limit ends the game.
            if (Globals.get().CurrentGameInfo.CurrentGameSettings.getKillLimit() > -1 &&
                highestScore >= Globals.get().CurrentGameInfo.CurrentGameSettings.getKillLimit())
            {
                endOfGame = true;
            }

            if (Globals.get().CurrentGameInfo.CurrentGameSettings.getRoundLimit() > -1 &&
                Globals.get().CurrentGameInfo.NumRoundsPlayed >= Globals.get().CurrentGameInfo.CurrentGameSettings.getRoundLimit())
            {
                endOfGame = true;
            }

            // At the end of the game only A is offered, and B is ignored in update.
            if (endOfGame)
            {
                playAgain = new MenuTextBox(new Vector2(640, 590), "#pic:A_button# Continue...", Vector2.Zero, Color.Gray, "font", 4);
            }
            else
            {
                playAgain = new MenuTextBox(new Vector2(640, 590), "#pic:B_button# Exit game    #pic:A_button# Next round", Vector2.Zero, Color.Gray, "font", 4);
            }

            // The message is centred on the world and starts disabled. destroy resets it only when
            // the next round needs terrain.
            generatingTerrain = new MenuTextBox(Globals.get().WorldInfo.WorldBoundaryVector * 0.5f, "Generating random terrain...", Vector2.Zero, Color.Gray, "bigfont", 0);
            generatingTerrain.disable();

            // Halves the music volume while this screen is up. destroy restores it to 1.0.
            MusicManager.setDesiredVolume(0.5f);
        }

        public override void destroy()
        {
            // Setting the maximum to 0.4 clamps the fully faded-in timer from 2 down to 0.4.
            // TransitionOff then counts down from there, so the fade-out lasts 0.4 seconds.
            transitionTimer.setMaximum(0.4);
            transitionTimer.destroy();

            congratulations.destroy(0);
            playAgain.destroy(0);
            scoreWidget.destroy();

            // update sets this flag just before calling destroy, so the terrain message appears
            // only when moving on to another round.
            if (Globals.get().BooleanStates.GameStartingNewRound)
            {
                if ((Globals.get().CurrentGameInfo.IsTutorialMode && Globals.get().TutorialManager.nextTutorialHasTerrain()) ||
                    Globals.get().CurrentGameInfo.CurrentGameSettings.HasTerrain)
                {
                    generatingTerrain.reset();
                }
            }

            MusicManager.setDesiredVolume(1.0f);
        }

        public override GameState update(double seconds, bool isTopScreen)
        {
            timer += seconds;

            transitionTimer.update(seconds);

            switch (CurrentTransitionState)
            {
                case TransitionState.Active:
                    // The confirmation box was returned from an earlier update. isTopScreen being
                    // true again means it has closed and its result can be read. A result of 1
                    // ends the game, and the break leaves the switch without reading controllers.
                    if (askedForEndConfirmation == true)
                    {
                        if (isTopScreen == true)
                        {
                            askedForEndConfirmation = false;

                            if (endConfirmation.getResult() == 1)
                            {
                                Globals.get().BooleanStates.GameEndingFromEndGame = true;

                                this.destroy();
                                break;
                            }
                        }
                    }

                    // The timer counts seconds of updates, so button presses are ignored for the
                    // first four seconds.
                    if (CurrentTransitionState == TransitionState.Active && timer >= 4)
                    {
                        // Every controller is checked in order. The first one with a fresh A or B
                        // press is acted on, and that ends the loop for this frame.
                        for (int controllerIndex = 0; controllerIndex < Globals.get().Controllers.Length; controllerIndex++)
                        {
                            XboxController controller = Globals.get().Controllers[controllerIndex];

                            if (controller.A.JustPressed)
                            {
                                if (endOfGame)
                                {
                                    Globals.get().BooleanStates.GameEndingToEndSummary = true;
                                }
                                else
                                {
                                    Globals.get().BooleanStates.GameStartingNewRound = true;
                                }

                                this.destroy();
                                break;
                            }
                            if (controller.B.JustPressed)
                            {
                                if (endOfGame)
                                {
                                    // At the end of the game B does nothing. This break leaves the
                                    // controller loop, so later controllers are not checked this
                                    // frame.
                                    break;
                                }
                                else
                                {
                                    askedForEndConfirmation = true;

                                    endConfirmation = new ConfirmBoxState("End the game and go back\nto the main menu?", false, false, true);

                                    // Returning here skips the widget updates below for this
                                    // frame.
                                    return endConfirmation;
                                }
                            }
                        }
                    }
                    break;

                case TransitionState.TransitionOff:
                    break;

                case TransitionState.Inactive:
                    break;
            }

            scoreWidget.update(seconds);
            congratulations.update(seconds);
            playAgain.update(seconds);

            generatingTerrain.update(seconds);

            // A null result means this update opened no new state.
            return null;
        }

        public override void draw(SpriteBatch spriteBatch)
        {
            scoreWidget.draw(spriteBatch);
            congratulations.draw(spriteBatch);
            playAgain.draw(spriteBatch);

            // Drawn only while fading out toward a round with terrain. The black overlay's alpha
            // is 1 minus the normalised timer, which counts down from 0.4 to 0. So the screen goes
            // from clear at the start (0.4/0.4 gives alpha 0) to black at the end, with alpha 0.5
            // halfway.
            if (Globals.get().BooleanStates.GameStartingNewRound == true && transitionTimer.State == TransitionState.TransitionOff)
            {
                if ((Globals.get().CurrentGameInfo.IsTutorialMode && Globals.get().TutorialManager.nextTutorialHasTerrain()) || 
                    Globals.get().CurrentGameInfo.CurrentGameSettings.HasTerrain)
                {
                    // The rectangle covers the whole 1280 by 720 layout that the screen positions
                    // here assume.
                    spriteBatch.Draw(MediaStore.getTexture2D("lineblank"), new Rectangle(0, 0, 1280, 720), null, Color.Black * (1.0f - (float)transitionTimer.NormalisedTransitionTimer), 0, Vector2.Zero, SpriteEffects.None, 1.0f);

                    generatingTerrain.draw(spriteBatch);
                }
            }
        }

        public override void drawSimulation(SpriteBatch spriteBatch)
        {
            ;
        }
    }
}
