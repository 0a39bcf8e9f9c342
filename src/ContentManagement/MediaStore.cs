using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using System.Collections;

namespace InsaneGame4.ContentManagement
{
    /// <summary>
    /// Caches loaded content per asset name so each asset goes through the content manager only
    /// once.
    /// </summary>
    public class MediaStore
    {
        private static Hashtable texture2DStore = new Hashtable();
        private static Hashtable fontStore = new Hashtable();
        private static Hashtable soundStore = new Hashtable();
        private static Hashtable songStore = new Hashtable();
        private static Hashtable effectStore = new Hashtable();

        public static Texture2D getTexture2D(string name)
        {
            // A Hashtable returns null for a missing key, which is taken as "not loaded yet".
            Texture2D temp = (Texture2D)texture2DStore[name];
            if (temp == null)
            {
                temp = Globals.get().Content.Load<Texture2D>(name);
                // Add would throw on a duplicate key, but it is only reached after the lookup
                // missed, so each name is stored once.
                texture2DStore.Add(name, temp);
            }
            return temp;
        }

        public static SpriteFont getFont(string name)
        {
            SpriteFont temp = (SpriteFont)fontStore[name];
            if (temp == null)
            {
                temp = Globals.get().Content.Load<SpriteFont>(name);
                fontStore.Add(name, temp);
            }
            return temp;
        }

        public static SoundEffect getSound(string name)
        {
            SoundEffect temp = (SoundEffect)soundStore[name];
            if (temp == null)
            {
                temp = Globals.get().Content.Load<SoundEffect>(name);
                soundStore.Add(name, temp);
            }
            return temp;
        }

        public static Song getSong(string name)
        {
            Song temp = (Song)songStore[name];
            if (temp == null)
            {
                temp = Globals.get().Content.Load<Song>(name);
                songStore.Add(name, temp);
            }
            return temp;
        }

        public static Effect getEffect(string name)
        {
            Effect temp = (Effect)effectStore[name];
            if (temp == null)
            {
                temp = Globals.get().Content.Load<Effect>(name);
                // Effects are shared through this cache, so parameters set by one caller stay set
                // for the next caller of the same name.
                effectStore.Add(name, temp);
            }
            return temp;
        }
    }
}
