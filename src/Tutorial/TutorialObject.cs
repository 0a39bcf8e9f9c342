/*
 * Holds the data for one tutorial tip: its name, index, type, body text and image names, plus a
 * flag recording whether it has been shown. The flag starts false and changes only through
 * setShown.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using InsaneGame4.WorldObjects;
using InsaneGame4.GameStates;
using Microsoft.Xna.Framework.Graphics;
using InsaneGame4.Menu;

namespace InsaneGame4.Tutorial
{
    public class TutorialObject
    {
        private string name;
        public string Name { get { return name; } }

        private string text;
        public string Text { get { return text; } }

        private List<string> images;
        /// <summary>
        /// Returns the object's own list, so changes to it by a caller are seen here.
        /// </summary>
        public List<string> Images { get { return images; } }

        private bool hasBeenShown;
        public bool HasBeenShown { get { return hasBeenShown; } }

        private TutorialType type;
        public TutorialType Type { get { return type; } }

        private int index;
        public int Index { get { return index; } }

        public TutorialObject(string name, int index, TutorialType type, string text, params string[] images)
        {
            this.name = name;
            this.index = index;
            this.text = text;
            this.type = type;
            this.images = new List<string>();
            // The params array is copied into a new list, so later changes to the caller's array
            // do not affect it.
            for (int i = 0; i < images.Length; i++)
            {
                this.images.Add(images[i]);
            }
            hasBeenShown = false;
        }

        public void setShown(bool shown)
        {
            hasBeenShown = shown;
        }
    }
}
