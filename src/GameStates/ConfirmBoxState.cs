/*
 * Shows a modal prompt, either a yes/no question or a single continue hint, over whatever is drawn
 * beneath it. The constructor sizes a border around the question text centred at (640, 360) and
 * places the button hint under it. Once the transition is active, update takes the first A or B
 * press from any controller, stores the answer and the controller index, and closes the box. The
 * caller reads getResult and getControllerUsed after the box closes; both stay -1 until a button
 * is pressed.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using InsaneGame4.Menu;
using InsaneGame4.Transition;
using InsaneGame4.ContentManagement;
using InsaneGame4.Input;

namespace InsaneGame4.GameStates
{
    public class ConfirmBoxState : GameState
    {
        string questionText = "";
        int result = -1;
        string font = "bigfont";
        int controllerUsed = -1;

        public MenuBorder border;
        public MenuTextBox optionsBox;

        bool immediateMode;

        public override string Name()
        {
            return "ConfirmBoxState";
        }

        public ConfirmBoxState(string question, bool immediate, bool invertColours, bool yesNo)
        {
            blockDraw = false;
            immediateMode = immediate;
            questionText = question;
            // The border is the question's measured size plus 100 pixels in each direction, so it
            // grows with the length and line count of the text.
            border = new MenuBorder(new Vector2(640, 360), MediaStore.getFont(font).MeasureString(questionText) + new Vector2(100, 100), 0);
            string optionsText = "";
            if (yesNo)
            {
                if (invertColours)
                    optionsText = "#pic:B_button_i# No   #pic:A_button_i# Yes";
                else
                    optionsText = "#pic:B_button# No   #pic:A_button# Yes";
            }
            else
            {
                if (invertColours)
                    optionsText = "#pic:A_button_i# Continue...";
                else
                    optionsText = "#pic:A_button# Continue...";
            }

            // The hint sits 100 pixels below the centre plus half the question height, which
            // places it under the text. For example, a question 60 pixels tall puts it at y = 360
            // + 100 + 30 = 490.
            optionsBox = new MenuTextBox(new Vector2(640, 360) + new Vector2(0, 100 + MediaStore.getFont(font).MeasureString(questionText).Y * 0.5f),
            optionsText, Vector2.Zero, Color.Gray, "font", 0);

            transitionTimer = new TransitionTimer(0.4, 0);

            // Immediate mode skips the opening animation: both widgets are finished and the timer
            // is forced Active, so input is read on the very first update.
            if (immediateMode)
            {
                optionsBox.finish();
                border.finish();
                transitionTimer.setState(TransitionState.Active);
            }
        }

        public override void destroy()
        {
            // An immediate box drops straight to Inactive, while any other box runs the timer's
            // closing transition.
            if (immediateMode)
                transitionTimer.setState(TransitionState.Inactive);
            else
                transitionTimer.destroy(0);

            blockUpdate = false;
            optionsBox.destroy(0);
            border.destroy(0.2);
        }

        public int getResult()
        {
            return result;
        }

        public int getControllerUsed()
        {
            return controllerUsed;
        }

        public override GameState update(double seconds, bool isTopScreen)
        {
            timer += seconds;

            transitionTimer.update(seconds);

            switch (CurrentTransitionState)
            {
                // In Continue-only mode B is still read and gives 0, so callers of that mode
                // should not rely on the result being 1.
                case TransitionState.Active:
                    // The first pad to answer, A before B, gives the result and stops the loop.
                    for (int i = 0; i < Globals.get().Controllers.Length; i++)
                    {
                        XboxController controller = Globals.get().Controllers[i];
                        if (controller.A.JustPressed)
                        {
                            result = 1;
                            controllerUsed = i;
                            destroy();
                            break;
                        }
                        if (controller.B.JustPressed)
                        {
                            result = 0;
                            controllerUsed = i;
                            destroy();
                            break;
                        }
                    }
                    break;
            }

            border.update(seconds);
            optionsBox.update(seconds);
            // Always returns null, so this state never hands back another state.
            return null;
        }

        public override void draw(SpriteBatch spriteBatch)
        {
            // A full-screen 1280×720 black overlay whose alpha follows the transition, reaching
            // half opacity when fully active.
            spriteBatch.Draw(MediaStore.getTexture2D("lineblank"), 
                new Rectangle(0, 0, 1280, 720), null, Color.Black * (float)transitionTimer.NormalisedTransitionTimer * 0.5f, 0, Vector2.Zero, SpriteEffects.None, 1);
            border.draw(spriteBatch);
            // The question is centred on the border position by using half its measured size as
            // the origin. Its alpha is the transition value passed through
            // Util.makeTimerBetween0and1 with 0.5 and 1.
            spriteBatch.DrawString(MediaStore.getFont(font), questionText, border.Position, Color.White * (float)Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.5, 1), 
                0, MediaStore.getFont(font).MeasureString(questionText) * 0.5f, 1, SpriteEffects.None, 1);
            optionsBox.draw(spriteBatch);
        }

        public override void drawSimulation(SpriteBatch spriteBatch)
        {

        }
    }
}
