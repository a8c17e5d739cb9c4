using System;

using LitJson;

namespace QuanoNix.Model {

  /// <summary>
  /// Warning or status change that affects to a user account.
  /// </summary>
  public class UserAccountChange {
    
    /// <summary>
    /// <see cref="User"/> which is affected by the change.
    /// </summary>
    /// <value>Returns affected user.</value>
    [JsonAlias("user")]
    public User User { get; private set; }
    /// <summary>
    /// Type of change.
    /// </summary>
    /// <value>Returns change type.</value>
    [JsonAlias("type")]
    public UserType Type { get; private set; }
    /// <summary>
    /// Current user status.
    /// </summary>
    /// <value>Returns user status.</value>
    [JsonAlias("status")]
    public UserStatus Status { get; private set; }
    /// <summary>
    /// Number of user projects currently saved.
    /// </summary>
    /// <value>Returns number of user's projects.</value>
    [JsonAlias("projectsCount")]
    public int ProjectsCount { get; private set; }
    /// <summary>
    /// User's subscription expiration date in ISO format.
    /// </summary>
    /// <value>Returns user's subscription expire date.</value>
    [JsonAlias("expires")]
    public string Expires { get; private set; }
    /// <summary>
    /// Number of enabled user's apps.
    /// </summary>
    /// <value>Returns enabled user's apps.</value>
    [JsonAlias("enabledSdks")]
    public int EnabledSdks { get; private set; }
    /// <summary>
    /// Number of disabled user's apps.
    /// </summary>
    /// <value>Returns disabled user's apps.</value>
    [JsonAlias("disabledSdks")]
    public int DisabledSdks { get; private set; }
    /// <summary>
    /// Number of oustanding user's apps.
    /// </summary>
    /// <value>Returns outstanding user's apps.</value>
    [JsonAlias("availableSdks")]
    public int AvailableSdks { get; private set; }
    /// <summary>
    /// Flag that specifies if user has space's feature enabled or not.
    /// </summary>
    /// <value>Returns true if useer has space's feature enabled, false otherwise.</value>
    [JsonAlias("spacesEnabled")]
    public bool SpacesEnabled { get; private set; }
  }
}
