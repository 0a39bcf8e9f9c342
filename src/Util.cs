using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace InsaneGame4
{
    //generic utility methods
    public class Util
    {
        /// <summary>
        /// One shared generator for the whole game, so calls made in a fixed order are not
        /// repeatable between runs; it is not locked, so use it from one thread only.
        /// </summary>
        private static Random r = new Random();

        public static double getRandomDouble()
        {
            return r.NextDouble();
        }

        public static double getRandomDouble(double multiplier)
        {
            return r.NextDouble() * multiplier;
        }

        public static double getRandomDoubleBetween(double min, double max)
        {
            // Result lies in [min, max); min greater than max is allowed and simply flips the
            // range.
            return r.NextDouble() * (max - min) + min;
        }

        public static float getRandomFloat()
        {
            return (float)r.NextDouble();
        }

        public static float getRandomFloat(float multiplier)
        {
            return (float)r.NextDouble() * multiplier;
        }

        public static float getRandomFloatBetween(float min, float max)
        {
            return (float)r.NextDouble() * (max - min) + min;
        }
    
        public static int getRandomInt(int maxExclusive)
        {
            return r.Next(maxExclusive);
        }
        
        public static byte getRandomByte(byte maxExclusive)
        {
            // Casting back to byte is lossless because Next never returns maxExclusive, so the top
            // value is 254 when 255 is passed.
            return (byte)r.Next(maxExclusive);
        }

        public static Vector2 getRandomVector(float x, float y)
        {
            return new Vector2(getRandomFloat(x), getRandomFloat(y));
        }

        public static Color getRandomColour()
        {
            return new Color(getRandomFloat(), getRandomFloat(), getRandomFloat());
        }

        public static Color getRandomColour(float minRGB)
        {
            // Each channel is lifted into [minRGB, 1); for example minRGB 0.25 gives channels
            // between 0.25 and 1.
            return new Color(getRandomFloat(1 - minRGB) + minRGB, getRandomFloat(1 - minRGB) + minRGB, getRandomFloat(1 - minRGB) + minRGB);
        }
        
        //returns a value between 0 and 1, being zero at startTime and one at endTime
        public static double makeTimerBetween0and1(double transitionTimer, double startTime, double endTime)
        {
            // Linear ramp clamped to [0,1]; for example start 2, end 6, timer 3 gives 0.25. Equal
            // start and end divide by zero.
            return Math.Min(1.0, Math.Max(0.0, (transitionTimer - startTime) * (1.0 / (endTime - startTime))));
        }

        //use to smoothly transition in and out a value between 0 and 1. takes a value between zero and 1 and returns a slow in/out smoothed version of it.
        public static double smoothTransition(double transitionTimer)
        {
            // Cosine ease: 0 gives 0, 0.5 gives 0.5, 1 gives 1, with zero slope at both ends.
            return 0.5 - Math.Cos(transitionTimer * Math.PI) * 0.5;
        }

        //swaps two integers
        public static void swap(ref int a, ref int b)
        {
            int t = a;
            a = b;
            b = t;
        }

        //where does a line segment intersect a circle?
        public static Vector2? lineCircleIntersection(Vector2 lineStart, Vector2 lineEnd, Vector2 circlePos, float circleRadius)
        {
            Vector2 d = lineEnd - lineStart;
            Vector2 f = circlePos - lineStart;

            // Fraction along the segment of the point nearest the circle centre; a zero-length
            // segment divides by zero here.
            float projection = Vector2.Dot(f, d) / Vector2.Dot(d, d);
            // The half-chord is measured from the foot of the perpendicular on the whole line.
            float lineProjection = projection;

            // Clamping keeps the nearest point on the segment rather than on the infinite line.
            if (projection < 0)
            {
                projection = 0;
            }
            else if (projection > 1)
            {
                projection = 1;
            }

            Vector2 intersectionLocation = lineStart + projection * d; //this will lie somewhere between anywhere between each end of the line
                                                                        //but it will not neccerily be inside of the radius
            
            Vector2 distance = circlePos - intersectionLocation; //this vector will let us determine if the circle actually
                                                                       //intersects the line

            double distanceLength = distance.Length();
            if (distanceLength <= circleRadius)
            {
                //it intersects
                double theta = Math.Acos((circlePos - (lineStart + lineProjection * d)).Length() / circleRadius); //theta will tell us how far through the line it intersects

                // Half-chord length: with radius 10 and centre distance 6 this is 8, so the entry
                // point sits 8 units back toward lineStart.
                double extraLength = Math.Sin(theta) * circleRadius; //how far back from the foot of the perpendicular the intersection occurs

                // This is not re-clamped, so the returned point can lie before lineStart when the
                // start is already inside the circle.
                double finalProjection = lineProjection - extraLength / d.Length(); 

                return lineStart + d * (float)finalProjection;
            }
            else
            {
                return null;
            }
        }

        public static Vector2 textureSize(Texture2D tex)
        {
            return new Vector2(tex.Width, tex.Height);
        }

        public static Vector2 textureCentre(Texture2D tex)
        {
            return new Vector2(tex.Width, tex.Height) * 0.5f;
        }

        public static string Multiply(string source, int multiplier)
        {
            // Capacity is sized up front so the appends never grow the buffer; a negative
            // multiplier throws here.
            StringBuilder sb = new StringBuilder(multiplier * source.Length);
            for (int i = 0; i < multiplier; i++)
            {
                sb.Append(source);
            }

            return sb.ToString();
        }
    }
}
