// Starts the game: reads one command a line from standard input until the end or `quit`.
using System;

namespace GamePlayer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int width = 1024, height = 768;
            string data = null;
            // Stopping one short of the end means a trailing flag with no value is ignored;
            // "--screen 800x600" sets 800 by 600, other arguments are skipped, and a malformed
            // size throws from int.Parse.
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--screen")
                {
                    string[] size = args[++i].Split('x');
                    width = int.Parse(size[0]);
                    height = int.Parse(size[1]);
                }
                else if (args[i] == "--data")
                    data = args[++i];
            }
            Player player = new Player(width, height, data, Console.Out);
            string line;
            while (!player.Finished && (line = Console.ReadLine()) != null)
                player.Execute(line);
            // If input ends before a quit, this still quits the engine; after an earlier quit it
            // is ignored because Finished is already set.
            player.Execute("quit");
            return 0;
        }
    }
}
