/*
 * Plain data struct holding the coefficients, powers and offset of one trigonometric term, with no
 * behaviour of its own.
 */
using System;

namespace InsaneGame4.Terrain
{
    public struct TrigTerm
    {
        public double multiple;

        public int anglePower;
        public Boolean cos;

        public double internalMultiplier;
        public int internalAnglePower;
        public double angleOffset;
    }
}
