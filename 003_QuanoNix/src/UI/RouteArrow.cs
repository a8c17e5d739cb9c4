using UnityEngine;

namespace QuanoNix.UI
{
    /// <summary>
    /// Route step that shows or hides its graphics, the object's children, at once. Nodes that
    /// are not the destination can carry it too, since RoutePath turns them towards the next node.
    /// </summary>
    public class RouteArrow : RouteElement
    {
        protected override void UpdateVisibility()
        {
            // Hidden steps are deactivated whole, so their gauges stop until they are revealed.
            gameObject.SetActive(CurrentVisibility != Visibility.KeepHidden);
            if (CurrentVisibility == Visibility.AlwaysVisible)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        protected override void Show()
        {
            SetGraphicsActive(true);
        }

        protected override void Hide()
        {
            SetGraphicsActive(false);
        }

        private void SetGraphicsActive(bool active)
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(active);
            }
        }
    }
}
