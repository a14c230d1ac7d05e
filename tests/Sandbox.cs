using System;
using System.Diagnostics;
using System.IO;

namespace RobRunCN.Tests
{
    /// <summary>
    /// A temp folder holding a copy of the built exe (so its log lands here), a HOME for Mono's
    /// registry and the user profile, and a copy of the stand-in Steam folder from stubs/.
    /// </summary>
    sealed class Sandbox : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "robruncn-" + Guid.NewGuid().ToString("N"));
        public string Home { get { return Path.Combine(Root, "home"); } }
        public string Steam { get { return Path.Combine(Root, "Steam"); } }
        public string Game { get { return Path.Combine(Steam, "steamapps", "common", "ROB RUN"); } }

        public Sandbox()
        {
            Directory.CreateDirectory(Home);
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs", "Steam"))) dir = Path.GetDirectoryName(dir);
            Copy(Path.Combine(dir, "stubs", "Steam"), Steam);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RobRunCN.exe"), Path.Combine(Root, "RobRunCN.exe"));
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
        }

        /// <summary>Writes HKEY_CURRENT_USER\Software\Valve\Steam SteamPath where Mono keeps it.</summary>
        public void SetSteamPath(string steam)
        {
            string key = Path.Combine(Home, ".mono", "registry", "CurrentUser", "software", "valve", "steam");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"),
                "<values>\n<value name=\"SteamPath\"\ntype=\"string\">" + steam + "</value>\n</values>\n");
        }

        /// <summary>Runs the exe under Mono as a user would and returns its RobRunCN.log.</summary>
        public string Run(string args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Root, "RobRunCN.exe") + "\" " + args)
            {
                UseShellExecute = false
            };
            psi.EnvironmentVariables["HOME"] = Home;
            using (Process p = Process.Start(psi))
                if (!p.WaitForExit(60000)) { p.Kill(); throw new TimeoutException("RobRunCN " + args); }
            return File.ReadAllText(Path.Combine(Root, "RobRunCN.log"));
        }

        public void Dispose() { Directory.Delete(Root, true); }
    }
}
