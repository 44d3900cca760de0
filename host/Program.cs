using System;

namespace TheRebirthKnight.Host
{
    /// <summary>The start: loads the first scene, then reads one typed command a line until quit.</summary>
    public static class Program
    {
        public static int Main()
        {
            var host = new GameHost(Console.WriteLine);
            host.Start();
            string line;
            while (!host.Quit && (line = Console.ReadLine()) != null)
            {
                string output = host.Execute(line);
                if (!string.IsNullOrEmpty(output)) Console.WriteLine(output);
            }
            return 0;
        }
    }
}
