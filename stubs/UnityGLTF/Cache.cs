// Stand-in for UnityGLTF.Cache: what the importer has built so far, by glTF index.
using GLTF.Schema;
using UnityEngine;

namespace UnityGLTF.Cache
{
    public class AssetCache
    {
        internal AssetCache(int textureCount, int materialCount)
        {
            TextureCache = new TextureCacheData[textureCount];
            MaterialCache = new MaterialCacheData[materialCount];
        }

        /// <summary>One entry per glTF texture, filled by ConstructTexture (null until then).</summary>
        public TextureCacheData[] TextureCache { get; }

        /// <summary>One entry per glTF material, filled by ConstructMaterial (null until then).</summary>
        public MaterialCacheData[] MaterialCache { get; }
    }

    public class TextureCacheData
    {
        public Texture2D Texture { get; set; }
    }

    public class MaterialCacheData
    {
        public Material UnityMaterial { get; set; }

        /// <summary>Used by primitives that have vertex colors (COLOR_0).</summary>
        public Material UnityMaterialWithVertexColor { get; set; }

        public GLTFMaterial GLTFMaterial { get; set; }
    }
}
