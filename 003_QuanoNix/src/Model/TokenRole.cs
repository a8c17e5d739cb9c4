/*
 * Token roles with fixed integer values; Admin is -1, and Unknown, 0, is the default.
 */
using LitJson;

namespace QuanoNix.Model
{
  /// <summary>
  /// User token roles
  /// </summary>
  public enum TokenRole
  {
    Admin = -1,
    Unknown = 0,
    User = 1,
    Project = 2,
    PublicProject = 3,
    RecoverPassword = 4,
    Validation = 5,
    WhiteLabel = 6,
    SharedProject = 7,
    Internal = 8,
    External = 9,
    Access = 10
  }
}
