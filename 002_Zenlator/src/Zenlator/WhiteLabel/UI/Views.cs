/*
 * Gives each white-label screen an int identifier; the constants run contiguously from 0 to 14
 * with no gaps or repeats.
 */
namespace Zenlator.WhiteLabel.UI
{
    public static class Views
    {
        public const int Loading = 0;
        public const int Home = 1;
        public const int Visor = 2;
        public const int Selection = 3;
        public const int Datasheet = 4;
        public const int Transform = 5;
        public const int Watermark = 6;
        public const int About = 7;
        public const int Contextual = 8;
        public const int ModeSelection = 9;
        public const int Scenes = 10;
        public const int SpacesVisor = 11;
        public const int Projects = 12;
        public const int RouteSelection = 13;
        /// <summary>
        /// NavigationEnd is the highest value, 14, so a new view taking 15 keeps the sequence
        /// contiguous.
        /// </summary>
        public const int NavigationEnd = 14;
    }
}
