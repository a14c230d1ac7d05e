using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace RobRunCN.Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void InstallWritesTheBundlesAndThePatchedCatalogToTheCache()
        {
            using (Sandbox box = new Sandbox())
            {
                string log = box.Run("--install \"" + box.Game + "\"");

                Assert.Contains("RESULT OK", log);
                string sw = Api.SwDir(box.Game);
                for (int k = 0; k < Api.Bundles.Length; k++)
                    Assert.Equal(Api.Unpack(Api.Resources[k]),
                                 File.ReadAllBytes(Path.Combine(sw, Api.ToZh0BundleName(Api.Bundles[k]))));
                string cached = Directory.GetFiles(box.Home, "catalog_1.0.0.bin", SearchOption.AllDirectories).Single();
                Assert.EndsWith(Path.Combine("ROB RUN", "com.unity.addressables", "catalog_1.0.0.bin"), cached);
                string catalog = File.ReadAllText(cached);
                foreach (string b in Api.Bundles)
                {
                    Assert.Contains(Api.ToZh0BundleName(b), catalog);
                    Assert.DoesNotContain(b, catalog);
                }
                Assert.Equal(File.ReadAllText(Path.Combine(sw, "catalog_1.0.0.hash")),
                             File.ReadAllText(Path.ChangeExtension(cached, ".hash")));
                Assert.Contains(Api.Bundles[0], File.ReadAllText(Path.Combine(Api.AaDir(box.Game), "catalog.bin")));
            }
        }

        [Fact]
        public void UninstallRemovesEveryZh0BundleAndTheCache()
        {
            using (Sandbox box = new Sandbox())
            {
                box.Run("--install \"" + box.Game + "\"");
                File.WriteAllText(Path.Combine(Api.SwDir(box.Game), "older_zh0.bundle"), "");

                string log = box.Run("--uninstall \"" + box.Game + "\"");

                Assert.Contains("deleted older_zh0.bundle", log);
                Assert.Contains("RESULT OK", log);
                Assert.Empty(Directory.GetFiles(box.Steam, "*_zh0.bundle", SearchOption.AllDirectories));
                Assert.Empty(Directory.GetDirectories(box.Home, "com.unity.addressables", SearchOption.AllDirectories));
                Assert.True(File.Exists(Path.Combine(Api.SwDir(box.Game), "catalog_1.0.0.hash")));
            }
        }

        [Fact]
        public void InstallWithoutAFolderFindsTheGameInASteamLibrary()
        {
            using (Sandbox box = new Sandbox())
            {
                string library = Path.Combine(box.Root, "Library");
                Directory.CreateDirectory(Path.Combine(library, "steamapps"));
                Directory.Move(Path.Combine(box.Steam, "steamapps", "common"), Path.Combine(library, "steamapps", "common"));
                File.WriteAllText(Path.Combine(box.Steam, "steamapps", "libraryfolders.vdf"),
                    "\"libraryfolders\"\n{\n\t\"0\"\n\t{\n\t\t\"path\"\t\t\"" + box.Steam + "\"\n\t}\n" +
                    "\t\"1\"\n\t{\n\t\t\"path\"\t\t\"" + library + "\"\n\t}\n}\n");
                box.SetSteamPath(box.Steam);

                string log = box.Run("--install");

                Assert.Contains("game=" + Path.Combine(library, "steamapps", "common", "ROB RUN"), log);
                Assert.Contains("RESULT OK", log);
            }
        }

        [Fact]
        public void InstallFailsWhenNoGameIsFound()
        {
            using (Sandbox box = new Sandbox())
                Assert.Contains("RESULT FAIL game not found", box.Run("--install"));
        }

        [Fact]
        public void InstallStopsWhileTheGameIsRunning()
        {
            using (Sandbox box = new Sandbox())
            {
                string fakeGame = Path.Combine(box.Root, "ROB RUN");
                File.Copy("/bin/sleep", fakeGame);
                using (Process game = Process.Start(fakeGame, "60"))
                {
                    try
                    {
                        string log = box.Run("--install \"" + box.Game + "\"");

                        Assert.Contains("game=" + box.Game, log);
                        Assert.Contains("RESULT FAIL game is running", log);
                        Assert.Empty(Directory.GetFiles(box.Steam, "*_zh0.bundle", SearchOption.AllDirectories));
                    }
                    finally { game.Kill(); }
                }
            }
        }
    }
}
