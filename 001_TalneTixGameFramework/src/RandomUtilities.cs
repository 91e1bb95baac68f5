/*
 * Draws random floats and vectors between given bounds from one shared Random instance.
 */
using System;
using Microsoft.Xna.Framework;

namespace TalneTix.GameFramework
{
    public class RandomUtilities
    {
        public static Random Generator = new Random();

        public static float Between(float min, float max)
        {
            // NextDouble lies in [0,1), so a draw of 0.25 between 2 and 6 gives 3, and the result
            // can reach min but not max when min < max.
            return MathHelper.Lerp(min, max, (float)Generator.NextDouble());
        }

        public static Vector3 Between(Vector3 min, Vector3 max)
        {
            // Each component takes its own draw, so the point can fall anywhere in the box, not
            // only on the min-max diagonal.
            return new Vector3
            {
                X = MathHelper.Lerp(min.X, max.X, (float)Generator.NextDouble()),
                Y = MathHelper.Lerp(min.Y, max.Y, (float)Generator.NextDouble()),
                Z = MathHelper.Lerp(min.Z, max.Z, (float)Generator.NextDouble())
            };
        }
    }
}
