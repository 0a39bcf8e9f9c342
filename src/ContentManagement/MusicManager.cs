/*
 * Controls background music through the XNA media player: songs loop, and the volume is the
 * product of a per-screen modifier, the player's music-volume setting and a fixed 0.8 factor.
 * Initialise turns on looping and applies the volume. setDesiredVolume stores a new modifier and
 * reapplies the volume at once.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace InsaneGame4.ContentManagement
{
    public class MusicManager
    {
        static float volumeModifier = 1.0f;

        public static float VolumeModifier
        {
            get
            {
                return volumeModifier;
            }
        }

        public static void Initialise()
        {
            MediaPlayer.IsRepeating = true;

            updateVolume();
        }

        public static void startSong(String song)
        {
            MediaPlayer.Play(MediaStore.getMusic(song));
        }

        public static void setDesiredVolume(float vol)
        {
            volumeModifier = vol;

            updateVolume();
        }

        public static void updateVolume()
        {
            // Example: a modifier of 0.5 with a music setting of 1.0 gives 0.5 × 1.0 × 0.8 = 0.4.
            // Call this again whenever the music setting changes, because nothing else recomputes
            // it.
            MediaPlayer.Volume = volumeModifier * Globals.get().GeneralGameSettings.getMusicVolume() * 0.8f;
        }
    }
}
