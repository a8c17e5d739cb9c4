using System.Collections.Generic;
using LitJson;
using QuanoNix.Util;
using UnityEngine;

namespace Zenlator.SDK.I18N
{
    /// <summary>
    /// The app's texts by key, read from a JSON object of key/text pairs (I18N/en.json). A key with
    /// no text is returned as it is.
    /// </summary>
    public class ZenlatorI18N : SingletonBehaviour<ZenlatorI18N>
    {
        [SerializeField] private TextAsset _strings;

        private Dictionary<string, string> _texts;

        public string this[string key] => Get(key);

        public string Get(string key)
        {
            if (_texts == null)
            {
                _texts = JsonMapper.ToObject<Dictionary<string, string>>(_strings.text);
            }
            return _texts.TryGetValue(key, out var text) ? text : key;
        }
    }
}
