/*
 * A capture zone that fades in over three seconds and rescans alive ships on every update. One
 * ship inside the 64-unit radius counts a five-second timer down. A second ship makes the hill
 * contested and freezes the timer, unless multiple capture is allowed, in which case the closest
 * ship holds it. An empty hill recovers at twice the countdown rate. When the timer runs out,
 * destroy ends the hill, shakes the camera and throws particles; unless multiple capture is
 * allowed, it also destroys every other alive ship and records the hill as their cause of death.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using InsaneGame4.WorldObjects;
using InsaneGame4.GameData;
using InsaneGame4.ContentManagement;

namespace InsaneGame4.WorldObjects
{
	public class Hill : Body
	{
		
		private float radius;
		private float radiusSqrd;
		private double countDownTimer;
		private double maxCountDown;
		private HillCaptureType capturing;
		private int capturingPlayer;
		private bool justChangedState;
		private bool disabled;
		private float scaleSize = 1.0f;
		
		private double appearTimer;
		
		private bool allowMultipleCapture;
		
		public float NormalisedCountDown
		{
			// This is 0 with the timer full and 1 when it reaches zero; for example, 3.5 seconds
			// left of 5 gives 0.3.
			get { return (float)((maxCountDown - countDownTimer) / maxCountDown); }
		}
		
		protected Vector2 textureCentrepoint2;
		protected Texture2D texture2;
		private String textureName2;
		public String TextureName2
		{
			get { return textureName2; }
			set
			{
				textureName2 = value;
				texture2 = MediaStore.getTexture2D(textureName2);
				textureCentrepoint2 = Util.textureCentre(texture2);
			}
		}
		
		
		public Hill(Vector2 initialPosition, World inWorld)
			: base(initialPosition, Vector2.Zero, 0.0f, inWorld)
		{
			TextureName = "hill1";
			TextureName2 = "hill2";
			capturingPlayer = -1;
			capturing = HillCaptureType.NotBeingCaptured;
			radius = 64.0f;
			radiusSqrd = radius * radius;
			maxCountDown = 5.0;
			countDownTimer = maxCountDown;
			// Scale needed to make the texture span the capture diameter.
			scaleSize = radius * 2.0f / texture.Width;
		}
		
		
		public override void update(double seconds)
		{
			if (appearTimer < 3.0)
			{
				appearTimer += seconds;
				if (appearTimer > 3.0)
				{
					appearTimer = 3.0;
				}
			}
			
			//counti down - if there is a ship within the radius, it will count down.
			HillCaptureType oldCaptureType = capturing;
			// Capture state is rebuilt from scratch every frame; the previous value is kept only
			// to detect a change.
			capturing = HillCaptureType.NotBeingCaptured;
			capturingPlayer = -1;
			justChangedState = false;
			
			float closestSoFar = float.MaxValue;

			if (!disabled)
			{
				for (int i = 0; i < world.Ships.Count; i++)
				{
					Ship ship = (Ship)world.Ships[i];
					if (ship.IsAlive)
					{
						// Squared distances avoid a square root; a 64 radius compares against
						// 4096.
						float distanceSqrd = Vector2.DistanceSquared(ship.Position, this.pos);
						if (distanceSqrd < radiusSqrd)
						{
							if (capturing == HillCaptureType.NotBeingCaptured)
							{
								capturing = HillCaptureType.BeingCaptured;
								capturingPlayer = ship.ShipIndex;
								closestSoFar = distanceSqrd;
							}
							else if (capturing == HillCaptureType.BeingCaptured)
							{
								//if we're not allowed to capture hills by multiple players then fail
								if (!allowMultipleCapture)
								{
									// Once the hill is contested, later ships change nothing, and
									// capturingPlayer stays the first ship found.
									capturing = HillCaptureType.TooManyPlayers;
								}
								else
								{
									//otherwise the player closest gets to capture the hill
									if (distanceSqrd < closestSoFar)
									{
										capturingPlayer = ship.ShipIndex;
										closestSoFar = distanceSqrd;
									}
								}
							}
						}
					}
				}
			}

			if (capturing == HillCaptureType.BeingCaptured)
			{
				double oldCountDown = countDownTimer;
				countDownTimer -= seconds;

				if (countDownTimer <= 0.0)
				{
					destroy();
				}

				// Truncation detects crossing a whole second, for example 3.02 down to 2.98, which
				// is also when the displayed number changes.
				if ((int)countDownTimer != (int)oldCountDown)
				{
					justChangedState = true;
				}
			}
			else if (capturing == HillCaptureType.NotBeingCaptured)
			{
				// The timer recovers at twice the countdown rate, so a hill left after 2 seconds
				// of capture is back to full 1 second later.
				countDownTimer += seconds * 2.0;
				if (countDownTimer > maxCountDown)
				{
					countDownTimer = maxCountDown;
				}
			}

			//other wise no change
			if (oldCaptureType != capturing)
			{
				justChangedState = true;
			}
		}

		public override void draw(SpriteBatch spriteBatch)
		{
			Color colour1 = Color.White;
			Color colour2 = Color.White;
			if (appearTimer >= 3.0)//that's when we create it
			{
				switch (capturing)
				{
					case HillCaptureType.BeingCaptured:
						colour2 = Globals.get().ShipInfo.getShipColour(capturingPlayer);
						if (countDownTimer <= 2.0)
						{
							// With under two seconds left, the outer layer pulses between
							// transparent and opaque at 4 Hz instead of 2 Hz.
							colour1 = Color.White * (float)((Math.Sin(countDownTimer * Math.PI * 8.0) + 1.0) * 0.5);
						}
						else
						{
							colour1 = Color.White * (float)((Math.Sin(countDownTimer * Math.PI * 4.0) + 1.0) * 0.5);
						}
						break;
					case HillCaptureType.TooManyPlayers:
						colour2 = Color.Gray;
						break;
					default:
						break;
				}

				// The angle is countDownTimer / maxCountDown times 30 degrees, with the two layers
				// turning in opposite directions, so they close to 0 degrees as capture completes.
				spriteBatch.Draw(texture, pos, null, colour1, (float)(1.0 - NormalisedCountDown) * MathHelper.ToRadians(30.0f),
					textureCentrepoint, 1.0f, SpriteEffects.None, 1.0f);
				spriteBatch.Draw(texture2, pos, null, colour2, (float)(1.0 - NormalisedCountDown) * MathHelper.ToRadians(- 30.0f),
					textureCentrepoint2, 1.0f, SpriteEffects.None, 1.0f);
			}
			else
			{
				// During the first second the hill fades in while shrinking from double size and
				// turning to 30 degrees, the same angle the captured-state drawing uses with a
				// full timer. From second 1 to 3 it flickers through four brightness cycles.
				float ycolour = (float)Util.makeTimerBetween0and1(appearTimer, 0.0, 1.0) *
					(float)(Math.Cos(Util.makeTimerBetween0and1(appearTimer, 1.0, 3.0) * MathHelper.TwoPi * 4.0) * 0.5 + 0.5);
				float fcolour = (float)Util.makeTimerBetween0and1(appearTimer, 0.0, 1.0) *
					(float)(Math.Cos(Util.makeTimerBetween0and1(appearTimer, 1.0, 3.0) * MathHelper.TwoPi * 4.0) * 0.5 + 0.5);
				float thescale = 1.0f - (float)Util.makeTimerBetween0and1(appearTimer, 0.0, 1.0);
				float rot = (float)Util.makeTimerBetween0and1(appearTimer, 0.0, 1.0);

				spriteBatch.Draw(texture, pos, null, colour1 * ycolour, rot * MathHelper.ToRadians(30.0f),
					textureCentrepoint, 1.0f + thescale, SpriteEffects.None, 1.0f);
				spriteBatch.Draw(texture2, pos, null, colour2 * fcolour, rot * MathHelper.ToRadians(- 30.0f),
					textureCentrepoint2, 1.0f + thescale, SpriteEffects.None, 1.0f);

			}

			if (disabled)
			{ 
				spriteBatch.Draw(MediaStore.getTexture2D("hillNoAccess"), pos, null, Color.White, 0.0f,
					new Vector2(PixelRadius, PixelRadius), 1.0f, SpriteEffects.None, 1.0f);
			}

			if (capturing != HillCaptureType.NotBeingCaptured)
			{
				SpriteFont font = MediaStore.getFont("bigfont");
				// The number rounds up for display, so 4.3 shows "5" and 0.2 shows "1". It is also
				// shown while the hill is contested and the timer is frozen.
				string countDown = ((int)(countDownTimer + 1.0)).ToString();
				
				
				// Each number is drawn twice, as a black copy offset by 2 pixels under the white
				// one to act as a shadow, both above and below the hill.
				spriteBatch.DrawString(font, countDown, this.pos + new Vector2(0,-pixelRadius*1.5f)+ new Vector2(2,2), Color.Black, 0, font.MeasureString(countDown) * 0.5f,
					1.0f, SpriteEffects.None, 0.0f);
				
				spriteBatch.DrawString(font, countDown, this.pos + new Vector2(0,-pixelRadius*1.5f), Color.White, 0, font.MeasureString(countDown) * 0.5f,
					1.0f, SpriteEffects.None, 0.0f);
				
				
				spriteBatch.DrawString(font, countDown, this.pos + new Vector2(0,pixelRadius*1.5f)+ new Vector2(2,2), Color.Black, 0, font.MeasureString(countDown) * 0.5f,
					1.0f, SpriteEffects.None, 0.0f);
				
				spriteBatch.DrawString(font, countDown, this.pos + new Vector2(0,pixelRadius*1.5f) , Color.White, 0, font.MeasureString(countDown) * 0.5f,
					1.0f, SpriteEffects.None, 0.0f);
			}
		}

		public override void drawSimulation(SpriteBatch spriteBatch)
		{
			// The faint overlays appear only in frames that update flagged.
			if (justChangedState)
			{
				spriteBatch.Draw(texture, pos, null, Color.White * 0.3f, 0.0f,
					textureCentrepoint, 1.0f, SpriteEffects.None, 1.0f);
				spriteBatch.Draw(texture, pos, null, Color.White * 0.3f,
					MathHelper.ToRadians(60.0f), textureCentrepoint, 1.0f, SpriteEffects.None, 1.0f);
			}
		}
		
		public override void destroy()
		{
			this.isAlive = false;
			
			//if we're not allowing multiple captures then kill all the others
			if (!allowMultipleCapture)
			{
				for (int i = 0; i < world.Ships.Count; i++)
				{
					Ship ship = (Ship)world.Ships[i];
					// The capturing ship is spared. For each other ship, the player data records
					// the hill and the capturer as the cause of death.
					if (ship.IsAlive && ship.ShipIndex != capturingPlayer)
					{
						ship.destroy();
						Globals.get().CurrentRoundInfo.getPlayerData(ship.PlayerDataIndex).KilledMethod = KillMethod.Hill;
						Globals.get().CurrentRoundInfo.getPlayerData(ship.PlayerDataIndex).KilledBy = capturingPlayer;
					}
				}
			}
			
			Globals.get().InsaneParameters.shakeCamera();
			for (int i = 0; i < 300; i++)
			{
				double angleOffset = (Math.PI * 2.0) / 6.0;
				// The random angle falls within a 60-degree span offset by whole multiples of 120
				// degrees, so the particles leave in separate wedges.
				double angle = Util.getRandomDouble(angleOffset) + (Util.getRandomInt(3) + 1) * angleOffset * 2.0;
				float magnitude = Util.getRandomFloat(300.0f) + 100.0f;
				Vector2 dir = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
				// Each particle starts at 90% of the pixel radius and flies outward at 100 units
				// per second plus a random extra amount up to 300.
				Vector2 from = this.pos + dir * pixelRadius * 0.9f;
				Vector2 vel = dir * magnitude;

				world.createParticles(1, from, vel, 0, Color.White, 2.0);
			}
			SoundManager.playSound("explosion", this.pos);

			SoundManager.playSound("gate", this.pos);
        }
		public override void collide(Body otherObject)
		{
			
		}
	}
}
