using LitJson;

namespace QuanoNix.Model {

  /// <summary>
  /// User info.
  /// </summary>
  public class User {
    
    /// <summary>
    /// Unique user's identifier.
    /// </summary>
    /// <value>Returns user's Oid.</value>
    [JsonAlias("oid")]
    public string Oid { get; private set; }
    /// <summary>
    /// User's name.
    /// </summary>
    /// <value>Returns user's name.</value>
    [JsonAlias("name")]
    public string Name { get; private set; }
    /// <summary>
    /// User's surname.
    /// </summary>
    /// <value>Returns user's surname.</value>
    [JsonAlias("surname")]
    public string Surname { get; private set; }
    /// <summary>
    /// User's email.
    /// </summary>
    /// <value>Returns user's email.</value>
    [JsonAlias("email")]
    public string Email { get; private set; }
    /// <summary>
    /// Hashed email.
    /// </summary>
    /// <value>Returns user's email hash.</value>
    [JsonAlias("hash")]
    public string Hash { get; private set; }
    /// <summary>
    /// User's platform language (ISO 639-1).
    /// </summary>
    /// <value>Returns user's language.</value>
    [JsonAlias("language")]
    public string Language { get; private set; }
  }
}
