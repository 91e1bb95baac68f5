namespace TalneTix.GameFramework
{
    /// <summary>
    /// The ways a value can be interpolated over time
    /// </summary>
    public enum InterpolationType
    {
        /// <summary>
        /// Linear is 0, the default value for an unset field.
        /// </summary>
        Linear,
        Decelerating,
        Accelerating,
        Cubic
    }
}
