/*
 * Runs the pause screen: a score widget, a title and button hints shown while the game is paused.
 * Construction sets the global paused flag and lowers the music to 0.3, and destroy clears the
 * flag and restores full volume. Each update reads the controller of every ship in the current
 * world. Start resumes, B hands back a confirmation box, and X hands back the options state. When
 * this state is on top again after the box, a yes answer sets the game-ending flag and closes the
 * pause.
 */
using InsaneGame4.Menu;
using InsaneGame4.Transition;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using InsaneGame4.Input;
using InsaneGame4.WorldObjects;
using InsaneGame4.ContentManagement;
using Microsoft.Xna.Framework.GamerServices;

namespace InsaneGame4.GameStates
{
    class PauseState : GameState
    {
        MenuTextBox pause;
        MenuTextBox instructions;
        PlayerScoreWidget scoreWidget;

        bool askedForEndConfirmation;
        ConfirmBoxState endConfirmation;

        /// <summary>
        /// Set once options have been opened, because opening them raised the music to 1. After
        /// that, every update lowers the volume back to 0.3.
        /// </summary>
        bool changedVolume = false;

        public override string Name()
        {
            return "PauseState";
        }

        public PauseState()
        {
            blockDraw = false;
            scoreWidget = new PlayerScoreWidget(true);
            pause = new MenuTextBox(new Vector2(640, 144), "Paused", Vector2.Zero, Color.White, "bigfont", 0);
            instructions = new MenuTextBox(new Vector2(640, 590), "#pic:X_button_i# Options    #pic:B_button_i# Exit game", Vector2.Zero, Color.Gray, "font", 0);
            transitionTimer = new TransitionTimer(0.4);
            Globals.get().BooleanStates.GamePaused = true;
            MusicManager.setDesiredVolume(0.3f);
        }

        public override void destroy()
        {
            pause.destroy();
            instructions.destroy();
            scoreWidget.destroy();
            transitionTimer.setState(TransitionState.Inactive);
            Globals.get().BooleanStates.GamePaused = false;
            MusicManager.setDesiredVolume(1);
        }

        public override GameState update(double seconds, bool isTopScreen)
        {
            timer += seconds;

            transitionTimer.update(seconds);

            if (changedVolume)
            {
                MusicManager.setDesiredVolume(0.3f);
            }

            switch (CurrentTransitionState)
            {
                case TransitionState.TransitionOn:
                case TransitionState.Active:
                    // The saved answer is only read once this state is on top again, which means
                    // the box has closed. A No answer (0) just clears the flag, and the pause
                    // carries on.
                    if (askedForEndConfirmation)
                    {
                        if (isTopScreen)
                        {
                            askedForEndConfirmation = false;
                            if (endConfirmation.getResult() == 1)
                            {
                                Globals.get().BooleanStates.GameEndingFromPause = true;
                                destroy();
                                return null;
                            }
                        }
                    }

                    // Input comes only from controllers attached to ships in the current world.
                    // Each entry is cast to Ship, so every element of Ships must be a Ship.
                    for (int i = 0; i < Globals.get().WorldInfo.CurrentWorld.Ships.Count; i++)
                    {
                        XboxController controller = ((Ship)Globals.get().WorldInfo.CurrentWorld.Ships[i]).Controller;
                        // Start resumes the game and ends the loop, so a B or X press on the
                        // same frame is not handled after destroy has run.
                        if (controller.Start.JustPressed)
                        {
                            destroy();
                            break;
                        }
                        if (controller.B.JustPressed)
                        {
                            askedForEndConfirmation = true;
                            endConfirmation = new ConfirmBoxState("End the game and go back\nto the main menu?", false, true, true);
                            // The box is kept in endConfirmation so its answer can be read on a
                            // later update. Returning here skips the widget updates for this
                            // frame.
                            return endConfirmation;
                        }
                        if (controller.X.JustPressed)
                        {
                            MusicManager.setDesiredVolume(1.0f);
                            changedVolume = true;
                            // The options state opens with music at full volume. changedVolume
                            // then makes later pause updates lower it again.
                            return new GameOptionsState(false);
                        }
                    }
                    break;
            }

            pause.update(seconds);
            instructions.update(seconds);
            scoreWidget.update(seconds);
            return null;
        }

        public override void draw(SpriteBatch spriteBatch)
        {
            scoreWidget.draw(spriteBatch);
            pause.draw(spriteBatch);
            instructions.draw(spriteBatch);
        }

        public override void drawSimulation(SpriteBatch spriteBatch)
        {

        }
    }
}
