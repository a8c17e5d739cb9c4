// Stand-in for the NativeGallery plug-in: the device gallery is a Gallery folder under the persistent data path.
using System.IO;
using UnityEngine;

public static class NativeGallery
{
    public enum Permission
    {
        Denied = 0,
        Granted = 1,
        ShouldAsk = 2
    }

    /// <summary>Saves the image as PNG into the album's folder: Gallery/{album}/{filename}.</summary>
    public static Permission SaveImageToGallery(Texture2D image, string album, string filename)
    {
        var folder = Path.Combine(Application.persistentDataPath, "Gallery", album);
        Directory.CreateDirectory(folder);
        File.WriteAllBytes(Path.Combine(folder, filename), image.EncodeToPNG());
        return Permission.Granted;
    }
}
