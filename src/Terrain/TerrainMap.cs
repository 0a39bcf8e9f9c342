/*
 * Builds a random 2D terrain on the GPU, keeps a per-pixel byte copy of it on the CPU for
 * collision, and lets moving bodies collide with it and cut holes in it. generateTerrainOnGPU
 * draws random blob shapes into collisionRT, copies that into oldCollisionRT, combines it with a
 * generated background into the display textures, reads the red channel back into
 * terrainCollisionMap and then fills a per-pixel cache of collision vectors. makeHole changes the
 * byte map first, refreshes the cache around the change, then redraws collisionRT from
 * oldCollisionRT plus a hole mask and rebuilds the display textures, so the CPU map and the GPU
 * images are updated side by side. makeHole, draw and most queries do nothing or return null, zero
 * or false while isEmpty is true, and only generateTerrainOnGPU clears it. Hole masks are built
 * once per radius and kept in static dictionaries shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InsaneGame4.WorldObjects;
using InsaneGame4.GameData;
using InsaneGame4.ContentManagement;

namespace InsaneGame4.Terrain
{
    /// <summary>
    /// Holds one terrain: the GPU images that show it and the CPU byte map and cache that collision
    /// reads.
    /// </summary>
    public class TerrainMap
    {
        // configuration
        private const bool CACHE_COLLISION = true;

        /// <summary>
        /// One byte per pixel, row-major with stride width, copied from the red channel of
        /// collisionRT; generated cells hold the shape's landType and makeHole sets cleared cells
        /// to 0.
        /// </summary>
        private byte[] terrainCollisionMap;
        private TerrainTexture destructibleTerrainTexture;
        private TerrainTexture solidTerrainTexture;
        public TerrainTexture DestructibleTerrainTexture
        {
            get
            {
                return destructibleTerrainTexture;
            }
        }
        public TerrainTexture SolidTerrainTexture
        {
            get
            {
                return solidTerrainTexture;
            }
        }

        int width;
        int height;
        private bool isEmpty;

        /// <summary>
        /// Hole render targets keyed by radius; static, so every TerrainMap reuses a mask once any
        /// instance has built it.
        /// </summary>
        static Dictionary<int, RenderTarget2D> holeRTDictionary = new Dictionary<int, RenderTarget2D>();
        /// <summary>
        /// CPU pixel copies of the hole masks, same keys as holeRTDictionary; makeHole reads alpha
        /// from these to decide which cells to clear.
        /// </summary>
        static Dictionary<int, Color[]> holeColourArrayDictionary = new Dictionary<int, Color[]>();
        /// <summary>
        /// Pixel data of the collision textures, read once in the constructor; BackgroundCollision
        /// picks one by body type and walks it row by row.
        /// </summary>
        private Color[] bulletCollision;
        private Color[] playerCollision;
        private Color[] powerupCollision;
        private Color[] particleCollision;

        /// <summary>
        /// One entry per map cell: the summed offset towards nearby terrain for a bullet-sized
        /// window centred there, or null when no terrain lies in the window.
        /// </summary>
        private Vector2?[] collisionCache;
        /// <summary>
        /// Side of the square window used to fill collisionCache, taken from the bullet texture
        /// width.
        /// </summary>
        int collisionWidth;
        /// <summary>
        /// Current collision image; it is cleared and redrawn from oldCollisionRT on every hole,
        /// because a render target cannot be sampled while it is being drawn into.
        /// </summary>
        private RenderTarget2D collisionRT;
        /// <summary>
        /// Copy of the latest collision image, kept so makeHole can draw the previous state into
        /// collisionRT before blending a hole over it.
        /// </summary>
        private RenderTarget2D oldCollisionRT;
        /// <summary>
        /// Background combined with the collision image; exposed through Texture and drawn by draw.
        /// </summary>
        private RenderTarget2D terrainTextureRT;
        /// <summary>
        /// Collision image combined with a blank texture instead of the background; drawn by
        /// drawSimulation.
        /// </summary>
        private RenderTarget2D terrainSimulationRT;

        public Texture2D Texture
        {
            get
            {
                return terrainTextureRT;
            }
        }

        /// <summary>
        /// Half of collisionWidth; calculatePartialCollisionCache widens a refreshed rectangle by
        /// this on every side so cells whose window overlaps the change are recomputed too.
        /// </summary>
        int halfcollisionWidth;
        /// <summary>
        /// Centre of the bullet texture, used as the offset from a cache cell back to the top-left
        /// of its window.
        /// </summary>
        private Vector2 collisionOffset;

        /// <summary>
        /// Checked by isReady with Join(0).
        /// </summary>
        private Thread generateThread;

        // basic stuff
        public TerrainMap()
        {
            // A new map starts empty, so collision queries and drawing do nothing until
            // generateTerrainOnGPU has run.
            isEmpty = true;
            // These are the world boundary dimensions; generateTerrainOnGPU later replaces them
            // with the size of collisionRT.
            this.width = (int)Globals.get().WorldInfo.WorldBoundaryVector.X;
            this.height = (int)Globals.get().WorldInfo.WorldBoundaryVector.Y;

            // Each texture's pixels are copied into a flat Color array of Width * Height entries,
            // row-major, so a mask index walks left to right and then down.
            Texture2D bulletTexture = MediaStore.getTexture2D("bullet");
            bulletCollision = new Color[bulletTexture.Width * bulletTexture.Height];
            bulletTexture.GetData<Color>(bulletCollision);

            Texture2D shipTexture = MediaStore.getTexture2D("circle");
            playerCollision = new Color[shipTexture.Width * shipTexture.Height];
            shipTexture.GetData<Color>(playerCollision);

            Texture2D powerupTexture = MediaStore.getTexture2D("powerupbase");
            powerupCollision = new Color[powerupTexture.Width * powerupTexture.Height];
            powerupTexture.GetData<Color>(powerupCollision);

            Texture2D particleTexture = MediaStore.getTexture2D("particlecollision");
            particleCollision = new Color[particleTexture.Width * particleTexture.Height];
            particleTexture.GetData<Color>(particleCollision);

            // Sized once here from the world boundary dimensions; every cache index is y * width +
            // x.
            collisionCache = new Vector2?[width * height];
            // The cache window uses the bullet texture's width and centre, so cached results
            // describe a bullet-sized area around each cell.
            collisionWidth = MediaStore.getTexture2D("bullet").Width;
            halfcollisionWidth = collisionWidth / 2;
            collisionOffset = Util.textureCentre(MediaStore.getTexture2D("bullet"));

            // All four render targets take the preferred back-buffer size, with Color format and
            // no depth buffer.
            collisionRT = new RenderTarget2D(Globals.get().GraphicsDevice, Globals.get().GraphicsDeviceManager.PreferredBackBufferWidth, Globals.get().GraphicsDeviceManager.PreferredBackBufferHeight, false, SurfaceFormat.Color, DepthFormat.None);
            oldCollisionRT = new RenderTarget2D(Globals.get().GraphicsDevice, Globals.get().GraphicsDeviceManager.PreferredBackBufferWidth, Globals.get().GraphicsDeviceManager.PreferredBackBufferHeight, false, SurfaceFormat.Color, DepthFormat.None);
            terrainTextureRT = new RenderTarget2D(Globals.get().GraphicsDevice, Globals.get().GraphicsDeviceManager.PreferredBackBufferWidth, Globals.get().GraphicsDeviceManager.PreferredBackBufferHeight, false, SurfaceFormat.Color, DepthFormat.None);
            terrainSimulationRT = new RenderTarget2D(Globals.get().GraphicsDevice, Globals.get().GraphicsDeviceManager.PreferredBackBufferWidth, Globals.get().GraphicsDeviceManager.PreferredBackBufferHeight, false, SurfaceFormat.Color, DepthFormat.None);
        }

        /// <summary>
        /// Returns false only when the map is not empty, a generate thread exists and Join(0)
        /// reports it still running; Join(0) returns at once, true when the thread has finished.
        /// </summary>
        public bool isReady()
        {
            if ((!isEmpty) && (generateThread != null) && (!generateThread.Join(0)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Full generation: random shapes are drawn to collisionRT, combined into the display
        /// textures, read back into the byte map, and the collision cache is filled; isEmpty is
        /// cleared last.
        /// </summary>
        public void generateTerrainOnGPU(bool small)
        {
            bool generateDestructibleTerrain = true;
            bool generateEmptyTerrain = false;

            if (generateDestructibleTerrain)
            {
                // this should generate the terrain on the GPU - much faster! :D!!!
                destructibleTerrainTexture = new TerrainTexture();
                // The background texture must exist before combineTerrainTextures, which samples
                // destructibleTerrainTexture.BackgroundRT.
                destructibleTerrainTexture.generateBackgroundTexture(true, 0);
            }
            if (generateEmptyTerrain)
            {
                solidTerrainTexture = new TerrainTexture();
                solidTerrainTexture.generateBackgroundTexture(true, 0);
            }

            // From here on the map has the render-target size, which matches what
            // collisionRT.GetData returns below.
            width = collisionRT.Width;
            height = collisionRT.Height;

            terrainCollisionMap = new byte[width * height];

            // small raises the scaler to 20, giving many more and much smaller shapes.
            float graphScaler = 2f; // used to scale up the amount of graphs we generate, otherwise the area graphs are really small (lol)
            if (small)
            {
                graphScaler = 20f;
            }

            // Shape count is the truncated sum of a random part, 1 and the scaler; with scaler 2
            // and a random part of 5.3 the count is (int)(5.3 + 1 + 2) = 8.
            int numCentroids = (int)(Util.getRandomDouble((6f) * graphScaler) + 1.0 + graphScaler);
            LandCentroid[] centroids = new LandCentroid[numCentroids];
            // Between half and nearly all of the shapes are solid; with 8 shapes and
            // getRandomInt(4) returning 1, numSolid is 5.
            int numSolid = (centroids.Length / 2) + Util.getRandomInt(centroids.Length / 2);
            for (int i = 0; i < centroids.Length; i++)
            {
                LandCentroid c = new LandCentroid();
                c.position = Util.getRandomVector(width, height);
                // Indices 0 through numSolid inclusive get landType 1 and later ones 0; with
                // numSolid 5 of 8, shapes 0 to 5 are solid and 6 and 7 are empty.
                if (i > numSolid)
                {
                    c.landType = 0;
                }
                else
                {
                    c.landType = 1;
                }

                // Small maps use radii from 10 upwards, others from 50 upwards, each plus a random
                // extra.
                if (small)
                {
                    c.defaultRadius = 10.0 + Util.getRandomDouble(20.0);
                }
                else
                {
                    c.defaultRadius = 50.0 + Util.getRandomDouble(100.0);
                }
                c.defaultAngle = Util.getRandomDouble(MathHelper.TwoPi);

                // Each shape gets a random count of wave terms, getRandomInt(4) + 2 of them.
                TrigTerm[] terms = new TrigTerm[Util.getRandomInt(4) + 2];
                for (int j = 0; j < terms.Length; j++)
                {
                    TrigTerm t = new TrigTerm();
                    // Each term's amplitude is a random amount up to 15% of the shape's radius, so
                    // a shape with radius 100 gets terms of at most 15.
                    t.multiple = Util.getRandomDouble(c.defaultRadius * 0.15);
                    t.internalMultiplier = Util.getRandomInt(8) + 1;
                    t.internalAnglePower = 1;

                    t.cos = Util.getRandomDouble() > 0.5;
                    t.angleOffset = Util.getRandomDouble(MathHelper.TwoPi);
                    t.anglePower = 0;

                    terms[j] = t;
                }
                c.terms = terms;

                centroids[i] = c;
            }

            // draw the centroids to the collision bitmap
            drawShapesToCollisionRT(centroids);

            // Must follow the shape drawing, because the combine shader samples collisionRT.
            combineTerrainTextures();

            // The red channel carries landType straight through, so a cell reads 1 where a solid
            // shape was drawn last and 0 where an empty shape or nothing covers it.
            Color[] ca = new Color[terrainCollisionMap.Length];
            collisionRT.GetData<Color>(ca);
            for (int i = 0; i < ca.Length; i++)
            {
                terrainCollisionMap[i] = ca[i].R;
            }

            // The cache is computed from the byte map just filled, so it must come after the
            // read-back loop.
            calculateFullCollisionCache();

            // Cleared only now, so queries keep returning empty results while generation is still
            // running.
            isEmpty = false;
        }

        // renders the shapes to create the terrain collision bitmap
        public void drawShapesToCollisionRT(LandCentroid[] centroids)
        {
            // Cleared to black, so cells outside every shape read back as 0.
            Globals.get().GraphicsDevice.SetRenderTarget(collisionRT);
            Globals.get().GraphicsDevice.Clear(Color.Black);

            // Shapes are drawn in array order, so a later shape overwrites an earlier one where
            // they overlap.
            Effect basicEffect = MediaStore.getEffect("basicEffect");

            // this is the "quick" method, where we do not care about b channel and pass the red channel straight through
            foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
            {
                // Each shape is drawn once for every pass of the current technique.
                pass.Apply();
                for (int i = 0; i < centroids.Length; i++)
                {
                    LandCentroid c = centroids[i];

                    // cos we can do this semi fast on the GPU, this is so much more fast! :D!

                    // draw the centroid as a triangle fan
                    int numVertices = 360;

                    // 361 outline points: point 360 lies at angle 2π, the same direction as point
                    // 0, which closes the outline.
                    Vector2[] vertices = new Vector2[numVertices + 1];
                    for (int j = 0; j < numVertices + 1; j++)
                    {
                        // With 360 steps each point is one degree further round, e.g. j = 90 gives
                        // π/2.
                        double angle = Math.PI * 2 * j / numVertices;
                        float distance = c.getAngleDistance(angle);

                        vertices[j] = new Vector2((float)(Math.Cos(angle) * distance), (float)(Math.Sin(angle) * distance)) + c.position;
                    }

                    // 360 triangles of 3 vertices, each made of two neighbouring outline points
                    // and the shape's centre, together forming a fan.
                    VertexPositionColor[] verts = new VertexPositionColor[numVertices * 3];
                    for (int j = 0; j < vertices.Length - 1; j++)
                    {
                        // updated to use xna 4's new normalised vector positioning
                        float x, y;

                        // Pixel positions become -1..1 device coordinates; with width 1280, x =
                        // 320 maps to 320 / 1280 * 2 - 1 = -0.5.
                        x = (vertices[j].X / width) * 2f - 1f;
                        y = (vertices[j].Y / height) * 2f - 1f;

                        // Every vertex of a shape has red equal to landType, so the red channel is
                        // constant across the shape and reads back as that value; only green and
                        // blue differ between the vertices.
                        verts[(j * 3) + 1] = new VertexPositionColor(new Vector3(x, y, 0f), new Color((int)c.landType, 255, 0));

                        x = (vertices[j + 1].X / width) * 2f - 1f;
                        y = (vertices[j + 1].Y / height) * 2f - 1f;

                        verts[(j * 3)] = new VertexPositionColor(new Vector3(x, y, 0f), new Color((int)c.landType, 255, 255));

                        x = (c.position.X / width) * 2f - 1f;
                        y = (c.position.Y / height) * 2f - 1f;

                        // The centre vertex goes last in each triangle, after points j + 1 and j.
                        verts[(j * 3) + 2] = new VertexPositionColor(new Vector3(x, y, 0f), new Color((int)c.landType, 0, 255));
                    }

                    // numVertices is the triangle count here, matching the 360 triangles stored in
                    // verts.
                    Globals.get().GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, verts, 0, numVertices);
                }
            }

            // oldCollisionRT receives a copy of the fresh collision image so makeHole can start
            // from it.
            Globals.get().GraphicsDevice.SetRenderTarget(oldCollisionRT);
            Globals.get().GraphicsDevice.Clear(Color.Black);

            // Opaque blending copies the image exactly, alpha included.
            Globals.get().Sprites.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
            Globals.get().Sprites.Draw(collisionRT, new Vector2(0,0), Color.White);
            Globals.get().Sprites.End();

            // Restores the back buffer as the target so later drawing is not sent to
            // oldCollisionRT.
            Globals.get().GraphicsDevice.SetRenderTarget(null);
        }

        /// <summary>
        /// Rebuilds both display images from the current collisionRT; called after generation and
        /// after every hole.
        /// </summary>
        private void combineTerrainTextures()
        {
            Globals.get().GraphicsDevice.SetRenderTarget(terrainTextureRT);
            Globals.get().GraphicsDevice.Clear(Color.Black);

            Effect combineShader = MediaStore.getEffect("combineShader");

            // SpriteBatch in Immediate mode applies effect parameters as each draw is sent, so the
            // first image is finished by End before the parameters are changed for the second.
            combineShader.Parameters["BackgroundTexture"].SetValue(destructibleTerrainTexture.BackgroundRT);
            combineShader.Parameters["CollisionTexture"].SetValue(collisionRT);

            Globals.get().Sprites.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, combineShader);
            Globals.get().Sprites.Draw(destructibleTerrainTexture.BackgroundRT, new Vector2(0, 0), Color.White);
            Globals.get().Sprites.End();


            // Second image: the same shader over a blank texture, giving the collision image
            // without the background.
            Globals.get().GraphicsDevice.SetRenderTarget(terrainSimulationRT);
            Globals.get().GraphicsDevice.Clear(Color.Black);

            combineShader = MediaStore.getEffect("combineShader");

            // The same effect object is fetched again and its BackgroundTexture is replaced by a
            // 1x1 blank texture.
            combineShader.Parameters["BackgroundTexture"].SetValue(MediaStore.getTexture2D("blank_1x1"));
            combineShader.Parameters["CollisionTexture"].SetValue(collisionRT);

            // Point sampling with clamping keeps the 1x1 texture a flat colour while it is
            // stretched over the whole target.
            Globals.get().Sprites.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, null, null, combineShader);
            Globals.get().Sprites.Draw(MediaStore.getTexture2D("blank_1x1"), new Rectangle(0, 0, collisionRT.Width, collisionRT.Height), Color.White);
            Globals.get().Sprites.End();

            Globals.get().GraphicsDevice.SetRenderTarget(null);
        }

        /// <summary>
        /// Recomputes cached collision around a changed rectangle; an empty or negative-sized
        /// rectangle does nothing.
        /// </summary>
        public void refreshSection(Rectangle section, bool refreshCollisionCache)
        {
            if (section.Width <= 0 || section.Height <= 0)
            {
                return;
            }

            // Only the collision cache is recalculated here; the GPU images are updated by the
            // caller.
            if (refreshCollisionCache)
            {
                calculatePartialCollisionCache(section);
            }
        }

        /// <summary>
        /// Clears solid cells under a round mask of the given radius centred on hitPos, then
        /// updates the cache and the GPU images to match.
        /// </summary>
        public void makeHole(Vector2 hitPos, int radius)
        {
            bool refreshCollision = true;
            bool refreshCollisionCache = true;

            // No map exists before generation, so there is nothing to cut.
            if (isEmpty)
            {
                return;
            }

            // The first hole of each radius builds its mask; later holes of that radius reuse it.
            if (!(holeRTDictionary.ContainsKey(radius)))
            {
                createHoleRendertarget(radius);
            }

            // The mask array is (2 * radius)² pixels, one row per map row of the hole square.
            Color[] c = holeColourArrayDictionary[radius];
            Texture2D hole = holeRTDictionary[radius];

            // Floor rather than a cast, so negative positions round down too: -0.5 becomes -1, not
            // 0.
            int x = (int)Math.Floor(hitPos.X);
            int y = (int)Math.Floor(hitPos.Y);

            // The square centred on the hit is clipped to the map; the mask is read from its
            // unclipped corner, so near an edge only part of the hole is cleared.
            int sx = Math.Max(x - radius, 0);
            int sy = Math.Max(y - radius, 0);
            int ex = Math.Min(x + radius, width);
            int ey = Math.Min(y + radius, height);

            // ex and ey are exclusive, so the loop covers at most 2 * radius cells per side.
            for (int ix = sx; ix < ex; ix++)
            {
                for (int iy = sy; iy < ey; iy++)
                {
                    int i = iy * width + ix;
                    // Index into the mask relative to the square's unclipped top-left (x - radius,
                    // y - radius); with hitPos (100.7, 50.2) and radius 8, cell (95, 45) gives (45
                    // - 42) * 16 + (95 - 92) = 51.
                    int holei = ((iy - (y - radius)) * (radius * 2)) + (ix - (x - radius));

                    // Only cells holding exactly 1 under a fully opaque mask pixel are cleared;
                    // cells of any other value are left as they are.
                    if (terrainCollisionMap[i] == 1 && c[holei].A == 0xff)
                    {
                        terrainCollisionMap[i] = 0;
                    }
                }
            }

            // The byte map is already updated, so the cache refresh below reads the new state.
            if (refreshCollision)
            {
                Rectangle section = new Rectangle(sx, sy, ex - sx, ey - sy);
                refreshSection(section, refreshCollisionCache);
            }

            // Rebuilds collisionRT from the previous image, because collisionRT itself cannot be
            // sampled while it is the target.
            Globals.get().GraphicsDevice.SetRenderTarget(collisionRT);
            Globals.get().GraphicsDevice.Clear(Color.Black);

            // Alpha blending lets transparent mask pixels keep the old terrain and opaque ones
            // replace it.
            Globals.get().Sprites.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            Globals.get().Sprites.Draw(oldCollisionRT, new Vector2(0, 0), Color.White);
            // Drawn at the same unclipped top-left as the CPU loop used, so the GPU hole lines up
            // with the cleared cells.
            Globals.get().Sprites.Draw(hole, new Vector2(x - radius, y - radius), Color.White);
            Globals.get().Sprites.End();


            // The updated image is copied back, so the next hole starts from a state that includes
            // this one.
            Globals.get().GraphicsDevice.SetRenderTarget(oldCollisionRT);
            Globals.get().GraphicsDevice.Clear(Color.Black);

            Globals.get().Sprites.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
            Globals.get().Sprites.Draw(collisionRT, new Vector2(0, 0), Color.White);
            Globals.get().Sprites.End();

            // Display images are rebuilt from the new collisionRT so the hole shows on screen.
            combineTerrainTextures();
        }

        /// <summary>
        /// Scales the hole texture into a 2r by 2r render target and keeps both the target and its
        /// pixel copy under key r.
        /// </summary>
        private void createHoleRendertarget(int radius)
        {
            Texture2D source = MediaStore.getTexture2D("hole");
            // With radius 8 the target is 16 by 16.
            RenderTarget2D hole = new RenderTarget2D(Globals.get().GraphicsDevice, radius * 2, radius * 2, false, SurfaceFormat.Color, DepthFormat.None);
            Globals.get().GraphicsDevice.SetRenderTarget(hole);
            // Cleared to fully transparent, so pixels the hole texture leaves empty have alpha 0
            // and never clear terrain.
            Globals.get().GraphicsDevice.Clear(Color.Black * 0f);
            Globals.get().Sprites.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, null);
            // Point sampling avoids blended edge pixels, so mask alpha stays close to the source
            // texture's own values.
            Globals.get().Sprites.Draw(source, new Rectangle(0, 0, radius * 2, radius * 2), Color.White);
            Globals.get().Sprites.End();
            Globals.get().GraphicsDevice.SetRenderTarget(null);

            // 4r² equals (2r)², the pixel count of the target.
            Color[] c = new Color[radius * radius * 4];
            hole.GetData<Color>(c);

            // Dictionary.Add throws on a repeated key, so this must only run for a radius not yet
            // stored; makeHole checks with ContainsKey first.
            holeRTDictionary.Add(radius, hole);
            holeColourArrayDictionary.Add(radius, c);
        }

        // collision detection: (Tres Fast FTW!)
        public Vector2? getCachedCollision(Vector2 position)
        {
            // No cache has been filled before generation.
            if (isEmpty)
            {
                return null;
            }

            // Rounds by adding 0.5 and truncating; truncation goes towards zero, so -0.7 becomes
            // (int)(-0.2) = 0 and lands on column 0.
            int x = (int)(position.X + 0.5f);
            int y = (int)(position.Y + 0.5f);
            // Uses the same row-major layout as the byte map.
            int i = y * width + x;

            // An x outside the row is rejected rather than wrapping onto the next row.
            if (x >= 0 && x < width && i >= 0 && i < collisionCache.Length)
            {
                return collisionCache[i];
            }

            return null;
        }

        /// <summary>
        /// Covers the whole map; generateTerrainOnGPU calls it once the byte map is filled.
        /// </summary>
        public void calculateFullCollisionCache()
        {
            calculatePartialCollisionCache(new Rectangle(0, 0, width, height));
        }

        /// <summary>
        /// Fills collisionCache for every cell in the rectangle grown by halfcollisionWidth and
        /// clipped to the map, choosing a fixed-shape fast path where the window lies fully inside
        /// and a clipped path elsewhere.
        /// </summary>
        private void calculatePartialCollisionCache(Rectangle section)
        {
            // A rectangle starting at x = 10 with halfcollisionWidth 3 is refreshed from x = 7;
            // the ends are exclusive and clipped to width and height.
            int startx = section.Left - halfcollisionWidth;
            if (startx < 0) startx = 0;
            int endx = section.Right + halfcollisionWidth;
            if (endx > width) endx = width;
            int starty = section.Top - halfcollisionWidth;
            if (starty < 0) starty = 0;
            int endy = section.Bottom + halfcollisionWidth;
            if (endy > height) endy = height;

            int i;
            int x = 0;
            int y;
            // Map row of the top of the window for the first cache row, offset up by the bullet
            // centre.
            int bgi = (starty - (int)collisionOffset.Y);
            int bgix;
            for (y = starty; y < endy; y++)
            {
                // Map column of the window's left edge for the first cell in this row.
                x = startx - (int)collisionOffset.X;
                // Flat map index of the window's top-left; it can be negative when the window
                // pokes past the top or left edge.
                bgix = x + bgi * width;
                // Flat index of the cache cell itself; i, bgix and x all advance together across
                // the row.
                i = y * width + startx;
                for (int i2 = startx; i2 < endx; i2++)
                {

                    #region using the individual pixel collision calculation - XXXTHESMOOTHXXX

                    // Window bounds: start inclusive, end one past the last cell.
                    int bgxs = x;
                    int bgys = bgi;
                    int bgixs = bgix;
                    int bgxe = x + collisionWidth;
                    int bgye = bgi + collisionWidth;
                    bool fasttest = true;

                    // A window past the left edge starts at column 0, and its flat index moves
                    // right by the same amount.
                    if (bgxs < 0) { bgxs = 0;
                        bgixs -= x; fasttest = false; }
                    // A window past the top edge starts at row 0, and its flat index moves down by
                    // the same number of rows.
                    if (bgys < 0) { bgys = 0;
                        bgixs -= bgi * width; fasttest = false; }
                    // The window end is clipped to the last column or row rather than one past it.
                    if (bgxe >= width) { bgxe = width - 1;
                        fasttest = false; }
                    if (bgye >= height) { bgye = height - 1;
                        fasttest = false; }

                    // The fast path reads cells up to 7 rows and 7 columns past bgixs with no
                    // bounds checks, so it relies on the whole window lying inside the map.
                    if (fasttest)
                    {
                        collisionCache[i] = pixelOverlapBackgroundNormalFastGeneral(bgixs);
                    }
                    else
                    {
                        // The clipped path receives the cache cell's own coordinates, so the
                        // offsets it sums are relative to that cell.
                        collisionCache[i] = pixelOverlapBackgroundNormalLessFast(bgxs, bgys, bgixs, bgxe, bgye, i2, y);
                    }

                    #endregion

                    // Moves the cache index, the window index and the window column one step right
                    // for the next cell.
                    i++;
                    bgix++;
                    x++;
                }
                bgi++;
            }

        }

        /// <summary>
        /// Unchecked circular sample used when the window lies inside the map: 45 cells on rows and
        /// columns 1 to 7 from backgroundi, centred at offset (4, 4), each adding value times its
        /// (dx, dy) offset from that centre.
        /// </summary>
        public Vector2? pixelOverlapBackgroundNormalFastGeneral(int backgroundi)
        {
            // The sums form the first moment of terrain around the centre, so the result points
            // from the centre towards where the terrain lies.
            int bgIntersectX = 0;
            int bgIntersectY = 0;

            int a, b, c, d, e, f, g, h;
            int bgInsideCount = 0;

            int w = width;

            // always 7 elements diameter? for the normal circle (5)
            a = terrainCollisionMap[backgroundi + w + 2];
            // Each row of the mask reads its own columns: 5 cells on the top and bottom rows and 7
            // on the rows between.
            b = terrainCollisionMap[backgroundi + w + 3];
            c = terrainCollisionMap[backgroundi + w + 4];
            d = terrainCollisionMap[backgroundi + w + 5];
            e = terrainCollisionMap[backgroundi + w + 6];
            w += width; // so we can access the elements of the bitmap when we do not have a compile time integer
            f = terrainCollisionMap[backgroundi + w + 1];
            g = terrainCollisionMap[backgroundi + w + 2];
            h = terrainCollisionMap[backgroundi + w + 3];

            // Weights are (column - 4, row - 4); this cell, row 1 column 2, weighs (-2, -3).
            bgIntersectX += -2 * a;
            bgIntersectY += -3 * a;
            bgInsideCount += a;

            bgIntersectX += -1 * b;
            bgIntersectY += -3 * b;
            bgInsideCount += b;

            bgIntersectX += 0 * c;
            bgIntersectY += -3 * c;
            bgInsideCount += c;

            bgIntersectX += 1 * d;
            bgIntersectY += -3 * d;
            bgInsideCount += d;

            bgIntersectX += 2 * e;
            bgIntersectY += -3 * e;
            bgInsideCount += e;

            bgIntersectX += -3 * f;
            bgIntersectY += -2 * f;
            bgInsideCount += f;

            bgIntersectX += -2 * g;
            bgIntersectY += -2 * g;
            bgInsideCount += g;

            bgIntersectX += -1 * h;
            bgIntersectY += -2 * h;
            bgInsideCount += h;

            a = terrainCollisionMap[backgroundi + w + 4];
            b = terrainCollisionMap[backgroundi + w + 5];
            c = terrainCollisionMap[backgroundi + w + 6];
            d = terrainCollisionMap[backgroundi + w + 7];

            w += width;
            e = terrainCollisionMap[backgroundi + w + 1];
            f = terrainCollisionMap[backgroundi + w + 2];
            g = terrainCollisionMap[backgroundi + w + 3];
            h = terrainCollisionMap[backgroundi + w + 4];

            bgIntersectX += 0 * a;
            bgIntersectY += -2 * a;
            bgInsideCount += a;

            bgIntersectX += 1 * b;
            bgIntersectY += -2 * b;
            bgInsideCount += b;

            bgIntersectX += 2 * c;
            bgIntersectY += -2 * c;
            bgInsideCount += c;

            bgIntersectX += 3 * d;
            bgIntersectY += -2 * d;
            bgInsideCount += d;

            bgIntersectX += -3 * e;
            bgIntersectY += -1 * e;
            bgInsideCount += e;

            bgIntersectX += -2 * f;
            bgIntersectY += -1 * f;
            bgInsideCount += f;

            bgIntersectX += -1 * g;
            bgIntersectY += -1 * g;
            bgInsideCount += g;

            bgIntersectX += 0 * h;
            bgIntersectY += -1 * h;
            bgInsideCount += h;

            a = terrainCollisionMap[backgroundi + w + 5];
            b = terrainCollisionMap[backgroundi + w + 6];
            c = terrainCollisionMap[backgroundi + w + 7];

            w += width;
            d = terrainCollisionMap[backgroundi + w + 1];
            e = terrainCollisionMap[backgroundi + w + 2];
            f = terrainCollisionMap[backgroundi + w + 3];
            g = terrainCollisionMap[backgroundi + w + 4];
            h = terrainCollisionMap[backgroundi + w + 5];

            bgIntersectX += 1 * a;
            bgIntersectY += -1 * a;
            bgInsideCount += a;

            bgIntersectX += 2 * b;
            bgIntersectY += -1 * b;
            bgInsideCount += b;

            bgIntersectX += 3 * c;
            bgIntersectY += -1 * c;
            bgInsideCount += c;

            bgIntersectX += -3 * d;
            bgIntersectY += 0 * d;
            bgInsideCount += d;

            bgIntersectX += -2 * e;
            bgIntersectY += 0 * e;
            bgInsideCount += e;

            bgIntersectX += -1 * f;
            bgIntersectY += 0 * f;
            bgInsideCount += f;

            bgIntersectX += 0 * g;
            bgIntersectY += 0 * g;
            bgInsideCount += g;

            bgIntersectX += 1 * h;
            bgIntersectY += 0 * h;
            bgInsideCount += h;

            a = terrainCollisionMap[backgroundi + w + 6];
            b = terrainCollisionMap[backgroundi + w + 7];

            w += width;
            c = terrainCollisionMap[backgroundi + w + 1];
            d = terrainCollisionMap[backgroundi + w + 2];
            e = terrainCollisionMap[backgroundi + w + 3];
            f = terrainCollisionMap[backgroundi + w + 4];
            g = terrainCollisionMap[backgroundi + w + 5];
            h = terrainCollisionMap[backgroundi + w + 6];

            bgIntersectX += 2 * a;
            bgIntersectY += 0 * a;
            bgInsideCount += a;

            bgIntersectX += 3 * b;
            bgIntersectY += 0 * b;
            bgInsideCount += b;

            bgIntersectX += -3 * c;
            bgIntersectY += 1 * c;
            bgInsideCount += c;

            bgIntersectX += -2 * d;
            bgIntersectY += 1 * d;
            bgInsideCount += d;

            bgIntersectX += -1 * e;
            bgIntersectY += 1 * e;
            bgInsideCount += e;

            bgIntersectX += 0 * f;
            bgIntersectY += 1 * f;
            bgInsideCount += f;

            bgIntersectX += 1 * g;
            bgIntersectY += 1 * g;
            bgInsideCount += g;

            bgIntersectX += 2 * h;
            bgIntersectY += 1 * h;
            bgInsideCount += h;

            a = terrainCollisionMap[backgroundi + w + 7];
            w += width;
            b = terrainCollisionMap[backgroundi + w + 1];
            c = terrainCollisionMap[backgroundi + w + 2];
            d = terrainCollisionMap[backgroundi + w + 3];
            e = terrainCollisionMap[backgroundi + w + 4];
            f = terrainCollisionMap[backgroundi + w + 5];
            g = terrainCollisionMap[backgroundi + w + 6];
            h = terrainCollisionMap[backgroundi + w + 7];

            bgIntersectX += 3 * a;
            bgIntersectY += 1 * a;
            bgInsideCount += a;

            bgIntersectX += -3 * b;
            bgIntersectY += 2 * b;
            bgInsideCount += b;

            bgIntersectX += -2 * c;
            bgIntersectY += 2 * c;
            bgInsideCount += c;

            bgIntersectX += -1 * d;
            bgIntersectY += 2 * d;
            bgInsideCount += d;

            bgIntersectX += 0 * e;
            bgIntersectY += 2 * e;
            bgInsideCount += e;

            bgIntersectX += 1 * f;
            bgIntersectY += 2 * f;
            bgInsideCount += f;

            bgIntersectX += 2 * g;
            bgIntersectY += 2 * g;
            bgInsideCount += g;

            bgIntersectX += 3 * h;
            bgIntersectY += 2 * h;
            bgInsideCount += h;

            w += width;
            a = terrainCollisionMap[backgroundi + w + 2];
            b = terrainCollisionMap[backgroundi + w + 3];
            c = terrainCollisionMap[backgroundi + w + 4];
            d = terrainCollisionMap[backgroundi + w + 5];
            e = terrainCollisionMap[backgroundi + w + 6];

            bgIntersectX += -2 * a;
            bgIntersectY += 3 * a;
            bgInsideCount += a;

            bgIntersectX += -1 * b;
            bgIntersectY += 3 * b;
            bgInsideCount += b;

            bgIntersectX += 0 * c;
            bgIntersectY += 3 * c;
            bgInsideCount += c;

            bgIntersectX += 1 * d;
            bgIntersectY += 3 * d;
            bgInsideCount += d;

            bgIntersectX += 2 * e;
            bgIntersectY += 3 * e;
            bgInsideCount += e;

            // The count adds the byte values themselves, so any non-zero cell in the circle makes
            // a result.
            if (bgInsideCount > 0)
            {
                // If the only terrain is a value 1 at row 4 column 7, the result is (3, 0),
                // pointing right towards it; terrain spread evenly around the centre cancels to
                // (0, 0) but is still returned.
                return new Vector2(bgIntersectX, bgIntersectY);
            }

            return null;
        }

        /// <summary>
        /// Bounds-checked version for windows clipped at a map edge: walks the bullet mask over the
        /// clipped window and sums the offsets from the cache cell of every terrain cell under an
        /// opaque mask pixel.
        /// </summary>
        public Vector2? pixelOverlapBackgroundNormalLessFast(int objectX, int objectY, int backgroundi, int shapeRight, int shapeBottom, int centrex, int centrey)
        {
            int bgIntersectX = 0;
            int bgIntersectY = 0;
            bool bgInside = false;

            int oldobjectX = objectX;
            int oldbackgroundi = backgroundi;
            // The loop is bounded by the mask size and also stops early once the walk passes
            // shapeBottom.
            for (int count = 0; count < bulletCollision.Length; count++)
            {
                // Only pixels with some opacity in the bullet mask take part.
                if (bulletCollision[count].A > 0)
                {
                    if (terrainCollisionMap[backgroundi] != 0)
                    {
                        // Any non-zero terrain counts once regardless of its value, unlike the
                        // fast path, which weights by value.
                        bgIntersectX += objectX - centrex;
                        bgIntersectY += objectY - centrey;
                        
                        bgInside = true;
                    }
                }

                objectX++;
                backgroundi++;
                // loop the given value back to the beginning of the rectangle
                if (objectX >= shapeRight)
                {
                    // objectX has reached shapeRight, which is exclusive, so the walk moves to the
                    // next row.
                    objectY++;
                    // shapeBottom is inclusive, so the walk stops only after passing it.
                    if (objectY > shapeBottom)
                    {
                        break;
                    }
                    // Both the column and the flat index return to the window's left edge, one row
                    // lower.
                    objectX = oldobjectX;
                    oldbackgroundi += width;
                    backgroundi = oldbackgroundi;
                }
            }
            // Returns the summed offset whenever any terrain was found, even if the offsets cancel
            // to zero.
            if (bgInside)
            {
                return new Vector2(bgIntersectX, bgIntersectY);
            }

            return null;
        }

        // iterates pixel through pixel, checking for collision with the background and also calculating normals for the collision at that point
        public Vector2? pixelOverlapBackgroundNormal(Vector2 objectPos, Vector2 objectOffset, Color[] shape, int imageWidth, float scaleIn, int terrainType)
        {
            // Walks the shape mask over the map at objectPos and sums unit vectors from the
            // shape's centre to each opaque pixel that lies on terrain of at least terrainType.
            int backgroundX, backgroundY, objectX, objectY, i;

            bool bgInside = false;

            // we offset it by 0.5, since the 0th pixel on our shape represents a position in between 0th and 1st (i.e. 0.5!)
            // thus we should search the backgrounds pixels starting from this position
            backgroundX = (int)(objectPos.X + 0.5f - objectOffset.X);
            backgroundY = (int)(objectPos.Y + 0.5f - objectOffset.Y);

            // Scaling moves each sampled cell away from objectPos by (scale - 1) times its offset,
            // so with scale 2 a pixel 3 right of the position is checked 6 right of it.
            float scaleInMinusOne = scaleIn - 1f;

            // count foors from the correct starting position, but reference the shape via it's 0th value
            objectX = backgroundX;
            // objectX and objectY walk the unscaled rectangle; the scaled positions are only used
            // to pick which map cell is read.
            objectY = backgroundY;

            // the summed result - keeps track of the area that is in collision
            Vector2 result = Vector2.Zero;

            // The shape is read row-major with imageWidth pixels per row, so imageWidth must match
            // the mask's real width.
            for (i = 0; i < shape.Length; i++)
            {
                // Transparent pixels of the mask never collide.
                if (shape[i].A > 0)
                {
                    int objectXScaled = objectX;
                    int objectYScaled = objectY;
                    // Scale 1 skips the scaling step and samples the unscaled cell.
                    if (scaleIn != 1f)
                    {
                        // Offsets are truncated towards zero after scaling, e.g. 1.5 becomes 1 and
                        // -1.5 becomes -1.
                        int cx = (int)((objectX - objectPos.X) * scaleInMinusOne);
                        int cy = (int)((objectY - objectPos.Y) * scaleInMinusOne);
                        objectXScaled += cx;
                        objectYScaled += cy;
                    }

                        // canculate the normal for this point, by calculating the line from the point to the centre of the object
                        if (objectXScaled >= 0 && objectXScaled < width && objectYScaled >= 0 && objectYScaled < height &&
                terrainCollisionMap[objectXScaled + objectYScaled * width] >= terrainType)
                        {
                            // The direction comes from the unscaled position within the shape
                            // relative to its centre, so scale changes which cells are tested but
                            // not the directions added.
                            Vector2 vv = new Vector2(objectX - backgroundX - objectOffset.X, objectY - backgroundY - objectOffset.Y);
                            // A pixel exactly at the centre has no direction and is skipped, since
                            // normalising a zero vector gives no usable value.
                            if (vv.X != 0 || vv.Y != 0)
                            {
                                vv.Normalize();
                                Vector2.Add(ref vv, ref result, out result);
                                bgInside = true;
                            }
                        }
                }

                // Left to right across a row, then wrap to the next row.
                objectX++;
                // loop the given value back to the beginning of the rectangle
                if (objectX >= imageWidth + backgroundX)
                {
                    objectX = backgroundX;
                    objectY++;
                }
            }

            // Pixels on opposite sides cancel, so a shape deep inside terrain can return a short
            // or zero vector; it is still returned because bgInside is set.
            if (bgInside)
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Same 45-cell weighted circle as pixelOverlapBackgroundNormalFastGeneral, but the row
        /// step is written as fixed multiples of 1280 instead of width, so it reads the same cells
        /// only when width is 1280.
        /// </summary>
        public Vector2? pixelOverlapBackgroundNormalFast(int backgroundi)
        {
            int bgIntersectX = 0;
            int bgIntersectY = 0;

            // always 7 elements diameter
            // optimise as best as possible - for normal circle only (5)
            int a, b, c, d, e, f, g, h;
            int bgInsideCount = 0;

            // 1280 + 2 addresses row 1, column 2 of the window, matching backgroundi + w + 2 in
            // the general version.
            a = terrainCollisionMap[backgroundi + 0 + 1280 + 2];
            b = terrainCollisionMap[backgroundi + 1 + 1280 + 2];
            c = terrainCollisionMap[backgroundi + 2 + 1280 + 2];
            d = terrainCollisionMap[backgroundi + 3 + 1280 + 2];
            e = terrainCollisionMap[backgroundi + 4 + 1280 + 2];

            // Row 2 starts at 2560, two rows of 1280, from column 1.
            f = terrainCollisionMap[backgroundi + 0 + 2560 + 1];
            g = terrainCollisionMap[backgroundi + 1 + 2560 + 1];
            h = terrainCollisionMap[backgroundi + 2 + 2560 + 1];

            bgIntersectX += -2 * a;
            bgIntersectY += -3 * a;
            bgInsideCount += a;

            bgIntersectX += -1 * b;
            bgIntersectY += -3 * b;
            bgInsideCount += b;

            bgIntersectX += 0 * c;
            bgIntersectY += -3 * c;
            bgInsideCount += c;

            bgIntersectX += 1 * d;
            bgIntersectY += -3 * d;
            bgInsideCount += d;

            bgIntersectX += 2 * e;
            bgIntersectY += -3 * e;
            bgInsideCount += e;

            bgIntersectX += -3 * f;
            bgIntersectY += -2 * f;
            bgInsideCount += f;

            bgIntersectX += -2 * g;
            bgIntersectY += -2 * g;
            bgInsideCount += g;

            bgIntersectX += -1 * h;
            bgIntersectY += -2 * h;
            bgInsideCount += h;

            a = terrainCollisionMap[backgroundi + 0 + 2560 + 4];
            b = terrainCollisionMap[backgroundi + 1 + 2560 + 4];
            c = terrainCollisionMap[backgroundi + 2 + 2560 + 4];

            d = terrainCollisionMap[backgroundi + 3 + 2560 + 4];
            e = terrainCollisionMap[backgroundi + 0 + 3840 + 1];
            f = terrainCollisionMap[backgroundi + 1 + 3840 + 1];
            g = terrainCollisionMap[backgroundi + 2 + 3840 + 1];
            h = terrainCollisionMap[backgroundi + 3 + 3840 + 1];

            bgIntersectX += 0 * a;
            bgIntersectY += -2 * a;
            bgInsideCount += a;

            bgIntersectX += 1 * b;
            bgIntersectY += -2 * b;
            bgInsideCount += b;

            bgIntersectX += 2 * c;
            bgIntersectY += -2 * c;
            bgInsideCount += c;

            bgIntersectX += 3 * d;
            bgIntersectY += -2 * d;
            bgInsideCount += d;

            bgIntersectX += -3 * e;
            bgIntersectY += -1 * e;
            bgInsideCount += e;

            bgIntersectX += -2 * f;
            bgIntersectY += -1 * f;
            bgInsideCount += f;

            bgIntersectX += -1 * g;
            bgIntersectY += -1 * g;
            bgInsideCount += g;

            bgIntersectX += 0 * h;
            bgIntersectY += -1 * h;
            bgInsideCount += h;

            a = terrainCollisionMap[backgroundi + 0 + 3840 + 5];
            b = terrainCollisionMap[backgroundi + 1 + 3840 + 5];
            c = terrainCollisionMap[backgroundi + 2 + 3840 + 5];
            d = terrainCollisionMap[backgroundi + 0 + 5120 + 1];
            e = terrainCollisionMap[backgroundi + 1 + 5120 + 1];
            f = terrainCollisionMap[backgroundi + 2 + 5120 + 1];
            g = terrainCollisionMap[backgroundi + 3 + 5120 + 1];
            h = terrainCollisionMap[backgroundi + 4 + 5120 + 1];

            bgIntersectX += 1 * a;
            bgIntersectY += -1 * a;
            bgInsideCount += a;

            bgIntersectX += 2 * b;
            bgIntersectY += -1 * b;
            bgInsideCount += b;

            bgIntersectX += 3 * c;
            bgIntersectY += -1 * c;
            bgInsideCount += c;

            bgIntersectX += -3 * d;
            bgIntersectY += 0 * d;
            bgInsideCount += d;

            bgIntersectX += -2 * e;
            bgIntersectY += 0 * e;
            bgInsideCount += e;

            bgIntersectX += -1 * f;
            bgIntersectY += 0 * f;
            bgInsideCount += f;

            bgIntersectX += 0 * g;
            bgIntersectY += 0 * g;
            bgInsideCount += g;

            bgIntersectX += 1 * h;
            bgIntersectY += 0 * h;
            bgInsideCount += h;

            a = terrainCollisionMap[backgroundi + 0 + 5120 + 6];
            b = terrainCollisionMap[backgroundi + 1 + 5120 + 6];
            c = terrainCollisionMap[backgroundi + 0 + 6400 + 1];
            d = terrainCollisionMap[backgroundi + 1 + 6400 + 1];
            e = terrainCollisionMap[backgroundi + 2 + 6400 + 1];
            f = terrainCollisionMap[backgroundi + 3 + 6400 + 1];
            g = terrainCollisionMap[backgroundi + 4 + 6400 + 1];
            h = terrainCollisionMap[backgroundi + 5 + 6400 + 1];

            bgIntersectX += 2 * a;
            bgIntersectY += 0 * a;
            bgInsideCount += a;

            bgIntersectX += 3 * b;
            bgIntersectY += 0 * b;
            bgInsideCount += b;

            bgIntersectX += -3 * c;
            bgIntersectY += 1 * c;
            bgInsideCount += c;

            bgIntersectX += -2 * d;
            bgIntersectY += 1 * d;
            bgInsideCount += d;

            bgIntersectX += -1 * e;
            bgIntersectY += 1 * e;
            bgInsideCount += e;

            bgIntersectX += 0 * f;
            bgIntersectY += 1 * f;
            bgInsideCount += f;

            bgIntersectX += 1 * g;
            bgIntersectY += 1 * g;
            bgInsideCount += g;

            bgIntersectX += 2 * h;
            bgIntersectY += 1 * h;
            bgInsideCount += h;

            a = terrainCollisionMap[backgroundi + 0 + 6400 + 7];
            b = terrainCollisionMap[backgroundi + 0 + 7680 + 1];
            c = terrainCollisionMap[backgroundi + 1 + 7680 + 1];
            d = terrainCollisionMap[backgroundi + 2 + 7680 + 1];
            e = terrainCollisionMap[backgroundi + 3 + 7680 + 1];
            f = terrainCollisionMap[backgroundi + 4 + 7680 + 1];
            g = terrainCollisionMap[backgroundi + 5 + 7680 + 1];
            h = terrainCollisionMap[backgroundi + 6 + 7680 + 1];

            bgIntersectX += 3 * a;
            bgIntersectY += 1 * a;
            bgInsideCount += a;

            bgIntersectX += -3 * b;
            bgIntersectY += 2 * b;
            bgInsideCount += b;

            bgIntersectX += -2 * c;
            bgIntersectY += 2 * c;
            bgInsideCount += c;

            bgIntersectX += -1 * d;
            bgIntersectY += 2 * d;
            bgInsideCount += d;

            bgIntersectX += 0 * e;
            bgIntersectY += 2 * e;
            bgInsideCount += e;

            bgIntersectX += 1 * f;
            bgIntersectY += 2 * f;
            bgInsideCount += f;

            bgIntersectX += 2 * g;
            bgIntersectY += 2 * g;
            bgInsideCount += g;

            bgIntersectX += 3 * h;
            bgIntersectY += 2 * h;
            bgInsideCount += h;

            a = terrainCollisionMap[backgroundi + 0 + 8960 + 2];
            b = terrainCollisionMap[backgroundi + 1 + 8960 + 2];
            c = terrainCollisionMap[backgroundi + 2 + 8960 + 2];

            d = terrainCollisionMap[backgroundi + 3 + 8960 + 2];
            e = terrainCollisionMap[backgroundi + 4 + 8960 + 2];

            bgIntersectX += -2 * a;
            bgIntersectY += 3 * a;
            bgInsideCount += a;

            bgIntersectX += -1 * b;
            bgIntersectY += 3 * b;
            bgInsideCount += b;

            bgIntersectX += 0 * c;
            bgIntersectY += 3 * c;
            bgInsideCount += c;

            bgIntersectX += 1 * d;
            bgIntersectY += 3 * d;
            bgInsideCount += d;

            bgIntersectX += 2 * e;
            bgIntersectY += 3 * e;
            bgInsideCount += e;

            // Returns the weighted offset when any cell in the circle is non-zero, otherwise null.
            if (bgInsideCount > 0)
            {
                return new Vector2(bgIntersectX, bgIntersectY);
            }
            return null;
        }

        /// <summary>
        /// Reads the main byte map through the bounds-checked overload.
        /// </summary>
        int getTerrainValue(int x, int y)
        {
            return getTerrainValue(x, y, terrainCollisionMap);
        }

        /// <summary>
        /// Returns 0 for an empty map or an index outside the array, so off-map lookups behave as
        /// open space.
        /// </summary>
        int getTerrainValue(int x, int y, byte[] array)
        {
            if (isEmpty)
            {
                return 0;
            }

            // Only the flat index is checked, so an x past the end of a row reads a cell at the
            // start of the next row.
            int xy = x + y * width;

            // Negative indices and indices past the end both give 0 rather than throwing.
            if (xy < 0 || xy >= array.Length)
            {
                return 0;
            }
            return array[xy];
        }

        /// <summary>
        /// Returns true as soon as any cell in the shape's bounding rectangle holds non-zero
        /// terrain.
        /// </summary>
        public bool pixelCollideBackground(Vector2 objectPos, Vector2 objectOffset, Color[] shape, int imageWidth)
        {
            bool collisionResult = false;

            int backgroundX;
            int backgroundY;
            int objectX, objectY;
            // we offset it by 0.5, since the 0th pixel on our shape represents a position in between 0th and 1st (i.e. 0.5!)
            // thus we should search the backgrounds pixels starting from this position
            backgroundX = (int)(objectPos.X + 0.5f - objectOffset.X);
            backgroundY = (int)(objectPos.Y + 0.5f - objectOffset.Y);

            // count foors from the correct starting position, but reference the shape via it's 0th value
            objectX = backgroundX;
            objectY = backgroundY;

            // Every cell of the rectangle counts, whatever the alpha of the matching shape pixel.
            for (int i = 0; i < shape.Length; i++)
            {
                int tx = objectX;
                int ty = objectY;
                // getTerrainValue returns 0 for an empty map, so this test finds no collision
                // before generation.
                int collision = getTerrainValue(tx, ty);
                if (collision != 0)
                {
                    return true;
                }

                // look across each x coordinate (left to right) before iterating vrows downwards
                objectX++;
                // loop the given value back to the beginning of the rectangle
                if (objectX >= imageWidth + backgroundX)
                {
                    objectX = backgroundX;
                    objectY++;
                }

            }
            // Only reached when no cell collided, so this is always false.
            return collisionResult;
        }

        /// <summary>
        /// Tests a body against the terrain, pushes it away when it overlaps and, if asked, cuts a
        /// hole where it hit; returns true when a push was applied.
        /// </summary>
        public bool BackgroundCollision(double seconds, Body s, float scale, bool destroyAreaIfCollide)
        {

            // Nothing to hit before generation.
            if(isEmpty){
                return false;
            }

            Vector2? normal;

            // Bodies of any other type use the player mask; the mask's width must equal
            // s.Texture.Width, since that is the row width used for the walk.
            Color[] toUse = playerCollision;
            if (s is Ship)
            {
                toUse = playerCollision;
            }
            else if (s is Bullet)
            {
                toUse = bulletCollision;
            }
            else if (s is PowerupContainer)
            {
                toUse = powerupCollision;
            }
            else if (s is Particle)
            {
                toUse = particleCollision;
            }
            // terrainType 1 makes every non-zero cell count as terrain.
            normal = pixelOverlapBackgroundNormal(s.Position, Util.textureCentre(s.Texture), toUse, s.Texture.Width, scale, 1);

            
            // destroy stays null unless holes are requested; with terrainType 2 it counts only
            // cells of value 2 or more.
            Vector2? destroy = null;
            if (destroyAreaIfCollide)
            {
                // Both queries run before makeHole changes the map, so they see the terrain as it
                // was before this hit.
                destroy = pixelOverlapBackgroundNormal(s.Position, Util.textureCentre(s.Texture), toUse, s.Texture.Width, scale, 2);
            }


            bool retC = false;

            // A body that touches no terrain gets no force and the method returns false.
            if (normal != null)
            {

                    Vector2 n = normal.Value;
                    if (destroyAreaIfCollide)
                    {
                        // The hole is cut before the destroy check, so a body that returns false
                        // below has still made a hole.
                        makeHole(s.Position, (int)s.PixelRadius);
                        if (destroy.HasValue)
                        {
                            n = destroy.Value;
                        }
                        else
                        {
                            // A hit with no cell at value 2 or more returns false without applying
                            // any force.
                            return false;
                        }
                    }

                    Vector2 fv;

                    fv = s.Velocity;
                    float fvLength = fv.Length();
                    // A near-zero normal, from contacts that cancel out, is replaced by the
                    // velocity so the push acts against the direction of travel.
                    if (normal.Value.LengthSquared() < 0.000001f)
                    {
                        n = s.Velocity;
                    }

                    // The force points against n and scales with frame time; with n = (2, 0) and
                    // seconds 0.016 it is (-32000, 0).
                    s.addForce(-n * 1000000f * (float)seconds);
                retC = true;
                

            }
            return retC;
        }

        /// <summary>
        /// Public access to the bounds-checked terrain value; empty maps and off-map positions give
        /// 0.
        /// </summary>
        public int getValue(int x, int y)
        {
            return getTerrainValue(x, y);
        }

        /// <summary>
        /// Draws the display texture through the outline shader; the caller's batch must already be
        /// begun, and it is left begun in Deferred AlphaBlend mode whatever mode it had before.
        /// </summary>
        public void draw(SpriteBatch spriteBatch)
        {
            if (isEmpty)
            {
                return;
            }

            // With the InvisibleTerrain mutator active the terrain is not drawn but still
            // collides.
            if (Globals.get().CurrentRoundInfo.CurrentMutators.isActive(MutatorType.InvisibleTerrain))
            {
                return;
            }

            // One texel as a fraction of the texture: with width 1280 the x step is 1 / 1280 =
            // 0.00078125.
            EffectParameter scaleOffset = MediaStore.getEffect("outlineShader").Parameters["scale_offset"];
            scaleOffset.SetValue(new float[] { 1f / width, 1f / height });

            // The caller's batch is ended so the terrain can be drawn with the outline shader in
            // its own Immediate batch.
            spriteBatch.End();

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, MediaStore.getEffect("outlineShader"));

            spriteBatch.Draw(terrainTextureRT, Vector2.Zero, Color.White);

            spriteBatch.End();

            // The batch is reopened so the caller can keep drawing and later call End.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
        }

        /// <summary>
        /// Draws the collision-only image inside the caller's batch, which must already be begun;
        /// it does not change the batch's mode.
        /// </summary>
        public void drawSimulation(SpriteBatch spriteBatch)
        {
            if (isEmpty)
            {
                return;
            }

            if (Globals.get().CurrentRoundInfo.CurrentMutators.isActive(MutatorType.InvisibleTerrain))
            {
                return;
            }

            // The gray tint multiplies each colour channel by about half, drawing the image darker
            // than its stored colours.
            spriteBatch.Draw(terrainSimulationRT, Vector2.Zero, Color.Gray * 1f);
        }
    }
}
