/*
 * Runs the game: it opens a 1280x720 window, loads fonts, textures, sounds, songs, render targets
 * and shaders into MediaStore under string keys, and then drives a stack of GameState objects each
 * frame. Update pops states from the top and updates each one until a state blocks updates. It
 * keeps only the updated states that are still in a transition, puts any state returned during the
 * pass on top, and exits when the stack is empty. Draw paints the states bottom-up into an
 * off-screen frame and advances a heightmap simulation held in four render targets. It then
 * combines the heightmap, a transformed copy of the previous screen and the frame into screenView,
 * and scales that onto the back buffer. Globals carries the shared state (sprite batch,
 * controllers, pause flags, camera parameters) between this class and the states.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using InsaneGame4.Input;
using InsaneGame4.ContentManagement;
using InsaneGame4.GameStates;

#endregion

namespace InsaneGame4
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Active states with the foremost on top; Update and Draw both pop from it and push back
        /// so that the top stays the foremost state.
        /// </summary>
        Stack<GameState> gameStates;

        /// <summary>
        /// Receives the sprites that every drawn state paints each frame; it is later laid over the
        /// other layers inside screenView.
        /// </summary>
        private RenderTarget2D frame;
        /// <summary>
        /// The composed image of one frame: simulation, feedback of the previous screen, then the
        /// frame. It is saved to oldScreenView unless paused and finally scaled onto the back
        /// buffer.
        /// </summary>
        private RenderTarget2D screenView;        
        /// <summary>
        /// The previous frame's screenView, drawn under the next frame with the camera translation,
        /// shake, rotation, scale and tint, so each composed image feeds into the following one.
        /// </summary>
        private RenderTarget2D oldScreenView;

        /// <summary>
        /// Four heightmap targets with fixed roles for 2 and 3 (a copy of the current map, and the
        /// next map computed by the simulation shader), while 0 and 1 trade the current and
        /// previous roles after every unpaused Draw.
        /// </summary>
        private RenderTarget2D[] simulation;
        private int currentSimulationRT = 1;
        private int currentDuplicateRT = 2;
        private int futureSimulationRT = 3;
        /// <summary>
        /// Left at its default of 0, so the first frame reads target 0 as the previous map while
        /// writing target 1 as the current one.
        /// </summary>
        private int previousSimulationRT;

        private Vector2 screenSize;
        /// <summary>
        /// Centre of the view, (640, 360), used as the rotation and scale origin for the
        /// oldScreenView layer.
        /// </summary>
        private Vector2 screenHalfSize;

        /// <summary>
        /// Defer work to the first call: the first active Update pushes the main menu, and the
        /// first Draw clears the persistent targets.
        /// </summary>
        private bool firstUpdate = true;
        private bool firstDraw = true;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            // Plain colour back buffer, matching the SurfaceFormat.Color render targets created in
            // LoadContent.
            graphics.PreferredBackBufferFormat = SurfaceFormat.Color;

            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            // The shader offsets in LoadContent and setupShaderParameters also assume these same
            // 1280 by 720 values, so a resolution change must update them too.
            screenSize = new Vector2(1280, 720);
            screenHalfSize = screenSize * 0.5f;
            graphics.IsFullScreen = false;            
            
            // Variable time step with vsync: Update runs once per presented frame with the real
            // elapsed time, which Update then clamps.
            this.IsFixedTimeStep = false;
            graphics.SynchronizeWithVerticalRetrace = true;

            #region controller disconnect
            //Deal with controller disconnect
            Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));
            #endregion
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {            
            // Created here, before LoadContent, and left empty until the first active Update
            // pushes the main menu.
            gameStates = new Stack<GameState>();

            SoundManager.Initialise();
            MusicManager.Initialise();

            // All screen-sized targets use the preferred back-buffer size, so they line up pixel
            // for pixel when copied onto one another.
            frame = new RenderTarget2D(GraphicsDevice, graphics.PreferredBackBufferWidth,
                graphics.PreferredBackBufferHeight);
            screenView = new RenderTarget2D(GraphicsDevice, graphics.PreferredBackBufferWidth,
                graphics.PreferredBackBufferHeight);
            oldScreenView = new RenderTarget2D(GraphicsDevice, graphics.PreferredBackBufferWidth,
                graphics.PreferredBackBufferHeight);
            // Roles are set by the index fields; Draw clears all four to mid-grey before their
            // first use.
            simulation = new RenderTarget2D[4];
            for (int i = 0; i < simulation.Length; ++i)
            {
                simulation[i] = new RenderTarget2D(GraphicsDevice, graphics.PreferredBackBufferWidth,
                graphics.PreferredBackBufferHeight);
            }
            
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // Shares the sprite batch, device and device manager through Globals so other classes
            // can draw without a reference to this class; the first state is created only
            // afterwards, in Update.
            Globals.get().Sprites = spriteBatch;
            Globals.get().GraphicsDevice = GraphicsDevice;
            Globals.get().GraphicsDeviceManager = graphics;

            // The store must be initialised before any add call below. Keys are the names the rest
            // of the game uses and sometimes differ from asset paths, for example "laserglow"
            // loads Images/glow and "dig" loads Sounds/dig2.
            MediaStore.initialise();            

            //fonts    
            MediaStore.addFont("font", Content.Load<SpriteFont>("Fonts/smallFont"));
            MediaStore.addFont("bigfont", Content.Load<SpriteFont>("Fonts/bigFont"));

            //images
            MediaStore.addTexture2D("circle", Content.Load<Texture2D>("Images/circle"));
            MediaStore.addTexture2D("circle2", Content.Load<Texture2D>("Images/circle2"));
            MediaStore.addTexture2D("circle3", Content.Load<Texture2D>("Images/circle3"));
            MediaStore.addTexture2D("circle4", Content.Load<Texture2D>("Images/circle4"));
            MediaStore.addTexture2D("bullet", Content.Load<Texture2D>("Images/bullet"));
            MediaStore.addTexture2D("playerexplode", Content.Load<Texture2D>("Images/playerexplode"));
            MediaStore.addTexture2D("particle", Content.Load<Texture2D>("Images/particle"));
            MediaStore.addTexture2D("particleOverlay", Content.Load<Texture2D>("Images/particleOverlay"));
            MediaStore.addTexture2D("particlecollision", Content.Load<Texture2D>("Images/particleCollision"));
            
            //Powerup graphics
            MediaStore.addTexture2D("powerdoublefire", Content.Load<Texture2D>("Images/powerdoublefire"));
            MediaStore.addTexture2D("powerdrill", Content.Load<Texture2D>("Images/powerdrill"));
            MediaStore.addTexture2D("powermissile", Content.Load<Texture2D>("Images/powermissile"));
            MediaStore.addTexture2D("powerramming", Content.Load<Texture2D>("Images/powerramming"));
            MediaStore.addTexture2D("powershotgun", Content.Load<Texture2D>("Images/powershotgun"));
            MediaStore.addTexture2D("powertimeslow", Content.Load<Texture2D>("Images/powertimeslow"));
            MediaStore.addTexture2D("powerupback", Content.Load<Texture2D>("Images/powerupback"));
            MediaStore.addTexture2D("powerupbase", Content.Load<Texture2D>("Images/powerupbase"));
            MediaStore.addTexture2D("powerupoverlay", Content.Load<Texture2D>("Images/powerupoverlay"));
            
            //time bubble
            MediaStore.addTexture2D("timebubble", Content.Load<Texture2D>("Images/timebubble"));
            MediaStore.addTexture2D("timebubblesimulation", Content.Load<Texture2D>("Images/timebubblesimulation"));

            //hills
                MediaStore.addTexture2D("hill1", Content.Load<Texture2D>("Images/hill1"));
                MediaStore.addTexture2D("hill2", Content.Load<Texture2D>("Images/hill2"));
                MediaStore.addTexture2D("hillNoAccess", Content.Load<Texture2D>("Images/hillNoAccess"));

            //laser
                MediaStore.addTexture2D("laser", Content.Load<Texture2D>("Images/laser"));
                MediaStore.addTexture2D("laserglow", Content.Load<Texture2D>("Images/glow"));

            //missile
                MediaStore.addTexture2D("missile", Content.Load<Texture2D>("Images/missile"));
                MediaStore.addTexture2D("missiletarget", Content.Load<Texture2D>("Images/missiletarget"));
                MediaStore.addTexture2D("missiletargetline", Content.Load<Texture2D>("Images/missiletargetline"));

            //lines
                Texture2D lineEmpty = new Texture2D(graphics.GraphicsDevice, 1, 1, false, SurfaceFormat.Color);
                Color[] colors = new Color[] { Color.White };

                lineEmpty.SetData<Color>(colors);
                MediaStore.addTexture2D("lineblank", lineEmpty);
                MediaStore.addTexture2D("lineblank2", Content.Load<Texture2D>("Images/lineblank2"));
                MediaStore.addTexture2D("linediagonal", Content.Load<Texture2D>("Images/linediagonal"));
                MediaStore.addTexture2D("linesegment", Content.Load<Texture2D>("Images/linesegment"));
                MediaStore.addTexture2D("linetab", Content.Load<Texture2D>("Images/linetab"));
                

            //padlock
            MediaStore.addTexture2D("padlock", Content.Load<Texture2D>("Images/padlock"));

            //xbox button icons
                MediaStore.addTexture2D("A_button", Content.Load<Texture2D>("Images/xboxControllerButtonA"));
                MediaStore.addTexture2D("B_button", Content.Load<Texture2D>("Images/xboxControllerButtonB"));
                MediaStore.addTexture2D("X_button", Content.Load<Texture2D>("Images/xboxControllerButtonX"));
                MediaStore.addTexture2D("Y_button", Content.Load<Texture2D>("Images/xboxControllerButtonY"));
                MediaStore.addTexture2D("back_button", Content.Load<Texture2D>("Images/xboxControllerBack"));
                MediaStore.addTexture2D("start_button", Content.Load<Texture2D>("Images/xboxControllerStart"));

                MediaStore.addTexture2D("A_button_i", Content.Load<Texture2D>("Images/xboxControllerButtonA_inverse"));
                MediaStore.addTexture2D("B_button_i", Content.Load<Texture2D>("Images/xboxControllerButtonB_inverse"));
                MediaStore.addTexture2D("X_button_i", Content.Load<Texture2D>("Images/xboxControllerButtonX_inverse"));
                MediaStore.addTexture2D("Y_button_i", Content.Load<Texture2D>("Images/xboxControllerButtonY_inverse"));

                MediaStore.addTexture2D("xbox_controller", Content.Load<Texture2D>("Images/xboxController"));
                MediaStore.addTexture2D("xbox_controller_selected", Content.Load<Texture2D>("Images/xboxControllerSelected"));

            //arrow
            MediaStore.addTexture2D("arrow", Content.Load<Texture2D>("Images/arrow"));
                
            //tutorial pages
                MediaStore.addTexture2D("tutorial1_1", Content.Load<Texture2D>("Images/Tutorial/tutorial1_1"));
                MediaStore.addTexture2D("tutorial1_2", Content.Load<Texture2D>("Images/Tutorial/tutorial1_2"));

                MediaStore.addTexture2D("tutorial2_1", Content.Load<Texture2D>("Images/Tutorial/tutorial2_1"));
                MediaStore.addTexture2D("tutorial2_2", Content.Load<Texture2D>("Images/Tutorial/tutorial2_2"));

                MediaStore.addTexture2D("tutorial3_1", Content.Load<Texture2D>("Images/Tutorial/tutorial3_1"));
                MediaStore.addTexture2D("tutorial3_2", Content.Load<Texture2D>("Images/Tutorial/tutorial3_2"));

                MediaStore.addTexture2D("tutorial4_1", Content.Load<Texture2D>("Images/Tutorial/tutorial4_1"));

                MediaStore.addTexture2D("tutorial5_1", Content.Load<Texture2D>("Images/Tutorial/tutorial5_1"));
                MediaStore.addTexture2D("tutorial5_2", Content.Load<Texture2D>("Images/Tutorial/tutorial5_2"));
                MediaStore.addTexture2D("tutorial5_3", Content.Load<Texture2D>("Images/Tutorial/tutorial5_3"));

                MediaStore.addTexture2D("tutorial6_1", Content.Load<Texture2D>("Images/Tutorial/tutorial6_1"));
                MediaStore.addTexture2D("tutorial6_2", Content.Load<Texture2D>("Images/Tutorial/tutorial6_2"));

                MediaStore.addTexture2D("tutorial7_1", Content.Load<Texture2D>("Images/Tutorial/tutorial7_1"));
                MediaStore.addTexture2D("tutorial7_2", Content.Load<Texture2D>("Images/Tutorial/tutorial7_2"));

                MediaStore.addTexture2D("tutorial8_1", Content.Load<Texture2D>("Images/Tutorial/tutorial8_1"));
                MediaStore.addTexture2D("tutorial8_2", Content.Load<Texture2D>("Images/Tutorial/tutorial8_2"));
                MediaStore.addTexture2D("tutorial8_3", Content.Load<Texture2D>("Images/Tutorial/tutorial8_3"));

                MediaStore.addTexture2D("tutorial9_1", Content.Load<Texture2D>("Images/Tutorial/tutorial9_1"));
                MediaStore.addTexture2D("tutorial9_2", Content.Load<Texture2D>("Images/Tutorial/tutorial9_2"));


                MediaStore.addTexture2D("tutorial10_1", Content.Load<Texture2D>("Images/Tutorial/tutorial10_1"));
                MediaStore.addTexture2D("tutorial10_2", Content.Load<Texture2D>("Images/Tutorial/tutorial10_2"));
                
                MediaStore.addTexture2D("tutorial10_3", Content.Load<Texture2D>("Images/Tutorial/tutorial10_3"));
                
                MediaStore.addTexture2D("tutorial11_1", Content.Load<Texture2D>("Images/Tutorial/tutorial11_1"));
                MediaStore.addTexture2D("tutorial11_2", Content.Load<Texture2D>("Images/Tutorial/tutorial11_2"));

                MediaStore.addTexture2D("tutorial12_1", Content.Load<Texture2D>("Images/Tutorial/tutorial12_1"));

                MediaStore.addTexture2D("tutorial13_1", Content.Load<Texture2D>("Images/Tutorial/tutorial13_1"));

                MediaStore.addTexture2D("tutorial14_1", Content.Load<Texture2D>("Images/Tutorial/tutorial14_1"));
                MediaStore.addTexture2D("tutorial14_2", Content.Load<Texture2D>("Images/Tutorial/tutorial14_2"));

                MediaStore.addTexture2D("tutorial15_1", Content.Load<Texture2D>("Images/Tutorial/tutorial15_1"));
                MediaStore.addTexture2D("tutorial15_2", Content.Load<Texture2D>("Images/Tutorial/tutorial15_2"));

                MediaStore.addTexture2D("tutorial16_1", Content.Load<Texture2D>("Images/Tutorial/tutorial16_1"));

                MediaStore.addTexture2D("tutorial17_1", Content.Load<Texture2D>("Images/Tutorial/tutorial17_1"));
                MediaStore.addTexture2D("tutorial17_2", Content.Load<Texture2D>("Images/Tutorial/tutorial17_2"));
                MediaStore.addTexture2D("tutorial17_3", Content.Load<Texture2D>("Images/Tutorial/tutorial17_3"));

                MediaStore.addTexture2D("tutorial18_1", Content.Load<Texture2D>("Images/Tutorial/tutorial18_1"));
                MediaStore.addTexture2D("tutorial18_2", Content.Load<Texture2D>("Images/Tutorial/tutorial18_2"));

                MediaStore.addTexture2D("tutorial19_1", Content.Load<Texture2D>("Images/Tutorial/tutorial19_1"));
                MediaStore.addTexture2D("tutorial19_2", Content.Load<Texture2D>("Images/Tutorial/tutorial19_2")); 

            //sounds

            MediaStore.addSound("dig", Content.Load<SoundEffect>("Sounds/dig2"));
            MediaStore.addSound("dig2", Content.Load<SoundEffect>("Sounds/dig3"));
            MediaStore.addSound("explosion", Content.Load<SoundEffect>("Sounds/explosion"));
            MediaStore.addSound("gate", Content.Load<SoundEffect>("Sounds/gate"));
            MediaStore.addSound("hit", Content.Load<SoundEffect>("Sounds/hit"));
            MediaStore.addSound("powerup", Content.Load<SoundEffect>("Sounds/powerup"));
            MediaStore.addSound("shoot", Content.Load<SoundEffect>("Sounds/shoot"));
            MediaStore.addSound("shotgun", Content.Load<SoundEffect>("Sounds/shotgun"));
            MediaStore.addSound("smallhit", Content.Load<SoundEffect>("Sounds/smallhit"));
            MediaStore.addSound("suckedin", Content.Load<SoundEffect>("Sounds/suckedin"));
            MediaStore.addSound("sound_menu_change", Content.Load<SoundEffect>("Sounds/sound_menu_change"));
            MediaStore.addSound("sound_menu_select", Content.Load<SoundEffect>("Sounds/sound_menu_select"));

            //music
            MediaStore.addMusic("ingame", Content.Load<Song>("Music/hardhouse1v6"));
            MediaStore.addMusic("menu", Content.Load<Song>("Music/Build_Up"));
            MediaStore.addMusic("endgame", Content.Load<Song>("Music/hardhouse1happy"));

            //background

                Texture2D blank = new Texture2D(graphics.GraphicsDevice, 1, 1, false, SurfaceFormat.Color);
                blank.SetData<Color>(colors);
                MediaStore.addTexture2D("blank_1x1", blank);
                MediaStore.addTexture2D("hole", Content.Load<Texture2D>("Images/hole"));

                MediaStore.addTexture2D("background1", Content.Load<Texture2D>("Images/background1"));
                MediaStore.addTexture2D("background2", Content.Load<Texture2D>("Images/background2"));
                MediaStore.addTexture2D("background3", Content.Load<Texture2D>("Images/background3"));
                MediaStore.addTexture2D("background4", Content.Load<Texture2D>("Images/background4"));
                MediaStore.addTexture2D("background5", Content.Load<Texture2D>("Images/background5"));
                MediaStore.addTexture2D("background6", Content.Load<Texture2D>("Images/background6"));
                MediaStore.addTexture2D("background7", Content.Load<Texture2D>("Images/background7"));
                MediaStore.addTexture2D("background8", Content.Load<Texture2D>("Images/background8"));
                MediaStore.addTexture2D("background9", Content.Load<Texture2D>("Images/background9"));
                MediaStore.addTexture2D("backgroundgradient", Content.Load<Texture2D>("Images/backgroundgradient"));

            //rendertargets
                
            MediaStore.addRenderTarget2D("backgroundRT", new RenderTarget2D(GraphicsDevice, graphics.PreferredBackBufferWidth,
                graphics.PreferredBackBufferHeight, false, SurfaceFormat.Color, DepthFormat.None));
            MediaStore.addRenderTarget2D("backgroundRT2", new RenderTarget2D(GraphicsDevice, graphics.PreferredBackBufferWidth,
                graphics.PreferredBackBufferHeight, false, SurfaceFormat.Color, DepthFormat.None));

            MediaStore.addRenderTarget2D("collisionRT", new RenderTarget2D(GraphicsDevice, graphics.PreferredBackBufferWidth,
                graphics.PreferredBackBufferHeight, false, SurfaceFormat.Color, DepthFormat.None));

            MediaStore.addRenderTarget2D("oldCollisionRT", new RenderTarget2D(GraphicsDevice, graphics.PreferredBackBufferWidth,
                graphics.PreferredBackBufferHeight, false, SurfaceFormat.Color, DepthFormat.None));

            MediaStore.addRenderTarget2D("terrainTextureRT", new RenderTarget2D(GraphicsDevice, graphics.PreferredBackBufferWidth,
                graphics.PreferredBackBufferHeight, false, SurfaceFormat.Color, DepthFormat.None));
            MediaStore.addRenderTarget2D("terrainSimulationRT", new RenderTarget2D(GraphicsDevice, graphics.PreferredBackBufferWidth,
                graphics.PreferredBackBufferHeight, false, SurfaceFormat.Color, DepthFormat.None));

            //shaders
                MediaStore.addEffect("basicEffect", Content.Load<Effect>("Shaders/SimpleColour"));
                MediaStore.addEffect("bloomShader", Content.Load<Effect>("Shaders/bloom"));
                MediaStore.addEffect("noirShader", Content.Load<Effect>("Shaders/noir"));
                MediaStore.addEffect("inverseShader", Content.Load<Effect>("Shaders/inverse"));

                // Shaders that sample neighbouring pixels get their sampleOffsets filled by
                // setupShaderParameters before being stored.
                Effect distortionShader = Content.Load<Effect>("Shaders/distortion");
                this.setupShaderParameters(distortionShader);
                MediaStore.addEffect("distortionShader", distortionShader);


                Effect outlineShader = Content.Load<Effect>("Shaders/outline");
                // Half a texel in each direction for a 1280 by 720 target: 1/1280 × 0.5 =
                // 0.000390625 horizontally and 1/720 × 0.5 ≈ 0.000694 vertically.
                outlineShader.Parameters["scale_offset"].SetValue(new float[2] {(1.0f / 1280) * 0.5f, 
                    (1.0f / 720) * 0.5f});
                MediaStore.addEffect("outlineShader", outlineShader);

                MediaStore.addEffect("noiseGeneratorShader", Content.Load<Effect>("Shaders/NoiseGenerator"));

                Effect smoothingShader = Content.Load<Effect>("Shaders/Smoothing");
                setupShaderParameters(smoothingShader);
                MediaStore.addEffect("smoothingShader", smoothingShader);

                Effect diffractionSimulationShader = Content.Load<Effect>("Shaders/diffraction_simulation");
                setupShaderParameters(diffractionSimulationShader);
                MediaStore.addEffect("diffractionSimulationShader", diffractionSimulationShader);

                // The render shaders get no offsets here; Draw sets their heightmap, oldheightmap
                // and obstaclemap each frame instead.
                MediaStore.addEffect("diffractionRenderShader", Content.Load<Effect>("Shaders/diffraction_render"));

                Effect conwaySimulationShader = Content.Load<Effect>("Shaders/conway_simulation");
                setupShaderParameters(conwaySimulationShader);
                MediaStore.addEffect("conwaySimulationShader", conwaySimulationShader);

                MediaStore.addEffect("conwayRenderShader", Content.Load<Effect>("Shaders/conway_render"));

                Effect wireworldSimulationShader = Content.Load<Effect>("Shaders/wireworld_simulation");
                setupShaderParameters(wireworldSimulationShader);
                MediaStore.addEffect("wireworldSimulationShader", wireworldSimulationShader);

                MediaStore.addEffect("wireworldRenderShader", Content.Load<Effect>("Shaders/wireworld_render"));

                Effect replicatorSimulationShader = Content.Load<Effect>("Shaders/replicator_simulation");
                setupShaderParameters(replicatorSimulationShader);
                MediaStore.addEffect("replicatorSimulationShader", replicatorSimulationShader);

                MediaStore.addEffect("replicatorRenderShader", Content.Load<Effect>("Shaders/replicator_render"));

                Effect summingShader = Content.Load<Effect>("Shaders/summing");
                // Builds per-level tables for five levels. Scales halve each level (0.5, 0.25,
                // 0.125, 0.0625, 0.03125). Each X offset is the previous offset plus the previous
                // scale (0, 0.5, 0.75, 0.875, 0.9375), and Y stays 0. Amplitudes grow by 1.5 per
                // level.
                int levels = 5;
                Vector2[] summingScales = new Vector2[levels];
                Vector2[] summingOffsets = new Vector2[levels];
                float[] summingAmplitudes = new float[levels];
                summingScales[0].X = 0.5f;
                summingScales[0].Y = 0.5f;
                summingOffsets[0].X = 0;
                summingOffsets[0].Y = 0;
                // 0.5 / 1.5^5 = 0.5 / 7.59375 ≈ 0.0658. Multiplied by 1.5 four times, this reaches
                // 0.5 / 1.5 ≈ 0.333 at the last level, and the five amplitudes add up to about
                // 0.868.
                summingAmplitudes[0] = 0.5f / (float)Math.Pow(1.5, levels);
                for (int i = 1; i != levels; i++)
                {
                    summingScales[i].X = summingScales[i - 1].X * 0.5f;
                    summingScales[i].Y = summingScales[i - 1].Y * 0.5f;
                    summingOffsets[i].X = summingOffsets[i - 1].X + summingScales[i - 1].X;
                    summingOffsets[i].Y = summingOffsets[i - 1].Y;
                    summingAmplitudes[i] = summingAmplitudes[i - 1] * (1.5f);
                }
                // The three arrays are uploaded once here; Draw in this class changes none of them
                // afterwards.
                summingShader.Parameters["scales"].SetValue(summingScales);
                summingShader.Parameters["offsets"].SetValue(summingOffsets);
                summingShader.Parameters["amplitudes"].SetValue(summingAmplitudes);
                MediaStore.addEffect("summingShader", summingShader);

                MediaStore.addEffect("coloringShader", Content.Load<Effect>("Shaders/coloring"));

                MediaStore.addEffect("combineShader", Content.Load<Effect>("Shaders/combine"));
        }

        /// <summary>
        /// Fills the shader's sampleOffsets array with half-texel offsets for a 1280 by 720 target:
        /// the four axis neighbours always, and the four diagonals as well when the array has more
        /// than four elements. The shader must declare at least four elements, and any more than
        /// four means at least eight.
        /// </summary>
        private void setupShaderParameters(Effect shader)
        {
            // The length comes from the array size the shader itself declares, so one helper
            // serves four-sample and eight-sample shaders.
            int count = shader.Parameters["sampleOffsets"].Elements.Count;
            Vector2[] samples = new Vector2[count];
            float dx = (1.0f / 1280) * 0.5f;
            float dy = (1.0f / 720) * 0.5f;

            samples[0] = new Vector2(dx, 0);
            samples[1] = new Vector2(-dx, 0);
            samples[2] = new Vector2(0, dy);
            samples[3] = new Vector2(0, -dy);
            if (count > 4)
            {
                samples[4] = new Vector2(dx, dy);
                samples[5] = new Vector2(dx, -dy);
                samples[6] = new Vector2(-dx, dy);
                samples[7] = new Vector2(-dx, -dy);
            }
            shader.Parameters["sampleOffsets"].SetValue(samples);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }        

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Runs before the inactive check, so registered components, including the gamer
            // services component, keep updating while the window is in the background.
            base.Update(gameTime);

            // While the window is inactive, rumble is stopped on every controller present and no
            // state is updated, which suspends the game until focus returns.
            if (!this.IsActive)
            {
                // Controllers may not be set up yet, and individual slots may be empty, hence both
                // null checks.
                if (Globals.get().Controllers != null)
                {
                    for (int index = 0; index < Globals.get().Controllers.Length; ++index)
                    {
                        XboxController controller = Globals.get().Controllers[index];

                        if (controller != null)
                        {
                            controller.stopAllRumble();
                        }
                    }
                }

                return;
            }
     

            // The main menu is created on the first active update, after LoadContent has filled
            // Globals and MediaStore.
            if (firstUpdate)
            {
                firstUpdate = false;
                gameStates.Push(new MainMenuState(true));
            }

            double seconds = gameTime.ElapsedGameTime.TotalSeconds;
            // Caps the step at 0.02 s: a 0.05 s hitch is treated as 0.02 s, while a normal 60 Hz
            // frame of about 0.0167 s passes unchanged.
            if (seconds > 0.02)
            {
                seconds = 0.02;
            }

            // Global timers advance by the clamped step before any state updates.
            Globals.get().update(seconds);

            // Updated states still in a transition, collected top to bottom so that popping them
            // refills gameStates in its original order.
            Stack<GameState> inTransition = new Stack<GameState>();
            GameState returnedState;
            GameState gameState;
            // Only the last non-null state returned in the pass survives, so a state lower in the
            // stack overrides one returned by a state above it.
            GameState exitState = null;

            // Pop needs a non-empty stack; the first-update push provides the initial state.
            gameState = gameStates.Pop();

            do
            {
                // Controllers are polled again before each state's update, not once per frame.
                Globals.get().updateControllers();

                // The topmost state always gets input. A lower state gets input only if every
                // state above it has finished its transition, so a state still transitioning above
                // blocks input to those beneath.
                bool reactToInput = (inTransition.Count == 0);

                returnedState = gameState.update(seconds, reactToInput);

                if (returnedState != null)
                {
                    exitState = returnedState;
                }

                // A state whose transition is Inactive is not collected, so it drops out of the
                // stack after this pass; this is how a state removes itself.
                if (gameState.CurrentTransitionState != InsaneGame4.Transition.TransitionState.Inactive)
                {
                    inTransition.Push(gameState);
                }

                // A non-blocking state lets the pass move to the state below. A blocking state
                // ends it, leaving everything beneath untouched and not updated. Example: with a
                // blocking pause state above the play state, only the pause state updates, and
                // both stay on the stack while the pause state is transitioning.
                if (!gameState.BlocksUpdate)
                {
                    if (gameStates.Count > 0)
                        gameState = gameStates.Pop();
                    else
                        gameState = null;
                }
                else
                    gameState = null;

                
            }
            while (gameState != null);

            // Pushing back in pop order restores the surviving states in their original relative
            // order.
            while (inTransition.Count > 0)
                gameStates.Push(inTransition.Pop());

            // A returned state goes on top, above every surviving state.
            if (exitState != null)
                gameStates.Push(exitState);

            // An empty stack, reached when every updated state finished its transition and none
            // returned a successor, ends the game.
            if (gameStates.Count == 0)
                this.Exit();
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        ///
        protected override void Draw(GameTime gameTime)
        {
            // Clears both persistent screen targets to transparent black once, and requests the
            // simulation clear below for the same frame.
            if (firstDraw)
            {
                firstDraw = false;
                GraphicsDevice.SetRenderTarget(screenView);
                GraphicsDevice.Clear(Color.Black * 0.0f);
                GraphicsDevice.SetRenderTarget(oldScreenView);
                GraphicsDevice.Clear(Color.Black * 0.0f);
                
                Globals.get().BooleanStates.ClearSimulationRendertargetsNextFrame = true;
            }

            // Resets all four simulation targets to mid-grey (0.5 in each channel) on the first
            // frame or whenever another class sets the flag; the flag is then cleared, so each
            // request is served once.
            if (Globals.get().BooleanStates.ClearSimulationRendertargetsNextFrame)
            {
                for (int i = 0; i < simulation.Length; ++i)
                {
                    GraphicsDevice.SetRenderTarget(simulation[i]);
                    GraphicsDevice.Clear(new Color(0.5f, 0.5f, 0.5f));
                }
                Globals.get().BooleanStates.ClearSimulationRendertargetsNextFrame = false;
            }

            // Two stacks get the same states, so one can be emptied by drawing and the other by
            // the simulation pass.
            Stack<GameState> gameStatesToDraw = new Stack<GameState>();
            Stack<GameState> gameStatesToDrawSimulationFor = new Stack<GameState>();
            GameState gameState = null;
            if ( gameStates.Count > 0)
            {
                gameState = gameStates.Pop();
            }

            // Collects states from the top down to the first that blocks drawing; states below it
            // are never drawn. Because they land on new stacks, the lowest collected state ends up
            // on top and is drawn first, so higher states paint over it.
            while (gameState != null && !gameState.BlocksDraw)
            {
                gameStatesToDraw.Push(gameState);
                gameStatesToDrawSimulationFor.Push(gameState);
                if (gameStates.Count > 0)
                {
                    gameState = gameStates.Pop();
                }
                else
                {
                    gameState = null;
                }
            }
            // The blocking state itself is drawn, as the bottom layer.
            if (gameState != null)
            {
                gameStatesToDraw.Push(gameState);
                gameStatesToDrawSimulationFor.Push(gameState);
            }

            // Cleared to transparent so that where states draw nothing, the simulation and
            // feedback layers in screenView show through.
            GraphicsDevice.SetRenderTarget(frame);
            GraphicsDevice.Clear(Color.Black * 0.0f);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
          
            // Pushing each drawn state back restores gameStates: with Hud above a blocking Game,
            // Game is drawn and pushed first, then Hud, leaving Hud on top again.
            while (gameStatesToDraw.Count > 0)
            {                
                gameStatesToDraw.Peek().draw(spriteBatch);
                gameStates.Push(gameStatesToDraw.Pop());
            }
            spriteBatch.End();

            // The simulation only advances when not paused, so the heightmaps freeze during a
            // pause.
            if (!Globals.get().BooleanStates.GamePaused)
            {
                // Starts the current map from the last computed map in target 3, then lets each
                // collected state draw its own input into it, lowest state first.
                GraphicsDevice.SetRenderTarget(simulation[currentSimulationRT]);
                GraphicsDevice.Clear(new Color(1, 1, 1));


                // An opaque full-size copy replaces every pixel, including alpha, of the
                // same-sized target.
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
                spriteBatch.Draw(simulation[futureSimulationRT], Vector2.Zero, Color.White);
                spriteBatch.End();

                while (gameStatesToDrawSimulationFor.Count > 0)
                {
                    gameStatesToDrawSimulationFor.Pop().drawSimulation(spriteBatch);
                }

                GraphicsDevice.SetRenderTarget(simulation[currentDuplicateRT]);
                GraphicsDevice.Clear(Color.Black);
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
                spriteBatch.Draw(simulation[currentSimulationRT], Vector2.Zero, Color.White);
                spriteBatch.End();

                // Computes the next map into target 3 from the current map and the map from the
                // frame before (the previous index), with the blank 1x1 texture as the obstacle
                // map. Drawing the current map as the sprite covers the whole target.
                GraphicsDevice.SetRenderTarget(simulation[futureSimulationRT]);
                GraphicsDevice.Clear(Color.Black);

                Effect simulationShader = MediaStore.getEffect("diffractionSimulationShader");
                simulationShader.Parameters["heightmap"].SetValue(simulation[currentSimulationRT]);
                simulationShader.Parameters["oldheightmap"].SetValue(simulation[previousSimulationRT]);
                simulationShader.Parameters["obstaclemap"].SetValue(MediaStore.getTexture2D("blank_1x1"));
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, simulationShader);
                spriteBatch.Draw(simulation[currentSimulationRT], Vector2.Zero, Color.White);
                spriteBatch.End();
            }

            // screenView is built in three layers: the newest heightmap drawn through the render
            // shader, the previous screen transformed by the camera parameters, and the frame of
            // state sprites on top.
            GraphicsDevice.SetRenderTarget(screenView);
            GraphicsDevice.Clear(Color.Black * 0.0f);


            Effect renderShader = MediaStore.getEffect("diffractionRenderShader");
            // The render shader reads the newest map together with the current one, which is the
            // map one step older.
            renderShader.Parameters["heightmap"].SetValue(simulation[futureSimulationRT]);
            renderShader.Parameters["oldheightmap"].SetValue(simulation[currentSimulationRT]);
            renderShader.Parameters["obstaclemap"].SetValue(MediaStore.getTexture2D("blank_1x1"));

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, renderShader);
            
            // Passes a colour of 0.3 in every channel to the shader along with the heightmap.
            spriteBatch.Draw(simulation[futureSimulationRT], Vector2.Zero, Color.White * 0.3f);
            spriteBatch.End();

            spriteBatch.Begin();
            // Draws the previous screen with its centre as origin, placed at the view centre plus
            // translation and camera shake, so rotation and scale act about the image centre. The
            // tint, multiplied by MotionBlur, sets how strongly the old image shows through.
            spriteBatch.Draw(oldScreenView, screenHalfSize + Globals.get().InsaneParameters.Translation + Globals.get().InsaneParameters.CameraShake, null,
                Globals.get().InsaneParameters.Tint * Globals.get().InsaneParameters.MotionBlur, Globals.get().InsaneParameters.Rotation, screenHalfSize, 
                Globals.get().InsaneParameters.Scale, Globals.get().InsaneParameters.BonusEffects, 1f);
            // The default Begin is deferred alpha blending, so the states' frame is laid over both
            // layers below.
            spriteBatch.Draw(frame, Vector2.Zero, Color.White);
            spriteBatch.End();



            // Saves the composed screen for the next frame's feedback layer. While paused, the
            // last saved image stays, so the feedback does not build up across paused frames.
            if (!Globals.get().BooleanStates.GamePaused)
            {
                GraphicsDevice.SetRenderTarget(oldScreenView);
                GraphicsDevice.Clear(Color.Black * 0.0f);
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
                spriteBatch.Draw(screenView, Vector2.Zero, Color.White);
                spriteBatch.End();
            }

            // Everything after this draws to the back buffer.
            GraphicsDevice.SetRenderTarget(null);
            GraphicsDevice.Clear(Color.Black);


            
            
            // A background terrain is drawn only when Globals holds one, through the distortion
            // shader, which samples the newest heightmap from target 3.
            if (Globals.get().BackgroundTerrain != null)
            {
                MediaStore.getEffect("distortionShader").Parameters["heightmap"].SetValue(simulation[futureSimulationRT]);
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, MediaStore.getEffect("distortionShader"));
                Globals.get().BackgroundTerrain.draw(spriteBatch);
                spriteBatch.End();
            }


            
            // While paused, the whole composed screen is drawn through the inverse shader.
            if (Globals.get().BooleanStates.GamePaused)
            {
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, MediaStore.getEffect("inverseShader"));
            }
            else
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            
            // Position and origin are the same point, so the getScreenScale factor grows or
            // shrinks screenView about that point.
            spriteBatch.Draw(screenView, Util.textureCentre(screenView), null, Color.White, 0, 
                Util.textureCentre(screenView), Globals.get().GeneralGameSettings.getScreenScale(), SpriteEffects.None, 0);
            spriteBatch.End();

            // Swaps current and previous: current 1 and previous 0 become current 0 and previous
            // 1, then back again on the next frame. The map just written as current is read as
            // previous next frame, and the old previous is overwritten as the new current. Targets
            // 2 and 3 never rotate, and no swap happens while paused.
            if (!Globals.get().BooleanStates.GamePaused)
            {
                if (previousSimulationRT == 0)
                {
                    previousSimulationRT = 1;
                    currentSimulationRT = 0;
                }
                else
                {
                    previousSimulationRT = 0;
                    currentSimulationRT = 1;
                }
            }
            

            // Lets registered components draw after the game's own output.
            base.Draw(gameTime);
        }
    }
}
