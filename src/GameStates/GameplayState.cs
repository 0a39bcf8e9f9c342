/*
 * Runs one round of the ship battle as a game state: the constructor builds the world, ships,
 * mutators, power-ups, gravity sources and round banners in a fixed order, and update then moves
 * the round through player introductions, a three-second countdown, live play and the end check.
 * Each update returns null to stay in this state, or the next state (tutorial, pause, end of
 * round, main menu or a fresh round). Shared game data lives in the Globals singleton, so this
 * class reads and writes world, round and game info there rather than holding it. Draw layers the
 * world, the countdown and subtitle, the insane-mode banner and the unplugged-controller warning.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

using InsaneGame4.GameData;
using InsaneGame4.WorldObjects;
using InsaneGame4.Menu;
using InsaneGame4.Input;
using InsaneGame4.ContentManagement;
using InsaneGame4.AI;
using InsaneGame4.Transition;
using InsaneGame4.Tutorial;

namespace InsaneGame4.GameStates
{
	/// <summary>
	/// One instance exists per round; a new round is started by returning a new GameplayState from
	/// update.
	/// </summary>
	public class GameplayState : GameState
	{
		public override string Name() { return "GameplayState"; }
		
		protected string levelName = "";
		protected string inputString = "";
		protected bool fromTitle = false;


		protected GameProgress gameProgress;

		protected bool allowInsaneModeTimer = true;

		/// <summary>
		/// Seconds that have passed, in insane mode only, while at least one ship is dead; the
		/// insane-mode banner is drawn only while this lies between 0 and 3.
		/// </summary>
		private double insaneModeTimer = 0;
		
		/// <summary>
		/// Copied from the game settings once in the constructor, so it holds for the whole round.
		/// </summary>
		private bool currentlyInsaneMode = false;

		/// <summary>
		/// Goes to 1 when the tutorial state is returned, then to 2 on the next update where this
		/// state is top screen; outside tutorial mode it jumps straight to 2, and the countdown is
		/// drawn only at 2.
		/// </summary>
		private int shownTutorial = 0; // 0 - none, 1 - preparing, 2 - shown

		/// <summary>
		/// Player data indexes returned by getIDsOfPlayersAboutToWin; stays null in tutorial mode
		/// and on the first round.
		/// </summary>
		private List<int> idsAboutToWin;
		/// <summary>
		/// One banner per matching ship, updated and drawn during the countdown and destroyed when
		/// live play starts.
		/// </summary>
		private List<MenuTextBox> aboutToWin;

		/// <summary>
		/// Alive ships whose controller is not connected, recounted on each update past the
		/// introduction; comparing with the previous count detects when the warning should appear
		/// or go.
		/// </summary>
		protected int numUnplugged = 0;
		private MenuTextBox unpluggedMessage;

		public static bool quitRequested;

		/// <summary>
		/// Null when power-ups are off; handlePowerups uses it only after checking the frequency is
		/// not None.
		/// </summary>
		private ParticleTimer powerupTimer;

		/// <summary>
		/// One flag per ship, set when that ship has been introduced; allocated only for the first
		/// round.
		/// </summary>
		private bool[] shipIntroduced;

		/// <summary>
		/// These three drive the two-stage AI change once no human ship is alive: the first stage
		/// runs once, the second once after the timer passes 5 seconds.
		/// </summary>
		private bool balancedAI;
		private double balanceAITimer;
		private bool balancedAIAgain;


		// constructor
		public GameplayState()
		{
			// The tutorial, when active, must pick its next entry and change the settings before
			// the world is built, because those settings decide what kind of world is made.
			transitionTimer = new TransitionTimer(0);

			// have to do this before copying the world because we need to know whether it was a small or large world
			if (Globals.get().CurrentGameInfo.IsTutorialMode) {
				Globals.get().TutorialManager.nextTutorial();
				Globals.get().TutorialManager.modifyGameSettings();
			}

			// copy the new world out of the new world factory
			Globals.get().WorldInfo.NextWorld = new World();
			// Everything below adds to CurrentWorld, so the new world must be switched in first.
			Globals.get().WorldInfo.switchToNextWorld();
			Globals.get().BackgroundTerrain.generate();
			// Colour cycling is turned on for insane-mode games and for the final round, e.g. with
			// a round limit of 5 it is on when 4 rounds have been played.
			if (Globals.get().CurrentGameInfo.CurrentGameSettings.HasInsaneMode || Globals.get().CurrentGameInfo.NumRoundsPlayed == Globals.get().CurrentGameInfo.CurrentGameSettings.getRoundLimit() - 1)
				Globals.get().BackgroundTerrain.setColourCycling(true);
			// create powerup timer
			switch (Globals.get().CurrentGameInfo.CurrentGameSettings.getPowerupFrequency())
			{
				// Each ParticleTimer gets a pair of numbers that differ by frequency; None leaves
				// no timer at all.
				case PowerupFrequency.None: powerupTimer = null; break;
				case PowerupFrequency.Low: powerupTimer = new ParticleTimer(15, 20); break;
				case PowerupFrequency.Medium: powerupTimer = new ParticleTimer(6, 11); break;
				case PowerupFrequency.High: powerupTimer = new ParticleTimer(3, 6); break;
			}

			// A fresh RoundInfo is made before the ships are spawned and before the mutators,
			// which read its CurrentMutators and set its BaseReloadRate.
			Globals.get().CurrentRoundInfo = new RoundInfo();

			// spawn players 
			for (int index = 0; index < Globals.get().CurrentGameInfo.PlayerData.Count; index++)
			{
				// Each player gets one ship, with its index used both for the start position and
				// as the ship's player index.
				Globals.get().WorldInfo.CurrentWorld.addShip(new Ship(
					Globals.get().ShipInfo.getShipStartPosition(index, 100),
					Vector2.Zero, // zero starting speed!
					index,
					Globals.get().WorldInfo.CurrentWorld));
			}

			// do round mutators
			setupMutatorsIntoGame();

			// generate terrain with a destruction map
			if (Globals.get().CurrentGameInfo.CurrentGameSettings.HasTerrain)
				Globals.get().WorldInfo.CurrentWorld.Terrain.generateTerrainOnGPU(false);

			// introduction state
			currentlyInsaneMode = Globals.get().CurrentGameInfo.CurrentGameSettings.HasInsaneMode;

			// reset the insane parameters to default for the new game
			Globals.get().InsaneParameters.reset();


			// create a power-up, using this consistent technique for this version of the game only:
			//  SUPER JUMP for RAMMING tutorial
			//  HOMING ROCKET for ROCKETS tutorial
			//  SPEED UP for SLOW TIME tutorial
			//  DOUBLE FIRE for DOUBLE FIRE tutorial
			//  SHOTGUN for SHOTGUN tutorial
			//  DRILL for DRILL tutorial
			if (Globals.get().CurrentGameInfo.IsTutorialMode) {
				// The tutorial power-up goes at the world centre, or 70% of the way from the
				// centre toward the only human ship when there is exactly one.
				Vector2 worldPos = Globals.get().WorldInfo.WorldBoundaryVector * 0.5f;
				int numHumans = 0;
				Vector2 humanPos = Vector2.Zero;
				for (int i = 0; i < Globals.get().WorldInfo.CurrentWorld.Ships.Count; i++) {
					if (!((Globals.get().WorldInfo.CurrentWorld.Ships[i] as Ship).Controller is AIController)) {
						numHumans ++;
						humanPos = Globals.get().WorldInfo.CurrentWorld.Ships[i].Position;
					}
				}
				if (numHumans == 1)
					worldPos += (humanPos - worldPos) * 0.7f;

				// The container type follows from the tutorial type; tutorial types not listed
				// here get no container.
				switch (Globals.get().TutorialManager.getCurrentTutorial().Type) {
					case TutorialType.Ramming: Globals.get().WorldInfo.CurrentWorld.addPowerupContainer(PowerupType.TouchKill, worldPos); break;
					case TutorialType.Drill: Globals.get().WorldInfo.CurrentWorld.addPowerupContainer(PowerupType.Drill, worldPos); break;
					case TutorialType.DoubleFire: Globals.get().WorldInfo.CurrentWorld.addPowerupContainer(PowerupType.DoubleFireRate, worldPos); break;
					case TutorialType.SlowTime: Globals.get().WorldInfo.CurrentWorld.addPowerupContainer(PowerupType.TimeSlow, worldPos); break;
					case TutorialType.Shotgun: Globals.get().WorldInfo.CurrentWorld.addPowerupContainer(PowerupType.Shotgun, worldPos); break;
					case TutorialType.Rockets: Globals.get().WorldInfo.CurrentWorld.addPowerupContainer(PowerupType.Laser, worldPos); break;
				}
			}

			// create GRAVITY SOURCES and HILLS
			if (!Globals.get().CurrentGameInfo.IsTutorialMode || Globals.get().TutorialManager.hasBeenShown(TutorialType.BlackHoles)) {
				// Gravity sources are placed in normal games, and in tutorials once the black-hole
				// tutorial has been shown.
				int numGravitySources = Util.getRandomInt(4);
				// Under reverse gravity a zero roll is raised to one source.
				if (Globals.get().CurrentRoundInfo.CurrentMutators.isActive(MutatorType.ReverseGravity) && numGravitySources == 0) {
					// white holes in mutator games need to be MASSIVE or pretty useless
					numGravitySources = 1;
				}

				for (int i = 0; i < numGravitySources; i++) {
					// With a random float of 0.25 the strength is 1000 * 0.75 = 750; reverse
					// gravity makes it negative.
					float gravity = 1000f * (0.5f + Util.getRandomFloat());
					if (Globals.get().CurrentRoundInfo.CurrentMutators.isActive(MutatorType.ReverseGravity))
						gravity *= -1;

					// Up to 50 random spots are tried; a spot is rejected if it lies within 200
					// units of any ship, power-up or hill (compared as squared distances, 40000),
					// and if all 50 fail this source is not placed.
					for (int loops = 0; loops < 50; loops ++) {
						Vector2 pos = Globals.get().WorldInfo.getRandomVectorWithinLevelBoundary(16);
						bool tooClose = false;

						for (int j = 0; j < Globals.get().WorldInfo.CurrentWorld.Ships.Count; j++)
							if (Vector2.DistanceSquared(pos, Globals.get().WorldInfo.CurrentWorld.Ships[j].Position) < 200 * 200)
								tooClose = true;
						for (int j = 0; j < Globals.get().WorldInfo.CurrentWorld.Powerups.Count; j++)
							if (Vector2.DistanceSquared(pos, Globals.get().WorldInfo.CurrentWorld.Powerups[j].Position) < 200 * 200)
								tooClose = true;
						for (int j = 0; j < Globals.get().WorldInfo.CurrentWorld.Hills.Count; j++)
							if (Vector2.DistanceSquared(pos, Globals.get().WorldInfo.CurrentWorld.Hills[j].Position) < 200 * 200)
								tooClose = true;
						
						if (!tooClose) {
							GravitySource grav = new GravitySource(pos, gravity, Globals.get().WorldInfo.CurrentWorld);
							Globals.get().WorldInfo.CurrentWorld.addGravitySource(grav);

							loops = 50;
							break;
						}
					}
				}
			}
			else if (Globals.get().TutorialManager.getCurrentTutorial().Type == TutorialType.BlackHoles) {
				// During the black-hole tutorial itself there is a single source of fixed strength
				// at the world centre.
				Globals.get().WorldInfo.CurrentWorld.addGravitySource(new GravitySource(Globals.get().WorldInfo.WorldBoundaryVector * 0.5f, 1000f, Globals.get().WorldInfo.CurrentWorld));
			}
			
			// Runs after ships, power-ups, hills and gravity sources have all been added, so every
			// object placed above exists when it runs.
			Globals.get().WorldInfo.CurrentWorld.makeHolesInTerrainForObjects();

			// Banners are shown from the second round on, outside tutorial mode, for the players
			// getIDsOfPlayersAboutToWin returns with the argument 1.
			if (!Globals.get().CurrentGameInfo.IsTutorialMode && Globals.get().CurrentGameInfo.NumRoundsPlayed > 0) {
				// 'who will win'
				idsAboutToWin = Globals.get().CurrentGameInfo.getIDsOfPlayersAboutToWin(1);
				if (idsAboutToWin != null && idsAboutToWin.Count > 0) {
					aboutToWin = new List<MenuTextBox>();
					int index = 0;
					// The first matching ship gets the first line with its capitalised colour
					// name; later ones get the next lines with the name lower-cased, in ship-list
					// order.
					string[] texts = { "{0} is about to win!", "So is {0}!", "And {0}! So close!", "The suspense is killing {0}!" };
					
					foreach (Ship ship in Globals.get().WorldInfo.CurrentWorld.Ships)
						for (int j = 0; j < idsAboutToWin.Count; j++)
							if (ship.PlayerDataIndex == idsAboutToWin[j]) {
								aboutToWin.Add(
									new MenuTextBox(
									Globals.get().ShipInfo.getShipStartPosition(ship.PlayerDataIndex, 200),
									String.Format(texts[index], (index == 0) ? Globals.get().ShipInfo.getShipColourName(ship.ShipIndex) : Globals.get().ShipInfo.getShipColourName(ship.ShipIndex).ToLowerInvariant()),
									Vector2.Zero,
									Globals.get().ShipInfo.getShipColour(ship.ShipIndex),
									"font",
									0));
								index ++;
							}
				}
			}

			// Made once and kept disabled until a controller is found unplugged.
			unpluggedMessage = new MenuTextBox(new Vector2(640, 360), "Re-connect controller, or press #pic:back_button# to exit game", Vector2.Zero, Color.Red, "font", 0);
			unpluggedMessage.disable();

			// The first round opens with player introductions; later rounds go straight to the
			// countdown.
			gameProgress = GameProgress.Countdown;
			if (Globals.get().CurrentGameInfo.NumRoundsPlayed == 0)
			{
				gameProgress = GameProgress.IntroducePlayers;
				shipIntroduced = new bool[Globals.get().WorldInfo.CurrentWorld.Ships.Count];
				for (int i = 0; i < shipIntroduced.Length; i ++) {
					shipIntroduced[i] = false;
					(Globals.get().WorldInfo.CurrentWorld.Ships[i] as Ship).introductionTimer = 0;
				}
			}
		}

		// destroy references to this state
		// most Game States will simply set the transition timer's state to Inactive -
		// so this is the default for this function.
		public override void destroy()
		{
			transitionTimer.setState(TransitionState.Inactive);
		}

		/// <summary>
		/// Phases run in order, and each early return stops the rest of the frame: tutorial
		/// hand-off, introductions, unplugged check, world-ready check, countdown, pause, live
		/// play, end of round, insane timer, flags set by other states, then AI balancing.
		/// </summary>
		public override GameState update(double seconds, bool isTopScreen)
		{
			// timer is counted from this state's creation and paces the introductions.
			timer += seconds;

			if (isTopScreen)
				transitionTimer.update(seconds);

			// In tutorial mode the first update hands over to the tutorial screen before anything
			// else moves.
			if (Globals.get().CurrentGameInfo.IsTutorialMode && shownTutorial == 0) {
				shownTutorial = 1;
				return new TutorialState(Globals.get().TutorialManager.getCurrentTutorial());
			}
			else if (shownTutorial != 2 && isTopScreen) {
				shownTutorial = 2;
			}

			// Ship i is introduced once timer reaches i + 1 seconds; e.g. with 3 ships at 1, 2 and
			// 3 seconds, and the countdown phase starts at 3 + 2 = 5 seconds.
			if (gameProgress == GameProgress.IntroducePlayers)
			{
				for (int i = 0; i < Globals.get().WorldInfo.CurrentWorld.Ships.Count; i ++)
				{
					Ship ship = Globals.get().WorldInfo.CurrentWorld.Ships[i] as Ship;

					if (this.timer >= i + 1 && !shipIntroduced[i])
					{
						shipIntroduced[i] = true;
						ship.Controller.explodeRumble();
						ship.introduce();
						SoundManager.playSound("powerup");
					}

					ship.updateIntroductionTimer(seconds);
				}

				if (this.timer >= this.shipIntroduced.Length + 2)
					this.gameProgress = GameProgress.Countdown;

				// Only particles move here, so ships stay frozen while they are introduced.
				Globals.get().WorldInfo.CurrentWorld.updateParticlesOnly(seconds);
				return null;
			}

			// check if any players are unplugged
			this.unpluggedMessage.update(seconds);
			// Only ships still alive count, so a dead player's unplugged controller does not stop
			// the round.
			int previousNumUnplugged = this.numUnplugged;
			this.numUnplugged = 0;
			for (int i = 0; i < Globals.get().WorldInfo.CurrentWorld.Ships.Count; i++)
			{
				Ship ship = Globals.get().WorldInfo.CurrentWorld.Ships[i] as Ship;
				if (ship.IsAlive && !ship.Controller.IsConnected)
					this.numUnplugged++;
			}

			// if a player is unplugged, don't update anything else?
			if (this.numUnplugged > 0)
			{
				// The warning is reset only on the frame where the count goes from zero to above
				// zero.
				if (previousNumUnplugged == 0)
				{
					this.unpluggedMessage.reset();
				}

				// let the player press back to quit
				for (int i = 0; i < Globals.get().Controllers.Length; i ++)
					if (Globals.get().Controllers[i].Back.JustPressed)
					{
						destroy();
						return new MainMenuState(false);
					}

				// While any live ship's controller is unplugged the round, including its timer, is
				// frozen.
				return null;
			}

			// otherwise, destroy the unplugged message
			else if (previousNumUnplugged > 0)
			{
				// Runs once, on the first frame after every controller is back.
				this.unpluggedMessage.destroy();
			}

			if (aboutToWin != null)
				for (int i = 0; i < aboutToWin.Count; i++)
					aboutToWin[i].update(seconds);

			// if the world has just been loaded, make sure it's ready before we do anything
			// (to avoid World.pause throwing an exception)
			if (!Globals.get().WorldInfo.CurrentWorld.isReady())
				return null;
			
			// update round timer
			Globals.get().CurrentRoundInfo.RoundTimer += seconds;
			// For the first 3 seconds of RoundTimer only particles and hills update, matching the
			// 3-2-1 drawn by draw.
			if (Globals.get().CurrentRoundInfo.RoundTimer < 3)
			{
				Globals.get().WorldInfo.CurrentWorld.updateParticlesOnly(seconds);
				Globals.get().WorldInfo.CurrentWorld.updateHillsOnly(seconds);
				return null;
			}
			// The first frame past 3 seconds starts live play and removes the about-to-win
			// banners.
			if (gameProgress == GameProgress.Countdown)
			{
				this.gameProgress = GameProgress.GameInProgress;
				if (aboutToWin != null)
					for (int i = 0; i < aboutToWin.Count; i++)
						aboutToWin[i].destroy(0);
			}



			// check if we want to pause the game
			for (int i = 0; i < Globals.get().WorldInfo.CurrentWorld.Ships.Count; i++)
				if ((Globals.get().WorldInfo.CurrentWorld.Ships[i] as Ship).Controller.Start.JustPressed)
					return new PauseState();
			

			// powerup
			if (this.gameProgress == GameProgress.GameInProgress) {
				// Power-ups spawn only during live play, not in the countdown or after the round
				// ends.
				this.handlePowerups(seconds);
			}
			
			// update level
			Globals.get().WorldInfo.CurrentWorld.update(seconds);





			// The round ends when one ship or none is left; with none alive RoundWinner is not set
			// here.
			if (this.gameProgress == GameProgress.GameInProgress)
			{
				int numAlive = 0;
				Ship aliveShip = null;
				for (int i = 0; i < Globals.get().WorldInfo.CurrentWorld.Ships.Count; i++)
				{
					if ((Globals.get().WorldInfo.CurrentWorld.Ships[i] as Ship).IsAlive)
					{
						aliveShip = Globals.get().WorldInfo.CurrentWorld.Ships[i] as Ship;
						numAlive++;
					}
				}

				if (numAlive == 1)
					Globals.get().CurrentRoundInfo.RoundWinner = aliveShip.PlayerDataIndex;

				if (numAlive <= 1)
				{
					// The round count is raised here, so the end state and the next round see the
					// new count.
					Globals.get().CurrentGameInfo.NumRoundsPlayed += 1;
					gameProgress = GameProgress.GameEnded;
					return new EndGameState();
				}
			}


			// if some players are dead, increase the insane timer
			if (currentlyInsaneMode)
			{
				// Controllers of dead ships are passed to the insane parameters each frame, even
				// when the list is empty.
				List<Controller> dead = new List<Controller>();
				for (int i = 0; i < Globals.get().WorldInfo.CurrentWorld.Ships.Count; i ++)
				{
					Ship ship = Globals.get().WorldInfo.CurrentWorld.Ships[i] as Ship;
					if (!ship.IsAlive)
						dead.Add(ship.Controller);
				}

				// The timer runs only while at least one ship is dead, so the banner appears after
				// the first death.
				if (dead.Count > 0)
					insaneModeTimer += seconds;

				// apply the insane parameters to the controllers
				Globals.get().InsaneParameters.applyControls(dead);
			}

			// check for application state changes
			if (isTopScreen)
			{
				// These flags are set elsewhere and read only when this state is top screen; each
				// is cleared before acting so it fires once, and the first one set in this order
				// wins.
				if (Globals.get().BooleanStates.GameEndingFromPause)
				{
					Globals.get().BooleanStates.GameEndingFromPause = false;
					destroy();
					return new MainMenuState(false);
				}
				else if (Globals.get().BooleanStates.GameEndingFromEndGame)
				{
					Globals.get().BooleanStates.GameEndingFromEndGame = false;
					destroy();
					return new MainMenuState(false);
				}
				else if (Globals.get().BooleanStates.GameEndingToEndSummary)
				{
					Globals.get().BooleanStates.GameEndingToEndSummary = false;
					destroy();
					return new EndGameSummaryState();
				}
				else if (Globals.get().BooleanStates.GameStartingNewRound)
				{
					Globals.get().BooleanStates.GameStartingNewRound = false;
					destroy();
					return new GameplayState();
				}
			}

			// if all the human players have exploded, break the AI a little!
			int numHumans = 0;
			for (int i = 0; i < Globals.get().WorldInfo.CurrentWorld.Ships.Count; i++)
			{
				Ship ship = Globals.get().WorldInfo.CurrentWorld.Ships[i] as Ship;
				if (!(ship.Controller is AIController) && ship.IsAlive)
					numHumans ++;
			}
			if (numHumans == 0)
			{
				// First stage, applied once: AI dodging is set lower and shooting higher than the
				// game setting, e.g. Normal becomes Easy dodging and Hard shooting.
				if (!this.balancedAI)
				{
					for (int i = 0; i < Globals.get().WorldInfo.CurrentWorld.Ships.Count; i++)
					{
						Ship ship = Globals.get().WorldInfo.CurrentWorld.Ships[i] as Ship;
						if (ship.Controller is AIController)
						{
							var diff = Globals.get().CurrentGameInfo.CurrentGameSettings.AIDifficulty;
							if (diff == AIDifficulty.Easy)
							{
								(ship.Controller as AIController).setDodgingDifficulty(AIDifficulty.Easy);
								(ship.Controller as AIController).setShootingDifficulty(AIDifficulty.Normal);
							}
							else if (diff == AIDifficulty.Normal)
							{
								(ship.Controller as AIController).setDodgingDifficulty(AIDifficulty.Easy);
								(ship.Controller as AIController).setShootingDifficulty(AIDifficulty.Hard);
							}
							else if (diff == AIDifficulty.Hard)
							{
								(ship.Controller as AIController).setDodgingDifficulty(AIDifficulty.Normal);
								(ship.Controller as AIController).setShootingDifficulty(AIDifficulty.Insane);
							}
							else if (diff == AIDifficulty.Insane)
							{
								(ship.Controller as AIController).setDodgingDifficulty(AIDifficulty.Hard);
								(ship.Controller as AIController).setShootingDifficulty(AIDifficulty.Insane);
							}
						}
					}
					this.balancedAI = true;
				}

				// Second stage, 5 seconds later: shooting is raised further, e.g. Normal becomes
				// Easy dodging with Insane shooting, and Hard drops dodging to Easy.
				if (!this.balancedAIAgain)
				{
					// This timer counts only frames with no human ship alive.
					this.balanceAITimer += seconds;
					if (this.balanceAITimer > 5)
					{
						for (int i = 0; i < Globals.get().WorldInfo.CurrentWorld.Ships.Count; i++)
						{
							Ship ship = Globals.get().WorldInfo.CurrentWorld.Ships[i] as Ship;
							if (ship.Controller is AIController)
							{
								switch (Globals.get().CurrentGameInfo.CurrentGameSettings.AIDifficulty)
								{
									case AIDifficulty.Easy:
										(ship.Controller as AIController).setDodgingDifficulty(AIDifficulty.Easy);
										(ship.Controller as AIController).setShootingDifficulty(AIDifficulty.Hard);
										break;

									case AIDifficulty.Normal:
										(ship.Controller as AIController).setDodgingDifficulty(AIDifficulty.Easy);
										(ship.Controller as AIController).setShootingDifficulty(AIDifficulty.Insane);
										break;

									case AIDifficulty.Hard:
										(ship.Controller as AIController).setDodgingDifficulty(AIDifficulty.Easy);
										(ship.Controller as AIController).setShootingDifficulty(AIDifficulty.Insane);
										break;

									case AIDifficulty.Insane:
										(ship.Controller as AIController).setDodgingDifficulty(AIDifficulty.Normal);
										(ship.Controller as AIController).setShootingDifficulty(AIDifficulty.Insane);
										break;
								}
							}
						}

						this.balancedAIAgain = true;
					}
				}
			}

			// GameState to return when the game is over.
			// null means don't change GameState.
			return null;
		}

		// draw the frame
		public override void draw(SpriteBatch spriteBatch)
		{
			// Both fonts are looked up each frame; only bigFont is drawn with here.
			SpriteFont font = MediaStore.getFont("font");
			SpriteFont bigFont = MediaStore.getFont("bigfont");
			

			Globals.get().WorldInfo.CurrentWorld.draw(spriteBatch);

			if (aboutToWin != null)
				for (int i = 0; i < aboutToWin.Count; i ++)
					aboutToWin[i].draw(spriteBatch);

			// The countdown text shows 3, 2, 1 as RoundTimer passes 0..1, 1..2 and 2..3. "GO!"
			// shows from 3 to 4, when countdownNumber is 0. "Get Ready..." replaces the number only
			// while RoundTimer is exactly 0.
			if (Globals.get().CurrentRoundInfo.RoundTimer <= 4 && shownTutorial == 2)
			{
				// Traced: RoundTimer 0.4 gives 3, 2.7 gives 1, 3.2 gives 0, shown as GO!.
				int countdownNumber = 3 - (int)Globals.get().CurrentRoundInfo.RoundTimer;
				string countdownText = String.Format("{0}", countdownNumber);
				// scaleMod comes from the fractional part of RoundTimer, so it restarts with each
				// new number; the text scales by 1 + scaleMod and its opacity is 1 - scaleMod.
				float scaleMod = (float)Util.makeTimerBetween0and1(Globals.get().CurrentRoundInfo.RoundTimer - (int)Globals.get().CurrentRoundInfo.RoundTimer, 0.5, 1);
				if (Globals.get().CurrentRoundInfo.RoundTimer == 0)
					countdownText = "Get Ready...";
				
				Color colour = Color.White;
				float fadeIn = 1f - scaleMod;
				if (countdownNumber == 0)
				{
					countdownText = "GO!";
					colour = Util.getRandomColour();
				}

				// A black copy offset by (2, 2) is drawn first as a shadow; the origin at half the
				// measured size centres the text on the point.
				spriteBatch.DrawString(bigFont, countdownText, new Vector2(640, 216) + new Vector2(2, 2),
					Color.Black * fadeIn,
					0,
					bigFont.MeasureString(countdownText) * 0.5f,
					1f + scaleMod,
					SpriteEffects.None, 0);
				spriteBatch.DrawString(bigFont, countdownText, new Vector2(640, 216),
					colour * fadeIn,
					0,
					bigFont.MeasureString(countdownText) * 0.5f,
					1f + scaleMod,
					SpriteEffects.None, 0);

				string subtitle = "";
				colour = Color.White;
				fadeIn = 1;
				// A round limit above -1 gives the round count, with the kill limit added only
				// when it is below the round limit; e.g. limit 5 after 4 rounds shows the
				// final-round text instead.
				if (Globals.get().CurrentGameInfo.CurrentGameSettings.getRoundLimit() > -1)
				{
					subtitle = String.Format("Round {0} of {1}", Globals.get().CurrentGameInfo.NumRoundsPlayed + 1, Globals.get().CurrentGameInfo.CurrentGameSettings.getRoundLimit());
					if (Globals.get().CurrentGameInfo.CurrentGameSettings.getKillLimit() > -1 && Globals.get().CurrentGameInfo.CurrentGameSettings.getKillLimit() < Globals.get().CurrentGameInfo.CurrentGameSettings.getRoundLimit())
						subtitle += String.Format(" (or first to {0})", Globals.get().CurrentGameInfo.CurrentGameSettings.getKillLimit());
					if (Globals.get().CurrentGameInfo.NumRoundsPlayed == Globals.get().CurrentGameInfo.CurrentGameSettings.getRoundLimit() - 1)
						subtitle = "IT'S THE FINAL ROUND!";
				}
				else if (Globals.get().CurrentGameInfo.CurrentGameSettings.getKillLimit() > -1)
				{
					subtitle = String.Format("First to {0} points", Globals.get().CurrentGameInfo.CurrentGameSettings.getKillLimit());
				}
				else
				{
					if (Globals.get().CurrentGameInfo.NumRoundsPlayed > 0) 
						subtitle = "Carry on playing...";
					else
						subtitle = "Destroy each other to win!";
				}

				// The subtitle flashes random colours on GO and throughout the final-round
				// countdown.
				if (countdownNumber == 0 || Globals.get().CurrentGameInfo.NumRoundsPlayed == Globals.get().CurrentGameInfo.CurrentGameSettings.getRoundLimit() - 1)
					colour = Util.getRandomColour();
				if (Globals.get().CurrentRoundInfo.RoundTimer >= 3)
					fadeIn = 1f - scaleMod;
				// The subtitle fades in over the first half second, e.g. RoundTimer 0.25 gives
				// opacity 0.5, and fades out with the countdown text after 3 seconds.
				if (Globals.get().CurrentRoundInfo.RoundTimer < 0.5)
					fadeIn = (float)Globals.get().CurrentRoundInfo.RoundTimer * 2;

				// On GO in the final round the subtitle spins one full turn as scaleMod runs from
				// 0 to 1, and grows on GO in any round.
				spriteBatch.DrawString(bigFont, subtitle, new Vector2(640, 144) + new Vector2(2, 2),
					Color.Black * fadeIn,
					(countdownNumber == 0 && Globals.get().CurrentGameInfo.NumRoundsPlayed == Globals.get().CurrentGameInfo.CurrentGameSettings.getRoundLimit() - 1) ? scaleMod * ((float)Math.PI * 2) : 0,
					bigFont.MeasureString(subtitle) * 0.5f,
					(countdownNumber == 0) ? 1f + scaleMod : 1f,
					SpriteEffects.None, 0);

				spriteBatch.DrawString(bigFont, subtitle, new Vector2(640, 144),
					colour * fadeIn,
					(countdownNumber == 0 && Globals.get().CurrentGameInfo.NumRoundsPlayed == Globals.get().CurrentGameInfo.CurrentGameSettings.getRoundLimit() - 1) ? scaleMod * ((float)Math.PI * 2) : 0,
					bigFont.MeasureString(subtitle) * 0.5f,
					(countdownNumber == 0) ? 1f + scaleMod : 1f,
					SpriteEffects.None, 0);
			}

			// The banner plays only once per round, as insaneModeTimer keeps counting past 3.
			if (insaneModeTimer > 0 && insaneModeTimer <= 3 && gameProgress != GameProgress.GameEnded)
			{
				string text = "INSANE MODE!";
				float fadeEffect = 1;
				// Opacity rises over the first half second and falls after 2 seconds, e.g. at 2.5
				// seconds it is 3 - 2.5 = 0.5.
				if (insaneModeTimer < 0.5)
					fadeEffect = (float)insaneModeTimer * 2;
				else if (insaneModeTimer >= 2)
					fadeEffect = 3f - (float)insaneModeTimer;
				// Scale grows with time plus a sine wobble; at 1.5 seconds scaleEffect is 0.5, the
				// sine is zero, and scale is 1.
				float scaleEffect = (float)insaneModeTimer / 3f;
				
				Color colour = Util.getRandomColour();

				float angle = 0;
				// After 1.5 seconds the spin speeds up with the square of the time; at 2.5 seconds
				// the angle is 6 pi, three full turns.
				if (insaneModeTimer > 1.5)
					angle = ((float)insaneModeTimer - 1.5f) * ((float)insaneModeTimer - 1.5f) * (float)Math.PI * 2 * 3;
				
				spriteBatch.DrawString(bigFont, text, new Vector2(640, 360) + new Vector2(2, 2),
					Color.Black * fadeEffect,
					angle,
					bigFont.MeasureString(text) * 0.5f,
					scaleEffect * 2f + 0.2f * (float)Math.Sin(scaleEffect * (float)Math.PI * 2 * 2),
					SpriteEffects.None, 0);

				spriteBatch.DrawString(bigFont, text, new Vector2(640, 360),
					colour * fadeEffect,
					angle,
					bigFont.MeasureString(text) * 0.5f,
					scaleEffect * 2f + 0.2f * (float)Math.Sin(scaleEffect * (float)Math.PI * 2 * 2),
					SpriteEffects.None, 0);
			}

			// Drawn every frame; its disabled or reset state decides whether anything shows.
			this.unpluggedMessage.draw(spriteBatch);
		}

		// simulated draw frame: this is bigger, but you can't see it
		public override void drawSimulation(SpriteBatch spriteBatch)
		{
			// Only the world is drawn here, without the countdown, banners or warning.
			Globals.get().WorldInfo.CurrentWorld.drawSimulation(spriteBatch);
		}


		// apply mutators to the round
		public void setupMutatorsIntoGame()
		{
			// Needs the ships and RoundInfo made by the constructor; the constructor calls it
			// before terrain, tutorial power-ups and gravity sources are made.
			if (Globals.get().CurrentRoundInfo.CurrentMutators.isActive(MutatorType.RandomFireRate))
			{
				// One of three base reload rates is picked at random.
				switch (Util.getRandomInt(3))
				{
					case 0: Globals.get().CurrentRoundInfo.BaseReloadRate = 0.1f; break;
					case 1: Globals.get().CurrentRoundInfo.BaseReloadRate = 0.2f; break;
					case 2: Globals.get().CurrentRoundInfo.BaseReloadRate = 0.8f; break;
				}
			}
			// Placed after RandomFireRate so the doubling applies to the picked rate, e.g. 0.2
			// becomes 0.4.
			if (Globals.get().CurrentRoundInfo.CurrentMutators.isActive(MutatorType.OneShotKills))
			{
				for (int i = 0; i < Globals.get().WorldInfo.CurrentWorld.Ships.Count; i++)
				{
					(Globals.get().WorldInfo.CurrentWorld.Ships[i] as Ship).oneShotKills();
				}
				Globals.get().CurrentRoundInfo.BaseReloadRate *= 2;
			}
			if (Globals.get().CurrentRoundInfo.CurrentMutators.isActive(MutatorType.KingOfTheHill))
			{
				// Up to 50 tries with a margin of 64 from the boundary, rejecting spots within 200
				// units of a ship; if all fail the round has no hill.
				for (int attempts = 0; attempts < 50; attempts ++)
				{
					Vector2 pos = Globals.get().WorldInfo.getRandomVectorWithinLevelBoundary(64);
					bool tooClose = false;

					for (int j = 0; j < Globals.get().WorldInfo.CurrentWorld.Ships.Count; j++)
						if (Vector2.DistanceSquared(pos, Globals.get().WorldInfo.CurrentWorld.Ships[j].Position) < 200 * 200)
							tooClose = true;
						
					if (!tooClose) {
						Hill h = new Hill(pos, Globals.get().WorldInfo.CurrentWorld);
						Globals.get().WorldInfo.CurrentWorld.addHill(h);

						attempts = 50;
						break;
					}
				}
			}
			// Every ship starts holding the Laser power-up.
			if (Globals.get().CurrentRoundInfo.CurrentMutators.isActive(MutatorType.RocketMatch))
			{
				for (int i = 0; i < Globals.get().WorldInfo.CurrentWorld.Ships.Count; i ++)
				{
					(Globals.get().WorldInfo.CurrentWorld.Ships[i] as Ship).CurrentPowerup = PowerupType.Laser;
				}
			}


			// mutator text messages
			for (int i = 0; i < Globals.get().CurrentRoundInfo.CurrentMutators.getActiveMutators().Count; i ++)
			{
				// Messages are stacked 40 units apart and centred on y = 360, e.g. with 3 mutators
				// at 300, 340 and 380.
				Globals.get().WorldInfo.CurrentWorld.createTextParticle(
					new Vector2(640, 360 + i * 40 - (Globals.get().CurrentRoundInfo.CurrentMutators.getActiveMutators().Count) * 40 * 0.5f),
					Vector2.Zero,
					Color.Yellow,
					5,
					Globals.get().CurrentRoundInfo.CurrentMutators.getActiveMutators()[i].Name);
			}
		}

		/// <summary>
		/// Subclasses can override this; the base version never forces a power-up.
		/// </summary>
		protected virtual void handlePowerups(double seconds) { this.handlePowerups(seconds, false); }
		/// <summary>
		/// With power-ups off nothing is added, even when forceAdd is set, so the null powerupTimer
		/// is never touched.
		/// </summary>
		protected void handlePowerups(double seconds, bool forceAdd)
		{
			// only add power-ups if they're turned on
			if (Globals.get().CurrentGameInfo.CurrentGameSettings.getPowerupFrequency() != PowerupFrequency.None)
			{
				// force add powerup (used for Pro Tip 2 tutorial)
				if (forceAdd)
				{
					Globals.get().WorldInfo.CurrentWorld.addRandomPowerupContainer();
					return;
				}

				// Insane mode feeds the timer double the elapsed time, so containers arrive about
				// twice as often.
				double buffedSeconds = seconds;
				if (Globals.get().CurrentGameInfo.CurrentGameSettings.HasInsaneMode)
					buffedSeconds *= 2;

				// The timer may report more than one container in a long frame, and each is added.
				int numPowerupsToAdd = this.powerupTimer.numParticlesToEmit(buffedSeconds);
				for (int i = 0; i < numPowerupsToAdd; i++)
					// add a random powerup container into the world
					Globals.get().WorldInfo.CurrentWorld.addRandomPowerupContainer();
			}
		}
	}
}
