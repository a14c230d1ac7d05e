using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace RobRunCN.Tests
{
    public class ApiTests
    {
        [Fact]
        public void Zh0NameKeepsTheLengthAndEndsInZh0Bundle()
        {
            foreach (string b in Api.Bundles)
            {
                string zh0 = Api.ToZh0BundleName(b);
                Assert.Equal(b.Length, zh0.Length);
                Assert.Equal(b.Substring(0, b.Length - 11) + "_zh0.bundle", zh0);
            }
        }

        [Fact]
        public void PatchNamesRewritesEveryOccurrenceInPlaceAndLeavesTheRest()
        {
            byte[] head = { 0, 1, 2, 0xff };
            string body = Api.Bundles[0] + "|" + Api.Bundles[1] + "|" + Api.Bundles[2] + "|" + Api.Bundles[0];
            byte[] catalog = head.Concat(Encoding.UTF8.GetBytes(body)).ToArray();

            byte[] patched = Api.PatchNames(catalog);

            Assert.Equal(head, patched.Take(head.Length));
            Assert.Equal(string.Join("|", new[] { 0, 1, 2, 0 }.Select(k => Api.ToZh0BundleName(Api.Bundles[k]))),
                         Encoding.UTF8.GetString(patched, head.Length, patched.Length - head.Length));
            Assert.Contains(Api.Bundles[0], Encoding.UTF8.GetString(catalog));
        }

        [Fact]
        public void CatalogNameFailsClearlyWithoutAHashFile()
        {
            string game = Path.Combine(Path.GetTempPath(), "robruncn-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Api.SwDir(game));
            try
            {
                FileNotFoundException ex = Assert.Throws<FileNotFoundException>(() => Api.CatalogName(game));
                Assert.Contains("catalog_*.hash", ex.Message);
            }
            finally { Directory.Delete(game, true); }
        }
    }
}
