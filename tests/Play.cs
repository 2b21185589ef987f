using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as the host does and plays typed commands, so each test runs a job as the player runs it.
public class Play
{
    readonly StringWriter output = new StringWriter();
    readonly Shell shell;

    /// <summary>
    /// Every test builds one Play, and it resets statics, PlayerPrefs and the engine, so tests must
    /// run one at a time; parallelization is off for the assembly.
    /// </summary>
    public Play(params string[] args)
    {
        Engine.Reset();
        // Cleared before boot, so bindings, skins and settings saved by earlier tests never carry
        // over.
        PlayerPrefs.DeleteAll();
        // a new start of the game: none of the last run's static state
        GameManager.ResetGameManager();
        PlayerTaskController.playersList.Clear();
        NetworkController.hasEveryoneSpawned = false;
        EscapeMenu.isEscapeEnabled = false;
        // the last match's oven items unsubscribe on their OnDisable, which a reset skips
        typeof(FireManager).GetField("FireEvent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        // Booted last, once every static is back to its starting value.
        Game.Boot(args);
        // The shell writes its replies and errors into output, which Output reads.
        shell = new Shell(output);
    }

    public Play Run(params string[] lines)
    {
        foreach (string line in lines)
        {
            shell.Run(line);
        }
        return this;
    }

    public string Output { get { return output.ToString(); } }

    public string Screen { get { return Shell.Screen(); } }
}
