// Stand-in for the in-house engine's log console (DRARAVAN): lines go to stdout and to the grabbing ConsoleControl.
using DRARAVAN.Drawing.UI.Controls;

namespace DRARAVAN
{
    public static class GameConsole
    {
        internal static ConsoleControl Output;

        public static void WriteLine(string line)
        {
            System.Console.WriteLine(line);
            if (Output != null)
            {
                Output.Add(line);
            }
        }
    }
}
