// Stand-in for the engine's Color, Color32 and ColorUtility: float and byte RGBA with their conversions.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b)
            : this(r, g, b, 1f)
        {
        }

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color clear => new Color(0f, 0f, 0f, 0f);

        // Channel by channel, t clamped to [0, 1].
        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(
                a.r + (b.r - a.r) * t,
                a.g + (b.g - a.g) * t,
                a.b + (b.b - a.b) * t,
                a.a + (b.a - a.a) * t);
        }

        public static Color operator *(Color a, Color b)
        {
            return new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);
        }
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }

        public static implicit operator Color32(Color c)
        {
            return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        }

        private static byte ToByte(float channel)
        {
            // Here midpoints round away from zero, while Unity's conversion uses Mathf.Round,
            // which rounds them to even.
            return (byte)Math.Round(Mathf.Clamp01(channel) * 255f, MidpointRounding.AwayFromZero);
        }
    }

    public static class ColorUtility
    {
        // Accepts "#RGB", "#RRGGBB", "#RRGGBBAA" and the names red, green, blue, white and black.
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default(Color);
            if (string.IsNullOrEmpty(htmlString))
            {
                return false;
            }
            string text = htmlString.Trim();
            switch (text.ToLowerInvariant())
            {
                case "red": color = new Color(1f, 0f, 0f, 1f); return true;
                // Unity maps "green" to the HTML green, #008000; this stub gives full-intensity
                // green.
                case "green": color = new Color(0f, 1f, 0f, 1f); return true;
                case "blue": color = new Color(0f, 0f, 1f, 1f); return true;
                case "white": color = Color.white; return true;
                case "black": color = Color.black; return true;
            }
            if (text[0] != '#')
            {
                return false;
            }
            string hex = text.Substring(1);
            // A four-digit "#RGBA" string fails the length check below in this stub, while Unity
            // accepts it.
            if (hex.Length == 3)
            {
                hex = new string(new[] { hex[0], hex[0], hex[1], hex[1], hex[2], hex[2] });
            }
            if (hex.Length == 6)
            {
                hex += "FF";
            }
            if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint rgba))
            {
                return false;
            }
            color = new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
            return true;
        }
    }
}
