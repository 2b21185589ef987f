using System;

// The start: Unity's part. Registers the scenes, loads scene 0 (the main menu), then reads typed commands on standard input.
public static class Program
{
    public static int Main(string[] args)
    {
        Game.Boot(args);
        Shell shell = new Shell(Console.Out);
        string line;
        while (!shell.Quit && (line = Console.ReadLine()) != null)
        {
            shell.Run(line);
        }
        return 0;
    }
}
