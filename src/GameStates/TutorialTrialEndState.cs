/*
 * Overlay shown at the end of the trial tutorial, listing features the player has not seen. It
 * picks up to three unseen tutorials at random, lays out their images in three slots and draws
 * their names beside them. After two seconds, A closes it and Y opens the marketplace, with a
 * confirm box if the profile cannot buy. Drawing lays a black rectangle of up to 75% opacity and
 * fades the titles in with the transition.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InsaneGame4.Menu;
using InsaneGame4.Input;
using InsaneGame4.ContentManagement;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;
using InsaneGame4.Tutorial;
using InsaneGame4.Transition;

namespace InsaneGame4.GameStates
{
    public class TutorialTrialEndState : GameState
    {
        public override string Name()
        {
            return "TutorialTrialEndState";
        }

        MenuTextBox tip, continuePlaying;

        List<MenuImageBox> imageBorders;
        /// <summary>
        /// Every tutorial index, in shuffled order.
        /// </summary>
        List<int> randomTutorialIndexes;
        /// <summary>
        /// Tutorials chosen for the slots; the images and title of slot i are placed according to
        /// i.
        /// </summary>
        int[] tutorialIndexes;

        public TutorialTrialEndState()
        {
            blockDraw = false;
            blockUpdate = false;

            transitionTimer = new TransitionTimer(0.4);

            string tipString = "In TRIAL MODE you only learn about some\nof Insane Game's modes and powerups!\nThese are some of the things you missed!";
            tip = new MenuTextBox(new Vector2(640, 160), tipString, new Vector2(20, 20), Color.White, "bigfont", 0);

            continuePlaying = new MenuTextBox(new Vector2(640, 620), "#pic:Y_button# Buy the game!   #pic:A_button# Continue", Vector2.Zero, Color.Gray, "font", 2);
            
            Globals.get().TutorialManager.nextTutorial();
            randomTutorialIndexes = new List<int>();
            for (int i = 0; i < Globals.get().TutorialManager.Tutorials.Count; ++i)
            {
                randomTutorialIndexes.Add(i);
            }
            // Fisher–Yates shuffle. Each step swaps position n with a random position from 0 to n,
            // giving every order an equal chance.
            System.Random rand = new System.Random();
            int n = randomTutorialIndexes.Count;
            while (n > 1)
            {
                n--;
                int k = rand.Next(n + 1);
                int value = randomTutorialIndexes[k];
                randomTutorialIndexes[k] = randomTutorialIndexes[n];
                randomTutorialIndexes[n] = value;
            }

            imageBorders = new List<MenuImageBox>();

            tutorialIndexes = new int[3];

            int tutorialImagesCount = 0;
            // Takes tutorials in shuffled order, skipping ones already shown and the
            // InvisibleTerrain type, until three slots are filled or the list runs out.
            for (int i = 0; i < randomTutorialIndexes.Count; ++i)
            {
                TutorialObject t = Globals.get().TutorialManager.Tutorials[randomTutorialIndexes[i]];
                
                if (!t.HasBeenShown && t.Type != TutorialType.InvisibleTerrain)
                {
                    for (int j = 0; j < t.Images.Count; ++j)
                    {
                        Vector2 titlePosition = new Vector2();
                        // Slot 0 is on the left, slot 1 on the right and slot 2 lower in the
                        // centre.
                        switch(tutorialImagesCount)
                        {
                            case 0:
                                titlePosition = new Vector2(300, 350);
                                break;
                            case 1:
                                titlePosition = new Vector2(980, 350);
                                break;
                            case 2:
                                titlePosition = new Vector2(640, 500);
                                break;
                            case 3:
                                titlePosition = new Vector2(980, 350);
                                break;
                        }
                        // The images of one tutorial sit 150 apart, centred on the slot. The term
                        // 150j - 75(count - 1) gives -75 and +75 for two images, and 0 for one.
                        MenuImageBox imageBox = new MenuImageBox(titlePosition + new Vector2(150 * j - 75 * (t.Images.Count - 1), 0), MediaStore.getTexture2D(t.Images[j]), Color.Gray, 0.1 * j);
                        imageBorders.Add(imageBox); 
                    }
                    tutorialIndexes[tutorialImagesCount] = randomTutorialIndexes[i];
                    tutorialImagesCount++;
                    if (tutorialImagesCount == tutorialIndexes.Length)
                    {
                        break;
                    }
                }
            }
        }

        public override void destroy()
        {
            transitionTimer.destroy();
            tip.destroy(); 
            continuePlaying.destroy();
            for (int i = 0; i < imageBorders.Count; ++i)
            {
                imageBorders[i].destroy();
            }
        }

        public override GameState update(double seconds, bool isTopScreen)
        {
            timer += seconds;
            transitionTimer.update(seconds);

            // Input is read only once the state is Active and more than 2 seconds have passed.
            if (CurrentTransitionState == TransitionState.Active && timer > 2)
            {
                XboxController[] controllers = Globals.get().Controllers;
                for (int i = 0; i < controllers.Length; ++i)
                {
                    XboxController controller = controllers[i];

                    if (controller.A.JustPressed)
                    {
                        destroy();
                    }

                    if (controller.Y.JustPressed)
                    {
                        // If ShowMarketplace throws GamerPrivilegeException, the state returns an
                        // error confirm box and stays open. Otherwise it closes after the
                        // marketplace call.
                        try
                        {
                            Guide.ShowMarketplace(controller.PlayerIndex);
                        }
                        catch (GamerPrivilegeException)
                        {
                            ConfirmBoxState errorMessage = new ConfirmBoxState("The signed-in profile cannot\nbe used to purchase the game!", false, false, false);
                            return errorMessage;
                        }
                        destroy();
                    }
                }
            }

            tip.update(seconds);
            continuePlaying.update(seconds);
            for (int i = 0; i < imageBorders.Count; ++i)
            {
                imageBorders[i].update(seconds);
            }

            return null;
        }

        public override void draw(SpriteBatch spriteBatch)
        {
            // Opacity is the normalised transition timer times 0.75, so whatever is drawn beneath
            // stays partly visible.
            spriteBatch.Draw(MediaStore.getTexture2D("lineblank"), new Rectangle(0, 0, 1280, 720), null, Color.Black * (float)transitionTimer.NormalisedTransitionTimer * 0.75f, 0, Vector2.Zero, SpriteEffects.None, 1);

            tip.draw(spriteBatch);
            continuePlaying.draw(spriteBatch);

            for (int i = 0; i < imageBorders.Count; ++i)
            {
                imageBorders[i].draw(spriteBatch);
            }

            SpriteFont titlesFont = MediaStore.getFont("font");
            // Titles sit beside their image rows, since 150(count - 0.5) - 75(count - 1)
            // simplifies to 75·count. Slot 0's title starts at 300 + 75·count, e.g. x = 450 for
            // two images, slot 1's ends at 980 - 75·count, and slot 2's lies to the right of the
            // lower row.
            for (int i = 0; i < tutorialIndexes.Length; ++i)
            {
                TutorialObject t = Globals.get().TutorialManager.Tutorials[tutorialIndexes[i]];
                Vector2 titlePosition = new Vector2();
                switch (i)
                {
                    case 0:
                        titlePosition = new Vector2(300 + (150 * (t.Images.Count - 0.5f) - 75 * (t.Images.Count - 1)), 320);
                        break;
                    case 1:
                        titlePosition = new Vector2(980 - (150 * (t.Images.Count - 0.5f) - 75 * (t.Images.Count - 1)) - titlesFont.MeasureString(t.Name).X, 380);
                        break;
                    case 2:
                        titlePosition = new Vector2(640 + (150 * (t.Images.Count - 0.5f) - 75 * (t.Images.Count - 1)), 500);
                        break;
                    case 3:
                        titlePosition = new Vector2(780, 350);
                        break;
                }
                // An origin at half the text height centres each title vertically on its y.
                spriteBatch.DrawString(titlesFont, t.Name, titlePosition, Color.Yellow * (float)transitionTimer.NormalisedTransitionTimer, 0, new Vector2(0, titlesFont.MeasureString(t.Name).Y * 0.5f), 1, SpriteEffects.None, 1);
            }
        }

        public override void drawSimulation(SpriteBatch spriteBatch)
        {
        }
    }
}
