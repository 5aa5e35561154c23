// The mod's start: loads the plug-in, starts a new game and plays typed commands (see Host).
using System;

Host.Boot();
Console.WriteLine(Host.Run("new " + (args.Length > 0 ? args[0] : "1")) + " Type a command (help for the list), quit to end.");
for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
{
    string output = Host.Run(line);
    if (output.Length > 0) Console.WriteLine(output);
}
