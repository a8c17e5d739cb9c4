/*
 * Lets an implementer be told when a navigation controller is destroyed.
 */
namespace Zenlator.SDK.UI
{
    public interface INavigationControllerEvents
    {
        void OnNavigationControllerDestroy();
    }
}
