/*
 * Plays named sound effects from MediaStore with a volume and a stereo pan taken from a screen x
 * position. The shorter overloads fill in the settings volume or a centred position of (720, 0),
 * which pans to 0, and all of them end in the four-argument form.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace InsaneGame4.ContentManagement
{
    public class SoundManager
    {
        public static void Initialise()
        {
            // Sets the XNA global volume, which scales every SoundEffect played, so per-call
            // volumes act as fractions of 0.2.
            SoundEffect.MasterVolume = 0.2f;
        }

        public static void playSound(string name)
        {
            playSound(name, Globals.get().GeneralGameSettings.getSoundVolume(), new Vector2(720, 0));
        }

        public static void playSound(string name, float volume)
        {
            playSound(name, volume, new Vector2(720, 0));
        }

        public static void playSound(string name, Vector2 position)
        {
            playSound(name, Globals.get().GeneralGameSettings.getSoundVolume(), position);
        }

        public static void playSound(string name, float volume, Vector2 position)
        {
            SoundEffect effect = MediaStore.getSound(name);
            // When MediaStore returns no sound, the call plays nothing.
            if (effect == null)
            {
                return;
            }

            // Pan maps x 0 to 1440 onto -1 to 1, e.g. x = 360 gives -0.5; positions outside that
            // range pan fully to one side.
            float effectPan = position.X - 720;
            effectPan /= 720;

            effect.Play(volume, 0, MathHelper.Clamp(effectPan, -1, 1));
        }
    }
}
