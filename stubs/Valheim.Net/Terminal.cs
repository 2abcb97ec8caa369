// Stand-in for Valheim's Terminal and Console (global namespace): the in-game console. Output is
// printed to standard output; a typed line runs the console command of that name registered
// through Jotunn's CommandManager, or the built-in "help".
using System;
using System.Collections.Generic;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

public class Terminal : MonoBehaviour
{
    public virtual void AddString(string text)
    {
        System.Console.Out.WriteLine("[Console] " + text);
    }

    /// <summary>Runs one console line; false when no command of that name exists.</summary>
    public bool TryRunCommand(string line)
    {
        if (string.IsNullOrWhiteSpace(line)) return false;
        string[] parts = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        string name = parts[0];
        string[] args = new string[parts.Length - 1];
        Array.Copy(parts, 1, args, 0, args.Length);
        if (name == "help")
        {
            foreach (ConsoleCommand command in Commands()) AddString(command.Name + " - " + command.Help);
            return true;
        }
        foreach (ConsoleCommand command in Commands())
        {
            if (!string.Equals(command.Name, name, StringComparison.OrdinalIgnoreCase)) continue;
            try
            {
                command.Run(args, this);
            }
            catch (Exception e)
            {
                AddString("Command " + name + " failed: " + e.Message);
            }
            return true;
        }
        AddString("Unknown command " + name);
        return false;
    }

    private static IEnumerable<ConsoleCommand> Commands()
    {
        return CommandManager.Instance.CustomCommands;
    }
}

public class Console : Terminal
{
    private static Console s_instance;

    public static Console instance => s_instance;

    private void Awake()
    {
        s_instance = this;
    }

    private void OnDestroy()
    {
        if (s_instance == this) s_instance = null;
    }

    public void Print(string text)
    {
        AddString(text);
    }

    /// <summary>The stand-in console never opens over the game: its lines come from the host.</summary>
    public static bool IsVisible()
    {
        return false;
    }
}
