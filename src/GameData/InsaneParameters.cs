/*
 * Holds global screen-effect values (rotation, scale, translation, motion blur, camera shake,
 * colour tint and sprite flipping) that other code reads when rendering. applyControls rebuilds
 * the transform values from every controller on each call. update advances the time-based effects:
 * the shake amplitude decays and each tint channel eases toward its target. reset restores every
 * value to neutral, and a controller's Back button also triggers it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InsaneGame4.Input;

namespace InsaneGame4.GameData
{
	/// <summary>
	/// Model everything that happens in the game, uses Controllers model
	///
	/// Also handles global effects, such as camera shake etc
	///
	/// </summary>
	public class InsaneParameters
	{
		private const float defaultMotionBlur = 0.75f;
		
		private const int RED = 0;
		private const int GREEN = 1;
		private const int BLUE = 2;
		
		private float motionBlur;
		
		public float MotionBlur
		{
			get { return motionBlur; }
			set { motionBlur = value; }
		}
		
		private float rotation;
		
		public float Rotation
		{
			get { return rotation; }
		}
		
		private float scale;
		
		public float Scale
		{
			get { return scale; }
		}
		
		private Vector2 translation;
		
		public Vector2 Translation
		{
			get { return translation; }
		}

		
		/// <summary>
		/// Accumulates total elapsed seconds and returns to zero only in reset. It sets the phase
		/// of the shake, while cameraShakeTarget sets its size.
		/// </summary>
		private double cameraShakeTimer;
		
		private float cameraShakeTarget;
		
		public Vector2 CameraShake
		{
			get
			{
				// Horizontal-only shake that oscillates 15 times per second with amplitude
				// cameraShakeTarget; it is zero once the amplitude has decayed.
				return new Vector2((float)Math.Sin(cameraShakeTimer * MathHelper.TwoPi * 15.0) * cameraShakeTarget, 0.0f);
			}
		}
		
		public float CameraShakeTarget
		{
			get { return cameraShakeTarget; }
			set { cameraShakeTarget = value; }
		}
		
		private float[] colourTint;
		
		private float[] colourTintTarget;
		
		public float RedTint
		{
			get { return colourTint[RED]; }
		}
		
		public float GreenTint
		{
			get { return colourTint[GREEN]; }
		}
		
		public float BlueTint
		{
			get { return colourTint[BLUE]; }
		}
		
		public Color Tint
		{
			// Only 20% of the tint is blended into white, so a pure red target yields roughly
			// (255, 204, 204) rather than full red.
			get { return Color.Lerp(Color.White, new Color(colourTint[RED], colourTint[GREEN], colourTint[BLUE]),
				0.2f); }
		}
		
		private SpriteEffects bonusEffects;
		
		public SpriteEffects BonusEffects
		{
			get { return bonusEffects; }
		}
		
		public InsaneParameters()
		{
			// Both arrays must exist before reset writes into them.
			colourTint = new float[3];
			colourTintTarget = new float[3];
			
			reset();
		}
		
		public void reset()
		{
			motionBlur = defaultMotionBlur;
			rotation = 0.0f;
			scale = 1.0f;
			translation = Vector2.Zero;
			cameraShakeTimer = 0.0;
			cameraShakeTarget = 0.0f;
			for (int i = 0; i < 3; i++)
			{
				colourTint[i] = 1.0f;
				colourTintTarget[i] = 1.0f;
			}
			bonusEffects = SpriteEffects.None;
		}
		
		public void shakeCamera()
		{
			// update decays this by 30 per second, so a shake fades out in two thirds of a second.
			cameraShakeTarget = 20.0f;
		}
		
		public void update(double seconds)
		{
			cameraShakeTimer += seconds;
			if (cameraShakeTarget > 0.0f)
			{
				cameraShakeTarget -= (float)seconds * 30.0f;
				if (cameraShakeTarget < 0.0f)
				{
					cameraShakeTarget = 0.0f;
				}
			}

			// Each channel moves toward its target by one unit per second and stops at the target,
			// so switching from white to green drops red and blue from 1 to 0 over one second.
			for (int i = 0; i < 3; i++)
			{
				if (colourTint[i] < colourTintTarget[i])
				{
					colourTint[i] = (float)Math.Min(colourTint[i] + seconds, colourTintTarget[i]);
				}
				else if (colourTint[i] > colourTintTarget[i])
				{
					colourTint[i] = (float)Math.Max(colourTint[i] - seconds, colourTintTarget[i]);
				}
			}
		}

		public void applyControls(List<Controller> controllers)
		{
			// Copies the list so both overloads share one implementation.
			Controller[] arr = new Controller[controllers.Count];
			for (int i = 0; i < controllers.Count; i++)
			{
				arr[i] = controllers[i];
			}
			applyControls(arr);
		}
		
		public void applyControls(Controller[] controllers)
		{
			// These are rebuilt from neutral on each call, so they follow the current stick
			// positions rather than accumulating across frames, and contributions from several
			// controllers add together.
			rotation = 0.0f;
			scale = 1.0f;
			translation = Vector2.Zero;
			motionBlur = defaultMotionBlur;
			Globals.get().CurrentRoundInfo.ReloadRateMultiplier = 1.0f;

			for (int i = 0; i < controllers.Length; i++)
			{
				Controller controller = controllers[i];

				if (controller.Back.JustPressed)
				{
					// This also wipes contributions already summed from earlier controllers in
					// this call, and the controller that pressed Back adds nothing itself.
					reset();
				}
				else
				{
					rotation += controller.RightStick.X * 0.4f;
					// Pulling down shrinks three times faster than pushing up grows: full up gives
					// 1.1 and full down gives 0.7.
					if (controller.RightStick.Y >= 0.0f)
					{
						scale += controller.RightStick.Y * 0.1f;
					}
					else
					{
						scale += controller.RightStick.Y * 0.3f;
					}
					// Y is negated so pushing the stick up moves the view up on screen; full tilt
					// shifts it 50 pixels.
					translation += controller.LeftStick * new Vector2(1.0f, -1.0f) * 50.0f;
					// Per controller this ranges from 0.5 with the left trigger fully held to 1.0
					// with the right trigger fully held.
					motionBlur += (controller.RightTrigger - controller.LeftTrigger) * 0.25f;
					
					if (controller.DPadRight.JustPressed)
					{
						bonusEffects = SpriteEffects.FlipHorizontally;
					}
					if (controller.DPadUp.JustPressed)
					{
						bonusEffects = SpriteEffects.FlipVertically;
					}
					// This is checked after the flips, so it overrides a flip pressed in the same
					// frame.
					if (controller.DPadLeft.JustPressed || controller.DPadDown.JustPressed)
					{
						bonusEffects = SpriteEffects.None;
					}

					if (controller.A.JustPressed)
					{
						colourTintTarget[RED] = 0.0f;
						colourTintTarget[GREEN] = 1.0f;
						colourTintTarget[BLUE] = 0.0f;
					}
					if (controller.B.JustPressed)
					{
						colourTintTarget[RED] = 1.0f;
						colourTintTarget[GREEN] = 0.0f;
						colourTintTarget[BLUE] = 0.0f;
					}
					if (controller.X.JustPressed)
					{
						colourTintTarget[RED] = 0.0f;
						colourTintTarget[GREEN] = 0.0f;
						colourTintTarget[BLUE] = 1.0f;
					}
					if (controller.Y.JustPressed)
					{
						// Y is checked last, so it wins over other face buttons pressed in the
						// same frame and restores an untinted target.
						colourTintTarget[RED] = 1.0f;
						colourTintTarget[GREEN] = 1.0f;
						colourTintTarget[BLUE] = 1.0f;
					}
					
					if (controller.RightButton.Pressed)
					{
						// The effect is multiplicative across controllers: two held right buttons
						// give 4, and one right plus one left cancel back to 1.
						Globals.get().CurrentRoundInfo.ReloadRateMultiplier *= 2.0f;
					}
					if (controller.LeftButton.Pressed)
					{
						Globals.get().CurrentRoundInfo.ReloadRateMultiplier *= 0.5f;
					}
				}
			}
		}
	}
}
