/*
 * Shows a tutorial overlay built from a TutorialObject: a tip text box, a centred row of images
 * and a "Continue" prompt, drawn over a half-transparent black screen. The constructor builds
 * every box only when a tutorial object is given; with null, update and draw do nothing. update
 * waits two seconds in the Active state, then lets the A button on any ship's controller start the
 * fade-out of the overlay and its boxes. update always returns null, so this state never hands
 * over to another state itself.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InsaneGame4.Transition;
using InsaneGame4.GameData;
using InsaneGame4.Menu;
using InsaneGame4.ContentManagement;
using InsaneGame4.WorldObjects;

namespace InsaneGame4.GameStates
{
    /// <summary>
    /// Overlay state that displays one tutorial tip until a player presses A.
    /// </summary>
    public class TutorialState : GameState
    {
        /// <summary>
        /// Image boxes are built one per image name, in the tutorial object's order.
        /// </summary>
        private List<MenuImageBox> imageBorders;
        private MenuTextBox tip;
        private MenuTextBox continuePlaying;

        private Tutorial.TutorialObject tutorialObject;

        public override string Name()
        {
            return "TutorialState";
        }

        public TutorialState(Tutorial.TutorialObject tutorialObject)
        {
            blockDraw = false;
            // One-second fade shared by the dark backdrop and the wait for input.
            transitionTimer = new TransitionTimer(1.0);

            this.tutorialObject = tutorialObject;
            if (tutorialObject != null)
            {
                tip = new MenuTextBox(new Vector2(640, 400), tutorialObject.Text, new Vector2(20, 20), Color.White, "bigfont", 0.6);
                imageBorders = new List<MenuImageBox>();
                for (int i = 0; i < tutorialObject.Images.Count; i++)
                {
                    // Images are spaced 150 pixels apart and centred on x = 640: with three
                    // images, i = 0, 1, 2 gives x = 490, 640, 790. Each box starts 0.1 seconds
                    // after the previous one, so they appear in turn.
                    imageBorders.Add(new MenuImageBox(new Vector2(640 + 150 * i - 75 * (tutorialObject.Images.Count - 1), 200), MediaStore.getTexture2D(tutorialObject.Images[i]), Color.Gray, 0.1 * i));
                }
                // The "#pic:A_button#" token is replaced by the button texture inside
                // MenuTextBox.resetText.
                continuePlaying = new MenuTextBox(new Vector2(640, 600), "#pic:A_button# Continue...", Vector2.Zero, Color.Gray, "font", 2.0);

                // Marks the trial tutorial as played as soon as a real tutorial is built, not when
                // it is dismissed.
                Globals.get().BooleanStates.PlayedTrialTutorial = true;
            }
        }

        public override void destroy()
        {
            transitionTimer.destroy();
            tip.destroy();
            continuePlaying.destroy();
            for (int i = 0; i < imageBorders.Count; i++)
            {
                imageBorders[i].destroy();
            }
        }

        public override GameState update(double seconds, bool isTopScreen)
        {
            // With no tutorial, the transition is forced inactive at once so the overlay has
            // nothing to show.
            if (tutorialObject == null)
            {
                transitionTimer.setState(TransitionState.Inactive);
                return null;
            }
            timer += seconds;
            transitionTimer.update(seconds);
            if (CurrentTransitionState == TransitionState.Active)
            {
                // Input is ignored for the first two seconds so a press meant for the game does
                // not dismiss the tip at once.
                if (timer > 2)//Wait some time
                {
                    // Any ship's controller may dismiss the tip, not only the first player's.
                    for (int i = 0; i < Globals.get().WorldInfo.CurrentWorld.Ships.Count; i++)
                    {
                        Input.XboxController controller = ((Ship)Globals.get().WorldInfo.CurrentWorld.Ships[i]).Controller;
                        if (controller.A.JustPressed)
                        {
                            destroy();
                        }
                    }
                }
            }
            // Boxes keep updating after destroy so their fade-out transitions can play.
            tip.update(seconds);
            continuePlaying.update(seconds);
            for (int i = 0; i < imageBorders.Count; i++)
            {
                imageBorders[i].update(seconds);
            }
            return null;
        }

        public override void draw(SpriteBatch spriteBatch)
        {
            if (tutorialObject == null) return;
            // Full-screen 1280x720 black rectangle whose opacity follows the transition, reaching
            // 50% when fully on.
            spriteBatch.Draw(MediaStore.getTexture2D("lineblank"), new Rectangle(0, 0, 1280, 720), null, Color.Black * (float)transitionTimer.NormalisedTransitionTimer * 0.5f, 0, Vector2.Zero, SpriteEffects.None, 1);
            tip.draw(spriteBatch);
            continuePlaying.draw(spriteBatch);
            for (int i = 0; i < imageBorders.Count; i++)
            {
                imageBorders[i].draw(spriteBatch);
            }
        }

        /// <summary>
        /// Nothing is drawn into the simulation layer for this overlay.
        /// </summary>
        public override void drawSimulation(SpriteBatch spriteBatch)
        {
        }
    }
}
