using UnityGLTF;
using UnityGLTF.Loader;

namespace QuanoNix.Service.GLTF
{
    /// <summary>
    /// Custom options for loading assets with <see cref="GLTFSceneImporter"/>
    /// </summary>
    public struct GLTFLoadingOptions
    {
        /// <summary>
        /// Does the asset start visible
        /// </summary>
        public bool InitiallyVisible { get; set; }
        
        /// <summary>
        /// Load asset with multithreading
        /// </summary>
        public bool Multithreaded { get; set; }
        
        /// <summary>
        /// GLTF lod level limit
        /// </summary>
        public int MaximumLod { get; set; }
        
        /// <summary>
        /// Collider type
        /// </summary>
        public GLTFSceneImporter.ColliderType Collider { get; set; }

        /// <summary>
        /// Null when no replacement shader is wanted, which is also the constructor's default.
        /// </summary>
        public string CustomShaderName { get; set; }
        
        /// <summary>
        /// Custom <see cref="GLTFSceneImporter"/> options
        /// </summary>
        /// <param name="initiallyVisible">Does the asset start visible</param>
        /// <param name="multithreaded">Load asset with multithreading</param>
        /// <param name="maximumLod">GLTF lod level limit</param>
        /// <param name="collider">Collider type</param>
        /// <param name="customShaderName">Use another shader</param>
        public GLTFLoadingOptions(bool initiallyVisible = true, bool multithreaded = false, int maximumLod = 1000, GLTFSceneImporter.ColliderType collider = GLTFSceneImporter.ColliderType.Mesh, string customShaderName = null)
        {
            // Because this is a struct, new GLTFLoadingOptions() with no arguments skips these
            // defaults and yields false, 0 and the zero collider value; pass at least one argument
            // to get them.
            InitiallyVisible = initiallyVisible;
            Multithreaded = multithreaded;
            MaximumLod = maximumLod;
            Collider = collider;
            CustomShaderName = customShaderName;
        }
    }
}
