using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace RobRunCN
{
    /// <summary>
    /// The program's own logic: where the game, its language pack and its cache live, the
    /// embedded Chinese bundles, and the catalog patch that points the game at them.
    /// </summary>
    static class Api
    {
        /// <summary>
        /// The game's company folder under AppData/LocalLow. It is not known here, so this is a
        /// placeholder name.
        /// </summary>
        const string GameCompany = "RobRunCompany";

        /// <summary>
        /// The game's three language bundles that the Chinese ones stand in for. Placeholder names:
        /// the real ones are not known here.
        /// </summary>
        public static readonly string[] Bundles =
        {
            "localization-strings_assets_all_5e1c.bundle",
            "localization-fonts_assets_all_9b2d.bundle",
            "localization-ui_assets_all_a7f3.bundle",
        };

        /// <summary>
        /// The embedded, gzipped Chinese bundle of each entry in Bundles, paired by index.
        /// </summary>
        public static readonly string[] Resources =
        {
            "RobRunCN.zh0_strings.gz",
            "RobRunCN.zh0_fonts.gz",
            "RobRunCN.zh0_ui.gz",
        };

        public static byte[] Unpack(string resource)
        {
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
            using (GZipStream gz = new GZipStream(s, CompressionMode.Decompress))
            using (MemoryStream ms = new MemoryStream())
            {
                gz.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The last four characters before ".bundle" become "_zh0", so the name keeps its length
        /// and PatchNames can rewrite it inside the binary catalog in place.
        /// </summary>
        public static string ToZh0BundleName(string name)
        {
            string stem = name.Substring(0, name.Length - ".bundle".Length);
            return stem.Substring(0, stem.Length - 4) + "_zh0.bundle";
        }

        public static byte[] PatchNames(byte[] catalog)
        {
            byte[] patched = (byte[])catalog.Clone();
            foreach (string b in Bundles)
            {
                byte[] from = Encoding.UTF8.GetBytes(b);
                byte[] to = Encoding.UTF8.GetBytes(ToZh0BundleName(b));
                for (int i = 0; i + from.Length <= patched.Length; i++)
                {
                    int j = 0;
                    while (j < from.Length && patched[i + j] == from[j]) j++;
                    if (j == from.Length) Buffer.BlockCopy(to, 0, patched, i, to.Length);
                }
            }
            return patched;
        }

        public static string AaDir(string game) { return Path.Combine(game, "ROB RUN_Data", "StreamingAssets", "aa"); }
        public static string SwDir(string game) { return Path.Combine(AaDir(game), "StandaloneWindows64"); }

        /// <summary>
        /// The name of the game's catalog_*.hash in the language-pack folder, with the extension
        /// .bin.
        /// </summary>
        public static string CatalogName(string game)
        {
            string[] hashes = Directory.GetFiles(SwDir(game), "catalog_*.hash");
            if (hashes.Length == 0)
                throw new FileNotFoundException("找不到游戏的 catalog_*.hash：" + SwDir(game));
            return Path.ChangeExtension(Path.GetFileName(hashes[0]), ".bin");
        }

        public static string CacheDir()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                                "AppData", "LocalLow", GameCompany, "ROB RUN", "com.unity.addressables");
        }

        /// <summary>
        /// Looks in Steam's own folder, then in each library that its libraryfolders.vdf lists.
        /// </summary>
        public static string FindGame()
        {
            string steam;
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\Valve\Steam"))
                steam = k == null ? null : k.GetValue("SteamPath") as string;
            if (steam == null) return null;

            List<string> libraries = new List<string> { steam };
            string vdf = Path.Combine(steam, "steamapps", "libraryfolders.vdf");
            if (File.Exists(vdf))
                foreach (Match m in Regex.Matches(File.ReadAllText(vdf), "\"path\"\\s+\"([^\"]*)\""))
                    libraries.Add(m.Groups[1].Value.Replace("\\\\", "\\"));

            foreach (string lib in libraries)
            {
                string game = Path.Combine(lib, "steamapps", "common", "ROB RUN");
                if (Directory.Exists(Path.Combine(game, "ROB RUN_Data"))) return Path.GetFullPath(game);
            }
            return null;
        }

        public static bool GameRunning() { return Process.GetProcessesByName("ROB RUN").Length > 0; }

        public static bool IsElevated()
        {
            using (WindowsIdentity id = WindowsIdentity.GetCurrent())
                return new WindowsPrincipal(id).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Starts this program again as administrator; false when it could not be started, as when
        /// the elevation prompt is declined. Only Windows has the "runas" verb: elsewhere (Mono) the
        /// copy would start unelevated, fail the same way and relaunch again, so none is started.
        /// </summary>
        public static bool RelaunchElevated(string args)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return false;
            try
            {
                Process.Start(new ProcessStartInfo(Assembly.GetExecutingAssembly().Location, args)
                {
                    UseShellExecute = true,
                    Verb = "runas"
                });
                return true;
            }
            catch { return false; }
        }

        public static string HashHex(byte[] data)
        {
            using (SHA256 sha = SHA256.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in sha.ComputeHash(data)) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
