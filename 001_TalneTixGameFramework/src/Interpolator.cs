/*
 * Blends between a start value and an end value along an easing curve chosen by InterpolationType.
 * The base class turns an amount into two weights that add up to 1. Each subclass, here the one
 * for Vector2, combines StartValue and EndValue using those weights.
 */
using System;

using Microsoft.Xna.Framework;

namespace TalneTix.GameFramework
{
	#region Vector2Interpolator class

    public abstract class Interpolator<T>
    {
        public InterpolationType InterpolationType;
        public T StartValue;
        public T EndValue;

        public Interpolator() 
        {
            InterpolationType = InterpolationType.Cubic;
        }

        /// <param name="amount">A value from 0 to 1.</param>
        public abstract T GetValueAt(float amount);

        protected void GetInterpolation(float amount, out float multiplier1, out float multiplier2)
        {
            if (InterpolationType == InterpolationType.Cubic)
            {
                // SmoothStep clamps amount to 0..1 and eases in and out. Example: 0.5 maps to 0.5
                // and 0.25 maps to 0.15625.
                multiplier2 = MathHelper.SmoothStep(0, 1, amount);
            }
            else if (InterpolationType == InterpolationType.Accelerating)
            {
                // Cubic ease-in; example: 0.5 gives 0.125.
                multiplier2 = amount * amount * amount;
            }
            else if (InterpolationType == InterpolationType.Decelerating)
            {
                float subamount = 1 - amount;
                // The mirror of the accelerating curve; example: 0.5 gives 1 - 0.125 = 0.875.
                multiplier2 = 1 - subamount * subamount * subamount;
            }
            else
            {
                // Linear fallback for any other type. Nothing is clamped here, so amounts outside
                // 0..1 extrapolate past the end values.
                multiplier2 = amount;
            }
            multiplier1 = 1 - multiplier2;
        }
    }

    /// <summary>
    /// An interpolation for Vector2 values.
    /// </summary>
    // although it would seem better not to specialize, doing so
    // significantly lowers GC churn (4x fewer collections)
    public class Vector2Interpolator : Interpolator<Vector2>
    {
        public Vector2Interpolator()
        {
            StartValue = Vector2.Zero;
            EndValue = Vector2.UnitX;
        }
        public Vector2Interpolator(Vector2 startValue, Vector2 endValue, InterpolationType interpolationType)
        {
            StartValue = startValue;
            EndValue = endValue;
            InterpolationType = interpolationType;
        }

        /// <param name="amount">A value from 0 to 1.</param>
        public override Vector2 GetValueAt(float amount)
        {
            float multiplier1, multiplier2;
            GetInterpolation(amount, out multiplier1, out multiplier2);
            // Example: start (0,0), end (10,0), Decelerating at 0.5 gives 0.125*(0,0) +
            // 0.875*(10,0) = (8.75,0).
            return multiplier1 * StartValue + multiplier2 * EndValue;
        }
    }
	#endregion
}
