// Stand-in for LitJson's JsonException: malformed JSON or a value that cannot be mapped.
using System;

namespace LitJson
{
    public class JsonException : Exception
    {
        public JsonException(string message) : base(message)
        {
        }

        public JsonException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
