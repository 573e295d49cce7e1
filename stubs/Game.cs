// Stand-in game: the launcher starts it after an update; it only says that it started.
class Game
{
    static void Main()
    {
        System.Console.WriteLine("Stand-in game started.");
    }
}
