namespace LudumDare
{
    /// <summary>
    /// The Tag of a collidable that the proteins react to.
    /// </summary>
    public class CollideableTag
    {
        public bool IsPlayer;
    }
}
