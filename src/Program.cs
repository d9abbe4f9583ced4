namespace CastleWar
{
    static class Program
    {
        static void Main()
        {
            using (var game = new CastleWar())
            {
                game.Run();
            }
        }
    }
}
