using System;

/// <summary>
/// The program's start: reads the settings, then one command a line from standard input, and prints
/// the screen after each command. Ends on quit or at the end of the input.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        HostSettings settings = new HostSettings();
        for (int i = 0; i < args.Length; i++) {
            switch (args[i]) {
                case "--data": settings.DataFolder = args[++i]; break;
                case "--version": settings.Version = args[++i]; break;
                case "--dev": settings.DevelopmentBuild = true; break;
                case "--editor": settings.Editor = true; break;
                case "--quiet": settings.ShowLog = false; break;
                default:
                    Console.Error.WriteLine("usage: Host [--data DIR] [--dev] [--version X.Y.Z] [--editor] [--quiet]");
                    return 2;
            }
        }

        HostApp app = new HostApp();
        Console.WriteLine(app.Start(settings));
        string line;
        while (!app.Ended && (line = Console.ReadLine()) != null) {
            if (line.Trim().Length == 0) {
                continue;
            }
            Console.WriteLine("> " + line.Trim());
            Console.WriteLine(app.Execute(line));
        }
        // The end of the input closes the application as quit does.
        if (!app.Ended) {
            app.Execute("quit");
        }
        return 0;
    }
}
