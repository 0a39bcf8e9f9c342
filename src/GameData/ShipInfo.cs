/*
 * Maps a ship index from 0 to 3 to its texture, texture name, colour, complementary colour, colour
 * name and starting corner. Textures load from MediaStore on first request and are kept in an
 * array for later calls. The texture methods index arrays, so an out-of-range index throws there,
 * while the colour methods fall back to white. Start positions depend on the player count in
 * Globals' current game info.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InsaneGame4.ContentManagement;

namespace InsaneGame4.GameData
{
    public class ShipInfo
    {
        /// <summary>
        /// Cache filled lazily by getShipTexture; a null entry means that texture is not yet
        /// loaded.
        /// </summary>
        private Texture2D[] shipTextures;
        private string[] shipTextureNames = {"circle", "circle2", "circle3", "circle4"};

        public ShipInfo()
        {
            shipTextures = new Texture2D[4];

            for (int i = 0; i < 4; i++)
            {
                shipTextures[i] = null;
            }
        }

        /// <summary>
        /// Only the first call for a given type goes to MediaStore; later calls return the cached
        /// texture.
        /// </summary>
        public Texture2D getShipTexture(int shipType)
        {
            if (shipTextures[shipType] == null)
            {
                shipTextures[shipType] = MediaStore.getTexture2D(shipTextureNames[shipType]);
            }

            return shipTextures[shipType];
        }

        public string getShipTextureName(int shipType)
        {
            return shipTextureNames[shipType];
        }

        public Color getShipColour(int shipType)
        {
            switch (shipType)
            {
                case 0:
                    return Color.Red;
                case 1:
                    return Color.CornflowerBlue;
                case 2:
                    return Color.Yellow;
                case 3:
                    return Color.Lime;
            }
            return Color.White;
        }
        
        /// <summary>
        /// Each colour is the RGB complement of getShipColour's. CornflowerBlue is 100,149,237, and
        /// 255 minus each channel gives 155,106,18. In the same way Red gives Cyan, Yellow gives
        /// Blue and Lime gives Magenta.
        /// </summary>
        public Color getShipColourInverted(int shipType)
        {
            switch (shipType)
            {
                case 0:
                    return Color.Cyan;
                case 1:
                    return new Color(155,106,18);
                case 2:
                    return Color.Blue;
                case 3:
                    return Color.Magenta;
            }
            return Color.White;
        }
        
        public string getShipColourName(int shipType)
        {
            switch (shipType)
            {
                case 0:
                    return "Red";
                case 1:
                    return "Blue";
                case 2:
                    return "Yellow";
                case 3:
                    // Index 3 is drawn in Lime but named Green.
                    return "Green";
            }
            return "White";
        }

        /// <summary>
        /// Corners are inset from the level boundary by offset. With Left 0, Right 1280 and offset
        /// 50, leftX is 50 and rightX is 1230.
        /// </summary>
        public Vector2 getShipStartPosition(int playerId, int offset)
        {
            float leftX = Globals.get().WorldInfo.LevelBoundary.Left + offset;
            float rightX = Globals.get().WorldInfo.LevelBoundary.Right - offset;
            float topY = Globals.get().WorldInfo.LevelBoundary.Top + offset;
            float bottomY = Globals.get().WorldInfo.LevelBoundary.Bottom - offset;
            
            // Corners go clockwise from the top-left: 0 is top-left, 1 top-right, 2 bottom-right
            // and 3 bottom-left.
            Vector2[] corners = new Vector2[4];
            corners[0] = new Vector2(leftX, topY);
            corners[1] = new Vector2(rightX, topY);
            corners[2] = new Vector2(rightX, bottomY);
            corners[3] = new Vector2(leftX, bottomY);

            switch (Globals.get().CurrentGameInfo.PlayerData.Count)
            {
                // Two players start on opposite diagonal corners.
                case 2:
                    switch (playerId)
                    {
                        case 0:
                            return corners[0];
                        case 1:
                            return corners[2];
                    }
                    break;
                // Three players take top-left, top-right and bottom-left, leaving bottom-right
                // empty.
                case 3:
                    switch (playerId)
                    {
                        case 0:
                            return corners[0];
                        case 1:
                            return corners[1];
                        case 2:
                            return corners[3];
                    }
                    break;
                // With four players, player 3 takes bottom-right, so players 0 to 2 keep the same
                // corners as in a three-player game.
                case 4:
                    switch (playerId)
                    {
                        case 0:
                            return corners[0];
                        case 1:
                            return corners[1];
                        case 2:
                            return corners[3];
                        case 3:
                            return corners[2];
                    }
                    break;
            }
            
            // Any other player count, or a playerId without a case, gets the top-left corner.
            return corners[0];
        }

    }
}
