/*
 * Plain data struct describing a trace: state names the outcome, alongside integer start and
 * collision coordinates and the Body that was hit.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InsaneGame4.Terrain;
using InsaneGame4.WorldObjects;

namespace InsaneGame4.WorldObjects
{
    public struct TraceResult
    {
        /// <summary>
        /// None is zero, so a default TraceResult reads as None rather than HitNothing.
        /// </summary>
        public enum TraceResultState { None, HitNothing, HitTerrain, HitEdge, HitPlayer, HitBody }
        public TraceResultState state;

        public int collideX;
        public int collideY;

        public int startX;
        public int startY;

        public Body hitBody;
    }
}
