using TalneTix.GameFramework;

namespace LudumDare
{
    /// <summary>
    /// What the player has picked up so far.
    /// </summary>
    public class GameStateComponent : FrameworkComponent
    {
        public int RedProteins;
        public bool PolypToggleState;
    }
}
