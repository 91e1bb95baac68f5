namespace TalneTix.GameFramework
{
    /// <summary>
    /// Whether selected meshes are drawn or hidden
    /// </summary>
    public enum MeshFilterMode
    {
        /// <summary>
        /// DrawSelected is 0, the default value for an unset field.
        /// </summary>
        DrawSelected,
        HideSelected
    }
}
