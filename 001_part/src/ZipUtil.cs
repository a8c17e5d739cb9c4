/*
 * Wraps SharpZipLib's FastZip to extract an archive into a folder and to pack a folder into an
 * archive.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

public class ZipUtil {
    public static void Unzip(string zipFilePath, string location) {
        // Creates the target folder and any missing parents first; an existing folder is left as
        // it is.
        Directory.CreateDirectory(location);
        var fz = new FastZip();
        fz.ExtractZip(zipFilePath, location, null);
    }

    public static void Zip(string zipFilePath, string directory) {
        var fz = new FastZip();
        // Passing true makes the archive include files in subdirectories too.
        fz.CreateZip(zipFilePath, directory, true, null);
    }
}
