/*
 * Starts the program either as a window or as a headless installer. With a first argument of
 * --install or --uninstall, it finds the game and stops if the game is running. Install writes
 * unpacked bundles and a name-patched catalog into the game and cache folders; uninstall deletes
 * those bundles and the cache. Each step and the outcome go into a log file, and the process
 * returns without opening the form. Any other start shows MainForm.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace RobRunCN
{
    internal static class Program
    {
        /// <summary>
        /// Запуск без аргументов открывает окно. Аргументы --install / --uninstall
        /// выполняют действие без окна и пишут ход в файл рядом с программой.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (args != null && args.Length > 0)
            {
                // Lowercasing makes "--INSTALL" match too; any other first argument falls through
                // to the window.
                string cmd = args[0].ToLowerInvariant();
                if (cmd == "--install" || cmd == "--uninstall")
                {
                    StringBuilder log = new StringBuilder();
                    try
                    {
                        // A second argument is used only if it is longer than two characters, so
                        // "C:" still falls back to Api.FindGame.
                        string game = (args.Length > 1 && args[1].Length > 2)
                                          ? Path.GetFullPath(args[1])
                                          : Api.FindGame();
                        if (game == null) throw new Exception("game not found");
                        log.AppendLine("game=" + game);
                        if (Api.GameRunning()) throw new Exception("game is running");

                        if (cmd == "--install")
                        {
                            string sw = Api.SwDir(game);
                            // Bundles and Resources are read by the same index, so Resources must
                            // hold at least as many entries as Bundles.
                            for (int k = 0; k < Api.Bundles.Length; k++)
                            {
                                byte[] unpack = Api.Unpack(Api.Resources[k]);
                                File.WriteAllBytes(Path.Combine(sw, Api.ToZh0BundleName(Api.Bundles[k])), unpack);
                                log.AppendLine(Api.ToZh0BundleName(Api.Bundles[k]) + " " + unpack.Length);
                            }

                            string catName = Api.CatalogName(game);
                            string aa = Api.AaDir(game);
                            // The catalog is read from the AA folder, patched in memory and
                            // written under the catalog's name into the cache, so the game's own
                            // catalog.bin is left unchanged.
                            byte[] patched = Api.PatchNames(
                                File.ReadAllBytes(Path.Combine(aa, "catalog.bin")));
                            string cache = Api.CacheDir();
                            Directory.CreateDirectory(cache);
                            File.WriteAllBytes(Path.Combine(cache, catName), patched);
                            // The matching .hash file is taken from the SW folder and overwrites
                            // any earlier copy in the cache.
                            File.Copy(Path.Combine(sw, Path.ChangeExtension(catName, ".hash")),
                                      Path.Combine(cache, Path.ChangeExtension(catName, ".hash")),
                                      true);
                            log.AppendLine("catalog " + catName + " " + patched.Length);
                        }
                        else
                        {
                            string sw = Api.SwDir(game);
                            foreach (string f in Directory.GetFiles(sw, "*_zh0.bundle"))
                            {
                                File.Delete(f);
                                log.AppendLine("deleted " + Path.GetFileName(f));
                            }
                            string cache = Api.CacheDir();
                            // The whole cache folder is removed recursively; the log line is
                            // written even when the folder did not exist.
                            if (Directory.Exists(cache)) Directory.Delete(cache, true);
                            log.AppendLine("cache removed");
                        }
                        log.AppendLine("RESULT OK");
                    }
                    catch (Exception ex)
                    {
                        log.AppendLine("RESULT FAIL " + ex.Message);
                        // Only an access error in a process that is not elevated triggers a
                        // relaunch, with every argument wrapped in quotes, e.g. "--install"
                        // "C:\Game"; this process still logs FAIL.
                        if (ex is UnauthorizedAccessException
                            && !Api.IsElevated()
                            && Api.RelaunchElevated("\"" + string.Join("\" \"", args) + "\""))
                        {
                            log.AppendLine("relaunched elevated");
                        }
                    }
                    try
                    {
                        File.WriteAllText(
                            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RobRunCN.log"),
                            log.ToString());
                    }
                    catch
                    {
                        // If the program folder is not writable, the log goes to the temp folder
                        // under a different name; a failure there is ignored.
                        try
                        {
                            File.WriteAllText(
                                Path.Combine(Path.GetTempPath(), "RobRunCN2.log"),
                                log.ToString());
                        }
                        catch { }
                    }
                    // Returning here keeps command-line runs from opening the window.
                    return;
                }
            }

            Application.Run(new MainForm());
        }
    }
}
