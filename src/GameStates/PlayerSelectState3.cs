/*
 * Runs a pre-game screen where controllers join, browse ships 0 to 3 and lock one in, and AI seats
 * may be added before a match starts. Seven parallel per-slot arrays hold the state: slots 0 to 3
 * are controllers and slots 4 to 6 are AI. shipSelectedByPlayer maps each ship back to the slot
 * that confirmed it. update turns input into calls on the join, ready and AI helpers and then
 * toggles prompts, and draw reads the same arrays. startGame requires every joined slot to be
 * ready, adds AI, records the confirmed ships in the game info and calls destroy.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InsaneGame4;
using InsaneGame4.GameStates;
using InsaneGame4.WorldObjects;
using InsaneGame4.Transition;
using InsaneGame4.Input;
using InsaneGame4.Menu;
using InsaneGame4.GameData;
using InsaneGame4.ContentManagement;

namespace InsaneGame4.GameStates
{
    public class PlayerSelectState3 : GameState
    {
        /// <summary>
        /// Ship each slot is browsing, 0 to 3. A value of -1 means the slot has not joined, which
        /// is the only thing playerHasJoined tests. Index 0 to 3 is a controller and 4 to 6 an AI
        /// seat.
        /// </summary>
        int[] playerChoices = new int[] { -1, -1, -1, -1, -1, -1, -1 };
        /// <summary>
        /// Slide animation per slot. An increment sets it to 1 and a decrement to -1, then
        /// updateTimers pulls it back to 0 at 5 per second. The sign picks which neighbouring ship
        /// draw shows sliding out.
        /// </summary>
        float[] playerTransitions = new float[7];

        /// <summary>
        /// Set and cleared only by playerSetReady, together with the matching entry in
        /// shipSelectedByPlayer.
        /// </summary>
        bool[] playerReady = new bool[7];
        /// <summary>
        /// Holds -1 while a slot is not ready. playerSetReady sets it to 0 on readying, and
        /// updateTimers raises it to 1 over half a second to drive the bounce and glow in draw.
        /// </summary>
        float[] playerReadyEffectsTimers = new float[] { -1, -1, -1, -1, -1, -1, -1 };

        /// <summary>
        /// Indexed by ship, not by slot: each entry holds the slot that confirmed that ship, or -1.
        /// Only entries 0 to 3 are read or written, since ships run 0 to 3.
        /// </summary>
        int[] shipSelectedByPlayer = new int[] { -1, -1, -1, -1, -1, -1, -1 };

        MenuBorder mainBorderBox;
        MenuTextBox choosePlayer;
        MenuTextBox instructions;
        MenuTextBox addAIHint;
        MenuTextBox cannotStartWarning;
        FlashingMenuTextBox pressStartToBegin;
        FlashingMenuTextBox[] pressAToJoin;
        MenuTextBox trialModeInstruction;

        /// <summary>
        /// Seat count the game wants. extraWorkToStartGame compares it with the number of joined
        /// slots to decide how many AI to add.
        /// </summary>
        int numPlayersRequired;

        /// <summary>
        /// Set by either destroy overload. Once set, update ignores controller input and stops
        /// bringing back the start prompt, so a late press cannot act on a screen being torn down.
        /// </summary>
        bool beingDestroyed;

        /// <summary>
        /// Paces the ambient random particle bursts emitted in update.
        /// </summary>
        ParticleTimer particleTimer;

        public override string Name() { return "PlayerSelectState3"; }

        /// <summary>
        /// Builds the layout around a 500 by 600 border centred at (640, 360) and joins playerIndex
        /// at once, so the controller that opened the screen starts with a ship highlighted. The
        /// warning, start and join prompts begin disabled; update later resets or destroys them as
        /// conditions change.
        /// </summary>
        public PlayerSelectState3(int playerIndex, int numPlayersRequired)
        {
            blockDraw = false;
            blockUpdate = true;

            transitionTimer = new TransitionTimer(0.4);

            mainBorderBox = new MenuBorder(new Vector2(640, 360), new Vector2(500, 600), 0);
            choosePlayer = new MenuTextBox(mainBorderBox.Position + new Vector2(0, -252), "Choose your colour", Vector2.Zero, Color.Red, "bigfont", 0);

            instructions = new MenuTextBox(mainBorderBox.Position + new Vector2(-100, 264), "#pic:B_button# Back    #pic:A_button# Select", Vector2.Zero, Color.Gray, "font", 0);
            addAIHint = new MenuTextBox(mainBorderBox.Position + new Vector2(100, 170), "#pic:X_button# Add   #pic:Y_button# Remove", Vector2.Zero, Color.Gray, "font", 0);

            cannotStartWarning = new MenuTextBox(mainBorderBox.Position + new Vector2(0, 100), "Not all players are ready!", Vector2.Zero, Color.White, "font", 0);
            cannotStartWarning.disable();

            pressStartToBegin = new FlashingMenuTextBox(mainBorderBox.Position + new Vector2(150, 264), "Press START!", Vector2.Zero, Color.White, "font", 0);
            pressStartToBegin.disable();

            // One join prompt per controller slot, laid out in a 2 by 2 grid. Each offset is 25
            // below that slot's box offset in draw, which is where its ship appears once it joins.
            pressAToJoin = new FlashingMenuTextBox[4];
            for (int i = 0; i < 4; i += 1)
            {
                Vector2 offset = Vector2.Zero;
                switch (i)
                {
                    case 0: offset = new Vector2(-100, -115); break;
                    case 1: offset = new Vector2(100, -115); break;
                    case 2: offset = new Vector2(-100, 45); break;
                    case 3: offset = new Vector2(100, 45); break;
                }

                pressAToJoin[i] = new FlashingMenuTextBox(mainBorderBox.Position + offset, "#pic:A_button# Join!", Vector2.Zero, Color.White, "font", 0);
                pressAToJoin[i].disable();
            }

            // trial mode instructions

            trialModeInstruction = new MenuTextBox(
                new Vector2(240, 540),
                "You can play with AI\nplayers, but Insane Game\nis better with friends!",
                new Vector2(20, 20),
                Color.White, "font", 1);

            // Hidden unless the game is in trial mode and the current game is a tutorial; failing
            // either condition disables it.
            if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode == false || Globals.get().CurrentGameInfo.IsTutorialMode == false)
            {
                trialModeInstruction.disable();
            }

            this.numPlayersRequired = numPlayersRequired;

            // playerSetJoined picks a free ship for this player. Its return value only matters
            // when leaving, so it is ignored here.
            playerSetJoined(playerIndex, true);

            particleTimer = new ParticleTimer(0.1, 0.3);
        }

        /// <summary>
        /// Holds the border, heading and transition timer back by delay seconds, while hints and
        /// prompts go at once. startGame passes a delay of 1 when it adds AI. Prompts are destroyed
        /// only if currently active.
        /// </summary>
        public void destroy(double delay)
        {
            beingDestroyed = true;

            transitionTimer.destroy(delay);
            mainBorderBox.destroy(0.2 + delay);
            choosePlayer.destroy(delay);
            instructions.destroy(0);
            addAIHint.destroy(0);
            if (cannotStartWarning.IsActive)
            {
                cannotStartWarning.destroy(0);
            }
            if (pressStartToBegin.IsActive)
            {
                pressStartToBegin.destroy(0);
            }
            for (int i = 0; i < pressAToJoin.Length; i += 1)
            {
                if (pressAToJoin[i].IsActive)
                {
                    pressAToJoin[i].destroy(0);
                }
            }

            trialModeInstruction.destroy();
        }

        /// <summary>
        /// Same teardown with no delay, used when the last human leaves or when no AI needs adding.
        /// The border still lags by 0.2 seconds.
        /// </summary>
        public override void destroy()
        {
            beingDestroyed = true;

            transitionTimer.destroy(0);
            mainBorderBox.destroy(0.2);
            choosePlayer.destroy(0);
            instructions.destroy(0);
            addAIHint.destroy(0);
            if (cannotStartWarning.IsActive)
            {
                cannotStartWarning.destroy(0);
            }
            if (pressStartToBegin.IsActive)
            {
                pressStartToBegin.destroy(0);
            }
            for (int i = 0; i < pressAToJoin.Length; i += 1)
            {
                if (pressAToJoin[i].IsActive)
                {
                    pressAToJoin[i].destroy(0);
                }
            }

            trialModeInstruction.destroy();
        }

        /// <summary>
        /// Starting is blocked only when some joined slot is not ready. A short or surplus seat
        /// count still passes, because extraWorkToStartGame then reports only AI to add or no work.
        /// With nobody joined it also returns true.
        /// </summary>
        bool okToStartGame()
        {
            ExtraWorkBeforeStarting ewbs = extraWorkToStartGame();

            if (ewbs == ExtraWorkBeforeStarting.MakePlayersReady)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns at the first joined but unready slot, so the count after the loop covers only
        /// ready slots. The shortfall from numPlayersRequired picks the AI top-up: required 4 with
        /// two ready slots gives 4 - 2 = 2, which is AddTwoAI. A difference of 0, a negative one,
        /// or 3 or more all give NoExtraWork.
        /// </summary>
        ExtraWorkBeforeStarting extraWorkToStartGame()
        {
            int numPlayers = 0;
            
            for (int i = 0; i < 7; i += 1)
            {
                if (playerHasJoined(i))
                {
                    if (playerIsReady(i) == false)
                    {
                        return ExtraWorkBeforeStarting.MakePlayersReady;
                    }

                    numPlayers += 1;
                }
            }

            if (numPlayersRequired - numPlayers == 1)
            {
                return ExtraWorkBeforeStarting.AddOneAI;
            }
            else if (numPlayersRequired - numPlayers == 2)
            {
                return ExtraWorkBeforeStarting.AddTwoAI;
            }
            else
            {
                return ExtraWorkBeforeStarting.NoExtraWork;
            }

        }

        /// <summary>
        /// Called when a ready player presses A or START. AI are added before the ship loop below,
        /// so the AI just readied are written into the game info too.
        /// </summary>
        void startGame()
        {
            if (okToStartGame() == true)
            {
                switch (extraWorkToStartGame())
                {
                    case ExtraWorkBeforeStarting.AddOneAI:

                        addAI();
                        destroy(1); // delay for a second to let the ship finish spinning around

                        break;

                    case ExtraWorkBeforeStarting.AddTwoAI:

                        addAI();
                        addAI();
                        destroy(1);

                        break;

                    case ExtraWorkBeforeStarting.NoExtraWork:

                        destroy();

                        break;
                }

                // Set on every successful start, whichever branch ran.
                Globals.get().BooleanStates.GameStartingFromMenu = true;

                // Walks ships 0 to 3 in order, so PlayerData lists confirmed ships by ship index
                // rather than by join order.
                for (int i = 0; i < 4; i += 1)
                {
                    if (shipIsConfirmed(i) == true)
                    {
                        // Owners 4 to 6 are AI seats and get -1 as their controller. An owner
                        // below 4 is the controller index, which also gets a rumble. Example: ship
                        // 2 confirmed by slot 5 adds (2, -1), and ship 0 confirmed by controller 1
                        // adds (0, 1).
                        if (shipSelectedBy(i) >= 4)
                        {
                            Globals.get().CurrentGameInfo.PlayerData.Add(new GamePlayerData(i, -1));
                        }
                        else
                        {
                            Globals.get().CurrentGameInfo.PlayerData.Add(new GamePlayerData(i, shipSelectedBy(i)));
                            Globals.get().Controllers[shipSelectedBy(i)].explodeRumble();
                        }
                    }
                }
            }
            else
            {
                // reset is called only while the warning is hidden, so repeated presses do not
                // restart it.
                if (cannotStartWarning.IsActive == false)
                {
                    cannotStartWarning.reset();
                }
            }
        }

        /// <summary>
        /// Runs for all seven slots on every update. The ready effect climbs at 2 per second and is
        /// clamped at 1, and a value of -1 is left alone. The slide moves toward 0 at 5 per second
        /// from either side and is clamped so it cannot overshoot. From 1 at 60 frames per second
        /// it reads about 0.917 after one frame and reaches 0 after 0.2 seconds.
        /// </summary>
        void updateTimers(int i, float seconds)
        {
            if (playerReadyEffectsTimers[i] >= 0 && playerReadyEffectsTimers[i] < 1)
            {
                playerReadyEffectsTimers[i] += seconds * 2;
                if (playerReadyEffectsTimers[i] > 1)
                {
                    playerReadyEffectsTimers[i] = 1;
                }
            }

            if (playerTransitions[i] > 0)
            {
                playerTransitions[i] -= seconds * 5;
                if (playerTransitions[i] < 0)
                {
                    playerTransitions[i] = 0;
                }
            }
            else if (playerTransitions[i] < 0)
            {
                playerTransitions[i] += seconds * 5;
                if (playerTransitions[i] > 0)
                {
                    playerTransitions[i] = 0;
                }
            }
        }

        // returns true if players are gone, so the game should close

        bool playerSetJoined(int playerId, bool joined)
        {
            // Joining a slot that has already joined, or leaving one that has not, does nothing
            // and returns false.
            if (joined == true)
            {
                if (playerHasJoined(playerId) == false)
                {
                    // Human slots get the best free ship. AI slots take ship 0 here, and addAI
                    // overwrites it through AISetSelection straight after.
                    if (playerId < 4)
                    {
                        int playersJoined = 0;

                        for (int i = 0; i < 7; i += 1)
                        {
                            if (playerHasJoined(i))
                            {
                                playersJoined += 1;
                            }
                        }

                        // remove AI if there are 4 ships already (i.e. 1 player has been added)
                        if (playersJoined >= 4)
                        {
                            // removeAI drops only the highest-numbered AI present. That frees
                            // exactly one seat and its confirmed ship before the choice below is
                            // made.
                            removeAI();
                        }

                        // work out best choice of ship for new player
                        int unclaimedShip = -1;
                        // Both end up as the lowest-index match, because the scan runs from 3 down
                        // and keeps overwriting. unclaimedShip is any unconfirmed ship;
                        // unclaimedUnallocatedShip must also not be browsed by a human slot.
                        // Example: ship 0 confirmed and controller 2 browsing ship 1 gives
                        // unclaimedUnallocatedShip 2 and unclaimedShip 1, so the newcomer gets
                        // ship 2.
                        int unclaimedUnallocatedShip = -1;
                        for (int i = 3; i >= 0; i -= 1)
                        {
                            if (shipSelectedBy(i) == -1)
                            {
                                unclaimedShip = i;
                                bool unallocated = true;
                                for (int j = 0; j < 4; j += 1)
                                {
                                    if (playerChoices[j] == i)
                                    {
                                        unallocated = false;
                                        break;
                                    }
                                }
                                if (unallocated == true)
                                {
                                    unclaimedUnallocatedShip = i;
                                }
                            }
                        }

                        if (unclaimedUnallocatedShip > -1)
                        {
                            playerChoices[playerId] = unclaimedUnallocatedShip;
                        }
                        else if (unclaimedShip > -1)
                        {
                            playerChoices[playerId] = unclaimedShip;
                        }
                        else
                        {
                            // Reached only when all four ships are confirmed. The slot's own index
                            // is used as a fallback and may show a ship that is already taken.
                            playerChoices[playerId] = playerId;
                        }
                    }
                    else
                    {
                        playerChoices[playerId] = 0;
                    }
                    // A slide left over from before leaving would draw a neighbour that
                    // the new ship does not have.
                    playerTransitions[playerId] = 0;
                }
            }
            else
            {
                if (playerHasJoined(playerId) == true)
                {
                    // Leaving does not clear readiness or the confirmed ship. Every caller in this
                    // class unreadies the slot first through playerSetReady, or only leaves while
                    // unready.
                    playerChoices[playerId] = -1;

                    bool allOut = true;
                    // Only human slots count, so AI seats left behind do not keep the screen open.
                    // true comes back only from the leave that empties the last human slot, and
                    // callers answer it with destroy.
                    for (int i = 0; i < 4; i += 1)
                    {
                        if (playerHasJoined(i))
                        {
                            allOut = false;
                            break;
                        }
                    }
                    if (allOut == true)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        bool playerHasJoined(int playerId)
        {
            return playerChoices[playerId] > -1;
        }

        // returns true on first ready
        bool playerSetReady(int playerId, bool ready)
        {
            // Readying fails with the hit sound when another slot has already confirmed the
            // highlighted ship, which keeps two slots off one ship. Success records the slot as
            // the ship's owner and restarts the ready effect at 0.
            if (ready == true)
            {
                if (playerHasJoined(playerId) == true && playerIsReady(playerId) == false)
                {
                    if (shipIsConfirmed(playerSelection(playerId)) == false)
                    {
                        playerReady[playerId] = true;
                        shipSelectedByPlayer[playerSelection(playerId)] = playerId;
                        playerReadyEffectsTimers[playerId] = 0;

                        SoundManager.playSound("powerup");

                        Vector2 offset = Vector2.Zero;
                        // Same offsets as the controller boxes in draw. Slots 4 to 6 match no
                        // case, so AI bursts appear at the border centre.
                        switch (playerId)
                        {
                            case 0: offset = new Vector2(-100, -140); break;
                            case 1: offset = new Vector2(100, -140); break;
                            case 2: offset = new Vector2(-100, 20); break;
                            case 3: offset = new Vector2(100, 20); break;
                        }
                        Globals.get().WorldInfo.CurrentWorld.createParticles(100,
                            mainBorderBox.Position + offset,
                            Vector2.Zero, 1000, Globals.get().ShipInfo.getShipColour(playerSelection(playerId)), 3);


                        // The warning is removed as soon as this ready makes every joined slot
                        // ready.
                        if (cannotStartWarning.IsActive == true && okToStartGame() == true)
                        {
                            cannotStartWarning.destroy();
                        }

                        return true;
                    }
                    else
                    {
                        SoundManager.playSound("hit");
                    }
                }
            }
            else
            {
                // Unreadying frees the ship for other slots and sets the effect timer back to -1,
                // so updateTimers leaves it unchanged.
                if (playerHasJoined(playerId) == true && playerIsReady(playerId) == true)
                {
                    playerReady[playerId] = false;
                    shipSelectedByPlayer[playerSelection(playerId)] = -1;
                    playerReadyEffectsTimers[playerId] = -1;

                    SoundManager.playSound("hit");
                }
            }

            return false;
        }

        bool playerIsReady(int playerId)
        {
            return playerReady[playerId];
        }
        /// <summary>
        /// Unready slots report 0 rather than the stored -1. At 0, the bounce scale and vertical
        /// offset formulas in draw reduce to their resting values of 1 and 0.
        /// </summary>
        float playerReadyEffectsTimer(int playerId)
        {
            if (playerIsReady(playerId) == false)
            {
                return 0;
            }
            else
            {
                return playerReadyEffectsTimers[playerId];
            }
        }

        /// <summary>
        /// Stops at ship 3, the same end where draw hides the right chevron. A slide value of 1
        /// makes draw start the new ship 50 pixels to the right while the previous ship, selection
        /// minus 1, begins at the centre.
        /// </summary>
        void playerIncrementSelection(int playerId)
        {
            if (playerHasJoined(playerId) == true && playerChoices[playerId] < 3)
            {
                playerChoices[playerId] += 1;
                playerTransitions[playerId] = 1;

                SoundManager.playSound("sound_menu_change");
            }
        }
        /// <summary>
        /// Mirror of the increment: it stops at ship 0 and sets -1. The new ship then starts 50
        /// pixels left while the next ship up starts at the centre.
        /// </summary>
        void playerDecrementSelection(int playerId)
        {
            if (playerHasJoined(playerId) == true && playerChoices[playerId] > 0)
            {
                playerChoices[playerId] -= 1;
                playerTransitions[playerId] = -1;

                SoundManager.playSound("sound_menu_change");
            }
        }

        bool playerIsTransitioning(int playerId)
        {
            return playerTransitions[playerId] != 0;
        }
        float playerTransitionTimer(int playerId)
        {
            return Math.Abs(playerTransitions[playerId]);
        }
        /// <summary>
        /// A positive value means the last move was an increment and the ships slide left; a
        /// negative value means a decrement and they slide right.
        /// </summary>
        bool playerTransitioningToLeft(int playerId)
        {
            return playerTransitions[playerId] > 0;
        }
        bool playerTransitioningToRight(int playerId)
        {
            return playerTransitions[playerId] < 0;
        }

        int playerSelection(int playerId)
        {
            return playerChoices[playerId];
        }
        int shipSelectedBy(int shipId)
        {
            return shipSelectedByPlayer[shipId];
        }
        /// <summary>
        /// True once any slot, human or AI, has readied on that ship.
        /// </summary>
        bool shipIsConfirmed(int shipId)
        {
            return shipSelectedByPlayer[shipId] > -1;
        }

        /// <summary>
        /// Adds at most one AI per call, and none once four slots of any kind are joined. The AI
        /// takes the first empty AI seat and the highest-index unconfirmed ship, then readies at
        /// once, which confirms that ship. If every ship is confirmed, nothing is added. Example:
        /// humans ready on ships 0 and 3 give the AI ship 2.
        /// </summary>
        void addAI()
        {
            int numPlayersJoined = 0;
            for (int i = 0; i < 7; i += 1)
            {
                if (playerHasJoined(i))
                {
                    numPlayersJoined += 1;
                }
            }
            if (numPlayersJoined >= 4)
            {
                return;
            }
            for (int i = 0; i < 3; i += 1)
            {
                if (AIIsReady(i) == false)
                {
                    for (int j = 3; j >= 0; j -= 1)
                    {
                        if (shipIsConfirmed(j) == false)
                        {
                            playerSetJoined(i + 4, true);
                            AISetSelection(i, j);
                            playerSetReady(i + 4, true);
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Removes only the highest-numbered AI seat present, unreadying it before leaving so its
        /// ship is freed. Because addAI fills the lowest empty seat, AI seats stay packed from seat
        /// 0 upward.
        /// </summary>
        void removeAI()
        {
            for (int i = 2; i >= 0; i -= 1)
            {
                if (AIIsReady(i) == true)
                {
                    playerSetReady(i + 4, false);
                    playerSetJoined(i + 4, false);
                    return;
                }
            }
        }

        /// <summary>
        /// AI seats are always joined and readied together, so being ready serves as the test for
        /// an AI being present.
        /// </summary>
        bool AIIsReady(int AIId)
        {
            return playerIsReady(AIId + 4);
        }
        int AISelection(int AIId)
        {
            return playerSelection(AIId + 4);
        }
        float AIReadyEffectsTimer(int AIId)
        {
            return playerReadyEffectsTimer(AIId + 4);
        }

        /// <summary>
        /// Writes the choice directly, with no slide animation or sound.
        /// </summary>
        void AISetSelection(int AIId, int shipId)
        {
            playerChoices[AIId + 4] = shipId;
        }

        /// <summary>
        /// Each frame it advances the screen timer and the per-slot timers, handles controller
        /// input while the transition state is Active, and toggles the start prompt. It then
        /// updates the widgets and emits particles. It returns null on every path.
        /// </summary>
        public override GameState update(double seconds, bool isTopScreen)
        {
            timer += seconds;

            transitionTimer.update(seconds);

            for (int i = 0; i < 7; i += 1)
            {
                updateTimers(i, (float)seconds);
            }

            // handle input
            if (CurrentTransitionState == TransitionState.Active)
            {
                // Controller index i is used directly as the human slot index, so controller 2
                // always owns slot 2 and join prompt 2.
                for (int i = 0; i < Globals.get().Controllers.Length; i += 1)
                {
                    XboxController con = Globals.get().Controllers[i];

                    if (beingDestroyed == false)
                    {
                        // no controller, so show it as disconnected
                        // this has to be the first check, or it will fail when the controller is disconnected
                        // when playerHasJoined or playerIsReady is false
                        if (con.IsConnected == false)
                        {
                            // Runs on every frame while disconnected, but playerSetJoined returns
                            // true only on the frame the slot actually leaves. destroy therefore
                            // follows only when this controller was the last joined human.
                            playerSetReady(i, false);
                            if (playerSetJoined(i, false) == true)
                            {
                                destroy();
                            }
                            if (pressAToJoin[i].IsActive)
                            {
                                pressAToJoin[i].destroy();
                            }
                        }
                        // player not joined but controller is connected
                        else if (playerHasJoined(i) == false)
                        {
                            // The prompt is reset only while hidden, so its flashing is not
                            // restarted every frame.
                            if (pressAToJoin[i].IsActive == false)
                            {
                                pressAToJoin[i].reset();
                            }

                            if (con.A.JustPressed)
                            {
                                playerSetJoined(i, true);
                            }
                        }
                        // user has joined
                        else
                        {
                            if (pressAToJoin[i].IsActive == true)
                            {
                                pressAToJoin[i].destroy();
                            }

                            // Any joined human can add or remove AI, whether ready or not.
                            if (con.X.JustPressed)
                            {
                                addAI();
                            }
                            if (con.Y.JustPressed)
                            {
                                removeAI();
                            }

                            // currently deciding which ship to pilot
                            if (playerIsReady(i) == false)
                            {
                                // if stick is moving, only take input on a new movement

                                if (con.DPadRight.JustPressed || (con.LeftStick.X > 0.5 && con.moveMenu()))
                                {
                                    // A new move during a slide resets the slide value to full,
                                    // restarting the animation from the new ship.
                                    playerIncrementSelection(i);
                                }
                                if (con.DPadLeft.JustPressed ||
                                    (con.LeftStick.X < -0.5 && con.moveMenu()))
                                {
                                    playerDecrementSelection(i);
                                }

                                if (con.A.JustPressed)
                                {
                                    // Rumble only when the ready succeeds. A taken ship gives the
                                    // hit sound and no rumble.
                                    if (playerSetReady(i, true))
                                    {
                                        con.hitRumble();
                                    }
                                }
                                if (con.B.JustPressed)
                                {
                                    // B first dismisses the start warning. Only a press with no
                                    // warning visible makes the player leave, and if that empties
                                    // every human slot the screen is destroyed.
                                    if (cannotStartWarning.IsActive == true)
                                    {
                                        cannotStartWarning.destroy();
                                    }
                                    else if (playerSetJoined(i, false) == true)
                                    {
                                        destroy();
                                    }
                                }
                            }
                            // already ready
                            else
                            {
                                // A and START pressed in one frame start the game once.
                                if (con.A.JustPressed)
                                {
                                    startGame();
                                }
                                else if (con.Start.JustPressed)
                                {
                                    startGame();
                                }
                                if (con.B.JustPressed)
                                {
                                    // Same priority as the unready branch: the warning is
                                    // dismissed before the player is unreadied.
                                    if (cannotStartWarning.IsActive == true)
                                    {
                                        cannotStartWarning.destroy();
                                    }
                                    else
                                    {
                                        playerSetReady(i, false);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // warning based on input

            if (pressStartToBegin.IsActive == true)
            {
                // The START prompt follows okToStartGame each frame and is not brought back once
                // teardown has begun.
                if (okToStartGame() == false)
                {
                    pressStartToBegin.destroy();
                }
            }
            else
            {
                if (okToStartGame() == true && beingDestroyed == false)
                {
                    pressStartToBegin.reset();
                }
            }

            // ordinary updates

            mainBorderBox.update(seconds);
            choosePlayer.update(seconds);
            instructions.update(seconds);
            addAIHint.update(seconds);
            cannotStartWarning.update(seconds);
            pressStartToBegin.update(seconds);
            for (int i = 0; i < pressAToJoin.Length; i += 1)
            {
                pressAToJoin[i].update(seconds);
            }

            trialModeInstruction.update(seconds);

            // emit particles
            int numparticles = particleTimer.numParticlesToEmit(seconds);
            // particleTimer decides how many bursts to emit this frame; each burst is 10 particles
            // at a random point in the world with a random colour.
            for (int i = 0; i < numparticles; i += 1)
            {
                Globals.get().WorldInfo.CurrentWorld.createParticles(10,
                    Globals.get().WorldInfo.getRandomVectorWithinWorld(),
                    Vector2.Zero,
                    300, Util.getRandomColour(), 3);
            }
            Globals.get().WorldInfo.CurrentWorld.updateParticlesOnly(seconds);

            return null;
        }

        /// <summary>
        /// The screen's normalised transition timer drives every fade and grow here, in staggered
        /// windows. The vertical divider grows over 0.5 to 0.75 of the transition, the horizontal
        /// lines over 0.75 to 1, and each controller box over its own 0.2-wide window.
        /// </summary>
        public override void draw(SpriteBatch spriteBatch)
        {
            // darken the background
            spriteBatch.Draw(MediaStore.getTexture2D("lineblank"),
                     new Rectangle(0, 0, 1280, 720), null,
                     Color.Black * (float)transitionTimer.NormalisedTransitionTimer * 0.2f,
                     0, Vector2.Zero, SpriteEffects.None, 1);

            mainBorderBox.draw(spriteBatch);
            choosePlayer.draw(spriteBatch);
            instructions.draw(spriteBatch);
            addAIHint.draw(spriteBatch);

            pressStartToBegin.draw(spriteBatch);
            for (int i = 0; i < pressAToJoin.Length; i += 1)
            {
                pressAToJoin[i].draw(spriteBatch);
            }


            // draw horizontal line under players' options

            spriteBatch.Draw(MediaStore.getTexture2D("linesegment"), mainBorderBox.Position + new Vector2(0, -60), null, Color.Gray, 0,
                Util.textureCentre(MediaStore.getTexture2D("linesegment")),
                new Vector2(30 * (float)Util.smoothTransition(Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.75, 1.0)), 0.5f),
                SpriteEffects.None, 0);

            // draw vertical line between players' options
            spriteBatch.Draw(MediaStore.getTexture2D("linesegment"), mainBorderBox.Position + new Vector2(0, -60), null, Color.Gray, (float)Math.PI / 2,
                Util.textureCentre(MediaStore.getTexture2D("linesegment")),
                new Vector2(20 * (float)Util.smoothTransition(Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.5, 0.75)), 0.5f),
                SpriteEffects.None, 0);

            // draw horizontal line above AI choice
            spriteBatch.Draw(MediaStore.getTexture2D("linesegment"), mainBorderBox.Position + new Vector2(0, 100), null, Color.Gray, 0,
                Util.textureCentre(MediaStore.getTexture2D("linesegment")),
                new Vector2(30 * (float)Util.smoothTransition(Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.75, 1.0)), 0.5f),
                SpriteEffects.None, 0);



            // draw controllers
            Texture2D controllerTex = MediaStore.getTexture2D("xbox_controller");
            Texture2D controllerTexSelected = MediaStore.getTexture2D("xbox_controller_selected");
            Texture2D textureArrow = MediaStore.getTexture2D("arrow");

            SpriteFont fontBig = MediaStore.getFont("bigfont");
            SpriteFont fontMid = MediaStore.getFont("font");

            // Human slots only. The offsets match the join prompts and the particle bursts in
            // playerSetReady.
            for (int i = 0; i < 4; i += 1)
            {
                Vector2 offset = Vector2.Zero;
                switch (i)
                {
                    case 0: offset = new Vector2(-100, -140); break;
                    case 1: offset = new Vector2(100, -140); break;
                    case 2: offset = new Vector2(-100, 20); break;
                    case 3: offset = new Vector2(100, 20); break;
                }

                // boxes timed in a pleasing pattern
                float boxTimer = (float)Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.5 + i * 0.1, 0.7 + i * 0.1);

                // Box windows are staggered by 0.1: slot 0 fades in over 0.5 to 0.7 of the
                // transition and slot 3 over 0.8 to 1.0.
                Color colour = Color.White;
                Vector2 handleOffset = new Vector2(0, -25);

                // Dark red when disconnected, gray when connected but not joined, white when
                // joined.
                if (Globals.get().Controllers[i].IsConnected == false)
                {
                    colour = Color.DarkRed;
                }
                else
                {
                    if (playerHasJoined(i) == false)
                    {
                        colour = Color.Gray;
                    }
                    else if (playerIsReady(i) == true)
                    {
                        // For a ready slot, the selected controller fades in in the ship colour
                        // while a white copy grows to twice its size and fades out over the
                        // effect. Ready! fades and grows in during the first half, for effect
                        // values 0 to 0.5.
                        spriteBatch.Draw(controllerTexSelected, mainBorderBox.Position + offset + handleOffset, null,
                            Globals.get().ShipInfo.getShipColour(playerSelection(i)) * playerReadyEffectsTimer(i) * boxTimer,
                            0, Util.textureCentre(controllerTexSelected), 1, SpriteEffects.None, 0);

                        spriteBatch.Draw(controllerTex, mainBorderBox.Position + offset + handleOffset, null,
                            Color.White * (1 - playerReadyEffectsTimer(i)) * boxTimer,
                            0, Util.textureCentre(controllerTex),
                            1 + playerReadyEffectsTimer(i), SpriteEffects.None, 0);

                        spriteBatch.DrawString(fontMid, "Ready!", mainBorderBox.Position + offset + handleOffset + new Vector2(0, 80),
                            Color.White * (float)Util.makeTimerBetween0and1(playerReadyEffectsTimer(i), 0, 0.5) * boxTimer, 0,
                            fontMid.MeasureString("Ready!") * 0.5f,
                            (float)Util.smoothTransition(
                                Util.makeTimerBetween0and1(playerReadyEffectsTimer(i), 0, 0.5)), SpriteEffects.None, 0);

                    }
                }

                // The plain controller is drawn for every slot in the box colour, whether or not
                // the ready effects above were drawn.
                spriteBatch.Draw(controllerTex, mainBorderBox.Position + offset + handleOffset, null, colour * boxTimer,
                    0, Util.textureCentre(controllerTex),
                    1, SpriteEffects.None, 1);

                // current ship selection
                if (playerHasJoined(i) == true)
                {
                    // The ship the slot is browsing, which for a ready slot is its confirmed ship.
                    Texture2D shipTex = Globals.get().ShipInfo.getShipTexture(playerSelection(i));

                    Vector2 shipOffset = new Vector2(0, 25);

                    if (playerIsTransitioning(i) == true)
                    {
                        if (playerTransitioningToLeft(i) == true)
                        {
                            shipOffset += new Vector2(playerTransitionTimer(i) * 50, 0);
                        }
                        else if (playerTransitioningToRight(i) == true)
                        {
                            shipOffset -= new Vector2(playerTransitionTimer(i) * 50, 0);
                        }
                    }

                    float transparency = 1;
                    float scaling = 1;
                    // A ship confirmed by another slot is drawn at half opacity and 0.75 scale
                    // while this slot is still choosing, marking it as unavailable for readying.
                    if (playerIsReady(i) == false && shipIsConfirmed(playerSelection(i)) == true)
                    {
                        transparency = 0.5f;
                        scaling = 0.75f;
                    }

                    // Bounce from the ready effect t. The envelope 0.5 - 0.5cos(2πt) is 0 at t = 0
                    // and t = 1 and peaks at t = 0.5, while cos(4πt) squashes and stretches inside
                    // it. At t = 0.25 the envelope is 0.5 and cos(π) = -1, giving a scale of
                    // (1.25, 0.875) and a 2.5 pixel downward shift.
                    Vector2 scale = new Vector2(1 + (1 - (float)Math.Cos(playerReadyEffectsTimer(i) * MathHelper.TwoPi * 2)) * (0.5f - 0.5f * (float)Math.Cos(playerReadyEffectsTimer(i) * MathHelper.TwoPi)) * 0.25f,
                                                1 + (0 + (float)Math.Cos(playerReadyEffectsTimer(i) * MathHelper.TwoPi * 2)) * (0.5f - 0.5f * (float)Math.Cos(playerReadyEffectsTimer(i) * MathHelper.TwoPi)) * 0.25f) * scaling;

                    float shipEffectsOffset = -(float)Math.Cos(playerReadyEffectsTimer(i) * MathHelper.TwoPi * 2) * (0.5f - 0.5f * (float)Math.Cos(playerReadyEffectsTimer(i) * MathHelper.TwoPi)) * 5 * scaling;


                    // The current ship fades in as the slide runs out, because its alpha is scaled
                    // by 1 minus the slide value.
                    spriteBatch.Draw(shipTex, mainBorderBox.Position + offset + shipOffset + new Vector2(0, shipEffectsOffset), null,
                        Globals.get().ShipInfo.getShipColour(playerSelection(i)) * transparency * boxTimer * (1.0f - playerTransitionTimer(i)),
                        0, Util.textureCentre(shipTex), scale, SpriteEffects.None, 0);

                    // draw transition
                    if (playerTransitioningToLeft(i))
                    {
                        // For an increment, the neighbour is the previous ship, moving from the
                        // centre at slide 1 to 50 pixels left at 0 while it fades. At slide 0.5
                        // the current ship sits 25 right and the previous one 25 left, both at
                        // half strength.
                        shipTex = Globals.get().ShipInfo.getShipTexture(playerSelection(i) - 1);

                        shipOffset = new Vector2(playerTransitionTimer(i) * 50 - 50, 25);

                        transparency = 1;
                        scaling = 1;
                        if (shipIsConfirmed(playerSelection(i) - 1) == true)
                        {
                            transparency = 0.5f;
                            scaling = 0.75f;
                        }

                        spriteBatch.Draw(shipTex, mainBorderBox.Position + offset + shipOffset, null,
                            Globals.get().ShipInfo.getShipColour(playerSelection(i) - 1) * transparency * boxTimer * playerTransitionTimer(i),
                            0, Util.textureCentre(shipTex), scaling, SpriteEffects.None, 0);
                    }
                    else if (playerTransitioningToRight(i))
                    {
                        // Decrement case: the next ship up moves from the centre to 50 pixels
                        // right and fades out.
                        shipTex = Globals.get().ShipInfo.getShipTexture(playerSelection(i) + 1);

                        shipOffset = new Vector2(50 - playerTransitionTimer(i) * 50, 25);

                        transparency = 1;
                        scaling = 1;
                        if (shipIsConfirmed(playerSelection(i) + 1) == true)
                        {
                            transparency = 0.5f;
                            scaling = 0.75f;
                        }

                        spriteBatch.Draw(shipTex, mainBorderBox.Position + offset + shipOffset, null,
                            Globals.get().ShipInfo.getShipColour(playerSelection(i) + 1) * transparency * boxTimer * playerTransitionTimer(i),
                            0, Util.textureCentre(shipTex), scaling, SpriteEffects.None, 0);
                    }

                    // draw chevrons
                    if (playerIsReady(i) == false)
                    {
                        // Chevrons show only while choosing, and not toward an end the selection
                        // cannot pass. Their phase is the screen timer modulo half a second, so
                        // each arrow drifts up to 10 pixels outward while its alpha rises from 0
                        // to 1, then snaps back. Example: 250 ms into a cycle gives 5 pixels and
                        // alpha 0.5.
                        if (playerSelection(i) != 3)
                        {
                            spriteBatch.Draw(textureArrow, mainBorderBox.Position + offset + new Vector2(0, 25) +
                                new Vector2(shipTex.Width * 0.5f + 10, 0) +
                                new Vector2((float)((timer * 1000) % 500) * 0.02f, 0), null,
                                Color.White * (float)((((timer * 1000) % 500) * 0.002f)), 0,
                                Util.textureCentre(textureArrow), 1, SpriteEffects.None, 1);
                        }

                        if (playerSelection(i) != 0)
                        {

                            spriteBatch.Draw(textureArrow, mainBorderBox.Position + offset + new Vector2(0, 25) +
                                new Vector2(shipTex.Width * -0.5f - 10, 0) +
                                new Vector2((float)((timer * 1000) % 500) * -0.02f, 0), null,
                                Color.White * (float)((((timer * 1000) % 500) * 0.002f)), 0,
                                Util.textureCentre(textureArrow), 1, SpriteEffects.FlipHorizontally, 1);
                        }
                    }
                }
            }

            // The label fades in over 0.5 to 0.8 of the transition.
            spriteBatch.DrawString(fontBig, "AI players:", mainBorderBox.Position + new Vector2(-140, 150), Color.White *
                (float)Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.5, 0.8), 0,
                fontBig.MeasureString("AI players:") * 0.5f,
                1,SpriteEffects.None, 0);

            // AI seats are drawn in a row 40 pixels apart, starting 180 left of the border centre.
            // Each present AI gets the same bounce as a human ship, plus a white copy that grows
            // to 2.5 times its size and fades out as the ready effect completes.
            for (int i = 0; i < 3; i += 1)
            {
                if (AIIsReady(i) == true)
                {
                    Texture2D shipTex = Globals.get().ShipInfo.getShipTexture(AISelection(i));

                    Vector2 scale = new Vector2(1 + (1 - (float)Math.Cos(AIReadyEffectsTimer(i) * MathHelper.TwoPi * 2)) * (0.5f - 0.5f * (float)Math.Cos(AIReadyEffectsTimer(i) * MathHelper.TwoPi)) * 0.25f,
                                                1 + (0 + (float)Math.Cos(AIReadyEffectsTimer(i) * MathHelper.TwoPi * 2)) * (0.5f - 0.5f * (float)Math.Cos(AIReadyEffectsTimer(i) * MathHelper.TwoPi)) * 0.25f) * 1;

                    float shipEffectsOffset = -(float)Math.Cos(AIReadyEffectsTimer(i) * MathHelper.TwoPi * 2) * (0.5f - 0.5f * (float)Math.Cos(AIReadyEffectsTimer(i) * MathHelper.TwoPi)) * 5 * 1;

                    spriteBatch.Draw(shipTex, mainBorderBox.Position + new Vector2(-180, 200) + new Vector2(i * 40, shipEffectsOffset), null,
                        Globals.get().ShipInfo.getShipColour(AISelection(i))
                        * (float)Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.7, 1),
                        0, Util.textureCentre(shipTex), scale, SpriteEffects.None, 0);

                    spriteBatch.Draw(shipTex, mainBorderBox.Position + new Vector2(-180, 200) + new Vector2(i * 40, 0), null,
                        Color.White
                        * (float)Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.7, 1)
                        * (1 - AIReadyEffectsTimer(i)),
                        0, Util.textureCentre(shipTex), 1 + AIReadyEffectsTimer(i) * 1.5f, SpriteEffects.None, 0);
                }
                else
                {
                    // AI seats fill from seat 0 and empty from the top, so an empty seat 0 means
                    // no AI at all, and None is written once in its place.
                    if (i == 0)
                    {
                        spriteBatch.DrawString(fontBig, "None", mainBorderBox.Position + new Vector2(-140, 200), Color.Gray
                            * (float)Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.7, 1), 0,
                            fontBig.MeasureString("None") * 0.5f,
                            1, SpriteEffects.None, 0);
                    }
                }
            }

            // Drawn after the AI row, together with the warning.
            trialModeInstruction.draw(spriteBatch);
            cannotStartWarning.draw(spriteBatch);
        }

        /// <summary>
        /// Left empty, so this state draws nothing in this pass.
        /// </summary>
        public override void drawSimulation(SpriteBatch spriteBatch)
        {
        }
    }
}
