/*
 * An options menu run as a game state, offering music volume, sound volume and screen scale. The
 * constructor builds and lays out a MenuBox; update passes each controller's input to the menu and
 * returns any state it yields; draw puts a fading black overlay under the menu. Opened from the
 * main menu, it also sprays random coloured particles into the current world and advances only
 * those particles; otherwise menu particles are disabled. The three option classes read and change
 * the global settings directly, and the volume options play a sound at the new level.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using InsaneGame4.ContentManagement;
using InsaneGame4.WorldObjects;
using InsaneGame4.Transition;
using InsaneGame4.GameData;
using InsaneGame4.Input;
using InsaneGame4.Menu;

namespace InsaneGame4.GameStates
{
    public class GameOptionsState : GameState
    {
        MenuBox menu;

        ParticleTimer particleTimer;

        bool inMainMenu;

        public override string Name()
        {
            return "GameOptionsState";
        }

        public GameOptionsState(bool inMainMenu)
            : base()
        {
            this.blockDraw = false;
            this.blockUpdate = true;

            // This 0.4-second timer drives CurrentTransitionState and the overlay fade in draw.
            transitionTimer = new TransitionTimer(0.4);

            menu = new MenuBox();

            // Each option gets the doNothing callback; the real work happens in the increment and
            // decrement overrides below.
            menu.addOption(new MusicVolumeOption("Music volume", new MenuCallback(this.doNothing)));
            menu.addOption(new SoundVolumeOption("Sound volume", new MenuCallback(this.doNothing)));
            // Spacer entry separating the two volume settings from screen size.
            menu.addOption(new BlankMenuOption());
            menu.addOption(new ScreenScaleOption("Screen size", new MenuCallback(this.doNothing)));



            menu.layout(new Vector2(575, 195));

            // Index 0 starts the cursor on Music volume.
            menu.setCurrentOption(0);

            // Reads the constructor parameter, since the field is only assigned at the end of the
            // constructor.
            if (!inMainMenu)
            {
                menu.ParticlesDisabled = true;
            }

            // Only consulted in update when opened from the main menu.
            particleTimer = new ParticleTimer(0.1, 0.3);

            this.inMainMenu = inMainMenu;
        }

        public override void destroy()
        {
            transitionTimer.destroy();
            menu.destroy();
        }

        /*
         * The virtual update method
         */
        public override GameState update(double seconds, bool isTopScreen)
        {
            timer += seconds;

            transitionTimer.update(seconds);

            // Controller input is handled only while the transition is Active; during other
            // transition states the menu still updates but receives no input.
            switch (CurrentTransitionState)
            {
                case TransitionState.Active:
                    // Controllers are polled in array order, and the first one whose input makes
                    // the menu return a state ends the loop and the update for this frame.
                    for(int i=0; i<Globals.get().Controllers.Length; i++) {
                        XboxController controller = Globals.get().Controllers[i];
                        GameState selection = menu.control(controller);
                        if (selection != null)
                        {
                            return selection;
                        }
                        else
                        {
                            // B calls destroy, which releases the timer and the menu; this branch
                            // returns nothing itself, so the loop and the rest of update still
                            // run.
                            if (controller.B.JustPressed)
                            {
                                destroy();
                            }
                        }
                    }
                    break;
                default:
                    break;
            }

            // Runs every frame whatever the transition state.
            menu.update(seconds);

            if (inMainMenu)
            {
                // Each count from particleTimer becomes one createParticles call at a random point
                // in the 1280x720 world with a random colour.
                int numParticlesToEmit = particleTimer.numParticlesToEmit(seconds);
                for (int i = 0; i < numParticlesToEmit; i++)
                {
                    Globals.get().WorldInfo.CurrentWorld.createParticles(10, Globals.get().WorldInfo.getRandomVectorWithinWorld(), Vector2.Zero, 300.0f, Util.getRandomColour(), 3.0d);
                }

                // Advances the current world's particles with this frame's time; nothing else in
                // that world is updated by this state.
                Globals.get().WorldInfo.CurrentWorld.updateParticlesOnly(seconds);
            }

            return null;
        }

        /*
         * The virtual draw method
         */
        public override void draw(SpriteBatch spriteBatch)
        {
            // Full-screen black overlay whose alpha is NormalisedTransitionTimer times 0.2, so a
            // fully normalised timer darkens the screen by 20 percent.
            spriteBatch.Draw(MediaStore.getTexture2D("lineblank"),
                                new Rectangle(0, 0, 1280, 720), null,
                                Color.Black * (float)transitionTimer.NormalisedTransitionTimer * 0.2f, 0.0f,
                                Vector2.Zero, SpriteEffects.None, 1.0f);

            menu.draw(spriteBatch);
        }

        public override void drawSimulation(SpriteBatch spriteBatch)
        {

        }
    }

    /// <summary>
    /// Each change steps the global music volume, pushes it to MusicManager so playing music
    /// follows at once, and plays the change sound at the new music volume.
    /// </summary>
    class MusicVolumeOption : MenuOptionWithValues
    {
        public MusicVolumeOption(String title, MenuCallback callback)
            : base(title, callback)
        {
        }

        public override IncrementChange increment()
        {
            Globals.get().GeneralGameSettings.incrementMusicVolume();
            MusicManager.updateVolume();
            SoundManager.playSound("sound_menu_change", Globals.get().GeneralGameSettings.getMusicVolume());
            // Reports NoIncrement whether or not the volume actually moved.
            return IncrementChange.NoIncrement;
        }

        public override IncrementChange decrement()
        {
            Globals.get().GeneralGameSettings.decrementMusicVolume();
            MusicManager.updateVolume();
            SoundManager.playSound("sound_menu_change", Globals.get().GeneralGameSettings.getMusicVolume());
            return IncrementChange.NoIncrement;
        }

        public override string getValue()
        {
            // A raw volume of 0 shows "Off"; any other value is shown as text built by
            // Util.Multiply from "|" and the raw volume.
            if (Globals.get().GeneralGameSettings.getRawMusicVolume() == 0)
            {
                return "Off";
            }
            else
            {
                return string.Format("{0}", Util.Multiply("|", Globals.get().GeneralGameSettings.getRawMusicVolume()));
            }
        }

        public override float getValueWidth()
        {
            // Width is measured for the ten-bar string, not the current value, so the column width
            // stays fixed as the volume changes.
            return font.MeasureString(string.Format("{0}", Util.Multiply("|", 10))).X;
        }
    }

    /// <summary>
    /// Works like MusicVolumeOption, except that no manager is updated; the new sound volume is
    /// passed straight to the change sound.
    /// </summary>
    class SoundVolumeOption : MenuOptionWithValues
    {
        public SoundVolumeOption(String title, MenuCallback callback)
            : base(title, callback)
        {
        }

        public override IncrementChange increment()
        {
            Globals.get().GeneralGameSettings.incrementSoundVolume();
            SoundManager.playSound("sound_menu_change", Globals.get().GeneralGameSettings.getSoundVolume());
            return IncrementChange.NoIncrement;
        }

        public override IncrementChange decrement()
        {
            Globals.get().GeneralGameSettings.decrementSoundVolume();
            SoundManager.playSound("sound_menu_change", Globals.get().GeneralGameSettings.getSoundVolume());
            return IncrementChange.NoIncrement;
        }

        public override string getValue()
        {
            if (Globals.get().GeneralGameSettings.getRawSoundVolume() == 0)
            {
                return "Off";
            }
            else
            {
                return string.Format("{0}", Util.Multiply("|", Globals.get().GeneralGameSettings.getRawSoundVolume()));
            }
        }

        public override float getValueWidth()
        {
            return font.MeasureString(string.Format("{0}", Util.Multiply("|", 10))).X;
        }
    }

    /// <summary>
    /// Unlike the volume options, passes the settings' own IncrementChange result back to the menu.
    /// </summary>
    class ScreenScaleOption : MenuOptionWithValues
    {
        public ScreenScaleOption(String title, MenuCallback callback)
            : base(title, callback)
        {
        }

        public override IncrementChange increment()
        {
            return Globals.get().GeneralGameSettings.incrementScreenScale();
        }

        public override IncrementChange decrement()
        {
            return Globals.get().GeneralGameSettings.decrementScreenScale();
        }

        public override string getValue()
        {
            return Globals.get().GeneralGameSettings.getScreenScaleString();
        }

        public override float getValueWidth()
        {
            // Reserves the width of "100%" for the value column.
            return font.MeasureString(string.Format("{0}%", 100)).X;
        }
    }
}
