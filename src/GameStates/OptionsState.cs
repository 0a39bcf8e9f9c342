/*
 * Runs the pre-game options screen as a game state: a MenuBox of match settings whose option
 * classes read and change the shared GeneralGameSettings, ending in a GO! entry that opens player
 * select. While the transition is Active, update polls each controller through the menu, toggles a
 * customise hint for custom game-mode or powerup rows and returns any state produced. In trial
 * mode the two customise callbacks first return a purchase prompt and set askedForPurchase, and
 * update reads its answer once this state is on top again. Particle bursts are spawned and
 * advanced in every transition state.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using InsaneGame4.Transition;
using InsaneGame4.Menu;
using InsaneGame4.ContentManagement;
using InsaneGame4.Input;
using InsaneGame4.WorldObjects;

namespace InsaneGame4.GameStates
{
    public class OptionsState : GameState
    {
        MenuBox menu;
        MenuTextBox pressAToCustomise;
        /// <summary>
        /// Kept as fields, unlike the other options, so update can ask whether their current value
        /// is a custom one.
        /// </summary>
        GameModeOption gameModeOption;
        PowerupsOption powerupsOption;
        ParticleTimer particleTimer;
        /// <summary>
        /// Set when a customise callback has returned purchaseConfirmation; update clears it once
        /// this state is top screen again and reads that box's result.
        /// </summary>
        bool askedForPurchase;
        ConfirmBoxState purchaseConfirmation;

        public override string Name()
        {
            return "OptionsState";
        }

        public OptionsState()
            : base()
        {
            blockDraw = false;
            blockUpdate = true;
            // Advanced in update; its normalised value scales the black overlay in draw.
            transitionTimer = new TransitionTimer(0.4);

            // These callbacks only run when the option is activated while holding a custom value;
            // see GameModeOption.activate.
            gameModeOption = new GameModeOption("Random game modes", new MenuCallback(customiseMutators));

            powerupsOption = new PowerupsOption("Random powerups", new MenuCallback(customisePowerups));

            menu = new MenuBox();
            menu.addOption(new ScoreLimitOption("First to score", null));
            menu.addOption(new RoundLimitOption("Number of rounds", null));
            menu.addOption(new RandomTerrainOption("Random terrain", null));
            menu.addOption(gameModeOption);
            menu.addOption(powerupsOption);
            menu.addOption(new InsaneModeOption("Insane mode", null));
            menu.addOption(new AIDifficultyOption("AI difficulty", null));
            menu.addOption(new BlankMenuOption());
            menu.addOption(new MenuOption("GO!", new MenuCallback(showPlayerSelect)));
            // Options are indexed from 0 in insertion order, so 3 and 4 are the game-mode and
            // powerup rows tested in update, 7 is the blank spacer and 8 is GO!, where the cursor
            // starts.
            menu.layout(new Vector2(575, 195));
            menu.setCurrentOption(8);
            // The hint is created disabled; update shows it with reset and hides it with destroy
            // as the cursor moves.
            pressAToCustomise = new MenuTextBox(new Vector2(930, 590 + 24), "#pic:A_button# Customise", Vector2.Zero, Color.Gray, "font", 0);
            pressAToCustomise.disable();

            // Paces the decorative particle bursts spawned at the end of update.
            particleTimer = new ParticleTimer(0.1, 0.3);
        }

        /// <summary>
        /// Tears down the timer, menu and hint; update calls it when B is pressed or a game starts
        /// from the menu.
        /// </summary>
        public override void destroy()
        {
            transitionTimer.destroy();
            menu.destroy();
            pressAToCustomise.destroy();
        }

        /// <summary>
        /// Returns a state to move to, or null to stay; input is read only while the transition is
        /// Active, but the menu, hint and particles update in every transition state.
        /// </summary>
        public override GameState update(double seconds, bool isTopScreen)
        {
            timer += seconds;
            transitionTimer.update(seconds);

            switch (CurrentTransitionState)
            {
                case TransitionState.Active:
                    // askedForPurchase together with isTopScreen means the purchase prompt has
                    // closed and control is back here, so its answer is read once and the flag
                    // cleared.
                    if (askedForPurchase)
                    {
                        if (isTopScreen)
                        {
                            askedForPurchase = false;
                            // A result of 1 is treated as agreement; the marketplace opens for the
                            // player on the controller that answered the prompt.
                            if (purchaseConfirmation.getResult() == 1)
                            {
                                try
                                {
                                    Guide.ShowMarketplace(Globals.get().Controllers[purchaseConfirmation.getControllerUsed()].PlayerIndex);
                                }
                                catch (GamerPrivilegeException)
                                {
                                    // If that profile may not make purchases, a notice box is
                                    // returned instead of the marketplace.
                                    return new ConfirmBoxState("The signed-in profile cannot\nbe used to purchase the game!", false, false, false);
                                }
                            }
                        }
                    }
                    // The two tests are exact opposites: the hint hides once the cursor leaves a
                    // custom game-mode (3) or custom powerup (4) row and reappears when it lands
                    // on one. Example: cursor on 4 with powerups custom shows it; moving to 5
                    // hides it on the next update.
                    if (pressAToCustomise.IsActive)
                    {
                        if ((menu.getCurrentOption() != 3 || !gameModeOption.isCustom()) &&
                            (menu.getCurrentOption() != 4 || !powerupsOption.isCustom()))
                        {
                            pressAToCustomise.destroy();
                        }
                    }
                    else
                    {
                        if ((menu.getCurrentOption() == 3 && gameModeOption.isCustom()) ||
                            (menu.getCurrentOption() == 4 && powerupsOption.isCustom()))
                        {
                            pressAToCustomise.reset();
                        }
                    }
                    // Controllers are polled in order and the first one that yields a state wins;
                    // later controllers are not read that frame.
                    for (int i = 0; i < Globals.get().Controllers.Length; i++)
                    {
                        XboxController controller = Globals.get().Controllers[i];
                        GameState nextState;
                        // A non-null result from the menu's handling of this controller, such as a
                        // callback's state, is returned straight away.
                        nextState = menu.control(controller);
                        if (nextState != null)
                        {
                            return nextState;
                        }
                        // B calls destroy without returning a new state.
                        if (controller.B.JustPressed)
                        {
                            destroy();
                        }
                        // Start behaves like choosing GO! from any cursor position, using this
                        // controller's index.
                        if (controller.Start.JustPressed)
                        {
                            return showPlayerSelect(controller.Index);
                        }
                    }
                    // The shared GameStartingFromMenu flag also triggers destroy.
                    if(Globals.get().BooleanStates.GameStartingFromMenu)
                    {
                        destroy();
                    }
                    break;
            }
            menu.update(seconds);
            pressAToCustomise.update(seconds);

            // The timer turns elapsed seconds into a count of bursts; each burst is 10 particles
            // at a random spot in the world with a random colour.
            int numParticles = particleTimer.numParticlesToEmit(seconds);
            for (int i = 0; i < numParticles; i++)
            {
                Globals.get().WorldInfo.CurrentWorld.createParticles(10, Globals.get().WorldInfo.getRandomVectorWithinWorld(), Vector2.Zero, 300.0f, Util.getRandomColour(), 3.0);
            }
            // Only the world's particles are advanced, so bursts keep moving while this screen is
            // shown.
            Globals.get().WorldInfo.CurrentWorld.updateParticlesOnly(seconds);

            return null;
        }

        /// <summary>
        /// Covers the full 1280x720 screen with black whose alpha is the normalised transition
        /// value times 0.2, so a fully transitioned screen sits under 20% black; at 0.5 the overlay
        /// is 10%.
        /// </summary>
        public override void draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(MediaStore.getTexture2D("lineblank"), new Rectangle(0, 0, 1280, 720), null, Color.Black * (float)transitionTimer.NormalisedTransitionTimer * 0.2f, 0.0f, Vector2.Zero, SpriteEffects.None, 1.0f);
            menu.draw(spriteBatch);
            pressAToCustomise.draw(spriteBatch);
        }

        public override void drawSimulation(SpriteBatch spriteBatch)
        {
        }

        /// <summary>
        /// Shared by GO! and Start: clears the tutorial flag, plays the select sound and opens
        /// player select for the given player.
        /// </summary>
        public GameState showPlayerSelect(int playerIndex)
        {
            Globals.get().CurrentGameInfo.IsTutorialMode = false;
            SoundManager.playSound("sound_menu_select");
            return new PlayerSelectState3(playerIndex, 2);
        }

        /// <summary>
        /// In trial mode the first activation returns a purchase prompt instead, kept in
        /// purchaseConfirmation for update to read; otherwise it opens the powerups editor for the
        /// custom slot.
        /// </summary>
        public GameState customisePowerups(int customSlot)
        {
            if (Guide.IsTrialMode && !askedForPurchase)
            {
                askedForPurchase = true;
                purchaseConfirmation = new ConfirmBoxState("In the full game you can customise which\ngame modes and powerups appear in\nDeathmatch mode! Purchase the game now?", false, false, true);
                return purchaseConfirmation;
            }
            else
            {
                return new CustomisePowerupsState(customSlot);
            }
        }

        /// <summary>
        /// Same trial-mode gate as customisePowerups, but leading to the mutators editor for the
        /// slot.
        /// </summary>
        public GameState customiseMutators(int customSlot)
        {
            if (Guide.IsTrialMode && !askedForPurchase)
            {
                askedForPurchase = true;
                purchaseConfirmation = new ConfirmBoxState("In the full game you can customise which\ngame modes and powerups appear in\nDeathmatch mode! Purchase the game now?", false, false, true);
                return purchaseConfirmation;
            }
            else
            {
                return new CustomiseMutatorsState(customSlot);
            }
        }
    }

    /**
     * Functions for the ScoreLimit menu option
     */
    public class ScoreLimitOption : MenuOptionWithValues
    {
        public ScoreLimitOption(string title, MenuCallback callback) : base(title, callback) { }

        /// <summary>
        /// Stepping is delegated to the shared settings and their IncrementChange result is passed
        /// back unchanged.
        /// </summary>
        public override IncrementChange increment()
        {
            return Globals.get().GeneralGameSettings.incrementKillLimit();
        }

        public override IncrementChange decrement()
        {
            return Globals.get().GeneralGameSettings.decrementKillLimit();
        }

        public override string getValue()
        {
            return Globals.get().GeneralGameSettings.getKillLimitString();
        }

        /// <summary>
        /// Width comes from the fixed text "Infinite" rather than the current value, so it stays
        /// the same as the value changes.
        /// </summary>
        public override float getValueWidth()
        {
            return font.MeasureString("Infinite").X;
        }
    }

    /**
     * Functions for the RoundLimit menu option
     */
    public class RoundLimitOption : MenuOptionWithValues
    {
        /// <summary>
        /// Same pattern as ScoreLimitOption, backed by the round limit.
        /// </summary>
        public RoundLimitOption(string title, MenuCallback callback) : base(title, callback) { }

        public override IncrementChange increment()
        {
            return Globals.get().GeneralGameSettings.incrementRoundLimit();
        }

        public override IncrementChange decrement()
        {
            return Globals.get().GeneralGameSettings.decrementRoundLimit();
        }

        public override string getValue()
        {
            return Globals.get().GeneralGameSettings.getRoundLimitString();
        }

        public override float getValueWidth()
        {
            return font.MeasureString("Infinite").X;
        }
    }

    /**
     * Functions for the RandomTerrain menu option
     */
    public class RandomTerrainOption : MenuOptionWithValues
    {
        public RandomTerrainOption(string title, MenuCallback callback) : base(title, callback) { }

        /// <summary>
        /// A two-value toggle with no wrap: increment moves On to Off, decrement Off to On, and
        /// pushing past either end returns Invalid and changes nothing.
        /// </summary>
        public override IncrementChange increment()
        {
            if (Globals.get().GeneralGameSettings.HasTerrain)
            {
                Globals.get().GeneralGameSettings.HasTerrain = false;
                return IncrementChange.Valid;
            }
            else
            {
                return IncrementChange.Invalid;
            }
        }

        public override IncrementChange decrement()
        {
            if (!Globals.get().GeneralGameSettings.HasTerrain)
            {
                Globals.get().GeneralGameSettings.HasTerrain = true;
                return IncrementChange.Valid;
            }
            else
            {
                return IncrementChange.Invalid;
            }
        }

        /// <summary>
        /// Order must match getCurrentValueIndex: index 0 is On (HasTerrain true), 1 is Off.
        /// </summary>
        public override string[] getValues()
        {
            string[] values = { "On", "Off" };
            return values;
        }

        public override int getCurrentValueIndex()
        {
            if (Globals.get().GeneralGameSettings.HasTerrain)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
    }

    public class GameModeOption : MenuOptionWithValues
    {
        public GameModeOption(string title, MenuCallback callback) : base(title, callback) { }

        public override IncrementChange increment()
        {
            return Globals.get().GeneralGameSettings.incrementGameModeFrequency();
        }

        public override IncrementChange decrement()
        {
            return Globals.get().GeneralGameSettings.decrementGameModeFrequency();
        }

        public override string getValue()
        {
            return Globals.get().GeneralGameSettings.getGameModeFrequencyString();
        }

        public override float getValueWidth()
        {
            // Width is fixed to that of the text "Custom 3" whatever the current value.
            return font.MeasureString("Custom 3").X;
        }

        /// <summary>
        /// Hands base.activate the custom slot in place of the incoming player index, and returns
        /// null, meaning no new state, when the game-mode frequency is not custom.
        /// </summary>
        public override GameState activate(int playerIndex)
        {
            if (Globals.get().GeneralGameSettings.isCustomGameModeFrequency())
            {
                return base.activate(Globals.get().GeneralGameSettings.getCustomGameModeFrequencySlot());
            }
            return null;
        }

        /// <summary>
        /// Read by OptionsState.update to decide whether to show the customise hint on this row.
        /// </summary>
        public bool isCustom()
        {
            return Globals.get().GeneralGameSettings.isCustomGameModeFrequency();
        }
    }

    /// <summary>
    /// Mirrors GameModeOption for powerup frequency, including the custom-only activate.
    /// </summary>
    public class PowerupsOption : MenuOptionWithValues
    {
        public PowerupsOption(string title, MenuCallback callback) : base(title, callback) { }

        public override IncrementChange increment()
        {
            return Globals.get().GeneralGameSettings.incrementPowerupFrequency();
        }

        public override IncrementChange decrement()
        {
            return Globals.get().GeneralGameSettings.decrementPowerupFrequency();
        }

        public override string getValue()
        {
            return Globals.get().GeneralGameSettings.getPowerupFrequencyString();
        }

        public override float getValueWidth()
        {
            return font.MeasureString("Custom 3").X;
        }

        public override GameState activate(int playerIndex)
        {
            if (Globals.get().GeneralGameSettings.isCustomPowerupFrequency())
            {
                return base.activate(Globals.get().GeneralGameSettings.getCustomPowerupFrequencySlot());
            }
            return null;
        }

        public bool isCustom()
        {
            return Globals.get().GeneralGameSettings.isCustomPowerupFrequency();
        }
    }

    /**
     * Functions for the insane mode menu option
     */
    public class InsaneModeOption : MenuOptionWithValues
    {
        public InsaneModeOption(string title, MenuCallback callback) : base(title, callback) { }

        /// <summary>
        /// Same no-wrap On/Off toggle as RandomTerrainOption, over HasInsaneMode.
        /// </summary>
        public override IncrementChange increment()
        {
            if (Globals.get().GeneralGameSettings.HasInsaneMode)
            {
                Globals.get().GeneralGameSettings.HasInsaneMode = false;
                return IncrementChange.Valid;
            }
            else
            {
                return IncrementChange.Invalid;
            }
        }

        public override IncrementChange decrement()
        {
            if (!Globals.get().GeneralGameSettings.HasInsaneMode)
            {
                Globals.get().GeneralGameSettings.HasInsaneMode = true;
                return IncrementChange.Valid;
            }
            else
            {
                return IncrementChange.Invalid;
            }
        }

        public override string[] getValues()
        {
            string[] values = { "On", "Off" };
            return values;
        }

        public override int getCurrentValueIndex()
        {
            if (Globals.get().GeneralGameSettings.HasInsaneMode)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
    }

    /**
     * Functions for the ai difficulty menu option
     */
    public class AIDifficultyOption : MenuOptionWithValues
    {
        public AIDifficultyOption(string title, MenuCallback callback) : base(title, callback) { }

        /// <summary>
        /// Difficulty stepping and its display text both come from the shared settings.
        /// </summary>
        public override IncrementChange increment()
        {
            return Globals.get().GeneralGameSettings.incrementAIDifficulty();
        }

        public override IncrementChange decrement()
        {
            return Globals.get().GeneralGameSettings.decrementAIDifficulty();
        }

        public override string getValue()
        {
            return Globals.get().GeneralGameSettings.getAIDifficultyString();
        }

        public override float getValueWidth()
        {
            // Width is fixed to that of a constant string rather than the current value.
            return font.MeasureString("Ned Harlow").X;
        }
    }
}
