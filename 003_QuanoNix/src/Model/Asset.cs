using LitJson;
using QuanoNix.Util;
using System.Collections.Generic;

namespace QuanoNix.Model
{
    /// <summary>
    /// Visual asset inside an app
    /// </summary>
    public class Asset
    {
        /// <summary>
        /// Default name of a video asset.
        /// </summary>
        [JsonIgnore]
        private const string DefaultVideoFilename = "video.mp4";

        /// <summary>
        /// Default name of a 3d unencrypted 3d model asset.
        /// </summary>
        [JsonIgnore]
        private const string Default3DFilename = "scene.glb";

        /// <summary>
        /// Default name of a 3d encrypted 3d model asset.
        /// </summary>
        [JsonIgnore]
        private const string Encrypted3DFilename = "cache0.data";

        /// <summary>
        /// OID and value. Must match with OID used in Details efet
        /// </summary>
        [JsonAlias("oid")]
        public string Oid { get; private set; }

        /// <summary>
        /// Asset name (can be null)
        /// </summary>
		[JsonAlias("name")]
        public string Name { get; private set; }

        /// <summary>
        /// File name where asset is located inside the asset bundle. Must be used to load the asset
        /// </summary>
		[JsonAlias("filename")]
        public string Filename { get; private set; }

        /// <summary>
        /// Asset type, should be used to instantiate asset
        /// </summary>
        [JsonAlias("type")]
        public AssetType Type { get; private set; }

        /// <summary>
        /// Holds Json metadata values
        /// </summary>
        [JsonInclude]
        [JsonAlias("metadata")]
        private JsonData _metadata;

        /// <summary>
        /// hOLDS PARSED METADATA
        /// </summary>
        [JsonIgnore]
        private Dictionary<string, object> _metadataDict;

        #region MetaData

        /// <summary>
        /// Obtains a value in metadata dictionary.
        /// </summary>
        /// <param name="key">Key name.</param>
        /// <param name="value">Variable where the value be stored in case it exists.</param>
        /// <returns>True if value exists, False otherwise.</returns>
        public bool GetMetaData<T>(string key, out T value)
        {
            // Params has the same rules: a missing key returns false with default(T), and an
            // unconvertible value throws instead of returning false.
            if (MetaData != null && MetaData.TryGetValue(key, out object objValue))
            {
                value = (T)System.Convert.ChangeType(objValue, typeof(T));
                return true;
            }
            value = default(T);
            return false;
        }

        /// <summary>
        /// Method to get deivce asset filename according with used asset optimization mode.
        /// </summary>
        /// <param name="encrypted">True to load the encrypted scene. False to load the unencrypted.</param>
        public string GetAppFileName(bool encrypted) {
            //Special case for 3D Models
            if(Type == AssetType.Object3D)
            {
                // Filename from the JSON is ignored for 3D models. The device copy always uses one
                // of the two fixed names.
                return encrypted ? Encrypted3DFilename : Default3DFilename;
            }
            //Set the correctly filename depending of the asset type
            else if(Type == AssetType.Video)
            {
                // Videos always use the fixed video name.
                return DefaultVideoFilename;
            }
            // All other types use Filename as read from the JSON, which may be null.
            return Filename;
        }
        /// <summary>
        /// Access to parsed parameter dictionary.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, object> MetaData
        {
            get
            {
                if (_metadataDict == null)
                {
                    // Parsed lazily and cached. A missing "metadata" gives an empty dictionary, so
                    // lookups simply return false.
                    _metadataDict = _metadata != null ? JsonUtils.ParseJsonData(_metadata) as Dictionary<string, object> : new Dictionary<string, object>();
                }
                return _metadataDict;
            }
        }

        #endregion
    }
}
