/*
 * Kinds of user; the explicit numbers fix each value's integer form.
 */
namespace QuanoNix.Model
{
  public enum UserType
  {
    Creative = 0,
    Developer = 1
  }
}
