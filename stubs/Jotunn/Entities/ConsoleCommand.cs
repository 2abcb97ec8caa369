// Stand-in for Jotunn's ConsoleCommand (Jotunn.Entities): a console command a mod adds; the game's
// Terminal runs it by name with the words after it.
using System.Collections.Generic;

namespace Jotunn.Entities
{
    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }
        public abstract string Help { get; }

        public abstract void Run(string[] args);

        public virtual void Run(string[] args, Terminal context)
        {
            Run(args);
        }

        public virtual List<string> CommandOptionList()
        {
            return new List<string>();
        }
    }
}
