/*
 * Runs the title menu. It resets per-game globals, builds a fresh world with two gravity sources
 * and a particle burst as an animated backdrop, and offers deathmatch, tutorial, options and exit
 * entries. After a startup construction, its first topmost update pushes TitleSplashState, and the
 * menu stays hidden until this state is on top again. It loads saved settings from storage once,
 * lets any controller drive the menu, and in trial mode opens the marketplace on Y. Starting a
 * game takes two steps: once GameStartingFromMenu is set the state destroys itself, and after its
 * transition goes inactive it copies the general settings into the current game and hands over to
 * SaveGameState.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using InsaneGame4.GameData;
using System.IO;
using InsaneGame4.Terrain;
using InsaneGame4.WorldObjects;
using InsaneGame4.Input;
using InsaneGame4.Transition;
using InsaneGame4.Menu;
using InsaneGame4.ContentManagement;
using Microsoft.Xna.Framework.GamerServices;

namespace InsaneGame4.GameStates
{
    public class MainMenuState : GameState
    {
        private const int leftxpos = 245;

        private MenuBox mainMenu;
        private MenuTextBox buyTheGame;

        private ParticleTimer particleTimer;

        /// <summary>
        /// Set only for startup construction. It turns on the title's fly-in animation and skips
        /// the black fade-in overlay in draw.
        /// </summary>
        private bool fromSplash;
        /// <summary>
        /// True from the moment the splash is pushed until this state is next on top. While it is
        /// set, draw hides the menu, prompt, title and credits.
        /// </summary>
        private bool splashIsShowing;
        
        public override string Name()
        {
            return "MainMenuState";
        }
        
        public MainMenuState(bool fromStartup)
        {
            transitionTimer = new TransitionTimer(0.4);

            // The field initializer for shownSplash runs before this body and sets it true, so
            // only a startup construction clears it and schedules the splash.
            if (fromStartup)
            {
                shownSplash = false;
                fromSplash = true;
            }

            Globals.get().CurrentGameInfo.removeAllPlayers();
            Globals.get().CurrentGameInfo.NumRoundsPlayed = 0;

            Globals.get().BooleanStates.GameEndingFromEndGame = false;
            Globals.get().BooleanStates.GameEndingFromPause = false;
            Globals.get().BooleanStates.GameEndingToEndSummary = false;
            Globals.get().BooleanStates.GamePaused = false;
            Globals.get().BooleanStates.GameStartingFromMenu = false;
            Globals.get().BooleanStates.GameStartingNewRound = false;            
            
            // A new World is installed through NextWorld and switched in, so every construction
            // starts the menu from a newly built backdrop.
            Globals.get().WorldInfo.NextWorld = new World();
            Globals.get().WorldInfo.switchToNextWorld();
            
            // The factors 2.0f * 0.5f multiply to 1, so (800, 240) stays (800, 240). The two
            // sources and the 200-particle yellow burst at the screen centre (640, 360) set the
            // backdrop in motion.
            Globals.get().WorldInfo.CurrentWorld.addGravitySource(new GravitySource(new Vector2(800, 240) * 2.0f * 0.5f, 2000, Globals.get().WorldInfo.CurrentWorld));
            Globals.get().WorldInfo.CurrentWorld.addGravitySource(new GravitySource(new Vector2(480, 480) * 0.5f * 2.0f, 2000, Globals.get().WorldInfo.CurrentWorld));
            Globals.get().WorldInfo.CurrentWorld.createParticles(200, new Vector2(640, 360) * 2.0f * 0.5f, Vector2.Zero, 600, Color.Yellow, 4);
            
            Globals.get().BackgroundTerrain = new BackgroundTerrain();
            
            mainMenu = new MenuBox();
            mainMenu.addOption(new MenuOption("Deathmatch", new MenuCallback(menuDeathmatch)));
            mainMenu.addOption(new MenuOption("Learn to play", new MenuCallback(menuDeathmatchTutorial)));
            mainMenu.addOption(new BlankMenuOption());
            mainMenu.addOption(new MenuOption("Game options", new MenuCallback(menuGameOptions)));
            mainMenu.addOption(new BlankMenuOption());
            mainMenu.addOption(new MenuOption("Exit", new MenuCallback(menuExit)));
            
            mainMenu.layout(new Vector2(MainMenuState.leftxpos, 120) * 2.0f * 0.5f);
            mainMenu.setCurrentOption(0);
            
            // In trial mode, until the trial tutorial has been played, the cursor starts on Learn
            // to play (index 1) and Deathmatch (index 0) is disabled. Update re-enables Deathmatch
            // once trial mode ends.
            if (Guide.IsTrialMode && !(Globals.get().BooleanStates.PlayedTrialTutorial))
            {
                mainMenu.setCurrentOption(1);
                mainMenu.getOption(0).disable();
            }
            
            buyTheGame = new MenuTextBox(new Vector2(360, 500) * 2.0f * 0.5f, "#pic:Y_button# Buy the game!", Vector2.Zero, Color.White, "font", 2.5);
            
            if (!(Guide.IsTrialMode))
            {
                buyTheGame.disable();
            }
            
            particleTimer = new ParticleTimer(0.1, 0.3);

            Globals.get().BooleanStates.GameStartingFromMenu = false;

            MusicManager.startSong("menu");
        }

        public override void destroy()
        {
            transitionTimer.destroy();
            
            mainMenu.destroy(0);
            buyTheGame.destroy(0);
        }

        private bool shownSplash = true;
        
        public override GameState update(double seconds, bool isTopScreen)
        {
            timer += seconds;
            transitionTimer.update(seconds);

            // The splash is pushed only while this state is on top, so it lands above the menu.
            if (isTopScreen && !shownSplash)
            {
                shownSplash = true;
                splashIsShowing = true;
                return new TitleSplashState();
            }

            // The first update that finds this state on top again clears the flag and shows the
            // menu.
            if (splashIsShowing)
            {
                if (isTopScreen)
                {
                    splashIsShowing = false;
                }
            }

            // First, load the game settings from file
            if (!Globals.get().BooleanStates.LoadedSettingsFromFile)
            {
                // A null container leaves LoadedSettingsFromFile false, so loading is tried again
                // next update. A missing save file still sets the flag and keeps the current
                // settings.
                StorageContainer container = StorageManager.getStorageContainer();
                if (container != null)
                {
                    const string filename = "savegame.sav";
                    if (container.FileExists(filename))
                    {
                        BinaryReader reader = new BinaryReader(container.OpenFile(filename, FileMode.Open));
                        Globals.get().GeneralGameSettings.load(reader);
                        reader.Close();
                    }
                    StorageManager.closeStorageContainer();

                    Globals.get().BooleanStates.LoadedSettingsFromFile = true;
                }
            }
            
            // And the menu:
            switch (CurrentTransitionState)
            {
                case TransitionState.Active:
                    for (int i = 0; i < Globals.get().Controllers.Length; i++)
                    {
                        XboxController controller = Globals.get().Controllers[i];
                        // The first controller whose input yields a state wins, and later
                        // controllers are not read this update.
                        GameState state = mainMenu.control(controller);
                        if (state != null)
                        {
                            return state;
                        }

                        // Y opens the marketplace only in trial mode. A profile without purchase
                        // rights throws GamerPrivilegeException, which becomes a message box
                        // state.
                        if (Guide.IsTrialMode && controller.Y.JustPressed)
                        {
                            try
                            {
                                Guide.ShowMarketplace(controller.PlayerIndex);
                            }
                            catch (GamerPrivilegeException)
                            {
                                return new ConfirmBoxState("The signed-in profile cannot\nbe used to purchase the game!", false, false, false);
                            }
                        }
                    }

                    // Once GameStartingFromMenu is set, this state destroys itself. The Inactive
                    // case below finishes the handover after the transition ends.
                    if (Globals.get().BooleanStates.GameStartingFromMenu)
                    {
                        this.destroy();
                    }
                    break;

                case TransitionState.Inactive:
                    // The flag is cleared first, so the handover happens once. The game receives
                    // the result of createCopy rather than the GeneralGameSettings object itself.
                    if (Globals.get().BooleanStates.GameStartingFromMenu)
                    {                        
                        Globals.get().BooleanStates.GameStartingFromMenu = false;
                        Globals.get().CurrentGameInfo.setGameSettings(Globals.get().GeneralGameSettings.createCopy());
                        return new SaveGameState();
                    }
                    break;
            }

            // Checked on every update, so when trial mode ends the buy prompt is removed and
            // Deathmatch is enabled without rebuilding the menu.
            if (!(Guide.IsTrialMode))
            {
                if (buyTheGame.IsActive)
                {
                    buyTheGame.destroy(0);
                }
                if (mainMenu.getOption(0).IsDisabled)
                {
                    mainMenu.getOption(0).enable();
                }
            }

            mainMenu.update(seconds);
            buyTheGame.update(seconds);
            
            int numParticles = particleTimer.numParticlesToEmit(seconds);
            for (int particle = 0; particle < numParticles; particle++)
            {
                Globals.get().WorldInfo.CurrentWorld.createParticles(10, Globals.get().WorldInfo.getRandomVectorWithinWorld(), Vector2.Zero, 300, Util.getRandomColour(), 3);
            }
            Globals.get().WorldInfo.CurrentWorld.updateParticlesOnly(seconds);
            
            return null;
        }

        public override void draw(SpriteBatch spriteBatch)
        {
            SpriteFont font = MediaStore.getFont("font");
            SpriteFont bigFont = MediaStore.getFont("bigfont");

            Globals.get().WorldInfo.CurrentWorld.draw(spriteBatch);   
            
            if (!(splashIsShowing))
            { 
                mainMenu.draw(spriteBatch);
                buyTheGame.draw(spriteBatch);

                Vector2 titlePosition = new Vector2(740, 110) * 2.0f * 0.5f;
                float titleScale = 0;
                // During the first second after startup, the title slides from the splash screen's
                // (640, 260) toward (740, 110). Its extra scale term shrinks as
                // smoothTransition(timer) grows, matching the +1.0 the splash adds when that value
                // is 0.
                if (fromSplash && timer < 1)
                {
                    titlePosition = Vector2.Lerp(new Vector2(640, 260) * 2.0f * 0.5f, titlePosition, (float)Util.smoothTransition(timer));
                    titleScale = 1 - (float)Util.smoothTransition(timer);
                }
                // Rotation swings by up to 0.8 × π/4 = 0.2π radians, one cycle per unit of
                // TotalGameTimer. Scale wavers by 1 ± 0.4 at 0.3 cycles per unit, plus titleScale.
                // The origin is half the text size, so the title pivots on its centre.
                spriteBatch.DrawString(bigFont, "INSANE GAME", titlePosition, Util.getRandomColour(), (float)Math.Sin(Globals.get().TotalGameTimer * MathHelper.TwoPi) * MathHelper.PiOver4 * 0.8f, bigFont.MeasureString("INSANE GAME") * 0.5f, 1 + (float)Math.Sin(Globals.get().TotalGameTimer * MathHelper.TwoPi * 0.3f) * 0.4f + titleScale, SpriteEffects.None, 0);

                if (Guide.IsTrialMode)
                {
                    spriteBatch.DrawString(bigFont, "TRIAL MODE", new Vector2(450, 400) * 2.0f * 0.5f, Util.getRandomColour(), (float)Math.Sin(Globals.get().TotalGameTimer * MathHelper.TwoPi * 1.5) * MathHelper.PiOver4 * 0.8f, bigFont.MeasureString("TRIAL MODE") * 0.5f, 1 + (float)Math.Sin(Globals.get().TotalGameTimer * MathHelper.TwoPi * 0.3f) * 0.4f, SpriteEffects.None, 0);
                }

                // With n the normalised transition value, the credit line's y offset is 10 ×
                // smoothTransition(1 − n) and its alpha is smoothTransition(n).
                spriteBatch.DrawString(font, "Made by Alex Morgan and Sam Carter", new Vector2(670, 610 + (float)Util.smoothTransition(1 - transitionTimer.NormalisedTransitionTimer) * 10) * 2.0f * 0.5f, Color.White * (float)Util.smoothTransition(transitionTimer.NormalisedTransitionTimer));
            }

            // Black overlay at alpha 1 − n during TransitionOn, skipped when fromSplash is set.
            if (transitionTimer.State == TransitionState.TransitionOn && !fromSplash)
            {
                spriteBatch.Draw(MediaStore.getTexture2D("lineblank"), new Rectangle(0, 0, 1280, 720), null, Color.Black * (float)(1-transitionTimer.NormalisedTransitionTimer), 0, Vector2.Zero, SpriteEffects.None, 1);
            }
        }

        public override void drawSimulation(SpriteBatch spriteBatch)
        {
            Globals.get().WorldInfo.CurrentWorld.drawSimulation(spriteBatch);
        }

        // Menu Items// ///////////////////////////////////////////////////

        public GameState menuDeathmatch(int playerIndex)
        {
            SoundManager.playSound("sound_menu_select");
            return new OptionsState();
        }

        public GameState menuDeathmatchTutorial(int playerIndex)
        {
            // Tutorial mode is set and the tutorial manager reset before PlayerSelectState3 is
            // built, and terrain is turned off in the current game's settings.
            Globals.get().CurrentGameInfo.IsTutorialMode = true;
            Globals.get().TutorialManager.reset();

            Globals.get().CurrentGameInfo.CurrentGameSettings.HasTerrain = false;

            SoundManager.playSound("sound_menu_select");
            return new PlayerSelectState3(playerIndex, 2);
        }

        public GameState menuGameOptions(int playerIndex)
        {
            SoundManager.playSound("sound_menu_select");
            return new GameOptionsState(true);
        }

        public GameState menuExit(int playerIndex)
        {
            // Exit only destroys this state and returns no new state.
            this.destroy();
            return null;
        }
    }
}
