using System;
using System.IO;
using Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One run of the start in a folder of its own: the host's commands, all that is printed (the
    /// plugin's log included), and the config file that the plugin writes there.
    /// </summary>
    internal sealed class Session : IDisposable
    {
        internal const string ConfigPath = "BepInEx/config/blockstory.combatstatistics.cfg";
        private readonly StringWriter output = new StringWriter();
        private readonly TextWriter console = Console.Out;
        private readonly Host host;
        internal readonly string Folder;

        internal Session(string config = null, bool ngui = true, string folder = null)
        {
            Folder = folder ?? Directory.CreateTempSubdirectory("combat-").FullName;
            Directory.SetCurrentDirectory(Folder);
            if (config != null) { Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath)); File.WriteAllText(ConfigPath, config); }
            Console.SetOut(output);
            host = new Host(ngui);
        }

        internal string Log { get { return output.ToString(); } }
        internal string Config { get { return File.ReadAllText(Path.Combine(Folder, ConfigPath)); } }

        /// <summary>Plays the commands and returns what they printed.</summary>
        internal string Do(params string[] commands)
        {
            int start = output.GetStringBuilder().Length;
            foreach (string command in commands) host.Run(command);
            return output.ToString().Substring(start);
        }

        public void Dispose() { host.Dispose(); Console.SetOut(console); }
    }
}
