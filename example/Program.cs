// The start: plays the Unity player's part, reading commands from standard input (see README.md).
using System;

public static class Program
{
    /// <summary>
    /// Reads option pairs, starts the host, then feeds each standard-input line to Execute until a
    /// command ends the session or input runs out. Returns 2 for bad arguments, otherwise 0.
    /// </summary>
    public static int Main(string[] args)
    {
        string device = "desktop", joystick = null, prefs = null, build = null;
        int scene = 0;
        // Options come in flag and value pairs, and a repeated flag keeps its last value. An
        // unknown flag, a flag without a value, or a scene that is not an integer prints the usage
        // line.
        for (int i = 0; i < args.Length; i += 2)
        {
            string value = i + 1 < args.Length ? args[i + 1] : null;
            if (value != null && args[i] == "--device") device = value;
            else if (value != null && args[i] == "--joystick") joystick = value;
            else if (value != null && args[i] == "--prefs") prefs = value;
            else if (value != null && args[i] == "--build") build = value;
            else if (value != null && args[i] == "--scene" && int.TryParse(value, out scene)) { }
            else
            {
                Console.Error.WriteLine("usage: Example [--device desktop|ouya|android] [--joystick NAME] [--prefs FILE] [--build demo|beta] [--scene N]");
                return 2;
            }
        }
        Host.Start(device, joystick, prefs, Console.Out, build, scene);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // With redirected input, each non-blank command is echoed, so the output reads as a
            // transcript of commands and results.
            if (Console.IsInputRedirected && line.Trim().Length > 0) Console.WriteLine("> " + line.Trim());
            if (!Host.Execute(line, Console.Out)) return 0;
        }
        // The end of the input quits as the quit command does.
        Host.Execute("quit", Console.Out);
        return 0;
    }
}
