using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InsaneGame4.Input;
using InsaneGame4.WorldObjects;
using InsaneGame4.Tutorial;
using InsaneGame4.GameData;
using InsaneGame4.Terrain;

namespace InsaneGame4
{
    //Class containing all other items.

    //Singleton pattern chosen since potential for RenderTargets to persist everywhere is worrying.

    public class Globals
    {
        //static instance of the class.
        private static Globals instance;

        //Storage places for Controllers and Ships
        private XboxController[] controllers;

        //Storage for how many ships are enabled, whether the game is playing and game settings

        private GameInfo currentGameInfo;
        private RoundInfo currentRoundInfo;
        private WorldInfo worldInfo;
        private ShipInfo shipInfo;
        private BooleanStates booleanStates;
        private InsaneParameters insaneParameters;
        private TutorialManager tutorialManager;
        private GameSettings generalGameSettings;

        //GraphicsDevice and RenderTarget store
        private GraphicsDevice graphics;
        private GraphicsDeviceManager graphicsDeviceManager;

        //Lock in case RenderTargets are rendering (static conflict)
        //Not currently used, is here in case needed in the future
        public readonly object drawLock = new object();

        //Sprite store (i.e. SpriteBatch).
        private SpriteBatch sprites;

        //Can be used to find out how long the game has been running.
        private double totalGameTimer;

        //Create Globals object, private because it is a singleton.
        private Globals()
        {
            // Always four controller slots, indexed 0 to 3 by player.
            controllers = new XboxController[4];
            controllers[0] = new XboxController(PlayerIndex.One, 0);
            controllers[1] = new XboxController(PlayerIndex.Two, 1);
            controllers[2] = new XboxController(PlayerIndex.Three, 2);
            controllers[3] = new XboxController(PlayerIndex.Four, 3);

            currentGameInfo = new GameInfo();
            worldInfo = new WorldInfo();
            shipInfo = new ShipInfo();
            booleanStates = new BooleanStates();
            tutorialManager = new TutorialManager();
            insaneParameters = new InsaneParameters();
            generalGameSettings = new GameSettings();

            // Background terrain starts null, so it must be assigned before the first update, or
            // update throws.
            backgroundTerrain = null;
        }

        private BackgroundTerrain backgroundTerrain;
        public BackgroundTerrain BackgroundTerrain { get { return backgroundTerrain; } set { backgroundTerrain = value; } }

        //Create Globals object on request if needed.
        public static Globals get()
        {
            if (instance == null)
                instance = new Globals();
            return instance;
        }

        // Update the total time counter for the game.
        public void update(double seconds)
        {
            totalGameTimer += seconds;
            //update the rumble on the controllers.
            for (int i = 0; i < 4; i++)
            {
                controllers[i].updateRumble(seconds);
            }
            insaneParameters.update(seconds);
            backgroundTerrain.update(seconds);
        }

        /// <summary>
        /// Kept separate from update so that button edges, such as JustPressed, move exactly once
        /// per input poll.
        /// </summary>
        public void updateControllers()
        {
            for (int i = 0; i < 4; i++)
            {
                controllers[i].update();
            }
        }

        public XboxController[] Controllers
        {
            get
            {
                return controllers;
            }
        }

        public GameInfo CurrentGameInfo
        {
            get
            {
                return currentGameInfo;
            }
        }

        /// <summary>
        /// Left null until a round sets it. The constructor never creates one.
        /// </summary>
        public RoundInfo CurrentRoundInfo
        {
            get
            {
                return currentRoundInfo;
            }
            set
            {
                currentRoundInfo = value;
            }
        }

        public WorldInfo WorldInfo
        {
            get
            {
                return worldInfo;
            }
        }

        public ShipInfo ShipInfo
        {
            get
            {
                return shipInfo;
            }
        }

        public BooleanStates BooleanStates
        {
            get
            {
                return booleanStates;
            }
        }

        public InsaneParameters InsaneParameters
        {
            get
            {
                return insaneParameters;
            }
            set
            {
                insaneParameters = value;
            }
        }

        public TutorialManager TutorialManager
        {
            get
            {
                return tutorialManager;
            }
        }

        public GameSettings GeneralGameSettings
        {
            get
            {
                return generalGameSettings;
            }
        }

        public GraphicsDevice GraphicsDevice
        {
            get
            {
                return graphics;
            }
            set
            {
                graphics = value;
            }
        }

        public GraphicsDeviceManager GraphicsDeviceManager
        {
            get
            {
                return graphicsDeviceManager;
            }
            set
            {
                graphicsDeviceManager = value;
            }
        }

        //Sprite store (i.e. SpriteBatch).
        public SpriteBatch Sprites
        {
            get
            {
                return sprites;
            }
            set
            {
                sprites = value;
            }
        }

        //Can be used to find out how long the game has been running.
        public double TotalGameTimer
        {
            get
            {
                return totalGameTimer;
            }
        }
    }
}
