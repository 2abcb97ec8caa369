/*
 * Each test gets its own temp folder, can write a config into the BepInEx layout under it, and
 * runs the example program with commands fed on standard input. Run blocks until the process
 * quits, so its whole output can be asserted as one string.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Namekeeper.Tests
{
    /// <summary>Runs the example host as its own process in a fresh folder and returns what it printed.</summary>
    internal sealed class Host
    {
        internal string Folder { get; } = Directory.CreateTempSubdirectory("namekeeper-").FullName;
        internal string ConfigPath => Path.Combine(Folder, "BepInEx", "config", "com.selnovan.valheimnamekeeper.cfg");

        internal void WriteConfig(string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, text);
        }

        internal string Run(string commands, string arguments = "")
        {
            string program = Path.Combine(AppContext.BaseDirectory, "Namekeeper.Example.dll");
            var start = new ProcessStartInfo("dotnet", "\"" + program + "\" " + arguments)
            {
                WorkingDirectory = Folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using Process process = Process.Start(start);
            // Both streams start reading before input is written, so a full pipe buffer cannot
            // stall the child while the test waits on it.
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEndAsync();
            // Semicolons become line breaks, giving one command per line, and a final quit ends
            // the session.
            process.StandardInput.Write(commands.Replace(";", "\n") + "\nquit\n");
            process.StandardInput.Close();
            if (!process.WaitForExit(120000))
            {
                process.Kill(true);
                throw new TimeoutException("The host did not stop:\n" + output.Result);
            }
            return output.Result + error.Result;
        }
    }
}
