using LitJson;

namespace QuanoNix.Scripts.Rest.Modules
{
    /// <summary>
    /// Login request body.
    /// </summary>
    public class Credentials
    {
        /// <summary>
        /// JsonAlias ties these properties to the lower-case keys email and password.
        /// </summary>
        [JsonAlias("email")]
        public string Email { get; set; }
        [JsonAlias("password")]
        public string Password { get; set; }
    }
}
