using Zenlator.WhiteLabel.UI;

namespace Zenlator.SDK.UI
{
    // The screens' names for the view ids; each value is the id in Views, so every name opens the
    // same view.

    public enum ViewId
    {
        Contextual_Menu = Views.Contextual,
        ModeSelection = Views.ModeSelection,
        Project_Selection = Views.Projects,
        About = Views.About,
        Scene_Selection = Views.Scenes,
        Visor = Views.Visor,
    }

    public enum ViewControllerType
    {
        Watermark = Views.Watermark,
        Selection = Views.Selection,
        Contextual = Views.Contextual,
        Loading = Views.Loading,
        About = Views.About,
        Transform = Views.Transform,
    }

    public enum ViewType
    {
        ModeSelection = Views.ModeSelection,
        Spaces = Views.Scenes,
        SpacesVisor = Views.SpacesVisor,
        SceneTracking = -1,
    }

    public enum UIViewType
    {
        LOADING = Views.Loading,
        ROUTE_SELECT = Views.RouteSelection,
        NAVIGATION_END = Views.NavigationEnd,
    }
}
