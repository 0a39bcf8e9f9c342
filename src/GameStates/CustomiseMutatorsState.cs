/*
 * Lets players set how often each of ten mutators occurs in one numbered custom game-mode slot,
 * over the particle backdrop of the current world. The constructor builds one CustomGameModeOption
 * per mutator, all bound to the same slot. Each option reads and writes the frequency stored in
 * the global GeneralGameSettings, so changes land there directly rather than being held in this
 * state. Each update feeds every controller to the menu while the transition is active, calls
 * destroy when B is pressed, and spawns and advances only particles in the world.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using InsaneGame4.GameData;
using InsaneGame4.WorldObjects;
using InsaneGame4.Input;
using InsaneGame4.Transition;
using InsaneGame4.Menu;
using InsaneGame4.ContentManagement;

namespace InsaneGame4.GameStates
{
    public class CustomiseMutatorsState : GameState
    {
        private MenuBox menu;    
        
        private MenuTextBox title;
        private MenuTextBox bBack;
        
        /// <summary>
        /// Paces the background sparkle: update asks it how many bursts are due for the seconds
        /// that have passed.
        /// </summary>
        private ParticleTimer particleTimer;
        
        public override string Name()
        {
            return "CustomiseMutatorsState";
        }
        
        public CustomiseMutatorsState(int customSlot)
        {                       
            blockDraw = false;
            blockUpdate = true;
            
            transitionTimer = new TransitionTimer(0.4);
            
            menu = new MenuBox();        
            // Every option shares customSlot, so the whole menu edits one slot. The doNothing
            // callback means choosing an option triggers nothing; values change only through each
            // option's increment and decrement.
            menu.addOption(new CustomGameModeOption(Mutators.getName(MutatorType.OneShotKills), new MenuCallback(doNothing), customSlot, MutatorType.OneShotKills));
            menu.addOption(new CustomGameModeOption(Mutators.getName(MutatorType.BouncyBullets), new MenuCallback(doNothing), customSlot, MutatorType.BouncyBullets));
            menu.addOption(new CustomGameModeOption(Mutators.getName(MutatorType.ReverseGravity), new MenuCallback(doNothing), customSlot, MutatorType.ReverseGravity));
            menu.addOption(new CustomGameModeOption(Mutators.getName(MutatorType.InvisiblePlayers), new MenuCallback(doNothing), customSlot, MutatorType.InvisiblePlayers));
            menu.addOption(new CustomGameModeOption(Mutators.getName(MutatorType.RandomFireRate), new MenuCallback(doNothing), customSlot, MutatorType.RandomFireRate));
            menu.addOption(new CustomGameModeOption(Mutators.getName(MutatorType.HighVelocityGuns), new MenuCallback(doNothing), customSlot, MutatorType.HighVelocityGuns));
            menu.addOption(new CustomGameModeOption(Mutators.getName(MutatorType.KingOfTheHill), new MenuCallback(doNothing), customSlot, MutatorType.KingOfTheHill));
            menu.addOption(new CustomGameModeOption(Mutators.getName(MutatorType.VampireMode), new MenuCallback(doNothing), customSlot, MutatorType.VampireMode));
            menu.addOption(new CustomGameModeOption(Mutators.getName(MutatorType.RocketMatch), new MenuCallback(doNothing), customSlot, MutatorType.RocketMatch));
            menu.addOption(new CustomGameModeOption(Mutators.getName(MutatorType.InvisibleTerrain), new MenuCallback(doNothing), customSlot, MutatorType.InvisibleTerrain));
            
            menu.layout(new Vector2(100, 100));
            menu.setCurrentOption(0);            
            
            // customSlot is zero-based, so slot 0 is titled "Custom game modes 1". Slots 0, 1 and
            // 2 get red, yellow and lime titles, and any other slot stays white.
            string titleString = "Custom game modes " + (customSlot + 1);
            Color titleColour = Color.White;
            if (customSlot == 0)
            {
                titleColour = Color.Red;
            }
            else if (customSlot == 1)
            {
                titleColour = Color.Yellow;
            }
            else if (customSlot == 2)
            {
                titleColour = Color.Lime;
            }
            title = new MenuTextBox(new Vector2(900, 200), titleString, Vector2.Zero, titleColour, "bigfont", 0);    
            
            bBack = new MenuTextBox(new Vector2(930, 614), "#pic:B_button# Go back", Vector2.Zero, Color.Gray, "font", 0);        
            
            particleTimer = new ParticleTimer(0.1, 0.3);
        }

        public override void destroy()
        {
            transitionTimer.destroy();
            menu.destroy();
            
            title.destroy();
            bBack.destroy();
        }

        public override GameState update(double seconds, bool isTopScreen)
        {
            timer += seconds;
            transitionTimer.update(seconds);
            
            // Input is read only while the transition is fully active, so presses during fade-in
            // or fade-out are ignored.
            if (CurrentTransitionState == TransitionState.Active)
            {
                for (int i = 0; i < Globals.get().Controllers.Length; i++)
                {
                    XboxController controller = Globals.get().Controllers[i];
                    // Controllers get a turn at the menu in index order. The first one that
                    // produces a state wins, and that state is returned at once, skipping the rest
                    // of this update.
                    GameState state = menu.control(controller);
                    if (state != null)
	                {
                        return state;
	                }
                    
                    // B on any controller calls destroy on this state. No new state is returned,
                    // and the loop goes on over the remaining controllers.
                    if (controller.B.JustPressed)
	                {
                        this.destroy();
	                }
                }   
            }  
            
            menu.update(seconds);     
            
            title.update(seconds);
            bBack.update(seconds);
            
            // Each due emission adds a burst of 10 particles at a random point in the world, with
            // zero velocity and a random colour. updateParticlesOnly then advances the particles
            // without stepping the rest of the world.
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
            // Hack to make it fade in as well
            spriteBatch.Draw(MediaStore.getTexture2D("lineblank"), new Rectangle(0, 0, 1280, 720), null, Color.Black * (float)transitionTimer.NormalisedTransitionTimer * 0.2f, 0, Vector2.Zero, SpriteEffects.None, 1);
            
            menu.draw(spriteBatch);
            
            title.draw(spriteBatch);
            
            bBack.draw(spriteBatch);
        }

        public override void drawSimulation(SpriteBatch spriteBatch)
        {
        }
    }
    
    /// <summary>
    /// Menu entry for one mutator in one slot. It holds no value of its own and forwards every read
    /// and change to the global settings, keyed by slot and mutator.
    /// </summary>
    internal class CustomGameModeOption : MenuOptionWithValues
    {
        private int customSlot;
        private MutatorType gameMode;
        
        public CustomGameModeOption(string title, MenuCallback callback, int customSlot, MutatorType gameMode)
            : base(title, callback)
        {
            this.customSlot = customSlot;
            this.gameMode = gameMode;
        }
        
        /// <summary>
        /// Passes on the IncrementChange that the settings return for this slot and mutator.
        /// </summary>
        public override IncrementChange increment()
        {
            return Globals.get().GeneralGameSettings.incrementCustomGameModeFrequency(customSlot, gameMode);
        }
        
        public override IncrementChange decrement()
        {
            return Globals.get().GeneralGameSettings.decrementCustomGameModeFrequency(customSlot, gameMode);
        }
        
        /// <summary>
        /// The label list is the same for every slot and mutator, and getCurrentValueIndex picks
        /// which entry is shown, so both must refer to the same list.
        /// </summary>
        public override string[] getValues()
        {
            return Globals.get().GeneralGameSettings.getCustomGameModeFrequencyStrings();
        }

        public override int getCurrentValueIndex()
        {
            return Globals.get().GeneralGameSettings.getCustomGameModeFrequencyIndex(customSlot, gameMode);
        }
    }
}
