using LitJson;

namespace QuanoNix.Model
{
  /// <summary>
  /// User status
  ///
  /// -6: Subscription suspended because payment has failed, unable to login
  /// -5: Trial expired, i.e for end date trials
  /// -4: Deleted user
  /// -3: User unvalidated, unable to login
  /// -2: Subscription paid unsuccessfully, unable to login
  /// -1: Subscription cancelled, unable to login
  /// 0: Trial, able to login
  /// 1: Paid subscription, able to login
  /// </summary>
  public enum UserStatus
  {
    /// <summary>
    /// Negative values are states that cannot log in, and zero and above can, as the summary above
    /// describes.
    /// </summary>
    Suspended = -6,
    Expired = -5,
    Deleted = -4,
    Unvalidated = -3,
    Unpaid = -2,
    Cancelled = -1,
    Test = 0,
    Unset = Test,
    Paid = 1
  }
}
