/*
 * Describes a land region as a closed shape in polar form around a centre: the boundary radius at
 * each angle is a default radius plus a sum of trigonometric terms, and a point is inside when it
 * is nearer the centre than that radius.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using InsaneGame4.ContentManagement;
using InsaneGame4.Input;
using InsaneGame4.WorldObjects;
using InsaneGame4.Transition;
using InsaneGame4.GameData;
using InsaneGame4.Menu;
using InsaneGame4.Terrain;

namespace InsaneGame4.Terrain
{
    public class LandCentroid
    {
        public Vector2 position;
        public byte landType;
        public TrigTerm[] terms;
        public double defaultRadius;
        public double defaultAngle;

        /// <summary>
        /// Each term adds multiple * ang^anglePower * cos or sin(internalMultiplier *
        /// ang^internalAnglePower), where ang is the input plus defaultAngle plus angleOffset. With
        /// no terms the result is defaultRadius. Math.Pow gives NaN for a negative ang with a
        /// non-integer power.
        /// </summary>
        public float getAngleDistance(double angleIn)
        {
            double angle = angleIn + defaultAngle;
            double distance = defaultRadius;
            foreach (TrigTerm trig in terms)
            {
                double ang = angle + trig.angleOffset;
                double dist = trig.multiple * Math.Pow(ang, trig.anglePower);
                double ang2 = trig.internalMultiplier * Math.Pow(ang, trig.internalAnglePower);
                if (trig.cos)
                {
                    dist *= Math.Cos(ang2);
                }
                else
                {
                    dist *= Math.Sin(ang2);
                }
                distance += dist;
            }
            return (float)distance;
        }

        public bool isInside(Vector2 pixelPos)
        {
            // Compares squared lengths to avoid a square root; a point exactly on the boundary,
            // such as (6, 8) from the centre with radius 10, gives 100 < 100 and counts as
            // outside.
            float diffF = (pixelPos - position).LengthSquared();
            Vector2 diff = pixelPos - position;    
            double a = Math.Atan2(diff.Y, diff.X);
            float distF = getAngleDistance(a);
            return diffF < distF * distF;
        }
    }
}
