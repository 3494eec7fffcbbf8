namespace ProjektZKomponentem
{
    /// <summary>
    /// The main class.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Disposing the game releases its graphics resources once Run returns.
            using (var game = new Game1())
                game.Run();
        }
    }
}
