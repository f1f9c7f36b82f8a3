// Stands in for the browser page that hosts the plug-in: starts DropDownMenu.App and reads the user's input
// from standard input, a command a line, printing the screen after each.
using System;

namespace SilverlightHost
{
    /// <summary>
    /// Splits each line at its first space into a command and a trimmed argument, prints the
    /// command list for anything else, and raises Exit on quit or end of input.
    /// </summary>
    public static class Program
    {
        private const string Commands = "commands: click <text> | move <text> | key <keys> (Ctrl, Down, Enter, Escape, F, Ctrl+O) | quit";

        public static int Main()
        {
            var plugin = Plugin.Start(new DropDownMenu.App());
            Console.Write(plugin.Screen());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                var space = line.IndexOf(' ');
                var command = space < 0 ? line.Trim() : line.Substring(0, space);
                var argument = space < 0 ? "" : line.Substring(space + 1).Trim();
                Console.WriteLine("> " + line);
                if ((command == "click" || command == "move") && argument.Length > 0)
                {
                    var shown = plugin.Find(argument);
                    if (shown == null)
                        Console.WriteLine("nothing shows '" + argument + "'");
                    else if (command == "click")
                        plugin.ClickOn(shown);
                    else
                        plugin.MoveTo(shown);
                }
                else if (command == "key" && argument.Length > 0)
                {
                    if (!plugin.Key(argument))
                        Console.WriteLine("no key '" + argument + "'");
                }
                else
                {
                    Console.WriteLine(Commands);
                }
                Console.Write(plugin.Screen());
            }
            plugin.Quit();
            return 0;
        }
    }
}
