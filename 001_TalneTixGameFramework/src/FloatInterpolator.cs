/*
 * Interpolates floats by weighting StartValue and EndValue with the two factors GetInterpolation
 * returns for an amount; the default range is 0 to 1.
 */
namespace TalneTix.GameFramework
{
    public class FloatInterpolator : Interpolator<float>
    {
        public FloatInterpolator()
        {
            StartValue = 0.0f;
            EndValue = 1.0f;
        }

        public FloatInterpolator(float startValue, float endValue, InterpolationType interpolationType)
        {
            StartValue = startValue;
            EndValue = endValue;
            InterpolationType = interpolationType;
        }

        public override float GetValueAt(float amount)
        {
            float mult1, mult2;
            GetInterpolation(amount, out mult1, out mult2);
            // Example: weights 0.75 and 0.25 with start 2 and end 6 give 3.
            return mult1 * StartValue + mult2 * EndValue;
        }
    }
}
