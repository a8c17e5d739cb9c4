// Stand-in for the engine's TextAsset, Texture and Texture2D: pixels kept in memory, PNG/JPEG through System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        R8 = 63
    }

    public enum FilterMode
    {
        Bilinear = 1
    }

    /// <summary>A text file the scene refers to.</summary>
    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public class Texture : Object
    {
        protected Texture()
        {
        }

        // Virtual so that textures whose size changes on their own (a camera feed) can report it.
        public virtual int width { get; protected set; }

        public virtual int height { get; protected set; }
    }

    public partial class Texture2D : Texture
    {
        private const long JpegQuality = 75;

        // RGBA bytes, four per pixel, rows from the bottom up as the engine counts them.
        private byte[] _pixels;

        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height)
        {
        }

        /// <summary>
        /// Decodes a PNG or JPEG image and resizes the texture to it; false when the bytes are no image.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            try
            {
                using (var stream = new MemoryStream(data))
                using (var bitmap = new Bitmap(stream))
                {
                    Resize(bitmap.Width, bitmap.Height);
                    var area = new System.Drawing.Rectangle(0, 0, width, height);
                    var locked = bitmap.LockBits(area, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    try
                    {
                        // Each image row is BGRA, top row first.
                        var row = new byte[width * 4];
                        for (int y = 0; y < height; y++)
                        {
                            Marshal.Copy(locked.Scan0 + y * locked.Stride, row, 0, row.Length);
                            int target = (height - 1 - y) * width * 4;
                            for (int x = 0; x < width * 4; x += 4)
                            {
                                _pixels[target + x] = row[x + 2];
                                _pixels[target + x + 1] = row[x + 1];
                                _pixels[target + x + 2] = row[x];
                                _pixels[target + x + 3] = row[x + 3];
                            }
                        }
                    }
                    finally
                    {
                        bitmap.UnlockBits(locked);
                    }
                }
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (ExternalException)
            {
                return false;
            }
        }

        public byte[] EncodeToJPG()
        {
            using (var bitmap = ToBitmap(false))
            {
                var codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                using (var parameters = new EncoderParameters(1))
                using (var output = new MemoryStream())
                {
                    parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, JpegQuality);
                    bitmap.Save(output, codec, parameters);
                    return output.ToArray();
                }
            }
        }

        public byte[] EncodeToPNG()
        {
            using (var bitmap = ToBitmap(true))
            using (var output = new MemoryStream())
            {
                bitmap.Save(output, ImageFormat.Png);
                return output.ToArray();
            }
        }

        /// <summary>The pixels top row first, as BGR or BGRA.</summary>
        private Bitmap ToBitmap(bool alpha)
        {
            var format = alpha ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb;
            int channels = alpha ? 4 : 3;
            var bitmap = new Bitmap(width, height, format);
            var locked = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, format);
            try
            {
                var row = new byte[locked.Stride];
                for (int y = 0; y < height; y++)
                {
                    int source = (height - 1 - y) * width * 4;
                    for (int x = 0; x < width; x++)
                    {
                        row[x * channels] = _pixels[source + x * 4 + 2];
                        row[x * channels + 1] = _pixels[source + x * 4 + 1];
                        row[x * channels + 2] = _pixels[source + x * 4];
                        if (alpha)
                        {
                            row[x * 4 + 3] = _pixels[source + x * 4 + 3];
                        }
                    }
                    Marshal.Copy(row, 0, locked.Scan0 + y * locked.Stride, row.Length);
                }
            }
            finally
            {
                bitmap.UnlockBits(locked);
            }
            return bitmap;
        }

        /// <summary>Pixel (x, y) counted from the bottom left; coordinates are clamped to the texture.</summary>
        public Color GetPixel(int x, int y)
        {
            x = Math.Max(0, Math.Min(width - 1, x));
            y = Math.Max(0, Math.Min(height - 1, y));
            int i = (y * width + x) * 4;
            return new Color(_pixels[i] / 255f, _pixels[i + 1] / 255f, _pixels[i + 2] / 255f, _pixels[i + 3] / 255f);
        }

        // Pixels live in memory only: there is no GPU copy to upload.
        public void Apply()
        {
        }

        private void Resize(int newWidth, int newHeight)
        {
            width = newWidth;
            height = newHeight;
            _pixels = new byte[newWidth * newHeight * 4];
        }
    }
}
