// Stand-in for LitJson's JsonReader: turns JSON text into a JsonData tree.
using System.Globalization;
using System.Text;

namespace LitJson
{
    internal class JsonParser
    {
        private readonly string _text;
        private int _pos;

        private JsonParser(string text)
        {
            _text = text ?? "";
        }

        /// <summary>Parses one JSON value (null for a JSON null); only whitespace may follow it.</summary>
        public static JsonData Parse(string text)
        {
            var parser = new JsonParser(text);
            JsonData value = parser.ReadValue();
            if (parser.Peek() != '\0')
            {
                throw parser.Error($"Unexpected '{parser._text[parser._pos]}' after the value");
            }
            return value;
        }

        private JsonData ReadValue()
        {
            char c = Peek();
            if (c == '{' || c == '[')
            {
                return ReadContainer(c == '{');
            }
            if (c == '"')
            {
                return new JsonData(JsonType.String, ReadString());
            }
            if (c == '-' || (c >= '0' && c <= '9'))
            {
                return ReadNumber();
            }
            foreach (string word in new[] { "true", "false", "null" })
            {
                if (string.CompareOrdinal(_text, _pos, word, 0, word.Length) == 0)
                {
                    _pos += word.Length;
                    return word == "null" ? null : new JsonData(JsonType.Boolean, word == "true");
                }
            }
            // A '/' that would open a comment and a '\'' that would open a single-quoted string
            // both end up at this error in this stub, unlike LitJson's JsonReader, which by
            // default accepts comments and single-quoted strings.
            throw Error(_pos < _text.Length ? $"Unexpected '{c}'" : "Expected a value");
        }

        private JsonData ReadContainer(bool isObject)
        {
            var data = new JsonData(isObject ? JsonType.Object : JsonType.Array);
            char close = isObject ? '}' : ']';
            _pos++;
            if (Peek() == close)
            {
                _pos++;
                return data;
            }
            while (true)
            {
                if (isObject)
                {
                    if (Peek() != '"')
                    {
                        throw Error("Expected a property name");
                    }
                    string key = ReadString();
                    Expect(':');
                    data.Set(key, ReadValue());
                }
                else
                {
                    data.Add(ReadValue());
                }
                char next = Peek();
                if (next != ',' && next != close)
                {
                    throw Error($"Expected ',' or '{close}'");
                }
                _pos++;
                if (next == close)
                {
                    return data;
                }
            }
        }

        private string ReadString()
        {
            var sb = new StringBuilder();
            _pos++;
            while (_pos < _text.Length && _text[_pos] != '"')
            {
                char c = _text[_pos++];
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                int escape = _pos < _text.Length ? "\"\\/bfnrtu".IndexOf(_text[_pos++]) : -1;
                if (escape == 8 && _pos + 4 <= _text.Length
                    && int.TryParse(_text.Substring(_pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out int code))
                {
                    sb.Append((char)code);
                    _pos += 4;
                }
                else if (escape >= 0 && escape < 8)
                {
                    sb.Append("\"\\/\b\f\n\r\t"[escape]);
                }
                else
                {
                    throw Error("Invalid escape in string");
                }
            }
            Expect('"');
            return sb.ToString();
        }

        /// <summary>An integer becomes Int, else Long, else Double; a fraction or exponent makes a Double.</summary>
        private JsonData ReadNumber()
        {
            int start = _pos;
            while (_pos < _text.Length && "+-0123456789.eE".IndexOf(_text[_pos]) >= 0)
            {
                _pos++;
            }
            string s = _text.Substring(start, _pos - start);
            const NumberStyles integer = NumberStyles.AllowLeadingSign;
            if (int.TryParse(s, integer, CultureInfo.InvariantCulture, out int i))
            {
                return new JsonData(JsonType.Int, i);
            }
            if (long.TryParse(s, integer, CultureInfo.InvariantCulture, out long l))
            {
                return new JsonData(JsonType.Long, l);
            }
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
            {
                return new JsonData(JsonType.Double, d);
            }
            _pos = start;
            throw Error($"Invalid number '{s}'");
        }

        private void Expect(char c)
        {
            if (Peek() != c)
            {
                throw Error($"Expected '{c}'");
            }
            _pos++;
        }

        /// <summary>The next non-whitespace character, or '\0' at the end of the text.</summary>
        private char Peek()
        {
            while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
            {
                _pos++;
            }
            return _pos < _text.Length ? _text[_pos] : '\0';
        }

        private JsonException Error(string message)
        {
            if (_pos >= _text.Length)
            {
                return new JsonException($"Invalid JSON: {message} at the end of the input");
            }
            string before = _text.Substring(0, _pos);
            int line = before.Split('\n').Length;
            int column = _pos - before.LastIndexOf('\n');
            return new JsonException($"Invalid JSON: {message} at line {line}, column {column}");
        }
    }
}
