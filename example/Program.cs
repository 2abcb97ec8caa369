// The example host: does the part of BepInEx, Jotunn and the game that starts the plugin, runs
// the frame loop and takes the player's actions as typed commands (see README.md).
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using Jotunn.Managers;
using UnityEngine;

namespace Namekeeper.Example
{
    internal static partial class Program
    {
        /// <summary>
        /// Each simulated frame advances the game by 0.1 seconds, so Wait(1f) runs ten frames.
        /// </summary>
        private const float FrameSeconds = 0.1f;
        private static bool _dedicated, _client, _admin;

        private static int Main(string[] args)
        {
            // --dedicated wins over --client, and --admin matters only with --client.
            _dedicated = args.Contains("--dedicated");
            _client = args.Contains("--client");
            _admin = args.Contains("--admin");
            EngineLoop.Headless = _dedicated;
            // Vanilla prefabs exist before the plugin is added, and the two "available" events
            // fire only afterwards, so handlers the plugin registers when it loads receive them.
            VanillaWorld.CreatePrefabs();
            LoadPlugin();
            PrefabManager.InvokeOnVanillaPrefabsAvailable();
            ZoneManager.InvokeOnVanillaLocationsAvailable();
            if (_dedicated) NetStandIn.StartDedicated();
            else if (_client) NetStandIn.StartClient(_admin);
            else NetStandIn.StartHost();
            Wait(1f);
            string line;
            // Reads commands until end of input or "quit". Blank lines are skipped without echo;
            // every other line is echoed after "> ".
            while ((line = System.Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                System.Console.WriteLine("> " + line);
                if (line == "quit") break;
                // Any exception a command throws is printed as "host: " plus its message, and the
                // loop goes on to the next line.
                try { Run(line); }
                catch (Exception ex) { System.Console.WriteLine("host: " + ex.Message); }
            }
            Wait(FrameSeconds);
            return 0;
        }

        /// <summary>Adds the plugin's BaseUnityPlugin to a GameObject, as BepInEx's chainloader does.</summary>
        private static void LoadPlugin()
        {
            Assembly plugin = Assembly.Load("Namekeeper");
            // First throws when the assembly has no concrete BaseUnityPlugin subclass.
            Type type = plugin.GetTypes().First(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract);
            GameObject manager = new GameObject("BepInEx_Manager");
            manager.AddComponent(type);
        }

        private static void Wait(float seconds)
        {
            // Runs whole frames until the total reaches seconds, less a small tolerance for float
            // sums: 0.3 runs three frames, 0.05 runs one, 0 runs none.
            for (float done = 0f; done < seconds - 0.001f; done += FrameSeconds) EngineLoop.RunFrame(FrameSeconds);
        }

        private static void Run(string line)
        {
            // The first word picks the command, case-sensitively. rest is the line after that
            // word, trimmed.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string rest = line.Substring(words[0].Length).Trim();
            switch (words[0])
            {
                case "wait": Wait(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)); break;
                // "sync KEY=VALUE" splits at the first '='. Text without '=' is passed whole as
                // both key and value.
                case "sync": SynchronizationManager.ApplySynced(rest.Split('=')[0], rest.Substring(rest.IndexOf('=') + 1)); Wait(FrameSeconds); break;
                case "goto": Goto(words, rest); break;
                case "look": Look(words.Length > 1 ? Number(words[1]) : 10f); break;
                case "give": Give(words[1], words.Length > 2 ? int.Parse(words[2]) : 1); break;
                case "inventory": Inventory(); break;
                case "drop": Drop(rest); break;
                case "hover": Hover(); break;
                case "use": Use(); break;
                case "pieces": Pieces(); break;
                case "build": Build(rest); break;
                case "remove": Remove(rest); break;
                case "ui": Ui(); break;
                case "click": Click(rest); break;
                case "type": TypeText(words[1], rest.Substring(words[1].Length).Trim()); break;
                // Key names parse ignoring case; unknown names throw.
                case "key": EngineInput.PressKey(Enum.Parse<KeyCode>(words[1], true)); Wait(FrameSeconds); break;
                case "console": global::Console.instance.TryRunCommand(rest); Wait(FrameSeconds); break;
                case "map": Map(); break;
                case "spawn": Spawn(rest); break;
                // Without a number, hit deals 50 damage and look searches 10 units.
                case "hit": Hit(words[1], words.Length > 2 ? Number(words[2]) : 50f); break;
                case "attack": Say("attack " + (Me.StartAttack(null, false) ? "started" : "refused")); Wait(FrameSeconds); break;
                case "power": Say("guardian power " + (Me.StartGuardianPower() ? "used" : "refused")); break;
                case "input": InputReads(); break;
                case "language": Localization.instance.SetLanguage(rest); Wait(FrameSeconds); break;
                default: System.Console.WriteLine("host: unknown command " + words[0]); break;
            }
        }
    }
}
