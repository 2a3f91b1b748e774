/*
 * Console entry point that starts the game, feeds each typed line to Game.Run and prints any
 * non-empty reply until quit or end of input.
 */
using System;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            Game.Start();
            Console.WriteLine("QUAVITOR a correr em " + Backend.BaseUrl + " - comandos: show, click, type, toggle, select, axis, key, mouse, focus, pause, wait, quit");

            string line;
            while (!Game.Ended && (line = Console.ReadLine()) != null)
            {
                string output = Game.Run(line);
                if (!string.IsNullOrEmpty(output))
                    Console.WriteLine(output);
            }

            // End of input without quit still sends quit.
            if (!Game.Ended)
                Game.Run("quit");
        }
    }
}
