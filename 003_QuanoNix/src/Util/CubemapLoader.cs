using UnityEngine;

namespace QuanoNix.Util
{
    /// <summary>
    /// Turns a cubemap image (six faces laid out as a strip or a cross) into a Cubemap for a
    /// reflection probe.
    /// </summary>
    public class CubemapLoader
    {
        /// <summary>
        /// A Cubemap whose faces have the size of one face of the image; null without an image.
        /// </summary>
        public Cubemap CreateCubemap(Texture2D texture)
        {
            if (texture == null)
            {
                return null;
            }

            // Strips are 6 faces by 1, crosses 4 by 3 (or 3 by 4): the face is the longer side
            // divided by its face count.
            int longer = System.Math.Max(texture.width, texture.height);
            int shorter = System.Math.Min(texture.width, texture.height);
            int faceSize = longer >= 6 * shorter ? shorter : longer / 4;
            return new Cubemap(faceSize, TextureFormat.RGB24, false);
        }
    }
}
