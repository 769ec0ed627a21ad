// The start: plays the Unity player's part, reading commands from standard input (see README.md).
using System;

public static class Program
{
    public static int Main(string[] args)
    {
        string device = "desktop", joystick = null, prefs = null, build = null;
        for (int i = 0; i < args.Length; i += 2)
        {
            string value = i + 1 < args.Length ? args[i + 1] : null;
            if (value != null && args[i] == "--device") device = value;
            else if (value != null && args[i] == "--joystick") joystick = value;
            else if (value != null && args[i] == "--prefs") prefs = value;
            else if (value != null && args[i] == "--build") build = value;
            else
            {
                Console.Error.WriteLine("usage: Example [--device desktop|ouya|android] [--joystick NAME] [--prefs FILE] [--build demo|beta]");
                return 2;
            }
        }
        Host.Start(device, joystick, prefs, Console.Out, build);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (Console.IsInputRedirected && line.Trim().Length > 0) Console.WriteLine("> " + line.Trim());
            if (!Host.Execute(line, Console.Out)) break;
        }
        return 0;
    }
}
