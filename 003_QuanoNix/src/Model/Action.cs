using LitJson;
using QuanoNix.Util;
using System;
using System.Collections.Generic;

namespace QuanoNix.Model
{
    /// <summary>
    /// An action is part of an automation and must belong to a element
    /// It has basic information like, type and the action needed parameters in a dictionary
    /// </summary>
    public class Action
    {
        /// <summary>
        /// Type of the Action
        /// </summary>
        [JsonAlias("type")]
        public ActionType Type { get; private set; }

        /// <summary>
        /// Element the action is belonging
        /// </summary>
        [JsonAlias("element")]
        public Element Element { get; private set; }

        [JsonAlias("targetElement")]
        public Element TargetElement { get; private set; }

        /// <summary>
        /// Nullable so a missing "delay" in the JSON differs from an explicit 0. Delay reports 0 in
        /// both cases.
        /// </summary>
        [JsonInclude]
        [JsonAlias("delay")]
        private float? _delay;

        [JsonIgnore]
        public float Delay => _delay ?? 0.0f;

        /// <summary>
        /// Next action to run
        /// </summary>
        [JsonAlias("nextAction")]
        public Action NextAction { get; private set; }

        /// <summary>
        /// Url to open. Only for {@link ActionType#OPEN_URL} type
        /// </summary>
        [JsonAlias("url")]
        public string Url { get; private set; }

        /// <summary>
        /// Datasheet. For instructions type, must contain a list of {@link Datasheet.Entry}s with the instructions
        /// </summary>
        [JsonAlias("datasheet")]
        public Datasheet Datasheet { get; private set; }

        /// <summary>
        /// Holds Json parameter values
        /// </summary>
        [JsonInclude]
        [JsonAlias("params")]
        private JsonData _params;

        /// <summary>
        /// Holds parsed parameters.
        /// </summary>
        [JsonIgnore]
        private Dictionary<string, object> _paramsDict;

        /// <summary>
        /// Obtains the value on a parameter.
        /// </summary>
        /// <param name="key">Parameter key</param>
        /// <param name="value">Parameter value</param>
        /// <returns>True, if key exist in parameters. False, otherwise and value is set to default.</returns>
        public bool GetParam<T>(string key, out T value)
        {
            // Params is null only when the parsed "params" is not a dictionary.
            if (Params != null && Params.TryGetValue(key , out object objValue))
            {
                // Convert.ChangeType throws when the stored value cannot become T, for example the
                // text "abc" as int. A stored number such as 5 read as float gives 5.0f.
                value = (T)Convert.ChangeType(objValue, typeof(T));
                return true;
            }
            value = default(T);
            return false;
        }

        /// <summary>
        /// Access to parsed parameter dictionary.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, object> Params
        {
            get
            {
                // Parsed once on first access and cached. If parsing does not yield a dictionary,
                // the cache stays null and parsing repeats on each access.
                if (_paramsDict == null)
                {
                    _paramsDict = _params != null ? JsonUtils.ParseJsonData(_params) as Dictionary<string, object> : new Dictionary<string, object>();
                }
                return _paramsDict;
            }
        }
    }
}
