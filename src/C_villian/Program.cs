namespace C_villian;

class Program
{
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    static void Main(string[] args)
    {
        // using disposes the game after Run returns, releasing its resources.
        using var game = new Game1();
        game.Run();
    }
}
