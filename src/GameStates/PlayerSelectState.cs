/*
 * Runs a menu screen where up to four controllers each move a cursor across four ship slots,
 * confirm one, and can fill free slots with AI before starting the game. Each controller's cursor
 * lives in playerChoices, while confirmations, confirmationTimer and aiChoices are shared per-slot
 * tables: update changes them on input, and draw reads them to place icons and animations. Input
 * is read only while the transition is Active and until destroy(double) runs. Pressing START asks
 * enoughPlayers whether to launch, add one AI automatically, or show a warning. Launching writes
 * one GamePlayerData per confirmed slot into the global game info before the menu is destroyed.
 */
namespace InsaneGame4.GameStates
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Input;
    using Menu;
    using WorldObjects;
    using ContentManagement;
    using GameData;
    using Transition;

    public class PlayerSelectState : GameState
    {
        /// <summary>
        /// Indexed by controller: the slot 0 to 3 that this controller's cursor rests on, or -1
        /// when the cursor is left of slot 0 or the pad is disconnected.
        /// </summary>
        private int[] playerChoices = new int[4] { -1, -1, -1, -1 };
        /// <summary>
        /// Indexed by slot: the controller index that confirmed it, AIplayer for an AI, or -1 when
        /// free. Movement, confirming and adding AI all test this table, so two claims never share
        /// a slot.
        /// </summary>
        private int[] confirmations = new int[4] { -1, -1, -1, -1 };
        /// <summary>
        /// Indexed by slot: -1 when unconfirmed, otherwise the 0 to 1 progress of the confirm
        /// animation. Update advances it and draw reads it for fading and scaling.
        /// </summary>
        private float[] confirmationTimer = new float[4] { -1, -1, -1, -1 };
        /// <summary>
        /// Holds the slot each added AI occupies, or -1 for an unused entry. addAI fills the lowest
        /// free entry and removeAI clears the highest used one, so used entries always form a
        /// prefix and the newest AI is removed first.
        /// </summary>
        private int[] aiChoices = new int[4] { -1, -1, -1, -1 };
        /// <summary>
        /// Marker stored in confirmations for AI-held slots. It is above the controller indexes 0
        /// to 3, so a test such as confirmations[slot] == i never matches an AI slot.
        /// </summary>
        private const int AIplayer = 5;

        private MenuBorder mainBorderBox;
        private MenuTextBox choosePlayer;
        private MenuTextBox instructions;
        private MenuTextBox addAIHint;
        private MenuTextBox removeAIHint;
        private MenuTextBox cannotStartWarning;
        private FlashingMenuTextBox pressStartToBegin;

        private ParticleTimer particleTimer;

        /// <summary>
        /// Set only by destroy(double). Once it is true, update stops reading controllers, while
        /// animations, hints and particles keep updating.
        /// </summary>
        private bool beingDestroyed = false;
        /// <summary>
        /// Drives the swap between the add-AI and remove-AI hints. -1 means the add hint is settled
        /// and -2 means the remove hint is settled. A positive value counts down the seconds until
        /// update re-checks whether any AI exists and shows the matching hint.
        /// </summary>
        private double aiRemoveNotificationTimer = -1;
        /// <summary>
        /// When false, X and Y are ignored, the AI hints and AI row are not drawn, and
        /// enoughPlayers needs only one player.
        /// </summary>
        private bool allowAI;

        public override string Name() { return "PlayerSelectState"; }

        /// <summary>
        /// playerIndex must be 0 to 3 because it indexes playerChoices. The warning, the remove
        /// hint and the Start prompt are built disabled and appear later, either through reset or
        /// by being replaced.
        /// </summary>
        public PlayerSelectState(int playerIndex, bool AIallowed)
        {
            blockDraw = false;
            blockUpdate = true;

            this.transitionTimer = new TransitionTimer(0.4);

            this.mainBorderBox = new MenuBorder(new Vector2(640, 360), new Vector2(600, 600), 0);
            this.choosePlayer = new MenuTextBox(this.mainBorderBox.Position + new Vector2(0, -252), "Choose your player", Vector2.Zero, Color.Red, "bigfont", 0);
            this.instructions = new MenuTextBox(this.mainBorderBox.Position + new Vector2(-100, 264), "#pic:B_button# Back    #pic:A_button# Select", Vector2.Zero, Color.Gray, "font", 0);
            this.allowAI = AIallowed;
            this.addAIHint = new MenuTextBox(this.mainBorderBox.Position + new Vector2(-200, 200), "#pic:X_button# Add AI", Vector2.Zero, Color.Gray, "font", 0);
            this.removeAIHint = new MenuTextBox(this.mainBorderBox.Position + new Vector2(-200, 200), "#pic:Y_button# Remove", Vector2.Zero, Color.Gray, "font", 0);
            this.removeAIHint.disable();
            this.cannotStartWarning = new MenuTextBox(this.mainBorderBox.Position + new Vector2(0, 200), "You need 2 or more players! Add AI with #pic:X_button#", Vector2.Zero, Color.White, "font", 0);
            this.cannotStartWarning.disable();
            this.pressStartToBegin = new FlashingMenuTextBox(this.mainBorderBox.Position + new Vector2(180, 264), "Press START!", Vector2.Zero, Color.White, "font", 0);
            this.pressStartToBegin.disable();

            aiRemoveNotificationTimer = -1;

            // Only the controller that opened the menu starts with its cursor on slot 0. The
            // others start at -1 and must press right to reach a slot.
            playerChoices[playerIndex] = 0;

            this.particleTimer = new ParticleTimer(0.1, 0.3);
        }

        /// <summary>
        /// Teardown used when START adds an AI automatically. The transition and title wait delay
        /// seconds and the border waits a further 0.2 s, while the hints and prompts go at once.
        /// Setting beingDestroyed blocks any further input from this screen.
        /// </summary>
        public void destroy(double delay)
        {
            this.beingDestroyed = true;

            this.transitionTimer.destroy(delay);
            this.mainBorderBox.destroy(0.2 + delay);
            this.choosePlayer.destroy(delay);
            this.instructions.destroy();
            this.addAIHint.destroy();
            this.removeAIHint.destroy();
            this.cannotStartWarning.destroy();
            this.pressStartToBegin.destroy();
        }

        /// <summary>
        /// Teardown without delay, used by B to leave the menu and by START when enough players are
        /// already confirmed. The border still lags by 0.2 s. Unlike destroy(double), it leaves
        /// beingDestroyed false.
        /// </summary>
        public override void destroy()
        {
            this.transitionTimer.destroy();
            this.mainBorderBox.destroy(0.2);
            this.choosePlayer.destroy();
            this.instructions.destroy();
            this.addAIHint.destroy();
            this.removeAIHint.destroy();
            this.cannotStartWarning.destroy();
            this.pressStartToBegin.destroy();
        }

        /// <summary>
        /// Advances the menu by seconds. Input, confirm animations and the AI hint countdown run
        /// only while the transition is Active. Menu widgets, background particles and world
        /// particles update in every state. The method always returns null.
        /// </summary>
        public override GameState update(double seconds, bool isTopScreen)
        {
            timer += seconds;

            this.transitionTimer.update(seconds);

            TransitionState ts = this.CurrentTransitionState;

            if (ts == TransitionState.Active)
            {
                // Handle controller input
                for (int i = 0; i < Globals.get().Controllers.Length; ++i)
                {
                    // The loop index i serves as the controller index for input and as the slot
                    // index for the animation below. Both tables have four entries, so each slot's
                    // animation advances once per frame.
                    InsaneGame4.Input.XboxController controller = Globals.get().Controllers[i];

                    // Update confirmation anim
                    if (confirmationTimer[i] >= 0.0f && confirmationTimer[i] < 1.0f)
                    {
                        // A rate of 2 per second makes the confirm animation last 0.5 s. At 60
                        // frames per second about 0.033 is added each frame, and the clamp stops
                        // the value at exactly 1, which draw tests to drop the expanding ghost
                        // icon.
                        confirmationTimer[i] += (float)seconds * 2.0f;

                        if (confirmationTimer[i] > 1.0f)
                            confirmationTimer[i] = 1.0f;
                    }

                    if (!beingDestroyed)
                    {

                        if (controller.IsConnected)
                        {
                            // X and Y work the same from any connected controller, including one
                            // whose own slot is already confirmed.
                            if (allowAI)
                            {
                                if (controller.X.JustPressed)
                                    addAI();

                                if (controller.Y.JustPressed)
                                    removeAI();
                            }

                            // True when this controller has confirmed the slot under its cursor.
                            // Cursors only range over -1 to 3, so the bounds tests admit slots 0
                            // to 3 before confirmations is indexed.
                            if (playerChoices[i] >= 0 && playerChoices[i] < AIplayer && confirmations[playerChoices[i]] == i)
                            {
                                if (controller.B.JustPressed)
                                {
                                    if (this.cannotStartWarning.IsActive)
                                        this.cannotStartWarning.destroy();

                                    SoundManager.playSound("hit");
                                    // Releasing the slot frees it for other cursors and for AI.
                                    // Resetting the timer to -1 stops draw from showing the filled
                                    // background.
                                    confirmations[playerChoices[i]] = -1;
                                    confirmationTimer[playerChoices[i]] = -1;

                                    // The Start prompt is hidden when the cancellation drops the
                                    // count below what enoughPlayers calls Enough.
                                    if (enoughPlayers() != EnoughPlayers.Enough)
                                    {
                                        if (pressStartToBegin.IsActive)
                                            pressStartToBegin.destroy();
                                    }
                                }
                            }
                            else
                            {
                                // Move choice
                                if (controller.B.JustPressed)
                                {
                                    // Pressing B from an unconfirmed cursor first dismisses a
                                    // visible warning. Only a press with no warning showing leaves
                                    // the menu.
                                    if (this.cannotStartWarning.IsActive)
                                        this.cannotStartWarning.destroy();
                                    else
                                        destroy();
                                }

                                // Moving right skips slots already confirmed by anyone. Example:
                                // with the cursor on 0 and slots 1 and 2 taken, the targets are 1,
                                // 2, then 3, so the cursor lands on 3. If 3 were also taken, the
                                // target would reach 4 and the cursor would stay put. From -1 the
                                // first target is 0.
                                if (controller.DPadRight.JustPressed || (controller.LeftStick.X > 0.5f && controller.moveMenu()))
                                {
                                    int target = playerChoices[i] + 1;

                                    while (target < 4 && target >= 0 && confirmations[target] >= 0)
                                        ++target;

                                    if (target < 4)
                                    {
                                        playerChoices[i] = target;

                                        SoundManager.playSound("sound_menu_change");
                                    }
                                }
                                // Moving left also skips taken slots but may end on -1, which
                                // draws the pad grey, left of slot 0. Example: with the cursor on
                                // 2 and slots 0 and 1 taken, it steps 1, 0, -1 and settles on -1.
                                // From -1 the target is -2, which fails the test, so nothing
                                // happens.
                                if (controller.DPadLeft.JustPressed || (controller.LeftStick.X < -0.5f && controller.moveMenu()))
                                {
                                    int target = playerChoices[i] - 1;

                                    while (target < 4 && target >= 0 && confirmations[target] >= 0)
                                        --target;

                                    if (target > -2)
                                    {
                                        playerChoices[i] = target;

                                        SoundManager.playSound("sound_menu_change");
                                    }
                                }

                                if (controller.A.JustPressed)
                                {
                                    if (this.cannotStartWarning.IsActive)
                                        this.cannotStartWarning.destroy();

                                    // Confirming requires the slot to be free, so a slot held by
                                    // another controller or an AI cannot be claimed twice. At -1
                                    // the press only clears the warning.
                                    if (playerChoices[i] >= 0 && playerChoices[i] < AIplayer && confirmations[playerChoices[i]] == -1)
                                    {
                                        SoundManager.playSound("powerup");
                                        confirmations[playerChoices[i]] = i;
                                        // Starting the timer at 0 makes draw fade in the coloured
                                        // background and the expanding ghost icon for this slot.
                                        confirmationTimer[playerChoices[i]] = 0.0f;
                                        
                                        controller.hitRumble();


                                        // The prompt appears once enoughPlayers reports Enough.
                                        // The IsActive check avoids resetting a prompt that is
                                        // already showing.
                                        if (enoughPlayers() == EnoughPlayers.Enough)
                                        {
                                            if (!pressStartToBegin.IsActive)
                                                pressStartToBegin.reset();
                                        }

                                    }
                                }
                            }

                            // START!
                            if (controller.Start.JustPressed)
                            {
                                // Any connected controller, confirmed or not, can press START. The
                                // old warning is cleared first, so a refused start shows a fresh
                                // one.
                                if (this.cannotStartWarning.IsActive)
                                    this.cannotStartWarning.destroy();

                                switch (enoughPlayers())
                                {
                                    case EnoughPlayers.Enough:

                                        // This global flag and the PlayerData entries hand the
                                        // result to the game. Each confirmed slot becomes one
                                        // entry, with -1 in place of a controller index for AI
                                        // slots. Example: slot 0 confirmed by controller 2 and
                                        // slot 3 held by AI give (0, 2) and (3, -1).
                                        Globals.get().BooleanStates.GameStartingFromMenu = true;

                                        // Add players
                                        for (int c = 0; c < 4; ++c)
                                            if (confirmations[c] > -1)
                                            {
                                                if(confirmations[c] == AIplayer)
                                                    Globals.get().CurrentGameInfo.PlayerData.Add(new GamePlayerData(c, -1));
                                                else
                                                    Globals.get().CurrentGameInfo.PlayerData.Add(new GamePlayerData(c, confirmations[c]));
                                            }


                                        destroy();
                                        break;
                                    // Exactly one slot is confirmed and AI is allowed, so one AI
                                    // is added to the highest free slot and the game starts at
                                    // once.
                                    case EnoughPlayers.OneAINeeded:


                                        // auto-add AI
                                        addAI();

                                        // addAI has just marked its slot with AIplayer, so the
                                        // loop below includes the new AI in PlayerData.
                                        Globals.get().BooleanStates.GameStartingFromMenu = true;

                                        // Add players
                                        for (int c = 0; c < 4; ++c)
                                            if (confirmations[c] > -1)
                                            {
                                                if (confirmations[c] == AIplayer)
                                                    Globals.get().CurrentGameInfo.PlayerData.Add(new GamePlayerData(c, -1));
                                                else
                                                    Globals.get().CurrentGameInfo.PlayerData.Add(new GamePlayerData(c, confirmations[c]));
                                            }


                                        // Teardown is delayed by one second, which is longer than
                                        // the new AI slot's 0.5 s confirm animation.
                                        // destroy(double) also blocks input during that time.
                                        destroy(1);
                                        break;

                                    case EnoughPlayers.TooFewPlayers:

                                        // A new warning box replaces the field each time. The
                                        // message depends on allowAI, because without AI this case
                                        // is reached only when no slot is confirmed.
                                        if (allowAI)
                                            cannotStartWarning = new MenuTextBox(this.mainBorderBox.Position + new Vector2(0, 200), "You need 2 or more players! Add AI with #pic:X_button#", Vector2.Zero, Color.White, "font", 0);
                                        else
                                            cannotStartWarning = new MenuTextBox(this.mainBorderBox.Position + new Vector2(0, 200), "You can't start with no players! Press #pic:A_button# to choose", Vector2.Zero, Color.White, "font", 0);
                                        break;

                                    case EnoughPlayers.TooFewHumans:
                                        // Reached when two or more slots are confirmed but all of
                                        // them are AI, since a single AI alone yields OneAINeeded
                                        // instead.
                                        cannotStartWarning = new MenuTextBox(this.mainBorderBox.Position + new Vector2(0, 200), "At least one player must be human! Press #pic:A_button# to choose", Vector2.Zero, Color.White, "font", 0);
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // A disconnected controller gives up its confirmed slot and its cursor
                            // returns to -1. AI slots hold AIplayer and never match i, so they
                            // stay.
                            if (playerChoices[i] >= 0 && playerChoices[i] < AIplayer && confirmations[playerChoices[i]] == i)
                            {
                                confirmations[playerChoices[i]] = -1;
                                confirmationTimer[playerChoices[i]] = -1;
                            }

                            playerChoices[i] = -1;
                        }
                    }
                }

                // The hint countdown runs only while Active and only when AI is allowed. When it
                // expires, it re-checks the current AI count rather than trusting the change that
                // started it. Example: adding an AI sets 2 s, but if that AI is removed within the
                // 2 s, expiry finds none and settles back on the add hint at -1.
                if (allowAI && aiRemoveNotificationTimer > 0)
                {
                    aiRemoveNotificationTimer -= seconds;

                    if (aiRemoveNotificationTimer <= 0)
                    {
                        bool existAI = false;
                        // Scans aiChoices entries 0 to 2. Because used entries form a prefix, any
                        // AI at all leaves entry 0 set.
                        for (int c = 0; c < 3; ++c)
                            if (aiChoices[c] >= 0)
                            {
                                existAI = true;
                            }

                        if (existAI)
                        {
                            if (!this.removeAIHint.IsActive)
                            {
                                this.addAIHint.destroy();
                                this.removeAIHint.reset(0.4);
                            }

                            // -2 marks the remove hint as settled, which is the state removeAI
                            // waits for before starting the 1 s countdown back.
                            aiRemoveNotificationTimer = -2;
                        }
                        else
                        {
                            if (!this.addAIHint.IsActive)
                            {
                                this.removeAIHint.destroy();
                                this.addAIHint.reset(0.4);
                            }

                            aiRemoveNotificationTimer = -1;
                        }
                    }
                }
            }

            mainBorderBox.update(seconds);
            choosePlayer.update(seconds);
            instructions.update(seconds);
            addAIHint.update(seconds);
            removeAIHint.update(seconds);
            cannotStartWarning.update(seconds);
            pressStartToBegin.update(seconds);

            // Particle bursts are emitted in every transition state. Each counted emission is a
            // group of 10 particles at a random point in the world, in a random colour.
            int particlesToEmit = particleTimer.numParticlesToEmit(seconds);
            for (int p = 0; p < particlesToEmit; ++p)
            {
                Globals.get().WorldInfo.CurrentWorld.createParticles(
                    10,
                    Globals.get().WorldInfo.getRandomVectorWithinWorld(),
                    Vector2.Zero,
                    300,
                    Util.getRandomColour(),
                    3);
            }

            // Only the world's particles are advanced here, so the bursts created above animate
            // behind the menu.
            Globals.get().WorldInfo.CurrentWorld.updateParticlesOnly(seconds);

            return null;
        }

        /// <summary>
        /// Removes the most recently added AI by scanning aiChoices from the end. One press frees
        /// one slot, and nothing happens when no AI exists. If the remove hint had settled and no
        /// AI remains, a 1 s countdown starts for update to swap back to the add hint. The Start
        /// prompt is hidden if the count is no longer Enough.
        /// </summary>
        private void removeAI()
        {
            for (int c = 3; c >= 0; --c)
            {
                if (aiChoices[c] >= 0)
                {
                    SoundManager.playSound("hit");
                    confirmations[aiChoices[c]] = -1;
                    confirmationTimer[aiChoices[c]] = -1;
                    aiChoices[c] = -1;
                    break;
                }
            }

            if (aiRemoveNotificationTimer == -2)
            {
                bool existAI = false;
                for (int c = 0; c < 3; ++c)
                    if (aiChoices[c] >= 0)
                    {
                        existAI = true;
                    }

                if (!existAI)
                {
                    aiRemoveNotificationTimer = 1;
                }
            }

            if (enoughPlayers() != EnoughPlayers.Enough)
            {
                if (pressStartToBegin.IsActive)
                    pressStartToBegin.destroy();
            }
        }

        /// <summary>
        /// Puts an AI in the highest-numbered free slot, searching down from 3. Example: with slots
        /// 3 and 2 confirmed the target is 1, and with all four taken the target ends at -1 and
        /// nothing is added. A slot where a human cursor merely rests is still free and can be
        /// taken. The slot is stored in the lowest free aiChoices entry.
        /// </summary>
        private void addAI()
        {
            if (this.cannotStartWarning.IsActive)
                this.cannotStartWarning.destroy();

            int target = 3;

            while (target >= 0 && confirmations[target] > -1)
                --target;

            if (target >= 0)
            {
                for (int c = 0; c < 4; ++c)
                {
                    if (aiChoices[c] == -1)
                    {
                        SoundManager.playSound("powerup");
                        aiChoices[c] = target;
                        confirmations[target] = AIplayer;
                        confirmationTimer[target] = 0.0f;
                        break;
                    }
                }
            }

            // From the settled add hint, the first AI starts a 2 s countdown before update swaps
            // in the remove hint. Further adds during the countdown leave it unchanged.
            if (aiRemoveNotificationTimer == -1)
            {
                bool existAI = false;
                for (int c = 0; c < 3; ++c)
                    if (aiChoices[c] >= 0)
                    {
                        existAI = true;
                    }

                if (existAI)
                {
                    aiRemoveNotificationTimer = 2;
                }
            }

            // Adding an AI can complete the count, so the Start prompt is shown here too.
            if (enoughPlayers() == EnoughPlayers.Enough)
            {
                if(!pressStartToBegin.IsActive)
                    pressStartToBegin.reset();
            }
        }




        /// <summary>
        /// Draws a backdrop of 1280 by 720 in black, whose opacity rises to 0.2 as the normalised
        /// transition timer reaches 1, then the menu boxes. Only while Active, it draws one column
        /// per slot at x offset (slot - 1) * 100 from the border centre, so slots 0 to 3 sit at
        /// -100, 0, 100 and 200, and a cursor at -1 sits at -200.
        /// </summary>
        public override void draw(SpriteBatch spriteBatch)
        {
            // Background darkener
            spriteBatch.Draw(MediaStore.getTexture2D("lineblank"), new Rectangle(0, 0, 1280, 720), null, Color.Black * (float)this.transitionTimer.NormalisedTransitionTimer * 0.2f, 0, Vector2.Zero, SpriteEffects.None, 1.0f);

            mainBorderBox.draw(spriteBatch);
            choosePlayer.draw(spriteBatch);
            instructions.draw(spriteBatch);
            // The AI hints are drawn only when AI is allowed, though update moves them either way.
            if (allowAI)
            {
                addAIHint.draw(spriteBatch);
                removeAIHint.draw(spriteBatch);
            }
            pressStartToBegin.draw(spriteBatch);

            switch (this.CurrentTransitionState)
            {
                case TransitionState.Active:
                    Texture2D controllerTex = MediaStore.getTexture2D("xbox_controller");
                    Texture2D controllerTexBG = MediaStore.getTexture2D("xbox_controller_selected");
                    Texture2D arrow = MediaStore.getTexture2D("arrow");
                    SpriteFont bigFont = MediaStore.getFont("bigfont");

                    for (int player = 0; player < 4; ++player)
                    {
                        // Top row: one ship per slot, drawn in that slot's ship colour whoever has
                        // claimed it.
                        spriteBatch.Draw(
                            Globals.get().ShipInfo.getShipTexture(player),
                            mainBorderBox.Position + new Vector2((player - 1) * 100, -180),
                            null,
                            Globals.get().ShipInfo.getShipColour(player),
                            0,
                            Util.textureCentre(Globals.get().ShipInfo.getShipTexture(player)),
                            1.0f,
                            SpriteEffects.None,
                            0);

                        Color uiColour;

                        // Controller rows are 80 apart, with controller 0 at y -120, then -40, 40
                        // and 120, so each pad keeps its own row while its x follows its chosen
                        // slot.
                        if (!Globals.get().Controllers[player].IsConnected)
                        {
                            uiColour = Color.DarkRed;
                        }
                        else
                        {
                            uiColour = Color.White;

                            if (playerChoices[player] >= 0)
                            {
                                // This controller owns the slot under its cursor. A fill in the
                                // slot's ship colour fades in with the timer, while a white copy
                                // of the pad grows from scale 1 to 2 and fades out. The copy stops
                                // drawing once the timer is exactly 1.
                                if (confirmations[playerChoices[player]] == player)
                                {
                                    if (confirmationTimer[playerChoices[player]] >= 0.0f)
                                    {
                                        spriteBatch.Draw(
                                            controllerTexBG,
                                            mainBorderBox.Position + new Vector2((playerChoices[player] - 1) * 100, 80 * (player - 1) - 40),
                                            null,
                                            Globals.get().ShipInfo.getShipColour(playerChoices[player]) * confirmationTimer[playerChoices[player]],
                                            0,
                                            Util.textureCentre(controllerTexBG),
                                            1.0f,
                                            SpriteEffects.None,
                                            0);

                                        if (confirmationTimer[playerChoices[player]] != 1.0f)
                                        {
                                            spriteBatch.Draw(
                                                MediaStore.getTexture2D("xbox_controller"),
                                                mainBorderBox.Position + new Vector2((playerChoices[player] - 1) * 100, 80 * (player - 1) - 40),
                                                null,
                                                Color.White * (1 - confirmationTimer[playerChoices[player]]),
                                                0,
                                                Util.textureCentre(controllerTex),
                                                confirmationTimer[playerChoices[player]] + 1.0f,
                                                SpriteEffects.None,
                                                0);
                                        }
                                    }
                                }
                                else
                                {
                                    // Unconfirmed cursor, including one resting on a slot claimed
                                    // by someone else. A right arrow is drawn unless the cursor is
                                    // on slot 3, and a left arrow always. Both follow a 0.5 s
                                    // cycle from (timer * 1000) % 500: at timer 1.25 s the phase
                                    // is 250, giving a 5 px outward shift and 0.5 opacity.
                                    if (playerChoices[player] != 3)
                                    {
                                        spriteBatch.Draw(
                                                arrow,
                                                mainBorderBox.Position + new Vector2((playerChoices[player] - 1) * 100, 80 * (player - 1) - 40) + new Vector2(controllerTex.Width * 0.5f + 10, 0) + new Vector2((float)((timer * 1000) % 500) * 0.02f, 0),
                                                null,
                                                Color.White * ((float)((timer * 1000) % 500) * 0.002f),
                                                0,
                                                Util.textureCentre(arrow),
                                                1.0f,
                                                SpriteEffects.None,
                                                1);
                                    }

                                    spriteBatch.Draw(
                                            arrow,
                                            mainBorderBox.Position + new Vector2((playerChoices[player] - 1) * 100, 80 * (player - 1) - 40) + new Vector2(controllerTex.Width * -0.5f - 10, 0) + new Vector2((float)((timer * 1000) % 500) * -0.02f, 0),
                                            null,
                                            Color.White * ((float)((timer * 1000) % 500) * 0.002f),
                                            0,
                                            Util.textureCentre(arrow),
                                            1.0f,
                                            SpriteEffects.FlipHorizontally,
                                            1);
                                }
                            }
                            else
                            {
                                // A cursor at -1 gets a grey pad with only a right arrow, pointing
                                // toward slot 0.
                                uiColour = Color.Gray;

                                spriteBatch.Draw(
                                        arrow,
                                        mainBorderBox.Position + new Vector2((playerChoices[player] - 1) * 100, 80 * (player - 1) - 40) + new Vector2(controllerTex.Width * 0.5f + 10, 0) + new Vector2((float)((timer * 1000) % 500) * 0.02f, 0),
                                        null,
                                        Color.White * ((float)((timer * 1000) % 500) * 0.002f),
                                        0,
                                        Util.textureCentre(arrow),
                                        1.0f,
                                        SpriteEffects.None,
                                        1);
                            }
                        }

                        // The pad itself is always drawn: dark red when disconnected, grey at -1
                        // and white otherwise. A disconnected pad sits wherever playerChoices
                        // points, and update resets that to -1 while input is read.
                        spriteBatch.Draw(
                            MediaStore.getTexture2D("xbox_controller"),
                            mainBorderBox.Position + new Vector2((playerChoices[player] - 1) * 100, 80 * (player - 1) - 40),
                            null,
                            uiColour,
                            0,
                            Util.textureCentre(controllerTex),
                            1.0f,
                            SpriteEffects.None,
                            1);

                        // AI
                        if (allowAI)
                        {
                            // AI row at y 200. Here player indexes a slot, not a controller, and a
                            // slot holding AIplayer gets the same fill and growing ghost as a
                            // human confirm.
                            if (confirmations[player] == AIplayer)
                            {
                                if (confirmationTimer[player] >= 0.0f)
                                {
                                    spriteBatch.Draw(
                                        controllerTexBG,
                                        mainBorderBox.Position + new Vector2((player - 1) * 100, 200),
                                        null,
                                        Globals.get().ShipInfo.getShipColour(player) * confirmationTimer[player],
                                        0,
                                        Util.textureCentre(controllerTexBG),
                                        1.0f,
                                        SpriteEffects.None,
                                        0);

                                    if (confirmationTimer[player] != 1.0f)
                                    {
                                        spriteBatch.Draw(
                                            MediaStore.getTexture2D("xbox_controller"),
                                            mainBorderBox.Position + new Vector2((player - 1) * 100, 200),
                                            null,
                                            Color.White * (1 - confirmationTimer[player]),
                                            0,
                                            Util.textureCentre(controllerTex),
                                            confirmationTimer[player] + 1.0f,
                                            SpriteEffects.None,
                                            0);
                                    }
                                }

                                spriteBatch.Draw(
                                    MediaStore.getTexture2D("xbox_controller"),
                                    mainBorderBox.Position + new Vector2((player - 1) * 100, 200),
                                    null,
                                    Color.White,
                                    0,
                                    Util.textureCentre(controllerTex),
                                    1.0f,
                                    SpriteEffects.None,
                                    0);

                                // The AI label has a shadow 4 px down and right at half the fade.
                                // Both copies shrink from scale 2 to 1 as the timer goes from 0 to
                                // 1.
                                spriteBatch.DrawString(
                                    bigFont,
                                    "AI",
                                    mainBorderBox.Position + new Vector2((player - 1) * 100, 200) + Vector2.One * 4,
                                    Color.Black * confirmationTimer[player] * 0.5f,
                                    0,
                                    bigFont.MeasureString("AI") * 0.5f,
                                    1.0f + (1-confirmationTimer[player]),
                                    SpriteEffects.None,
                                    0);

                                spriteBatch.DrawString(
                                    bigFont,
                                    "AI",
                                    mainBorderBox.Position + new Vector2((player - 1) * 100, 200),
                                    Color.White * confirmationTimer[player],
                                    0,
                                    bigFont.MeasureString("AI") * 0.5f,
                                    1.0f + (1 - confirmationTimer[player]),
                                    SpriteEffects.None,
                                    0);
                            }
                        }
                    }
                    break;

                // Nothing slot-specific is drawn while transitioning on or off.
                case TransitionState.TransitionOn:

                    break;
                    
                case TransitionState.TransitionOff:
                    
                    break;
            }

            // The warning is drawn outside the switch, so it stays visible in every transition
            // state.
            cannotStartWarning.draw(spriteBatch);
            
        }

        /// <summary>
        /// Nothing is drawn on the simulation layer by this state.
        /// </summary>
        public override void drawSimulation(SpriteBatch spriteBatch)
        {
            
        }

        /// <summary>
        /// Outcome of enoughPlayers, used by START and by the logic that shows or hides the Start
        /// prompt.
        /// </summary>
        private enum EnoughPlayers
        {
            Enough,
            OneAINeeded,
            TooFewPlayers,
            TooFewHumans
        }

        /// <summary>
        /// Counts confirmed slots. Every non-AI entry counts as a human. Enough needs at least
        /// minHumans (1) human and at least minPlayers players: 2 with AI allowed, 1 without.
        /// Enough is tested first. Otherwise, with AI allowed, exactly one confirmed slot of any
        /// kind gives OneAINeeded.
        /// </summary>
        private EnoughPlayers enoughPlayers()
        {
            int players = 0;
            int humans = 0;

            for(int c = 0; c < 4; ++c)
                if (confirmations[c] > -1) 
                {
                    players += 1;

                    if(confirmations[c] != AIplayer)
                        humans += 1;
                }

            int minHumans = 1;
            int minPlayers = 2;
            if (!allowAI)
            {
                minPlayers = 1;
            }

            // With AI allowed: one human gives players 1 and OneAINeeded, one human plus one AI
            // gives Enough, two AIs give TooFewHumans, and no slots give TooFewPlayers. Without
            // AI, one human is Enough and no slots is TooFewPlayers.
            if (humans >= minHumans && players >= minPlayers)
                return EnoughPlayers.Enough;
            else if(players == minPlayers - 1 && allowAI)
                return EnoughPlayers.OneAINeeded;
            else if(players < minPlayers)
                return EnoughPlayers.TooFewPlayers;
            else
                return EnoughPlayers.TooFewHumans;
            
            
        }
    }
}
