namespace LudumDare
{
    public static class DebugSettings
    {
        /// <summary>
        /// Draws the proteins as plain models instead of instanced ones.
        /// </summary>
        public static bool DisableInstancing = false;
    }
}
