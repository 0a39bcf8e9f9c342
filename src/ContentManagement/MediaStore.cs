namespace InsaneGame4.ContentManagement
{
    using System.Collections.Generic;

    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Media;

    /// <summary>
    /// Handles holds references to instances of XNA media, graphs
    /// audio.
    /// 
    /// Could just hold reference direct all these things, MediaStore aims is to take complexity out of main, and to
    /// keep the database of all the media objects.
    /// 
    /// No need for MediaStore to be instance as only one copy of all the media.
    /// </summary>
    public class MediaStore
    {
        /// <summary>
        /// Keys compare with the default ordinal, case-sensitive string comparer, so "Player" and
        /// "player" are separate entries.
        /// </summary>
        private static Dictionary<string, Effect> effects;

        private static Dictionary<string, Texture2D> textures;

        /// <summary>
        /// Probably won't need this for original version of game, but might well be handy in
        /// the future.
        /// </summary>
        private static Dictionary<string, RenderTarget2D> renderTargets;

        private static Dictionary<string, SpriteFont> fonts;

        private static Dictionary<string, SoundEffect> sounds;

        private static Dictionary<string, Song> music;

        #region methods

        /// <summary>
        /// prepares data store
        /// </summary>
        public static void initialise()
        {
            // Every other method dereferences these dictionaries, so initialise must run before
            // any add or get, or a NullReferenceException follows. Calling it again drops every
            // stored reference without disposing the graphics or audio objects.
            effects = new Dictionary<string, Effect>();
            textures = new Dictionary<string, Texture2D>();
            renderTargets = new Dictionary<string, RenderTarget2D>();
            fonts = new Dictionary<string, SpriteFont>();
            sounds = new Dictionary<string, SoundEffect>();
            music = new Dictionary<string, Song>();
        }

        /// <summary>
        /// adds texture to MediaStore, throws exception if name is duplicate or null
        /// </summary>
        /// <param name="name">name to refer to texture by</param>
        /// <param name="t2">texture being stored</param>
        public static void addTexture2D(string name, Texture2D t2)
        {
            // this will throw exception if name is duplicate, is what we want
            textures.Add(name, t2);
        }

        /// <summary>
        /// adds Rendertarget to MediaStore, throws exception if name is duplicate or null
        /// </summary>
        /// <param name="name">name to refer to render target by</param>
        /// <param name="rt">render target being stored</param>
        public static void addRenderTarget2D(string name, RenderTarget2D rt)
        {
            // this will throw exception if name is duplicate, is what we want
            renderTargets.Add(name, rt);
        }

        /// <summary>
        /// Returns null when the name is not stored; a null name throws from ContainsKey instead.
        /// </summary>
        public static RenderTarget2D getRenderTarget2D(string name)
        {
            if (renderTargets.ContainsKey(name))
            {
                return renderTargets[name];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Cycles three slots: oldest takes current's buffer, current takes newest's, newest takes
        /// the old oldest's. All three must exist or the indexer throws before anything changes.
        /// </summary>
        public static void rotateRenderTargets(string oldest, string current, string newest)
        {
            // All three reads happen before any write, so a name passed twice still ends up
            // holding one of the original buffers rather than a half-rotated mix.
            RenderTarget2D oldestRT = renderTargets[oldest];
            RenderTarget2D currentRT = renderTargets[current];
            RenderTarget2D newestRT = renderTargets[newest];
            renderTargets[oldest] = currentRT;
            renderTargets[current] = newestRT;
            renderTargets[newest] = oldestRT;
        }        

        /// <summary>
        /// allows texture at the key to be replaced by another asset, adds it if given name refers to inexistant asset
        /// </summary>
        /// <param name="name">name of texture to set</param>
        /// <param name="t">texture to be set </param>
        public static void setTexture2D(string name, Texture2D t)
        {
            // The indexer overwrites an existing entry or adds a new one, so unlike addTexture2D
            // this never throws on a duplicate name; a null name still throws.
            textures[name] = t;
        }

        /// <summary>
        /// gets texture from datastore. throws exception if user has not loaded texture
        /// </summary>
        /// <param name="name">name of texture to return</param>
        /// <returns>Texture2D which user asked for</returns>
        public static Texture2D getTexture2D(string name)
        {
            if (textures.ContainsKey(name))
            {
                return textures[name];
            }

            // Textures are the only lookup that throws on a missing name; every other getter here
            // returns null, so callers of those must check.
            throw new System.Exception("hadn't loaded texture: " + name); 
        }

        /// <summary>
        /// Silently does nothing if either name is missing, unlike getTexture2D which throws.
        /// Swapping a name with itself leaves it unchanged.
        /// </summary>
        public static void swapTexture2Ds(string name, string othername)
        {
            if(textures.ContainsKey(name) && textures.ContainsKey(othername))
            {
                Texture2D tmp = textures[name];
                Texture2D other = textures[othername];
                textures[name] = other;
                textures[othername] = tmp;
            }
        }

        /// <summary>
        /// adds effect to store
        /// </summary>
        /// <param name="name">name of effect to add, must be unique</param>
        /// <param name="e">reference to effect</param>
        public static void addEffect(string name, Effect e)
        {
            // throws exception if key already exists, that is what we want.
            effects.Add(name, e);           
        }

        /// <summary>
        /// returns effect user requested, return null if not there
        /// </summary>
        /// <param name="name">name of effect</param>
        public static Effect getEffect(string name)
        {
            if (effects.ContainsKey(name))
            {
                return effects[name];
            }
            else
            {
                return null;
            }


        }

        /// <summary>
        /// adds font to data store
        /// </summary>
        /// <param name="name">name of font</param>
        /// <param name="sf">font object to be stored</param>
        public static void addFont(string name, SpriteFont sf)
        {
            // Throws if the name already holds a font or is null, the same as the other add
            // methods.
            fonts.Add(name, sf);
        }

        /// <summary>
        /// returns font asked for, returns null if not found.
        /// </summary>
        public static SpriteFont getFont(string name)
        {
            if(fonts.ContainsKey(name))
            {
                return fonts[name];
            }
            return null; 
        }

        /// <summary>
        /// adds sound to datastore
        /// </summary>
        /// <param name="name">name of sound, should be unique</param>
        /// <param name="sound">reference to the object</param>
        public static void addSound(string name, SoundEffect sound)
        {
            sounds.Add(name, sound);
        }

        /// <summary>
        /// gets sound corresponding to given name, returns null if not found.
        /// </summary>
        /// <param name="name">name of sound to retrieve</param>
        /// <returns>object referencing sound asked for.</returns>
        public static SoundEffect getSound(string name)
        {
            if (sounds.ContainsKey(name))
            {
                return sounds[name];
            }
            return null; 
        }

        /// <summary>
        /// Throws on a duplicate or null name, like addSound.
        /// </summary>
        public static void addMusic(string name, Song sound)
        {
            music.Add(name, sound);
        }

        /// <summary>
        /// Returns null when no song is stored under the name.
        /// </summary>
        public static Song getMusic(string name)
        {
            if (music.ContainsKey(name))
            {
                return music[name];
            }
            return null;
        }

        #endregion
    }
}
