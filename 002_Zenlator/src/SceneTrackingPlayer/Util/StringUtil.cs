/*
 * Two text helpers. The first measures a string's rendered width by summing each character's
 * advance, after asking the font to rasterize those characters at that size and style. The second
 * strips accents by decomposing the string, dropping combining marks, and recomposing what
 * remains.
 */
using System.Globalization;
using System.Text;
using UnityEngine;

namespace SceneTrackingPlayer.Util
{
    public static class StringUtil
    {
        public static int GetStringLength(string message, Font font, int fontSize, FontStyle style)
        {
            int width = 0;

            // Requests the characters first, so that GetCharacterInfo has entries for this size
            // and style.
            font.RequestCharactersInTexture(message, fontSize, style);
            
            foreach (var character in message.ToCharArray())
            {
                CharacterInfo info;
                font.GetCharacterInfo(character, out info, fontSize, style);
                width += info.advance;
            }

            return width;
        }
        
        public static string RemoveDiacritics(string str)
        {
            var normalizedString = str.Normalize(NormalizationForm.FormD);
            var stringBuilder = new StringBuilder();

            for (var i = 0; i < normalizedString.Length; i++)
            {
                var c = normalizedString[i];
                // Example: é decomposes into e plus a combining acute accent. The accent is a
                // non-spacing mark and is skipped, leaving e.
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    stringBuilder.Append(c);
            }
            return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
        }
    }
}
