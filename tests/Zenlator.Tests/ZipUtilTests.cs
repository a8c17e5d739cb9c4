/*
 * Round-trips a small folder through ZipUtil.Zip and Unzip inside a new temporary folder. The
 * folder holds a nested directory, a text file and a binary file. The test then compares the
 * unzipped contents byte for byte and deletes the folder.
 */
using System.IO;
using Xunit;

namespace Zenlator.Tests
{
    public class ZipUtilTests
    {
        [Fact]
        public void ZipThenUnzipRoundTripsAFolder()
        {
            // A new GUID per run keeps separate runs from sharing a folder.
            var root = Path.Combine(Path.GetTempPath(), "zenlator-zip-" + System.Guid.NewGuid().ToString("N"));
            var source = Path.Combine(root, "source");
            Directory.CreateDirectory(Path.Combine(source, "assets", "a1"));
            File.WriteAllText(Path.Combine(source, "project.json"), "{\"oid\":\"p\"}");
            // The byte 250 is above 127, so the content is not plain ASCII text.
            File.WriteAllBytes(Path.Combine(source, "assets", "a1", "image.png"), new byte[] { 1, 2, 3, 250 });

            ZipUtil.Zip(Path.Combine(root, "p.zip"), source);
            // The output path nests "p" under "out", neither of which exists before the call.
            ZipUtil.Unzip(Path.Combine(root, "p.zip"), Path.Combine(root, "out", "p"));

            Assert.Equal("{\"oid\":\"p\"}", File.ReadAllText(Path.Combine(root, "out", "p", "project.json")));
            Assert.Equal(new byte[] { 1, 2, 3, 250 }, File.ReadAllBytes(Path.Combine(root, "out", "p", "assets", "a1", "image.png")));
            Directory.Delete(root, true);
        }
    }
}
