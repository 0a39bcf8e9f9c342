/*
 * Runs a lobby screen with four seats, one per controller. Each controller joins, picks one of
 * four ship colours, confirms it, and may fill empty colours with AI players before a match
 * starts. Per-controller state (chosen colour and slide animation) is kept apart from per-colour
 * state (who confirmed it and its ready animation) and from per-AI-slot state, and update links
 * them through lookups such as confirmations[playerChoices[i]]. Every start attempt, from A on a
 * confirmed seat or from Start, is judged by enoughPlayers, which decides whether to begin, add
 * one or two AI, or show a warning box. A successful start writes one entry per confirmed colour
 * into the shared game info and tears the screen down through destroy, while draw only reads the
 * arrays and the transition timer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InsaneGame4.Menu;
using InsaneGame4.Input;
using InsaneGame4.WorldObjects;
using InsaneGame4.GameData;
using InsaneGame4.ContentManagement;
using InsaneGame4.Transition;

namespace InsaneGame4.GameStates
{
    /// <summary>
    /// Lobby state whose seat arrays all have four entries. Controller indices and colour indices
    /// both run from 0 to 3, and the same loop variable often serves as either.
    /// </summary>
    public class PlayerSelectState2 : GameState
    {
        /// <summary>
        /// Marker stored in confirmations for a colour taken by an AI. It lies outside the
        /// controller range 0..3, so the checks "&lt; AIplayer" and "== i" tell human owners apart
        /// from AI, and GamePlayerData receives -1 in its place.
        /// </summary>
        private const int AIplayer = 5;

        /// <summary>
        /// Indexed by controller. Holds the colour 0..3 that controller is looking at, or -1 when
        /// the seat is empty; the constructor seats the opening controller on colour 0.
        /// </summary>
        private int[] playerChoices = new int[] { -1, -1, -1, -1 };

        /// <summary>
        /// Per-controller slide offset in the range -1..1. A move right sets it to +1 and a move
        /// left to -1, and update decays it to 0 at 5 per second, so a full slide lasts 0.2
        /// seconds.
        /// </summary>
        private float[] playerTransitions = new float[4];

        /// <summary>
        /// Indexed by colour. Holds the controller that confirmed the colour, AIplayer, or -1 when
        /// free; confirming and adding an AI both require -1 first, so each colour has at most one
        /// owner.
        /// </summary>
        private int[] confirmations = new int[] { -1, -1, -1, -1 };
        /// <summary>
        /// Per-colour ready animation. It is -1 while unconfirmed, set to 0 on confirmation and
        /// clamped at 1 after climbing at 2 per second, so the full ready effect takes 0.5 seconds.
        /// </summary>
        private float[] confirmationTimer = new float[] { -1f, -1f, -1f, -1f };

        /// <summary>
        /// Indexed by AI slot, holding a colour or -1. addAI fills the lowest empty slot and
        /// removeAI clears the highest filled one, so filled slots stay packed from index 0 and Y
        /// removes the AI that X added last.
        /// </summary>
        private int[] aiChoices = new int[] { -1, -1, -1, -1 };
        /// <summary>
        /// Per-AI-slot flash. It is -1 when idle and 0 when the AI is added, rises at 2 per second,
        /// and returns to -1 once it passes 1, so the flash lasts about half a second.
        /// </summary>
        private float[] aiTransitions = new float[] { -1f, -1f, -1f, -1f };

        private MenuBorder mainBorderBox;
        private MenuTextBox choosePlayer;
        private MenuTextBox instructions;
        private MenuTextBox addAIHint;
        /// <summary>
        /// Starts disabled and is replaced by a new box each time a start attempt fails. While it
        /// is active, any A, B or Start press dismisses it before anything else.
        /// </summary>
        private MenuTextBox cannotStartWarning;

        /// <summary>
        /// Shown by reset when enoughPlayers reports Enough after a change, and destroyed when a
        /// change makes it stop being Enough.
        /// </summary>
        private FlashingMenuTextBox pressStartToBegin;
        /// <summary>
        /// One join prompt per controller, shown while that connected controller has no seat.
        /// </summary>
        private FlashingMenuTextBox[] pressAToJoin;

        private ParticleTimer particleTimer;

        /// <summary>
        /// Set only by destroy(double). Once true, update ignores all controller input, but timers,
        /// widgets and particles keep updating so the exit animation plays out.
        /// </summary>
        private bool beingDestroyed;

        /// <summary>
        /// Gates the X and Y buttons, the AI hint text and the AI-related messages. When false,
        /// enoughPlayers forces numPlayersRequired to 1.
        /// </summary>
        private bool allowAI;
        /// <summary>
        /// Number of confirmed colours, humans plus AI, needed to start. enoughPlayers overwrites
        /// it with 1 when AI is not allowed, and that change persists for the life of the state.
        /// </summary>
        private int numPlayersRequired;
        public override string Name()
        {
            return "PlayerSelectState2";
        }

        /// <summary>
        /// playerIndex indexes the four-entry seat array, so it must be 0..3; that controller opens
        /// the screen already seated on colour 0 but unconfirmed.
        /// </summary>
        public PlayerSelectState2(int playerIndex, bool AIallowed, int numPlayersRequired)
        {
            blockDraw = false;
            blockUpdate = true;

            // The normalised value of this timer drives all of draw's staggered fade-ins.
            transitionTimer = new TransitionTimer(.4);

            // Centred on the 1280 by 720 area that draw's full-screen overlay covers; every other
            // widget and seat is positioned relative to this border.
            mainBorderBox = new MenuBorder(new Vector2(640, 360), new Vector2(500, 600), 0);
            choosePlayer = new MenuTextBox(mainBorderBox.Position + new Vector2(0, -252), "Choose your colour", Vector2.Zero, Color.Red, "bigfont", 0);
            instructions = new MenuTextBox(mainBorderBox.Position + new Vector2(-100, 264), "#pic:B_button# Back    #pic:A_button# Select", Vector2.Zero, Color.Gray, "font", 0);
            allowAI = AIallowed;
            addAIHint = new MenuTextBox(mainBorderBox.Position + new Vector2(120, 170), "#pic:X_button# Add   #pic:Y_button# Remove", Vector2.Zero, Color.Gray, "font", 0);
            cannotStartWarning = new MenuTextBox(mainBorderBox.Position + new Vector2(0, 100), "You need 2 or more players! Add AI with #pic:X_button#", Vector2.Zero, Color.White, "font", 0);
            // Disabled so IsActive reads false until a failed start replaces the box with a fresh
            // one.
            cannotStartWarning.disable();

            pressStartToBegin = new FlashingMenuTextBox(mainBorderBox.Position + new Vector2(180, 264), "Press START!", Vector2.Zero, Color.White, "font", 0);
            pressStartToBegin.disable();

            pressAToJoin = new FlashingMenuTextBox[4];
            // Each prompt sits where draw puts that seat's ship (seat position plus 25 down), so
            // the prompt fills the ship's place while the seat is empty.
            for (int i = 0; i < 4; i++)
            {
                Vector2 pos = Vector2.Zero;
                switch (i)
                {
                    case 0:
                        pos = new Vector2(-100, -115);
                        break;
                    case 1:
                        pos = new Vector2(100, -115);
                        break;
                    case 2:
                        pos = new Vector2(-100, 45);
                        break;
                    case 3:
                        pos = new Vector2(100, 45);
                        break;
                }
                pressAToJoin[i] = new FlashingMenuTextBox(mainBorderBox.Position + pos, "#pic:A_button# Join!", Vector2.Zero, Color.White, "font", 0);
                pressAToJoin[i].disable();
            }

            // The only seat occupied at construction; all others start at -1.
            playerChoices[playerIndex] = 0;

            particleTimer = new ParticleTimer(.1, .3);

            this.numPlayersRequired = numPlayersRequired;
        }

        /// <summary>
        /// Delayed teardown used after AI players are added automatically. It sets beingDestroyed
        /// so no further input is read, and passes the delay to the timer and the title. The border
        /// gets 0.2 more so it outlasts its contents. Other text is removed at once, and join
        /// prompts are destroyed only if active.
        /// </summary>
        public void destroy(double delay)
        {
            beingDestroyed = true;

            transitionTimer.destroy(delay);

            mainBorderBox.destroy(.2 + delay);
            choosePlayer.destroy(delay);
            instructions.destroy();
            addAIHint.destroy();
            cannotStartWarning.destroy();
            pressStartToBegin.destroy();

            for (int i = 0; i < pressAToJoin.Length; i++)
            {
                if (pressAToJoin[i].IsActive)
                {
                    pressAToJoin[i].destroy();
                }
            }
        }

        /// <summary>
        /// Immediate teardown used when a start succeeds without new AI, or when the last seated
        /// controller backs out. Unlike destroy(double), it leaves beingDestroyed unchanged.
        /// </summary>
        public override void destroy()
        {
            transitionTimer.destroy();

            mainBorderBox.destroy(.2);
            choosePlayer.destroy();
            instructions.destroy();
            addAIHint.destroy();
            cannotStartWarning.destroy();
            pressStartToBegin.destroy();

            for (int i = 0; i < pressAToJoin.Length; i++)
            {
                if (pressAToJoin[i].IsActive)
                {
                    pressAToJoin[i].destroy();
                }
            }
        }

        /// <summary>
        /// Advances animations, then reads each controller's buttons to move through the join,
        /// choose, confirm and start flow. Because several arrays are indexed by i, each
        /// controller's pass also ticks colour i's ready timer and AI slot i's flash.
        /// </summary>
        public override GameState update(double seconds, bool isTopScreen)
        {
            timer += seconds;
            transitionTimer.update(seconds);

            // i indexes the four-entry arrays, so this relies on there being at most four
            // controllers. All input handling and animation ticking below run only while the
            // transition state is Active, so they freeze during fade-in and fade-out.
            for (int i = 0; i < Globals.get().Controllers.Length; i++)
            {
                if (CurrentTransitionState == TransitionState.Active)
                {
                    XboxController controller = Globals.get().Controllers[i];

                    // confirmationTimer is per colour, so here i acts as a colour index. With four
                    // controllers, each colour's timer advances once per frame and stops once
                    // clamped at 1.
                    if (confirmationTimer[i] >= 0 && confirmationTimer[i] < 1)
                    {
                        confirmationTimer[i] += (float)seconds * 2;
                        // The clamp to exactly 1 lets draw's "!= 1" test stop drawing the
                        // shrinking plain controller icon.
                        if (confirmationTimer[i] > 1)
                        {
                            confirmationTimer[i] = 1;
                        }
                    }

                    // Moves the slide toward 0 from either side at 5 per second and clamps it so
                    // it cannot overshoot. Example: 1 becomes 0.5 after 0.1 s and 0 after 0.2 s.
                    if (playerTransitions[i] > 0)
                    {
                        playerTransitions[i] -= (float)seconds * 5;
                        if (playerTransitions[i] < 0)
                        {
                            playerTransitions[i] = 0;
                        }
                    }
                    else if (playerTransitions[i] < 0)
                    {
                        playerTransitions[i] += (float)seconds * 5;
                        if (playerTransitions[i] > 0)
                        {
                            playerTransitions[i] = 0;
                        }
                    }

                    // Runs the add flash for AI slot i. Once it passes 1 it becomes -1 so draw
                    // stops drawing the white overlay.
                    if (aiTransitions[i] != -1)
                    {
                        aiTransitions[i] += (float)seconds * 2;
                        if (aiTransitions[i] > 1)
                        {
                            aiTransitions[i] = -1;
                        }
                    }

                    if (!beingDestroyed)
                    {
                        // A disconnected controller gives up its colour only if it owns the
                        // confirmation. A colour confirmed by another controller or an AI is left
                        // alone, and the seat is then emptied.
                        if (!controller.IsConnected)
                        {
                            if (playerChoices[i] >= 0 && playerChoices[i] < AIplayer && confirmations[playerChoices[i]] == i)
                            {
                                confirmations[playerChoices[i]] = -1;
                                confirmationTimer[playerChoices[i]] = -1;
                            }
                            playerChoices[i] = -1;
                            if (pressAToJoin[i].IsActive)
                            {
                                pressAToJoin[i].destroy();
                            }
                        }
                        else
                        {
                            // Keeps the join prompt in step with the seat. reset shows it for an
                            // empty connected seat and destroy hides it once seated.
                            if (playerChoices[i] == -1)
                            {
                                if (!pressAToJoin[i].IsActive)
                                {
                                    pressAToJoin[i].reset();
                                }
                            }
                            else
                            {
                                if (pressAToJoin[i].IsActive)
                                {
                                    pressAToJoin[i].destroy();
                                }
                            }

                            // Any connected controller may add or remove AI, whether seated or
                            // not.
                            if (allowAI)
                            {
                                if (controller.X.JustPressed)
                                {
                                    addAI();
                                }

                                if (controller.Y.JustPressed)
                                {
                                    removeAI();
                                }
                            }

                            // Confirmed branch: this controller owns the colour it is on. The "<
                            // AIplayer" bound keeps the lookup inside the array's range.
                            if (playerChoices[i] >= 0 && playerChoices[i] < AIplayer && confirmations[playerChoices[i]] == i)
                            {
                                // B first dismisses a visible warning and does nothing else.
                                // Otherwise it un-confirms: the seat keeps its colour choice but
                                // can move again, and the colour becomes free for others.
                                if (controller.B.JustPressed)
                                {
                                    if (cannotStartWarning.IsActive)
                                    {
                                        cannotStartWarning.destroy();
                                    }
                                    else
                                    {
                                        SoundManager.playSound("hit");
                                        confirmations[playerChoices[i]] = -1;
                                        confirmationTimer[playerChoices[i]] = -1;
                                        // Hides "Press START!" when removing this confirmation
                                        // means the game can no longer start.
                                        if (enoughPlayers() != EnoughPlayers.Enough)
                                        {
                                            if (pressStartToBegin.IsActive)
                                            {
                                                pressStartToBegin.destroy();
                                            }
                                        }
                                    }
                                }
                                // On a confirmed seat, A behaves like Start after dismissing any
                                // warning, so the press can both dismiss and attempt the start.
                                if (controller.A.JustPressed)
                                {
                                    if (cannotStartWarning.IsActive)
                                    {
                                        cannotStartWarning.destroy();
                                    }

                                    // enoughPlayers is evaluated after the warning dismissal, so a
                                    // failed attempt immediately puts up a fresh warning.
                                    switch (enoughPlayers())
                                    {
                                        case EnoughPlayers.Enough:
                                            // Builds the player list in colour order 0..3: each
                                            // confirmed colour adds (colour, controller), with -1
                                            // as the controller for AI, and human controllers
                                            // rumble. Example: confirmations {2, -1, 5, 0} adds
                                            // (0,2), (2,-1) and (3,0).
                                            Globals.get().BooleanStates.GameStartingFromMenu = true;
                                            for (int j = 0; j < 4; j++)
                                            {
                                                if (confirmations[j] > -1)
                                                {
                                                    if (confirmations[j] == AIplayer)
                                                    {
                                                        Globals.get().CurrentGameInfo.PlayerData.Add(new GamePlayerData(j, -1));
                                                    }
                                                    else
                                                    {
                                                        Globals.get().CurrentGameInfo.PlayerData.Add(new GamePlayerData(j, confirmations[j]));
                                                        Globals.get().Controllers[confirmations[j]].explodeRumble();
                                                    }
                                                }
                                            }
                                            // Immediate teardown, since no new AI flash needs time
                                            // to show.
                                            destroy();
                                            break;
                                        case EnoughPlayers.PlayersNotReady:
                                            // A "Not all players are ready!" box that is already
                                            // up is kept rather than rebuilt.
                                            if (cannotStartWarning.IsActive)
                                            {
                                                break;
                                            }
                                            cannotStartWarning = new MenuTextBox(mainBorderBox.Position + new Vector2(0, 100), "Not all players are ready!", Vector2.Zero, Color.White, "font", 0);
                                            break;
                                        case EnoughPlayers.OneAINeeded:
                                            // addAI claims the highest free colour before the list
                                            // is built, so the new AI is included. destroy(1) then
                                            // delays teardown, giving the AI flash time to be
                                            // seen.
                                            addAI();
                                            Globals.get().BooleanStates.GameStartingFromMenu = true;
                                            for (int j = 0; j < 4; j++)
                                            {
                                                if (confirmations[j] > -1)
                                                {
                                                    if (confirmations[j] == AIplayer)
                                                    {
                                                        Globals.get().CurrentGameInfo.PlayerData.Add(new GamePlayerData(j, -1));
                                                    }
                                                    else
                                                    {
                                                        Globals.get().CurrentGameInfo.PlayerData.Add(new GamePlayerData(j, confirmations[j]));
                                                        Globals.get().Controllers[confirmations[j]].explodeRumble();
                                                    }
                                                }
                                            }
                                            destroy(1);
                                            break;
                                        case EnoughPlayers.TwoAINeeded:
                                            // Two calls each claim the next highest free colour
                                            // and the next empty AI slot.
                                            addAI();
                                            addAI();
                                            Globals.get().BooleanStates.GameStartingFromMenu = true;
                                            for (int j = 0; j < 4; j++)
                                            {
                                                if (confirmations[j] > -1)
                                                {
                                                    if (confirmations[j] == AIplayer)
                                                    {
                                                        Globals.get().CurrentGameInfo.PlayerData.Add(new GamePlayerData(j, -1));
                                                    }
                                                    else
                                                    {
                                                        Globals.get().CurrentGameInfo.PlayerData.Add(new GamePlayerData(j, confirmations[j]));
                                                        Globals.get().Controllers[confirmations[j]].explodeRumble();
                                                    }
                                                }
                                            }
                                            destroy(1);
                                            break;
                                        case EnoughPlayers.TooFewPlayers:
                                            // The AI-allowed message names the required count.
                                            // Without AI the requirement is 1, so failing it means
                                            // nobody has confirmed.
                                            if (allowAI)
                                            {
                                                cannotStartWarning = new MenuTextBox(mainBorderBox.Position + new Vector2(0, 100), string.Format("You need {0} or more players! Add AI with #pic:X_button#", numPlayersRequired), Vector2.Zero, Color.White, "font", 0);
                                            }
                                            else
                                            {
                                                cannotStartWarning = new MenuTextBox(mainBorderBox.Position + new Vector2(0, 100), "You can't start with no players! Press #pic:A_button# to choose", Vector2.Zero, Color.White, "font", 0);
                                            }
                                            break;
                                        case EnoughPlayers.TooFewHumans:
                                            // Reached when enough colours are confirmed but all by
                                            // AI.
                                            cannotStartWarning = new MenuTextBox(mainBorderBox.Position + new Vector2(0, 100), "At least one player must be human! Press #pic:A_button# to choose", Vector2.Zero, Color.White, "font", 0);
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                // Unconfirmed branch: covers seated controllers still choosing and
                                // connected controllers with no seat.
                                if (controller.B.JustPressed)
                                {
                                    if (cannotStartWarning.IsActive)
                                    {
                                        cannotStartWarning.destroy();
                                    }
                                    else
                                    {
                                        // Leaving the seat; this also runs for a controller that
                                        // never joined. If no controller is seated afterwards, the
                                        // whole screen closes.
                                        playerChoices[i] = -1;

                                        bool allOut = true;
                                        for (int j = 0; j < 4; j++)
                                        {
                                            if (playerChoices[j] > -1)
                                            {
                                                allOut = false;
                                                break;
                                            }
                                        }
                                        if (allOut)
                                        {
                                            destroy();
                                        }
                                    }
                                }
                                // The stick needs more than half deflection and a moveMenu gate;
                                // the D-pad uses single presses. Moves stop at colour 3 and may
                                // land on a colour someone else confirmed, which draw dims and A
                                // cannot claim.
                                if (controller.DPadRight.JustPressed || (controller.LeftStick.X > 0.5f && controller.moveMenu()))
                                {
                                    if (playerChoices[i] > -1)
                                    {
                                        int target = playerChoices[i] + 1;
                                        if (target < 4)
                                        {
                                            playerChoices[i] = target;
                                            // A positive slide makes draw show colour target - 1
                                            // sliding out to the left.
                                            playerTransitions[i] = 1;
                                            SoundManager.playSound("sound_menu_change");
                                        }
                                    }
                                }
                                if (controller.DPadLeft.JustPressed || (controller.LeftStick.X < -0.5f && controller.moveMenu()))
                                {
                                    if (playerChoices[i] > -1)
                                    {
                                        int target = playerChoices[i] - 1;
                                        // Stops at colour 0; the -1 slide makes draw show colour
                                        // target + 1 sliding out to the right.
                                        if (target > -1)
                                        {
                                            playerChoices[i] = target;
                                            playerTransitions[i] = -1;
                                            SoundManager.playSound("sound_menu_change");
                                        }
                                    }
                                }
                                if (controller.A.JustPressed)
                                {
                                    if (cannotStartWarning.IsActive)
                                    {
                                        cannotStartWarning.destroy();
                                    }

                                    // Confirms only a free colour; A on a colour someone else owns
                                    // does nothing beyond dismissing the warning.
                                    if (playerChoices[i] >= 0 && playerChoices[i] < AIplayer && confirmations[playerChoices[i]] == -1)
                                    {
                                        SoundManager.playSound("powerup");

                                        confirmations[playerChoices[i]] = i;
                                        confirmationTimer[playerChoices[i]] = 0;

                                        // The rumble goes to this controller only; the ship colour
                                        // for the burst comes from ShipInfo.
                                        controller.hitRumble();

                                        // These are the same seat positions draw uses, so the 100
                                        // particles burst from the confirming seat.
                                        Vector2 offset = Vector2.Zero;
                                        switch (i)
                                        {
                                            case 0:
                                                offset = new Vector2(-100, -140);
                                                break;
                                            case 1:
                                                offset = new Vector2(100, -140);
                                                break;
                                            case 2:
                                                offset = new Vector2(-100, 20);
                                                break;
                                            case 3:
                                                offset = new Vector2(100, 20);
                                                break;
                                        }

                                        Globals.get().WorldInfo.CurrentWorld.createParticles(100, mainBorderBox.Position + offset, Vector2.Zero, 1000, Globals.get().ShipInfo.getShipColour(playerChoices[i]), 3);

                                        // The new confirmation may complete the requirement, so
                                        // the start prompt is shown if it isn't already.
                                        if (enoughPlayers() == EnoughPlayers.Enough)
                                        {
                                            if (!pressStartToBegin.IsActive)
                                            {
                                                pressStartToBegin.reset();
                                            }
                                        }
                                    }
                                    else if (playerChoices[i] == -1)
                                    {
                                        // Scans colours from 3 down to 0. available ends on the
                                        // lowest unconfirmed colour, and goodAvailable on the
                                        // lowest one that is unconfirmed and not being viewed by
                                        // any controller. Example: confirmations {1,-1,-1,-1} with
                                        // controllers on 0 and 2: both 3 and 1 qualify, and 1 wins
                                        // as the lowest.
                                        int available = -1;
                                        int goodAvailable = -1;
                                        for (int j = 3; j >= 0; j--)
                                        {
                                            if (confirmations[j] == -1)
                                            {
                                                available = j;

                                                bool used = false;
                                                for (int k = 0; k < 4; k++)
                                                {
                                                    if (playerChoices[k] == j)
                                                    {
                                                        used = true;
                                                        break;
                                                    }
                                                }

                                                if (!used)
                                                {
                                                    goodAvailable = j;
                                                }
                                            }
                                        }

                                        if (goodAvailable > -1)
                                        {
                                            playerChoices[i] = goodAvailable;
                                        }
                                        else if (available > -1)
                                        {
                                            playerChoices[i] = available;
                                        }
                                        else
                                        {
                                            // Fallback when every colour is confirmed: a random
                                            // colour, which the seat can view but not confirm.
                                            playerChoices[i] = Util.getRandomInt(4);
                                        }
                                        // A slide left over from before leaving would
                                        // draw a neighbour that the new colour does not have.
                                        playerTransitions[i] = 0;
                                    }
                                }
                            }
                            // Start is read from every connected controller, seated or not, and
                            // runs the same start logic as A on a confirmed seat.
                            if (controller.Start.JustPressed)
                            {
                                if (cannotStartWarning.IsActive)
                                {
                                    cannotStartWarning.destroy();
                                }

                                switch (enoughPlayers())
                                {
                                    case EnoughPlayers.Enough:
                                        Globals.get().BooleanStates.GameStartingFromMenu = true;
                                        for (int j = 0; j < 4; j++)
                                        {
                                            if (confirmations[j] > -1)
                                            {
                                                if (confirmations[j] == AIplayer)
                                                {
                                                    Globals.get().CurrentGameInfo.PlayerData.Add(new GamePlayerData(j, -1));
                                                }
                                                else
                                                {
                                                    Globals.get().CurrentGameInfo.PlayerData.Add(new GamePlayerData(j, confirmations[j]));
                                                    Globals.get().Controllers[confirmations[j]].explodeRumble();
                                                }
                                            }
                                        }
                                        destroy();
                                        break;
                                    case EnoughPlayers.PlayersNotReady:
                                        if (cannotStartWarning.IsActive)
                                        {
                                            break;
                                        }
                                        cannotStartWarning = new MenuTextBox(mainBorderBox.Position + new Vector2(0, 100), "Not all players are ready!", Vector2.Zero, Color.White, "font", 0);
                                        break;
                                    case EnoughPlayers.OneAINeeded:
                                        addAI();
                                        Globals.get().BooleanStates.GameStartingFromMenu = true;
                                        for (int j = 0; j < 4; j++)
                                        {
                                            if (confirmations[j] > -1)
                                            {
                                                if (confirmations[j] == AIplayer)
                                                {
                                                    Globals.get().CurrentGameInfo.PlayerData.Add(new GamePlayerData(j, -1));
                                                }
                                                else
                                                {
                                                    Globals.get().CurrentGameInfo.PlayerData.Add(new GamePlayerData(j, confirmations[j]));
                                                    Globals.get().Controllers[confirmations[j]].explodeRumble();
                                                }
                                            }
                                        }
                                        destroy(1);
                                        break;
                                    case EnoughPlayers.TwoAINeeded:
                                        addAI();
                                        addAI();
                                        Globals.get().BooleanStates.GameStartingFromMenu = true;
                                        for (int j = 0; j < 4; j++)
                                        {
                                            if (confirmations[j] > -1)
                                            {
                                                if (confirmations[j] == AIplayer)
                                                {
                                                    Globals.get().CurrentGameInfo.PlayerData.Add(new GamePlayerData(j, -1));
                                                }
                                                else
                                                {
                                                    Globals.get().CurrentGameInfo.PlayerData.Add(new GamePlayerData(j, confirmations[j]));
                                                    Globals.get().Controllers[confirmations[j]].explodeRumble();
                                                }
                                            }
                                        }
                                        destroy(1);
                                        break;
                                    case EnoughPlayers.TooFewPlayers:
                                        if (allowAI)
                                        {
                                            cannotStartWarning = new MenuTextBox(mainBorderBox.Position + new Vector2(0, 100), string.Format("You need {0} or more players! Add AI with #pic:X_button#", numPlayersRequired), Vector2.Zero, Color.White, "font", 0);
                                        }
                                        else
                                        {
                                            cannotStartWarning = new MenuTextBox(mainBorderBox.Position + new Vector2(0, 100), "You can't start with no players! Press #pic:A_button# to choose", Vector2.Zero, Color.White, "font", 0);
                                        }
                                        break;
                                    case EnoughPlayers.TooFewHumans:
                                        cannotStartWarning = new MenuTextBox(mainBorderBox.Position + new Vector2(0, 100), "At least one player must be human! Press #pic:A_button# to choose", Vector2.Zero, Color.White, "font", 0);
                                        break;
                                }
                            }
                        }
                    }
                }
            }

            // Widgets update every frame, even while the screen is fading or being destroyed, so
            // their own animations finish.
            mainBorderBox.update(seconds);
            choosePlayer.update(seconds);
            instructions.update(seconds);
            addAIHint.update(seconds);
            cannotStartWarning.update(seconds);
            pressStartToBegin.update(seconds);

            for (int i = 0; i < pressAToJoin.Length; i++)
            {
                pressAToJoin[i].update(seconds);
            }

            // The particle timer decides how many background bursts to spawn this frame; each
            // burst is 10 particles of a random colour at a random point in the world.
            int numToEmit = particleTimer.numParticlesToEmit(seconds);
            for (int i = 0; i < numToEmit; i++)
            {
                Globals.get().WorldInfo.CurrentWorld.createParticles(10, Globals.get().WorldInfo.getRandomVectorWithinWorld(), Vector2.Zero, 300, Util.getRandomColour(), 3);
            }

            // Only particles advance, so the world behind the menu animates without simulating
            // anything else.
            Globals.get().WorldInfo.CurrentWorld.updateParticlesOnly(seconds);

            return null;
        }

        /// <summary>
        /// Removes the AI in the highest filled slot, which with packed slots is the latest added,
        /// and frees its colour. With no AI it plays no sound and changes nothing.
        /// </summary>
        private void removeAI()
        {
            for (int i = 3; i >= 0; i--)
            {
                if (aiChoices[i] >= 0)
                {
                    SoundManager.playSound("hit");
                    confirmations[aiChoices[i]] = -1;
                    confirmationTimer[aiChoices[i]] = -1;
                    aiChoices[i] = -1;
                    break;
                }
            }

            // Hides the start prompt if the removal drops the count below what is needed.
            if (enoughPlayers() != EnoughPlayers.Enough)
            {
                if (pressStartToBegin.IsActive)
                {
                    pressStartToBegin.destroy();
                }
            }
        }

        /// <summary>
        /// Adds one AI on the highest free colour into the lowest empty AI slot. An empty AI slot
        /// exists whenever a free colour does, since AI never outnumber the colours they confirm. A
        /// human viewing but not confirming that colour does not block it.
        /// </summary>
        private void addAI()
        {
            // Dismisses any warning, whether the AI is added by X or during a start attempt.
            if (cannotStartWarning.IsActive)
            {
                cannotStartWarning.destroy();
            }

            // Walks down from colour 3 past confirmed colours. Example: confirmations {0,-1,5,-1}
            // gives 3; {0,1,2,3} gives -1, and no AI is added.
            int available = 3;
            while (available >= 0 && confirmations[available] > -1)
            {
                available--;
            }

            if (available >= 0)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (aiChoices[i] == -1)
                    {
                        SoundManager.playSound("powerup");
                        aiChoices[i] = available;
                        // Marks the colour as AI-owned and starts both its ready timer and the
                        // slot flash.
                        confirmations[available] = AIplayer;
                        confirmationTimer[available] = 0;
                        aiTransitions[i] = 0;
                        break;
                    }
                }
            }

            // Shows the start prompt if the new AI completes the requirement.
            if (enoughPlayers() == EnoughPlayers.Enough)
            {
                if (!pressStartToBegin.IsActive)
                {
                    pressStartToBegin.reset();
                }
            }
        }

        /// <summary>
        /// Draws the seats, ships, arrows and AI row from the state arrays. Every element's alpha
        /// is scaled by a window of the normalised transition timer, so pieces fade in one after
        /// another.
        /// </summary>
        public override void draw(SpriteBatch spriteBatch)
        {
            // Full-screen black overlay reaching 20% opacity at the end of the transition.
            spriteBatch.Draw(MediaStore.getTexture2D("lineblank"), new Rectangle(0, 0, 1280, 720), null, Color.Black * (float)transitionTimer.NormalisedTransitionTimer * 0.2f, 0, Vector2.Zero, SpriteEffects.None, 1);

            mainBorderBox.draw(spriteBatch);
            choosePlayer.draw(spriteBatch);
            instructions.draw(spriteBatch);
            if (allowAI)
            {
                addAIHint.draw(spriteBatch);
            }
            pressStartToBegin.draw(spriteBatch);
            for (int i = 0; i < pressAToJoin.Length; i++)
            {
                pressAToJoin[i].draw(spriteBatch);
            }

            Texture2D controllerTexture = MediaStore.getTexture2D("xbox_controller");
            Texture2D controllerTextureSelected = MediaStore.getTexture2D("xbox_controller_selected");
            Texture2D arrowTexture = MediaStore.getTexture2D("arrow");
            SpriteFont titleFont = MediaStore.getFont("bigfont");
            SpriteFont font = MediaStore.getFont("font");

            // Crossed divider lines between the four seats. The vertical line grows while the
            // timer runs 0.5 to 0.75 and the horizontal line from 0.75 to 1.
            spriteBatch.Draw(MediaStore.getTexture2D("linesegment"), mainBorderBox.Position + new Vector2(0, -60), null, Color.Gray, 0, Util.textureCentre(MediaStore.getTexture2D("linesegment")), new Vector2(30 * (float)Util.smoothTransition(Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.75, 1)), 0.5f), SpriteEffects.None, 0);
            spriteBatch.Draw(MediaStore.getTexture2D("linesegment"), mainBorderBox.Position + new Vector2(0, -60), null, Color.Gray, MathHelper.PiOver2, Util.textureCentre(MediaStore.getTexture2D("linesegment")), new Vector2(20 * (float)Util.smoothTransition(Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.5, 0.75)), 0.5f), SpriteEffects.None, 0);

            // Horizontal line separating the seats from the AI row.
            spriteBatch.Draw(MediaStore.getTexture2D("linesegment"), mainBorderBox.Position + new Vector2(0, 100), null, Color.Gray, 0, Util.textureCentre(MediaStore.getTexture2D("linesegment")), new Vector2(30 * (float)Util.smoothTransition(Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.75, 1)), 0.5f), SpriteEffects.None, 0);

            // The positions match the seat offsets update uses for particle bursts.
            for (int i = 0; i < 4; i++)
            {
                Vector2 pos = Vector2.Zero;
                switch (i)
                {
                    case 0:
                        pos = new Vector2(-100, -140);
                        break;
                    case 1:
                        pos = new Vector2(100, -140);
                        break;
                    case 2:
                        pos = new Vector2(-100, 20);
                        break;
                    case 3:
                        pos = new Vector2(100, 20);
                        break;
                }

                // Staggered fade window per seat. Seat 0 fades in over 0.5 to 0.7 of the
                // transition and seat 3 over 0.8 to 1.0.
                float boxTimer = (float)Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, .5 + (i * .1), .7 + (i * .1));

                Color col = Color.White;
                Vector2 controllerOffset = new Vector2(0, -25);

                // Controller icon tint: dark red when disconnected, gray when connected but not
                // seated, white when seated.
                if (!Globals.get().Controllers[i].IsConnected)
                {
                    col = Color.DarkRed;
                }
                else
                {
                    col = Color.White;

                    if (playerChoices[i] == -1)
                    {
                        col = Color.Gray;
                    }
                    else
                    {
                        // Drawn only for a seat that owns its confirmation. The coloured
                        // "selected" icon fades in with the colour's ready timer.
                        if (confirmations[playerChoices[i]] == i && confirmationTimer[playerChoices[i]] >= 0)
                        {
                            spriteBatch.Draw(controllerTextureSelected, mainBorderBox.Position + pos + controllerOffset, null, Globals.get().ShipInfo.getShipColour(playerChoices[i]) * confirmationTimer[playerChoices[i]] * boxTimer, 0, Util.textureCentre(controllerTextureSelected), 1, SpriteEffects.None, 0);
                            // While the ready timer is below 1, a plain icon grows from scale 1 to
                            // 2 and fades out over it.
                            if (confirmationTimer[playerChoices[i]] != 1)
                            {
                                spriteBatch.Draw(controllerTexture, mainBorderBox.Position + pos + controllerOffset, null, Color.White * (1 - confirmationTimer[playerChoices[i]]) * boxTimer, 0, Util.textureCentre(controllerTexture), confirmationTimer[playerChoices[i]] + 1, SpriteEffects.None, 0);
                            }
                            // "Ready!" fades and grows over the first half of the ready timer,
                            // which is the first 0.25 seconds.
                            spriteBatch.DrawString(font, "Ready!", mainBorderBox.Position + pos + controllerOffset + new Vector2(0, 80), Color.White * (float)Util.makeTimerBetween0and1(confirmationTimer[playerChoices[i]], 0d, .5) * boxTimer, 0, font.MeasureString("Ready!") * 0.5f, (float)Util.smoothTransition(Util.makeTimerBetween0and1(confirmationTimer[playerChoices[i]], 0d, .5)), SpriteEffects.None, 0);
                        }
                    }
                }

                // Base controller icon, drawn for every seat including empty and disconnected
                // ones.
                spriteBatch.Draw(controllerTexture, mainBorderBox.Position + pos + controllerOffset, null, col * boxTimer, 0, Util.textureCentre(controllerTexture), 1, SpriteEffects.None, 1);

                if (playerChoices[i] >= 0)
                {
                    // A ship is drawn only for a seated controller. Its x offset is the slide
                    // value times 50, so a fresh slide starts 50 pixels away.
                    Texture2D textureToUse = Globals.get().ShipInfo.getShipTexture(playerChoices[i]);
                    Vector2 shipOffset = new Vector2(0, 25);
                    if (playerTransitions[i] != 0)
                    {
                        shipOffset += new Vector2(playerTransitions[i] * 50, 0);
                    }

                    float alpha = 1f;
                    float scale = 1f;

                    // Dims and shrinks the ship when the colour is owned by another controller or
                    // an AI, signalling that it can't be confirmed.
                    if (confirmations[playerChoices[i]] > -1 && confirmations[playerChoices[i]] != i)
                    {
                        alpha = 0.5f;
                        scale = 0.75f;
                    }

                    // The current ship fades in as the slide decays: alpha is multiplied by 1 -
                    // |slide|.
                    spriteBatch.Draw(textureToUse, mainBorderBox.Position + pos + shipOffset, null, Globals.get().ShipInfo.getShipColour(playerChoices[i]) * alpha * boxTimer * (1f - Math.Abs(playerTransitions[i])), 0, Util.textureCentre(textureToUse), scale, SpriteEffects.None, 0);

                    // A positive slide is set only by a move right, which lands on at least 1, and
                    // joining resets the slide, so choice - 1 is in range. Example: slide 0.6 puts
                    // the current ship at +30 and the previous one at -20 with alpha 0.6.
                    if (playerTransitions[i] > 0)
                    {
                        textureToUse = Globals.get().ShipInfo.getShipTexture(playerChoices[i] - 1);
                        shipOffset = new Vector2((playerTransitions[i] * 50) - 50, 25);

                        alpha = 1f;
                        scale = 1f;

                        if (confirmations[playerChoices[i] - 1] > -1 && confirmations[playerChoices[i] - 1] != i)
                        {
                            alpha = 0.5f;
                            scale = 0.75f;
                        }

                        spriteBatch.Draw(textureToUse, mainBorderBox.Position + pos + shipOffset, null, Globals.get().ShipInfo.getShipColour(playerChoices[i] - 1) * alpha * boxTimer * Math.Abs(playerTransitions[i]), 0, Util.textureCentre(textureToUse), scale, SpriteEffects.None, 0);
                    }
                    else if (playerTransitions[i] < 0)
                    {
                        // Mirror of the case above: a negative slide comes only from a move left,
                        // which lands on at most 2, so choice + 1 is in range.
                        textureToUse = Globals.get().ShipInfo.getShipTexture(playerChoices[i] + 1);
                        shipOffset = new Vector2((playerTransitions[i] * 50) + 50, 25);

                        alpha = 1f;
                        scale = 1f;

                        if (confirmations[playerChoices[i] + 1] > -1 && confirmations[playerChoices[i] + 1] != i)
                        {
                            alpha = 0.5f;
                            scale = 0.75f;
                        }

                        spriteBatch.Draw(textureToUse, mainBorderBox.Position + pos + shipOffset, null, Globals.get().ShipInfo.getShipColour(playerChoices[i] + 1) * alpha * boxTimer * Math.Abs(playerTransitions[i]), 0, Util.textureCentre(textureToUse), scale, SpriteEffects.None, 0);
                    }

                    // Arrows are shown only while the seat has not confirmed its colour, hiding
                    // the right arrow at colour 3 and the left arrow at colour 0.
                    if (confirmations[playerChoices[i]] != i)
                    {
                        if (playerChoices[i] != 3)
                        {
                            // (timer*1000) % 500 repeats every half second. The arrow drifts up to
                            // 10 pixels outward (500 * 0.02) and fades in to full alpha (500 *
                            // 0.002) each cycle.
                            spriteBatch.Draw(arrowTexture, mainBorderBox.Position + pos + new Vector2(0, 25) + new Vector2(textureToUse.Width * 0.5f + 10, 0) + new Vector2((float)((timer * 1000) % 500) * 0.02f, 0), null, Color.White * ((float)((timer * 1000) % 500) * 0.002f), 0, Util.textureCentre(arrowTexture), 1, SpriteEffects.None, 1);
                        }
                        if (playerChoices[i] != 0)
                        {
                            spriteBatch.Draw(arrowTexture, mainBorderBox.Position + pos + new Vector2(0, 25) + new Vector2((textureToUse.Width * -0.5f) - 10, 0) + new Vector2((float)((timer * 1000) % 500) * -0.02f, 0), null, Color.White * ((float)((timer * 1000) % 500) * 0.002f), 0, Util.textureCentre(arrowTexture), 1, SpriteEffects.FlipHorizontally, 1);
                        }
                    }
                }
            }

            // The AI row title fades in over 0.5 to 0.8 of the transition.
            spriteBatch.DrawString(titleFont, "AI players:", mainBorderBox.Position + new Vector2(-140, 150), Color.White * (float)Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.5, 0.8), 0, titleFont.MeasureString("AI players:") * 0.5f, 1, SpriteEffects.None, 0);
            for (int i = 0; i < 4; i++)
            {
                if (aiChoices[i] >= 0)
                {
                    Texture2D shipTexture = Globals.get().ShipInfo.getShipTexture(aiChoices[i]);
                    // AI ships sit 40 pixels apart in slot order, fading in over 0.7 to 1.
                    spriteBatch.Draw(shipTexture, mainBorderBox.Position + new Vector2(-180, 200) + new Vector2(40 * i, 0), null, Globals.get().ShipInfo.getShipColour(aiChoices[i]) * (float)Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.7, 1), 0, Util.textureCentre(shipTexture), 1f, SpriteEffects.None, 0);
                    if (aiTransitions[i] != -1)
                    {
                        // White flash copy that grows from scale 1 to 2.5 while fading as the
                        // slot's flash value runs 0 to 1.
                        spriteBatch.Draw(shipTexture, mainBorderBox.Position + new Vector2(-180, 200) + new Vector2(40 * i, 0), null, Color.White * (float)Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.7, 1) * (1f - aiTransitions[i]), 0, Util.textureCentre(shipTexture), 1f + aiTransitions[i] * 1.5f, SpriteEffects.None, 0);
                    }
                }
                else if (i == 0)
                {
                    // Slots stay packed from 0, so an empty slot 0 means there are no AI players.
                    spriteBatch.DrawString(titleFont, "None", mainBorderBox.Position + new Vector2(-140, 200), Color.Gray * (float)Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.7, 1), 0, titleFont.MeasureString("None") * 0.5f, 1, SpriteEffects.None, 0);
                }
            }

            // The warning box is drawn after all other elements in this method.
            cannotStartWarning.draw(spriteBatch);
        }

        public override void drawSimulation(SpriteBatch spriteBatch)
        {
        }

        /// <summary>
        /// Decides whether a start can happen. Unconfirmed seats give PlayersNotReady first. Then,
        /// with at least one human confirmed: Enough if the total reaches numPlayersRequired,
        /// OneAINeeded or TwoAINeeded if one or two short and AI is allowed, otherwise
        /// TooFewPlayers. With no human, it gives TooFewHumans when the count is met and
        /// TooFewPlayers otherwise.
        /// </summary>
        private EnoughPlayers enoughPlayers()
        {
            int numHumansRequired = 1;

            // Counts confirmed colours; those not owned by AIplayer are humans.
            int totalHumans = 0;
            int totalConfirmations = 0;
            for (int j = 0; j < 4; j++)
            {
                if (confirmations[j] > -1)
                {
                    totalConfirmations++;

                    if (confirmations[j] != AIplayer)
                    {
                        totalHumans++;
                    }
                }
            }

            if (!allowAI)
            {
                // Without AI, one confirmed human is enough to start.
                numPlayersRequired = 1;
            }

            // Any seated controller not owning its viewed colour blocks the start, even if enough
            // other colours are confirmed.
            for (int i = 0; i < 4; i++)
            {
                if (playerChoices[i] > -1)
                {
                    if (confirmations[playerChoices[i]] != i)
                    {
                        return EnoughPlayers.PlayersNotReady;
                    }
                }
            }

            // Example with 4 required: one human plus one AI makes 2 = 4 - 2, giving TwoAINeeded.
            // One human alone makes 1, which is neither 3 nor 2, so it falls through to
            // TooFewPlayers.
            if (totalHumans >= numHumansRequired)
            {
                if (totalConfirmations >= numPlayersRequired)
                {
                    return EnoughPlayers.Enough;
                }
                else
                {
                    if (totalConfirmations == numPlayersRequired - 1)
                    {
                        if (allowAI)
                        {
                            if (totalHumans >= numHumansRequired)
                            {
                                return EnoughPlayers.OneAINeeded;
                            }
                        }
                    }
                    if (totalConfirmations == numPlayersRequired - 2)
                    {
                        if (allowAI)
                        {
                            if (totalHumans >= numHumansRequired)
                            {
                                return EnoughPlayers.TwoAINeeded;
                            }
                        }
                    }
                }
            }
            else
            {
                // Enough colours are confirmed but none by a human, so only AI would play.
                if (totalConfirmations >= numPlayersRequired)
                {
                    return EnoughPlayers.TooFewHumans;
                }
            }

            // Also reached when AI is allowed but three or more players are missing.
            return EnoughPlayers.TooFewPlayers;
        }
    }
}
