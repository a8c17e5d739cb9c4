/*
 * Holds the colours and font used to draw a route, with defaults set in the private constructor
 * and changes possible only through the nested Builder. The Builder edits a single instance and
 * Build returns that same object, so setters called after Build still change a config already
 * handed out.
 */
using UnityEngine;

namespace QuanoNix.Service
{
    public class RouteConfig
    {
        public Color RoadColor { get; private set; }
        public Color WaypointColor { get; private set; }
        public Color DestinationColor { get; private set; }

        public Font TextFont { get; private set; }

        private RouteConfig() {
            // Default colors
            RoadColor = new Color(247f / 255f, 55f / 255f, 83f / 255f, 109f / 255f);
            WaypointColor = new Color(247f / 255f, 55f / 255f, 83f / 255f, 109f / 255f);
            DestinationColor = new Color(247f / 255f, 55f / 255f, 83f / 255f, 109f / 255f);

            // Arial.ttf is looked up among Unity's built-in resources, and the as cast yields null
            // if the result is not a Font.
            TextFont = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
        }

        public class Builder
        {
            private readonly RouteConfig _instance;

            public Builder()
            {
                _instance = new RouteConfig();
            }

            public RouteConfig Build()
            {
                return _instance;
            }

            public Builder SetRoadColor(Color color)
            {
                _instance.RoadColor = color;
                return this;
            }

            public Builder SetWaypointColor(Color color)
            {
                _instance.WaypointColor = color;
                return this;
            }

            public Builder SetDestinationColor(Color color)
            {
                _instance.DestinationColor = color;
                return this;
            }

            public Builder SetTextFont(Font font)
            {
                _instance.TextFont = font;
                return this;
            }
        }
    }
}
