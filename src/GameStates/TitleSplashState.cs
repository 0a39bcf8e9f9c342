/*
 * Shows a large animated title and a flashing "Press START!" prompt over the menu world's
 * particles. The constructor gives the game a fresh RoundInfo. Each update destroys the state if
 * any controller has just pressed Start, hands the controllers to InsaneParameters.applyControls,
 * and spawns and advances particles.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using InsaneGame4.GameData;
using InsaneGame4.Terrain;
using InsaneGame4.WorldObjects;
using InsaneGame4.Input;
using InsaneGame4.Transition;
using InsaneGame4.Menu;
using InsaneGame4.ContentManagement;

namespace InsaneGame4.GameStates
{
    public class TitleSplashState : GameState
    {
        private ParticleTimer particleTimer;
        
        private MenuTextBox continuePlaying;
        
        public override string Name()
        {
            return "TitleSplashState";
        }
        
        public TitleSplashState()
        {                       
            blockDraw = false;
            
            transitionTimer = new TransitionTimer(0.4);
            
            particleTimer = new ParticleTimer(0.1, 0.3);
            
            // Replaces the round info in Globals as soon as the splash is built, before any input
            // is read.
            Globals.get().CurrentRoundInfo = new RoundInfo();
            
            continuePlaying = new FlashingMenuTextBox(new Vector2(640, 600), "Press START!", Vector2.Zero, Color.White, "font", 0);
        }

        public override void destroy()
        {
            transitionTimer.destroy();
        
            continuePlaying.destroy();
        }

        public override GameState update(double seconds, bool isTopScreen)
        {
            timer += seconds;
            transitionTimer.update(seconds);
            
             // Any controller can dismiss the splash. The rest of the update still runs in the
             // same frame.
             for (int i = 0; i < Globals.get().Controllers.Length; i++)
            {
                XboxController controller = Globals.get().Controllers[i];
                if(controller.Start.JustPressed)
                {
                    this.destroy();
                }
            } 

            // The controllers are passed to InsaneParameters on every update, whether or not Start
            // was pressed.
            Globals.get().InsaneParameters.applyControls(Globals.get().Controllers);
            int numParticles = particleTimer.numParticlesToEmit(seconds);
            for (int particle = 0; particle < numParticles; particle++)
            {
                Globals.get().WorldInfo.CurrentWorld.createParticles(10, Globals.get().WorldInfo.getRandomVectorWithinWorld(), Vector2.Zero, 300, Util.getRandomColour(), 3);
            }
            Globals.get().WorldInfo.CurrentWorld.updateParticlesOnly(seconds);
            continuePlaying.update(seconds);
            
            return null;
        }

        public override void draw(SpriteBatch spriteBatch)
        {
            SpriteFont bigFont = MediaStore.getFont("bigfont");
            
            // Drawn at (640, 260), the point where MainMenuState's title begins its slide. It has
            // the same swing and waver, plus a constant +1.0 on the scale.
            spriteBatch.DrawString(bigFont, "INSANE GAME", new Vector2(640*2.0f*0.5f, 260*2.0f*0.5f), Util.getRandomColour(), (float)Math.Sin(Globals.get().TotalGameTimer * MathHelper.TwoPi) * MathHelper.PiOver4 * 0.8f, bigFont.MeasureString("INSANE GAME") * 0.5f, 1 + (float)Math.Sin(Globals.get().TotalGameTimer * MathHelper.TwoPi * 0.3f) * 0.4f + 1.0f, SpriteEffects.None, 0);
               
            continuePlaying.draw(spriteBatch);
            
            // Fades in from black during TransitionOn, with alpha equal to 1 minus the normalised
            // timer.
            if (transitionTimer.State == TransitionState.TransitionOn)
            {
                spriteBatch.Draw(MediaStore.getTexture2D("lineblank"), new Rectangle(0, 0, 1280, 720), null, Color.Black * (float)(1-transitionTimer.NormalisedTransitionTimer), 0, Vector2.Zero, SpriteEffects.None, 1);
            }
        }

        public override void drawSimulation(SpriteBatch spriteBatch)
        {
        }
    }
}
