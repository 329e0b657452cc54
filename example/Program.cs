/*
 * Drives one Scene from standard input until input ends. A line naming an ECustomInputCode presses
 * that input, and "wait SECONDS" advances simulated time; each is followed by the status line,
 * while any other line prints the usage hint instead.
 */
using System;
using System.Globalization;
using SolreTec.Common.Device;

namespace SolreTec.Plinko.Example
{
    public static class Program
    {
        public static void Main()
        {
            var scene = new Scene();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // Invariant culture makes "0.5" parse the same on any locale, and Enum.TryParse
                // below also accepts numeric strings.
                if (words.Length == 2 && words[0] == "wait" && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
                    scene.Wait(seconds);
                else if (words.Length == 1 && Enum.TryParse<ECustomInputCode>(words[0], out var input))
                    scene.Press(input);
                else
                {
                    Console.WriteLine("Type PrimaryButton, SecondButton, DoubleButton, ScrollMoveUp, ScrollMoveDown or wait SECONDS");
                    continue;
                }
                Console.WriteLine(scene.Status());
            }
        }
    }
}
