/*
 * A game state that writes the general game settings to savegame.sav and then hands over to
 * GameplayState. Each update ticks the inherited timers. While the transition is Active it tries
 * to save, and once saved it waits until timer reaches 0.5 before destroy starts the transition
 * off; the world's particles keep updating meanwhile. A storage error turns saving off through
 * BooleanStates.DoNotSave and returns a ConfirmBoxState carrying the message. When the transition
 * reaches Inactive it starts the in-game song and returns the gameplay state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using InsaneGame4.ContentManagement;
using InsaneGame4.Transition;
using InsaneGame4.Menu;
using System.IO;

namespace InsaneGame4.GameStates
{
    public class SaveGameState : GameState
    {
        private bool saved;
        private MenuTextBox generatingTerrain;
        private string savingMessage;
        private ConfirmBoxState error;
        private bool shownError;

        public override string Name() { return "SaveGameState";  }

        public SaveGameState()
        {
            transitionTimer = new TransitionTimer(0.4);
            transitionTimer.finish();
            saved = false;

            savingMessage = "Saving settings, please do not turn off your console...";
            // With DoNotSave already set, nothing is written and the message is blank. saved
            // starts true, so update skips storage and goes straight to destroy.
            if (Globals.get().BooleanStates.DoNotSave)
            {
                savingMessage = "";
                saved = true;
            }

            // Built disabled at the centre of the world boundary; destroy resets it only for
            // non-tutorial games with terrain.
            generatingTerrain = new MenuTextBox(Globals.get().WorldInfo.WorldBoundaryVector * 0.5f, "Generating random terrain...", Vector2.Zero, Color.Gray, "bigfont", 0);
            generatingTerrain.disable();
        }

        public override void destroy()
        {
            // Starts the transition off with no delay; update returns GameplayState once the timer
            // turns Inactive.
            transitionTimer.destroy(0);
            if (!Globals.get().CurrentGameInfo.IsTutorialMode && Globals.get().CurrentGameInfo.CurrentGameSettings.HasTerrain)
            {
                generatingTerrain.reset();
            }
        }

        public override GameState update(double seconds, bool isTopScreen)
        {
            timer += seconds;
            transitionTimer.update(seconds);

            if (transitionTimer.State == TransitionState.Active)
            {
                if (!saved)
                {
                    // A null container leaves saved false, so the save is tried again on the next
                    // update while the transition stays Active.
                    StorageContainer container = StorageManager.getStorageContainer();

                    if (container != null)
                    {
                        const string filename = "savegame.sav";

                        // Check to see whether the save exists.
                        if (container.FileExists(filename))
                        {
                            // Any earlier save is deleted first, then a new file of the same name
                            // receives the settings.
                            container.DeleteFile(filename);
                        }

                        BinaryWriter writer = new BinaryWriter(container.CreateFile(filename));

                        Globals.get().GeneralGameSettings.save(writer);

                        writer.Close();

                        StorageManager.closeStorageContainer();

                        saved = true;
                    }

                    // Setting saved as well as DoNotSave stops further attempts, and on later
                    // updates the else branch destroys this state at once.
                    if (StorageManager.InError() && !shownError)
                    {
                        Globals.get().BooleanStates.DoNotSave = true;
                        shownError = true;
                        saved = true;
                        error = new ConfirmBoxState(StorageManager.ErrorMessage(), false, false, false);
                       
                        return error;
                    }
                }
                else if (timer >= 0.5 || Globals.get().BooleanStates.DoNotSave)
                {
                    // Reached once saved, after timer reaches 0.5 s, or at once when saving is
                    // off.
                    destroy();
                }
            }

            if (transitionTimer.State == TransitionState.Inactive)
            {
                MusicManager.startSong("ingame");
                return new GameplayState();
            }
            else
            {
                Globals.get().WorldInfo.CurrentWorld.updateParticlesOnly(seconds);
            }

            generatingTerrain.update(seconds);
            return null;
        }

        public override void draw(SpriteBatch spriteBatch)
        {
            Globals.get().WorldInfo.CurrentWorld.draw(spriteBatch);
            SpriteFont font = MediaStore.getFont("font");
            // The origin at half the measured size centres the message on 640,600; its colour is
            // picked again each frame.
            spriteBatch.DrawString(font, savingMessage, new Vector2(640, 600), Util.getRandomColour(), 0, font.MeasureString(savingMessage) * 0.5f, 1, SpriteEffects.None, 0);

            if (transitionTimer.State == TransitionState.TransitionOff)
            {
                // Full-screen black overlay whose opacity is 1 minus the normalised timer; for
                // example, 0.25 gives 75% black.
                spriteBatch.Draw(MediaStore.getTexture2D("lineblank"), new Rectangle(0, 0, 1280, 720), null, Color.Black * (float)(1 - transitionTimer.NormalisedTransitionTimer), 0, Vector2.Zero, SpriteEffects.None, 1);
            }

            generatingTerrain.draw(spriteBatch);
        }

        public override void drawSimulation(SpriteBatch spriteBatch)
        {
            Globals.get().WorldInfo.CurrentWorld.drawSimulation(spriteBatch);
        }
    }
}
