using LitJson;

namespace QuanoNix.Model {

  /// <summary>
  /// Users token Payload
  /// </summary>
  internal class TokenPayload {

    /// <summary>
    /// Projects Metadata Content.
    /// </summary>
    /// <value>Returns user's Id.</value>
    [JsonAlias("userId")]
    public int UserId { get; private set; }
    /// <summary>
    /// Project's role info.
    /// </summary>
    /// <value>Returns token's role.</value>
    [JsonAlias("role")]
    public TokenRole Role { get; private set; }
  }
}
