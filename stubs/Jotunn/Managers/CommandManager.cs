// Stand-in for Jotunn's CommandManager (Jotunn.Managers): the console commands mods add. The game's
// Terminal looks a typed command up by name in CustomCommands.
using System;
using System.Collections.Generic;
using Jotunn.Entities;

namespace Jotunn.Managers
{
    public class CommandManager
    {
        private static CommandManager _instance;
        private readonly List<ConsoleCommand> _commands = new List<ConsoleCommand>();

        public static CommandManager Instance => _instance ??= new CommandManager();

        public IReadOnlyList<ConsoleCommand> CustomCommands => _commands;

        public void AddConsoleCommand(ConsoleCommand command)
        {
            if (command == null || string.IsNullOrWhiteSpace(command.Name))
            {
                Main.Logger.LogWarning("Console command without a name was not added");
                return;
            }
            if (command.Name.IndexOf(' ') >= 0)
            {
                Main.Logger.LogWarning("Console command \"" + command.Name + "\" contains a space and was not added");
                return;
            }
            if (_commands.Exists(c => string.Equals(c.Name, command.Name, StringComparison.OrdinalIgnoreCase)))
            {
                Main.Logger.LogWarning("Console command \"" + command.Name + "\" already exists and was not added");
                return;
            }
            _commands.Add(command);
        }
    }
}
