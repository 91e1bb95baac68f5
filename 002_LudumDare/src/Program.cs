/*
 * Entry point: runs the game, disposing it when Run returns.
 */
namespace LudumDare
{
    public static class Program
    {
        static void Main()
        {
            using (var game = new LudumDareGame())
            {
                game.Run();
            }
        }
    }
}
