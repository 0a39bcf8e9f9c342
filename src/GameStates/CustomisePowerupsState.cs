/*
 * Menu screen for editing one custom powerup slot: a frequency row and six per-powerup rows, each
 * powerup row shown beside its icon. The option classes forward every read and change to
 * GeneralGameSettings, keyed by the slot and the powerup, so they hold no value of their own.
 * While the transition is active, update feeds each controller to the menu. It also emits random
 * coloured particle bursts into the current world and steps only its particles. draw dims the
 * screen, draws the menu and text, and fades each icon in, halving its opacity when that powerup's
 * value index is 0.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InsaneGame4.ContentManagement;
using InsaneGame4.Input;
using InsaneGame4.Menu;
using InsaneGame4.Transition;
using InsaneGame4.WorldObjects;

namespace InsaneGame4.GameStates
{
	public class CustomisePowerupsState : GameState
	{
		private MenuBox menu;
		
		private MenuTextBox title;
		
		private MenuTextBox bBack;
		
		private PowerupContainer[] powerupContainers;
		
		private ParticleTimer particleTimer;
		
		public override String Name()
		{
			return "CustomisePowerupsState";
		}
		
		public CustomisePowerupsState(int customSlot)
		{
			blockDraw = false;
			blockUpdate = true;
			transitionTimer = new TransitionTimer(0.4);
			menu = new MenuBox();
			
			// Row 0 is the frequency option and the powerup rows follow at indices 1 to 6; the
			// icon placement and the draw loop rely on this order.
			menu.addOption(new CustomTotalPowerupOption("Powerups appear", doNothing, customSlot));
			menu.addOption(new CustomPowerupOption(PowerupContainer.getName(PowerupType.DoubleFireRate), doNothing, customSlot, PowerupType.DoubleFireRate));
			menu.addOption(new CustomPowerupOption(PowerupContainer.getName(PowerupType.Drill), doNothing, customSlot, PowerupType.Drill));
			menu.addOption(new CustomPowerupOption(PowerupContainer.getName(PowerupType.Laser), doNothing, customSlot, PowerupType.Laser));
			menu.addOption(new CustomPowerupOption(PowerupContainer.getName(PowerupType.Shotgun), doNothing, customSlot, PowerupType.Shotgun));
			menu.addOption(new CustomPowerupOption(PowerupContainer.getName(PowerupType.TimeSlow), doNothing, customSlot, PowerupType.TimeSlow));
			menu.addOption(new CustomPowerupOption(PowerupContainer.getName(PowerupType.TouchKill), doNothing, customSlot, PowerupType.TouchKill));
			
			// Layout must run before the option positions are read for the icons.
			menu.layout(new Vector2(100,100));
			
			menu.setCurrentOption(0);

			powerupContainers = new PowerupContainer[6];
			Vector2 offset = new Vector2(400, 0);
			// Each icon sits 400 pixels to the right of its menu row, so container i matches
			// option i + 1.
			powerupContainers[0] = new PowerupContainer(menu.getOption(1).Position + offset, Vector2.Zero,
				PowerupType.DoubleFireRate, Globals.get().WorldInfo.CurrentWorld);
			powerupContainers[1] = new PowerupContainer(menu.getOption(2).Position + offset, Vector2.Zero,
				PowerupType.Drill, Globals.get().WorldInfo.CurrentWorld);
			powerupContainers[2] = new PowerupContainer(menu.getOption(3).Position + offset, Vector2.Zero,
				PowerupType.Laser, Globals.get().WorldInfo.CurrentWorld);
			powerupContainers[3] = new PowerupContainer(menu.getOption(4).Position + offset, Vector2.Zero,
				PowerupType.Shotgun, Globals.get().WorldInfo.CurrentWorld);
			powerupContainers[4] = new PowerupContainer(menu.getOption(5).Position + offset, Vector2.Zero,
				PowerupType.TimeSlow, Globals.get().WorldInfo.CurrentWorld);
			powerupContainers[5] = new PowerupContainer(menu.getOption(6).Position + offset, Vector2.Zero,
				PowerupType.TouchKill, Globals.get().WorldInfo.CurrentWorld);
			
			// The slot is shown one-based, so slot 0 is titled "Custom powerups 1". Slots 0 to 2
			// get red, yellow and lime; any other slot stays white.
			String titleString = String.Format("Custom powerups {0}", customSlot + 1);
			Color titleColour = Color.White;
			switch (customSlot)
			{
				case 0:
					titleColour = Color.Red;
					break;
				case 1:
					titleColour = Color.Yellow;
					break;
				case 2:
					titleColour = Color.Lime;
					break;
				default:
					break;
			}
			title = new MenuTextBox(new Vector2(900, 200), titleString, Vector2.Zero, titleColour,
				"bigfont", 0);
			
			bBack = new MenuTextBox(new Vector2(930, 614), "#pic:B_button# Go back", Vector2.Zero, Color.Gray,
				"font", 0);
			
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
			
			// Input is ignored until the transition reaches its active state.
			if (CurrentTransitionState == TransitionState.Active)
			{
				for (int i = 0; i < Globals.get().Controllers.Length; i++)
				{
					XboxController controller = Globals.get().Controllers[i];
					
					// A returned state is passed up at once, which skips the remaining controllers
					// and this frame's animation updates.
					GameState retVal = menu.control(controller);
					if (retVal != null)
					{
						return retVal;
					}
					
					if (controller.B.JustPressed)
					{
						destroy();
					}
				}
			}

			menu.update(seconds);
			title.update(seconds);
			bBack.update(seconds);
			
			// With delays of 0.1 to 0.3 seconds this gives one burst of 10 particles every 0.1 to
			// 0.3 seconds, each at a random spot in the world.
			int particlesToEmit = particleTimer.numParticlesToEmit(seconds);
			for (int i = 0; i < particlesToEmit; i++)
			{
				Globals.get().WorldInfo.CurrentWorld.createParticles(10,
					Globals.get().WorldInfo.getRandomVectorWithinWorld(), Vector2.Zero,
					300.0f, Util.getRandomColour(), 3.0);
			}
			// Only particles are advanced, so the world behind the menu stays still while the
			// bursts animate.
			Globals.get().WorldInfo.CurrentWorld.updateParticlesOnly(seconds);
			// Null tells the caller that no new state was produced this frame.
			return null;
		}
		
		public override void draw(SpriteBatch spriteBatch)
		{
			// Full-screen black overlay that reaches at most 20% opacity as the normalised
			// transition timer approaches 1.
			spriteBatch.Draw(MediaStore.getTexture2D("lineblank"), new Rectangle(0, 0, 1280, 720), null,
					Color.Black * (float)transitionTimer.NormalisedTransitionTimer * 0.2f, 0.0f,
					Vector2.Zero, SpriteEffects.None, 1.0f);

			menu.draw(spriteBatch);
			title.draw(spriteBatch);
			bBack.draw(spriteBatch);
			for (int i = 0; i < powerupContainers.Length; i++)
			{
				float ptrans = 1.0f;
				
				// Container i belongs to option i + 1 because row 0 is the frequency option.
				if (((CustomPowerupOption)menu.getOption(i+1)).getCurrentValueIndex() == 0)
				{
					ptrans = 0.5f;
				}
				
				// The icon fade is driven by the 0.5 to 1.0 span of the transition timer, so icons
				// appear after the overlay has started darkening.
				powerupContainers[i].draw(spriteBatch, ptrans * (float)Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer,
					0.5, 1.0));
			}
		}

		public override void drawSimulation(SpriteBatch spriteBatch)
		{

		}
	}
	
	class CustomTotalPowerupOption : MenuOptionWithValues
	{
		private int customSlot;
		
		public CustomTotalPowerupOption(string title, MenuCallback callback, int customSlot) : base(title, callback)
		{
			this.customSlot = customSlot;
		}
		
		public override IncrementChange increment()
		{
			// The settings object decides the new value and the resulting change; the option only
			// supplies its slot.
			return Globals.get().GeneralGameSettings.incrementCustomPowerupFrequency(customSlot);
		}
		public override IncrementChange decrement()
		{
			return Globals.get().GeneralGameSettings.decrementCustomPowerupFrequency(customSlot);
		}
		public override string[] getValues()
		{
			return Globals.get().GeneralGameSettings.getCustomPowerupFrequencyStrings();
		}
		public override int getCurrentValueIndex()
		{
			return Globals.get().GeneralGameSettings.getCustomPowerupFrequencyIndex(customSlot);
		}
	}
	
	class CustomPowerupOption : MenuOptionWithValues
	{
		private int customSlot;
		private PowerupType powerup;
		
		public CustomPowerupOption(string title, MenuCallback callback, int customSlot, PowerupType powerup) : base(title, callback)
		{
			this.customSlot = customSlot;
			this.powerup = powerup;
		}
		
		public override IncrementChange increment()
		{
			return Globals.get().GeneralGameSettings.incrementCustomPowerupEnabled(customSlot, powerup);
		}
		public override IncrementChange decrement()
		{
			return Globals.get().GeneralGameSettings.decrementCustomPowerupEnabled(customSlot, powerup);
		}
		public override string[] getValues()
		{
			return Globals.get().GeneralGameSettings.getCustomPowerupEnabledStrings();
		}
		public override int getCurrentValueIndex()
		{
			// The value is read back from settings on every call, so the row always shows the
			// stored setting.
			return Globals.get().GeneralGameSettings.getCustomPowerupEnabledIndex(customSlot, powerup);
		}
	}
}
