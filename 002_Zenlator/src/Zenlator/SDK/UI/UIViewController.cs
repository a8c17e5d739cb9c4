using UnityEngine;

namespace Zenlator.SDK.UI
{
    /// <summary>
    /// Controller of one screen, on the root of its view. The navigation controller that pushed it
    /// stays set after the view is popped.
    /// </summary>
    public class UIViewController : MonoBehaviour
    {
        public GameObject View => gameObject;

        public NavigationController NavigationController { get; internal set; }

        /// <summary>
        /// Called when the view becomes the top one: true when it has just been pushed, false when
        /// the view above it was popped.
        /// </summary>
        public virtual void OnEntersForeground(bool newView)
        {
        }

        /// <summary>Called when another view is pushed above this one.</summary>
        public virtual void OnEntersBackground()
        {
        }

        /// <summary>Back, from the device or a button: pops this view.</summary>
        public virtual void OnBack()
        {
            NavigationController.PopViewController();
        }

        /// <summary>Called once the view has left the stack: destroys it.</summary>
        public virtual void OnPopped()
        {
            Destroy(View);
        }
    }
}
