/*
 * Draws an animated menu panel: a translucent fill centred on a position, outlined by 8-pixel line
 * segments and diagonal corner sprites, with a notched tab below the bottom-left when the panel is
 * wide enough. All timing lives in one TransitionTimer. The lifecycle methods forward to it, and
 * draw reads its state on each call to decide whether to draw and at what size. During a
 * transition the panel is sized between an 8-pixel square and its full inner size, with height and
 * width each driven by a different half of the normalised timer. Colour changes take effect on the
 * next draw.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using InsaneGame4.ContentManagement;
using InsaneGame4.Transition;

namespace InsaneGame4.Menu {
    public class MenuBorder {
        /// <summary>
        /// Centre of the panel, not its corner; draw offsets half the inner size each way to find
        /// the edges.
        /// </summary>
        private Vector2 position;
        public Vector2 Position { get { return position; } }

        /// <summary>
        /// Size of the filled area only; border lines and corners are drawn outside it, up to 8
        /// pixels beyond each edge.
        /// </summary>
        private Vector2 innerSize;
        private Color borderColour;
        public Color BorderColour {
            get { return borderColour; }
            set { borderColour = value; }
        }
        private Color fillColour;
        public Color FillColour {
            get { return fillColour; }
            set { fillColour = value; }
        }

        TransitionTimer transitionTimer;

        public MenuBorder(Vector2 centrePosition, Vector2 innerSize, double delay) {
            this.position = centrePosition;
            this.innerSize = innerSize;
            this.borderColour = Color.White;
            // Black scaled by 0.88, so whatever is behind the panel shows faintly through the
            // fill.
            this.fillColour = Color.Black * 0.88f;
            this.transitionTimer = new TransitionTimer(0.2, delay);
        }

        /// <summary>
        /// These lifecycle methods only forward to the timer, which holds all animation state; draw
        /// reads just its IsDisabled, State and NormalisedTransitionTimer.
        /// </summary>
        public void reset(double delay) {
            transitionTimer.reset(delay);
        }

        public void destroy(double delay) {
            transitionTimer.destroy(delay);
        }

        public void finish() {
            transitionTimer.finish();
        }

        public void disable() {
            transitionTimer.disable();
        }

        public void update(double seconds) {
            transitionTimer.update(seconds);
        }

        public void draw(SpriteBatch spriteBatch) {
            // A disabled timer hides the panel whatever its state.
            if (transitionTimer.IsDisabled) {
                return;
            }
            // Inactive draws nothing, Active draws at full size, and any other state animates the
            // size.
            if (transitionTimer.State != TransitionState.Inactive) {
                Vector2 finalInnerSize = innerSize;
                int cornerSize = 8;
                // Each dimension is interpolated from cornerSize to its full size by a smoothed
                // fraction: height from the timer's 0 to 0.5 window, width from its 0.5 to 1
                // window, so the two change in separate halves of the transition. Example: inner
                // width 200 with a smoothed fraction of 0.5 gives 8 + 192 × 0.5 = 104.
                if (transitionTimer.State != TransitionState.Active) {
                    finalInnerSize.X = (cornerSize + (finalInnerSize.X - cornerSize) * (float)Util.smoothTransition(
                        Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0.5, 1)));
                    finalInnerSize.Y = (cornerSize + (finalInnerSize.Y - cornerSize) * (float)Util.smoothTransition(
                        Util.makeTimerBetween0and1(transitionTimer.NormalisedTransitionTimer, 0, 0.5)));
                }

                Vector2 topLeft = position - finalInnerSize * 0.5f;
                Vector2 bottomRight = position + finalInnerSize * 0.5f;
                Vector2 fillSize = finalInnerSize * 1;

                // The fill covers exactly the animated inner rectangle, with coordinates truncated
                // to whole pixels.
                spriteBatch.Draw(MediaStore.getTexture2D("lineblank"),
                                 new Rectangle((int)topLeft.X, (int)(topLeft.Y), (int)fillSize.X, (int)fillSize.Y),
                                 null, fillColour, 0f, Vector2.Zero,
                                 SpriteEffects.None, 1f);

                // tabDial counts cornerSize units, so the tab is 8 × 8 = 64 pixels long. It
                // appears only when the rounded width reaches cornerSize × (tabDial + 1) = 72,
                // which leaves room for its 8-pixel sloped end. Rounding fillSize.X + 0.5 turns a
                // width of 100.3 into 101.
                int tabDial = 8;
                if ((int)(Math.Round(fillSize.X + 0.5f)) >= cornerSize * (tabDial + 1)) {
                    // Extends the fill 8 pixels below the bottom edge under the tab: a 64-pixel
                    // strip plus an 8×8 lineblank2 piece at its right end.
                    spriteBatch.Draw(MediaStore.getTexture2D("lineblank"),
                                     new Rectangle((int)topLeft.X, (int)(bottomRight.Y), cornerSize * tabDial, cornerSize),
                                     null, fillColour, 0f, Vector2.Zero,
                                     SpriteEffects.None, 1f);
                    spriteBatch.Draw(MediaStore.getTexture2D("lineblank2"),
                                     new Rectangle((int)topLeft.X + cornerSize * tabDial, (int)(bottomRight.Y), cornerSize, cornerSize),
                                     null, fillColour, 0f, Vector2.Zero,
                                     SpriteEffects.None, 1f);
                }

                // Top-left corner, diagonally outside topLeft. The later corners reuse this
                // texture rotated by quarter turns. Rotation is about the rectangle's top-left, so
                // each one is placed at the far side of its cell: the top-right one, set at
                // bottomRight.X + 8, ends up covering bottomRight.X to bottomRight.X + 8.
                spriteBatch.Draw(MediaStore.getTexture2D("linediagonal"),
                                 new Rectangle((int)topLeft.X - cornerSize, (int)topLeft.Y - cornerSize, cornerSize, cornerSize),
                                 null, borderColour, 0f, Vector2.Zero,
                                 SpriteEffects.None, 1f);
                // Top edge spans the rounded width, one cornerSize above the fill.
                spriteBatch.Draw(MediaStore.getTexture2D("linesegment"),
                                 new Rectangle((int)topLeft.X, (int)topLeft.Y - cornerSize, (int)(Math.Round(fillSize.X + 0.5f)), cornerSize),
                                 null, borderColour, 0f, Vector2.Zero,
                                 SpriteEffects.None, 1f);
                spriteBatch.Draw(MediaStore.getTexture2D("linediagonal"),
                                 new Rectangle((int)bottomRight.X + cornerSize, (int)topLeft.Y - cornerSize, cornerSize, cornerSize),
                                 null, borderColour, (float)Math.PI / 2, Vector2.Zero,
                                 SpriteEffects.None, 1f);
                // Left edge: rotated a quarter turn, the segment runs down from topLeft with its
                // thickness to the left of the fill; with a tab it is 8 pixels longer to reach the
                // lowered bottom.
                if ((int)(Math.Round(fillSize.X + 0.5f)) < cornerSize * (tabDial + 1)) {
                    spriteBatch.Draw(MediaStore.getTexture2D("linesegment"),
                                     new Rectangle((int)topLeft.X, (int)(topLeft.Y), (int)(Math.Round(fillSize.Y + 0.5f)), cornerSize),
                                     null, borderColour, (float)Math.PI / 2, Vector2.Zero,
                                     SpriteEffects.None, 1f);
                }
                else {
                    spriteBatch.Draw(MediaStore.getTexture2D("linesegment"),
                                     new Rectangle((int)topLeft.X, (int)(topLeft.Y), (int)(Math.Round(fillSize.Y + 0.5f)) + cornerSize, cornerSize),
                                     null, borderColour, (float)Math.PI / 2, Vector2.Zero,
                                     SpriteEffects.None, 1f);
                }
                // Bottom-right corner, rotated half a turn so it covers the 8×8 cell just below
                // and right of bottomRight.
                spriteBatch.Draw(MediaStore.getTexture2D("linediagonal"),
                                 new Rectangle((int)bottomRight.X + cornerSize, (int)bottomRight.Y + cornerSize, cornerSize, cornerSize),
                                 null, borderColour, (float)Math.PI, Vector2.Zero,
                                 SpriteEffects.None, 1f);
                // Without a tab the bottom edge runs the full rounded width leftward from
                // bottomRight.X, and the bottom-left corner sits level with it.
                if ((int)(Math.Round(fillSize.X + 0.5f)) < cornerSize * (tabDial + 1)) {
                    spriteBatch.Draw(MediaStore.getTexture2D("linesegment"),
                                     new Rectangle((int)bottomRight.X, (int)bottomRight.Y + cornerSize, (int)(Math.Round(fillSize.X + 0.5f)), cornerSize),
                                     null, borderColour, (float)Math.PI, Vector2.Zero,
                                     SpriteEffects.None, 1f);
                    spriteBatch.Draw(MediaStore.getTexture2D("linediagonal"),
                                     new Rectangle((int)topLeft.X - cornerSize, (int)bottomRight.Y + cornerSize, cornerSize, cornerSize),
                                     null, borderColour, 3 * (float)Math.PI / 2, Vector2.Zero,
                                     SpriteEffects.None, 1f);
                }
                else {
                    // With a tab the upper bottom edge stops 72 pixels short of the left side; a
                    // width of 200 gives a 128-pixel segment running left from bottomRight.X.
                    spriteBatch.Draw(MediaStore.getTexture2D("linesegment"),
                                     new Rectangle((int)bottomRight.X, (int)bottomRight.Y + cornerSize,
                                                   (int)(Math.Round(fillSize.X + 0.5f)) - cornerSize * (tabDial + 1), cornerSize),
                                     null, borderColour, (float)Math.PI, Vector2.Zero,
                                     SpriteEffects.None, 1f);
                    // Lower edge of the tab: 64 pixels, one cornerSize further down, ending at the
                    // left side.
                    spriteBatch.Draw(MediaStore.getTexture2D("linesegment"),
                                     new Rectangle((int)bottomRight.X - ((int)(Math.Round(fillSize.X + 0.5f)) - cornerSize * (tabDial)), (int)bottomRight.Y + cornerSize * 2,
                                                   cornerSize * tabDial, cornerSize),
                                     null, borderColour, (float)Math.PI, Vector2.Zero,
                                     SpriteEffects.None, 1f);
                    // Bottom-left corner drops a further cornerSize to meet the tab's lower edge.
                    spriteBatch.Draw(MediaStore.getTexture2D("linediagonal"),
                                     new Rectangle((int)topLeft.X - cornerSize, (int)bottomRight.Y + cornerSize + cornerSize, cornerSize, cornerSize),
                                     null, borderColour, 3 * (float)Math.PI / 2, Vector2.Zero,
                                     SpriteEffects.None, 1f);
                    // This and the next diagonal form the slope between the upper bottom edge and
                    // the tab, both in the column 64 to 72 pixels from the left side, one in each
                    // row.
                    spriteBatch.Draw(MediaStore.getTexture2D("linediagonal"),
                                     new Rectangle((int)bottomRight.X - ((int)(Math.Round(fillSize.X + 0.5f)) - cornerSize * (tabDial)), (int)bottomRight.Y,
                                                   cornerSize, cornerSize),
                                     null, borderColour, 0, Vector2.Zero,
                                     SpriteEffects.None, 1f);
                    spriteBatch.Draw(MediaStore.getTexture2D("linediagonal"),
                                     new Rectangle((int)bottomRight.X - ((int)(Math.Round(fillSize.X + 0.5f)) - cornerSize * (tabDial + 1)),
                                                   (int)bottomRight.Y + cornerSize * 2, cornerSize, cornerSize),
                                     null, borderColour, (float)Math.PI, Vector2.Zero,
                                     SpriteEffects.None, 1f);
                    // Sixteen 16×16 linetab sprites, stepped by cornerSize / 2 = 4 pixels from the
                    // left side, decorate the tab along the fill's bottom edge.
                    for (int i = 0; i < tabDial * 2; ++i) {
                        spriteBatch.Draw(MediaStore.getTexture2D("linetab"),
                                         new Rectangle((int)topLeft.X + i * cornerSize / 2, (int)bottomRight.Y - cornerSize / 2, cornerSize * 2, cornerSize * 2),
                                         null, borderColour, 0f, Vector2.Zero,
                                         SpriteEffects.None, 1f);
                    }
                }
                // Right edge: rotated three quarter turns, the segment runs up from bottomRight
                // with its thickness to the right of the fill.
                spriteBatch.Draw(MediaStore.getTexture2D("linesegment"),
                                 new Rectangle((int)bottomRight.X, (int)bottomRight.Y, (int)(Math.Round(fillSize.Y + 0.5f)), cornerSize),
                                 null, borderColour, 3 * (float)Math.PI / 2, Vector2.Zero,
                                 SpriteEffects.None, 1f);
            }
        }
    }
}
