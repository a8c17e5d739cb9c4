using Ixlatia.Model;
using LitJson;

namespace QuanoNix.Scripts.Rest.Modules
{
    /// <summary>
    /// The signed-in user's profile.
    /// </summary>
    public class Profile
    {
        /// <summary>
        /// Private setters mean code outside this class can't change a profile; JsonAlias maps the
        /// lower-case keys onto them.
        /// </summary>
        [JsonAlias("name")]
        public string Name { get; private set; }
        [JsonAlias("surname")]
        public string Surname { get; private set; }
        [JsonAlias("email")]
        public string Email { get; private set; }
        [JsonAlias("company")]
        public string Company { get; private set; }
        [JsonAlias("activityType")]
        public ActivityType ActivityType { get; private set; }
        [JsonAlias("organizationSize")]
        public OrganizationSize OrganizationSize { get; private set; }
    }
}
