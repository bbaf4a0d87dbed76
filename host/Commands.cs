// The start's typed commands, each a thing a player does.
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Reads commands one a line: "wait N" runs N frames, "show" prints the screen, "quit" ends the run.
/// Lines starting with # are comments.
/// </summary>
public static class Commands
{
    public static int Run(TextReader input, TextWriter output)
    {
        string line;
        while ((line = input.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                continue;
            }
            output.WriteLine("> " + line.Trim());
            switch (words[0])
            {
                case "wait":
                    EngineHost.RunFrames(words.Length > 1 ? int.Parse(words[1]) : 1);
                    break;
                case "show":
                    Show(output);
                    break;
                case "quit":
                    EngineHost.Quit();
                    output.WriteLine("bye");
                    return 0;
                default:
                    output.WriteLine("unknown command: " + words[0]);
                    break;
            }
        }
        EngineHost.Quit();
        return 0;
    }

    static void Show(TextWriter output)
    {
        output.WriteLine("time " + Time.time.ToString("0.00") + "s, frame " + Time.frameCount);
    }
}
