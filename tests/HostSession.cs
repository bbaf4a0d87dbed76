using System.IO;

/// <summary>
/// Plays the game from its start as a player does: a new process on a save folder, the first scene loaded by the
/// start (Program.Start, with its scene builders), then the player's typed commands (host/Commands.cs). Returns what
/// the screen showed; the engine's log is GameBoot.Log. The game stays as the commands left it (quit at the end).
/// </summary>
public static class HostSession
{
    public static string Play(string commands)
    {
        return Play(GameBoot.NewFolder(), commands);
    }

    /// <summary>
    /// Plays on the save folder; a server folder that another device's session also names is their shared save server.
    /// </summary>
    public static string Play(string folder, string commands, string server = null)
    {
        GameBoot.NewProcess(folder);
        Program.Start(folder, server);
        StringWriter output = new StringWriter();
        Commands.Run(new StringReader(commands), output);
        return output.ToString();
    }
}
