/*
 * Runs local player-agent processes for the admin client. AgentNameProvider turns an agent number
 * into a login name. AgentFleetController launches one process per name, routes each output line
 * into a per-agent buffer or stat table, and formats these for display. _lock guards the agent,
 * output, stats and log collections, which both the process reader threads and the caller's thread
 * touch. Every change goes through RaiseChanged, and settings round-trip through a key=value file
 * beside the client.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Client.Admin
{
    /// <summary>The names player agents log in with, from the name set the Agents tab picks.</summary>
    public static class AgentNameProvider
    {
        /// <summary>
        /// Each set holds twelve names, and set names ignore case, so "mir" finds Mir.
        /// </summary>
        private static readonly Dictionary<string, string[]> Sets = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            ["Mir"] = new[] { "Aldren", "Borin", "Cedra", "Dorran", "Elwyn", "Fenna", "Garrik", "Hesta", "Ivor", "Jorna", "Kelda", "Lorcan" },
            ["Nagash"] = new[] { "Arkhan", "Belkor", "Cryssa", "Drakmor", "Esmerak", "Ferox", "Ghoran", "Hexia", "Iskar", "Jurhak", "Kharzul", "Lethra" },
        };

        /// <summary>The name of agent number index (from 0) of the set; past the list, a number follows the name.</summary>
        public static string GetName(string nameSet, int index)
        {
            // An unknown or null set name falls back to Mir.
            string[] names = Sets.TryGetValue(nameSet ?? string.Empty, out string[] set) ? set : Sets["Mir"];
            // With 12 names, index 5 gives "Fenna", 12 gives "Aldren1" and 13 gives "Borin1": from
            // the second round on, the round number follows the name.
            return names[index % names.Length] + (index < names.Length ? string.Empty : (index / names.Length).ToString(CultureInfo.InvariantCulture));
        }

        public static bool IsLikelyAgentName(string name)
        {
            // Trailing digits are stripped first, so "Borin1" and "borin" both match.
            string stem = (name ?? string.Empty).TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
            return Sets.Values.Any(set => set.Contains(stem, StringComparer.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Starts and stops the local player agents: one process of the PlayerAgents runtime beside the
    /// client per agent, each logging in to the game server as its own name. Keeps each agent's
    /// output and the stats it reports ("STAT Name=Value ..." lines), and its own settings in
    /// PlayerAgents.ini beside the client. Changed is raised on the thread that created it.
    /// </summary>
    public sealed class AgentFleetController
    {
        /// <summary>
        /// Cap on lines kept per agent and in the controller's own log.
        /// </summary>
        private const int OutputLines = 300;

        public static readonly string[] Commands = { "recall", "say", "status" };

        /// <summary>The window's loop, where Changed is raised; none when made outside a message loop.</summary>
        private readonly SynchronizationContext _context = System.Windows.Forms.Application.MessageLoop ? SynchronizationContext.Current : null;
        private readonly object _lock = new object();
        /// <summary>
        /// Keys ignore case, matching how StartOccupancyAsync compares wanted names.
        /// </summary>
        private readonly Dictionary<string, Process> _agents = new Dictionary<string, Process>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, List<string>> _output = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Per agent, the latest value of each stat name from its STAT lines, kept in key order.
        /// </summary>
        private readonly Dictionary<string, SortedDictionary<string, string>> _stats = new Dictionary<string, SortedDictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The controller's own messages, shown by FormatOutput when no agent is selected.
        /// </summary>
        private readonly List<string> _log = new List<string>();

        public int Occupancy = 3;
        public string NameSet = "Mir";
        public decimal Speed = 1m;
        public bool TestServer, AutoScale, AutoStart, AutoStartMcp, DebugAgents;

        public event Action Changed;

        public static string RuntimePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlayerAgents", "PlayerAgents.exe");
        private static string SettingsPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlayerAgents.ini");

        public bool Available => File.Exists(RuntimePath);
        public bool Busy { get; private set; }
        public int AutoStartCount => Occupancy;

        public string StatusText
        {
            get
            {
                int running;
                // Only live processes are counted; exited ones stay in _agents until the next
                // occupancy pass.
                lock (_lock) running = _agents.Values.Count(p => !p.HasExited);
                return (Busy ? "Working... " : string.Empty) + running + " agent(s) running, occupancy " + Occupancy + ", speed " + Speed.ToString("0.0", CultureInfo.InvariantCulture) + "x";
            }
        }

        public void LoadLocalSettings()
        {
            if (!File.Exists(SettingsPath)) return;
            foreach (string line in File.ReadAllLines(SettingsPath))
            {
                int split = line.IndexOf('=');
                // Lines with no "=" or with "=" first are skipped; unknown keys are ignored.
                if (split <= 0) continue;
                string value = line.Substring(split + 1).Trim();
                switch (line.Substring(0, split).Trim())
                {
                    // A value that fails to parse sets the field to its default (0, false or 0m),
                    // since TryParse writes its out argument either way.
                    case nameof(Occupancy): int.TryParse(value, out Occupancy); break;
                    case nameof(NameSet): NameSet = value; break;
                    case nameof(Speed): decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out Speed); break;
                    case nameof(TestServer): bool.TryParse(value, out TestServer); break;
                    case nameof(AutoScale): bool.TryParse(value, out AutoScale); break;
                    case nameof(AutoStart): bool.TryParse(value, out AutoStart); break;
                    case nameof(AutoStartMcp): bool.TryParse(value, out AutoStartMcp); break;
                    case nameof(DebugAgents): bool.TryParse(value, out DebugAgents); break;
                }
            }
        }

        public void SaveLocalSettings()
        {
            // Writes the keys LoadLocalSettings reads; Speed uses the invariant culture so it
            // reads back the same on any locale.
            File.WriteAllLines(SettingsPath, new[]
            {
                nameof(Occupancy) + "=" + Occupancy,
                nameof(NameSet) + "=" + NameSet,
                nameof(Speed) + "=" + Speed.ToString(CultureInfo.InvariantCulture),
                nameof(TestServer) + "=" + TestServer,
                nameof(AutoScale) + "=" + AutoScale,
                nameof(AutoStart) + "=" + AutoStart,
                nameof(AutoStartMcp) + "=" + AutoStartMcp,
                nameof(DebugAgents) + "=" + DebugAgents,
            });
        }

        public void Append(string line)
        {
            // The build task appends too, so the log changes only under the lock.
            lock (_lock) Add(_log, line);
            RaiseChanged();
        }

        /// <summary>Starts agents until Occupancy of them run, and stops those past it.</summary>
        public Task StartOccupancyAsync(string ip, int port)
        {
            // Saved before the runtime check, so settings persist even without a runtime.
            SaveLocalSettings();
            if (!Available)
            {
                Append("PlayerAgents runtime was not found next to this client.");
                return Task.CompletedTask;
            }
            // Occupancy 3 with Mir wants Aldren, Borin and Cedra. A negative Occupancy makes
            // Enumerable.Range throw.
            List<string> wanted = Enumerable.Range(0, Occupancy).Select(i => AgentNameProvider.GetName(NameSet, i)).ToList();
            lock (_lock)
            {
                // Keys are copied first because Stop removes from _agents during this loop.
                foreach (string name in _agents.Keys.Where(n => !wanted.Contains(n, StringComparer.OrdinalIgnoreCase)).ToList())
                    Stop(name);
                // Running wanted names are left alone; missing or exited ones get a new process.
                foreach (string name in wanted.Where(n => !_agents.TryGetValue(n, out Process p) || p.HasExited))
                    _agents[name] = Launch(name, ip, port);
            }
            Append("Occupancy " + Occupancy + ": " + string.Join(", ", wanted) + ".");
            // All work is synchronous, so the returned task is already complete.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stops every agent, then builds the runtime from its project when this client runs from a
        /// source tree that holds it (stubs/PlayerAgents), and puts it next to the client.
        /// </summary>
        public async Task StopAndBuildAsync(string ip, int port)
        {
            SaveLocalSettings();
            // Busy makes StatusText begin with "Working..." until the build ends.
            Busy = true;
            RaiseChanged();
            int stopped;
            lock (_lock)
            {
                // Counts every tracked agent, including ones that had already exited.
                stopped = _agents.Count;
                foreach (string name in _agents.Keys.ToList()) Stop(name);
            }
            Append("Stopped " + stopped + " agent(s).");
            string project = null;
            // Walks from the client folder up to the root; the nearest folder holding the project
            // wins.
            for (DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null && project == null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "stubs", "PlayerAgents", "PlayerAgents.csproj")))
                    project = Path.Combine(dir.FullName, "stubs", "PlayerAgents", "PlayerAgents.csproj");
            if (project == null)
                Append("No runtime project found above this client: nothing to build.");
            else
                await Task.Run(() => Build(project));
            Busy = false;
            RaiseChanged();
        }

        private void Build(string project)
        {
            // Builds into a temp folder, so a failed build leaves the existing runtime untouched.
            string output = Path.Combine(Path.GetTempPath(), "PlayerAgents-build");
            using Process build = Process.Start(new ProcessStartInfo("dotnet", "build -nologo -v q -o \"" + output + "\" \"" + project + "\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
            });
            // Output is read to the end before WaitForExit so the build cannot stall on a full
            // pipe.
            string log = build.StandardOutput.ReadToEnd();
            build.WaitForExit();
            if (build.ExitCode != 0)
            {
                Append("Build failed:\r\n" + log.Trim());
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(RuntimePath));
            File.Copy(Path.Combine(output, "PlayerAgents.exe"), RuntimePath, true);
            Append("Built the runtime: " + RuntimePath);
        }

        /// <summary>The line sent to the agents: the command and its argument; "" when a say has nothing to say.</summary>
        public string BuildCommand(string command, string argument)
        {
            // ("say", " hi ") gives "say hi", ("status", null) gives "status", and ("say", " ")
            // gives "".
            argument = (argument ?? string.Empty).Trim();
            if (command == "say" && argument.Length == 0) return string.Empty;
            return argument.Length == 0 ? command : command + " " + argument;
        }

        public string FormatStats(List<string> names)
        {
            // Each agent's block is its name followed by its stats, with a blank line between
            // blocks.
            if (names.Count == 0) return "Select an agent to view live character stats.";
            lock (_lock)
                return string.Join("\r\n\r\n", names.Select(name =>
                    name + "\r\n" + (_stats.TryGetValue(name, out SortedDictionary<string, string> stats) && stats.Count > 0
                        ? string.Join("\r\n", stats.Select(s => "  " + s.Key + ": " + s.Value))
                        : "  (no stats yet)")));
        }

        public string FormatOutput(List<string> names)
        {
            lock (_lock)
            {
                // With no agent selected, the controller's own log is shown.
                if (names.Count == 0) return string.Join("\r\n", _log);
                return string.Join("\r\n", names.SelectMany(name =>
                    (_output.TryGetValue(name, out List<string> lines) ? lines : new List<string> { "(no output yet)" }).Select(line => name + ": " + line)));
            }
        }

        private Process Launch(string name, string ip, int port)
        {
            string args = string.Join(" ", ip, port.ToString(CultureInfo.InvariantCulture), name, Speed.ToString("0.0", CultureInfo.InvariantCulture), DebugAgents ? "debug" : string.Empty).Trim();
            // On Unix the runtime runs through mono, with its quoted path as the first argument.
            bool mono = Environment.OSVersion.Platform == PlatformID.Unix;
            Process process = new Process
            {
                StartInfo = new ProcessStartInfo(mono ? "mono" : RuntimePath, mono ? "\"" + RuntimePath + "\" " + args : args)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                },
            };
            // Both streams feed Receive on reader threads, so STAT lines are parsed from either.
            process.OutputDataReceived += (o, e) => Receive(name, e.Data);
            process.ErrorDataReceived += (o, e) => Receive(name, e.Data);
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Launch runs while StartOccupancyAsync holds _lock, and Receive takes the same lock,
            // so early lines wait for these entries instead of being dropped. A relaunch starts
            // fresh buffers.
            _output[name] = new List<string>();
            _stats[name] = new SortedDictionary<string, string>();
            return process;
        }

        private void Stop(string name)
        {
            Process process = _agents[name];
            // The agent leaves _agents before it is asked to quit, so it is untracked even if
            // stopping fails; its output and stats stay readable.
            _agents.Remove(name);
            try
            {
                if (!process.HasExited)
                {
                    // The agent gets "quit" on standard input and two seconds to exit before it is
                    // killed.
                    process.StandardInput.WriteLine("quit");
                    if (!process.WaitForExit(2000)) process.Kill();
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is IOException || ex is System.ComponentModel.Win32Exception)
            {
                // Already gone.
            }
        }

        private void Receive(string name, string line)
        {
            // A null line marks the end of a stream.
            if (line == null) return;
            lock (_lock)
            {
                // "STAT Level=12 Gold=300" sets Level to "12" and Gold to "300", replacing older
                // values; pairs with nothing before "=" are skipped. If the agent has no stats
                // entry, the line goes to its output instead.
                if (line.StartsWith("STAT ", StringComparison.Ordinal) && _stats.TryGetValue(name, out SortedDictionary<string, string> stats))
                {
                    foreach (string pair in line.Substring(5).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        int split = pair.IndexOf('=');
                        if (split > 0) stats[pair.Substring(0, split)] = pair.Substring(split + 1);
                    }
                }
                else if (_output.TryGetValue(name, out List<string> lines))
                    Add(lines, line);
            }
            RaiseChanged();
        }

        private static void Add(List<string> lines, string line)
        {
            lines.Add(line);
            // With the cap at 300, adding the 301st line drops the oldest one.
            if (lines.Count > OutputLines) lines.RemoveRange(0, lines.Count - OutputLines);
        }

        private void RaiseChanged()
        {
            // Off the creating thread, Changed is posted to its loop. On that thread, or with no
            // loop captured, handlers run at once.
            if (_context != null && SynchronizationContext.Current != _context) _context.Post(_ => Changed?.Invoke(), null);
            else Changed?.Invoke();
        }
    }
}
