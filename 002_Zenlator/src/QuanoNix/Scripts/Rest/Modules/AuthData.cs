using LitJson;

namespace QuanoNix.Scripts.Rest.Modules
{
    /// <summary>
    /// Login reply: the user's token.
    /// </summary>
    public class AuthData
    {
        [JsonAlias("jwt")]
        public string Jwt { get; private set; }
    }
}
