// Stand-in for UnityGLTF's GLTFSceneImporter: reads a .glb/.gltf with SharpGLTF and builds the scene's GameObjects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using GLTF.Schema;
using SharpGLTF.Schema2;
using UnityEngine;
using UnityGLTF.Cache;
using UnityGLTF.Extensions;
using UnityGLTF.Loader;
using GLTFTexture = GLTF.Schema.Texture;
using Material = UnityEngine.Material;
using Mesh = UnityEngine.Mesh;
using Quaternion = UnityEngine.Quaternion;
using TextureInfo = GLTF.Schema.TextureInfo;
using Vector3 = UnityEngine.Vector3;

namespace UnityGLTF
{
    /// <summary>
    /// Loads one glTF scene under SceneParent: a GameObject per node with its local TRS, a MeshFilter and
    /// MeshRenderer per triangle primitive (on the node itself, or on children "Primitive_i" when the mesh has
    /// several), a MeshCollider when Collider is Mesh or MeshConvex, and on the root a legacy Animation when
    /// the file has animations (its clips are not sampled). Materials are built through ConstructMaterial,
    /// textures through ConstructTexture. No skin, morph target or LOD.
    ///
    /// Axes: glTF is right-handed, the engine left-handed. The x axis is mirrored: a position or normal
    /// (x, y, z) becomes (-x, y, z), a rotation (x, y, z, w) becomes (x, -y, -z, w), scale is unchanged, and
    /// each triangle (a, b, c) becomes (a, c, b) so that its front face stays in front.
    /// </summary>
    public class GLTFSceneImporter : IDisposable
    {
        public enum ColliderType
        {
            None,
            Box,
            Mesh,
            MeshConvex
        }

        protected GLTFRoot _gltfRoot;
        protected AssetCache _assetCache;
        protected MaterialCacheData _defaultLoadedMaterial;

        private readonly string _gltfFileName;
        private readonly ILoader _loader;
        private GameObject _loadedScene;

        public GLTFSceneImporter(string gltfFileName, ILoader externalDataLoader, AsyncCoroutineHelper asyncCoroutineHelper)
        {
            _gltfFileName = gltfFileName;
            _loader = externalDataLoader;
        }

        /// <summary>For a root already parsed: its buffers and images came with it, so glbStream is not read.</summary>
        public GLTFSceneImporter(GLTFRoot rootNode, ILoader externalDataLoader, AsyncCoroutineHelper asyncCoroutineHelper, Stream glbStream = null)
        {
            _gltfRoot = rootNode;
            _loader = externalDataLoader;
        }

        public Transform SceneParent { get; set; }

        public ColliderType Collider { get; set; }

        /// <summary>Kept for the uniform maps; the stand-in has no shader LOD.</summary>
        public int MaximumLod { get; set; } = 1000;

        /// <summary>Shader for the materials instead of the default one (null or empty: the default).</summary>
        public string CustomShaderName { get; set; }

        /// <summary>When true the file is read and parsed on a worker thread while frames go on.</summary>
        public bool IsMultithreaded { get; set; }

        public bool KeepCPUCopyOfTexture { get; set; } = true;

        /// <summary>
        /// Loads the scene (sceneIndex -1: the file's default scene) and passes its root to onLoadComplete,
        /// active when showScene. On failure onLoadComplete gets null and the exception instead; it is not
        /// thrown. Materials are built on the coroutine's thread, between frames.
        /// </summary>
        public IEnumerator LoadScene(int sceneIndex = -1, bool showScene = true, Action<GameObject, ExceptionDispatchInfo> onLoadComplete = null)
        {
            ExceptionDispatchInfo error = null;
            foreach (var step in LoadSteps(sceneIndex, showScene))
            {
                Task task;
                try
                {
                    task = step();
                }
                catch (Exception e)
                {
                    task = Task.FromException(e);
                }
                while (!task.IsCompleted)
                {
                    yield return null;
                }
                if (task.IsFaulted || task.IsCanceled)
                {
                    var e = task.Exception?.InnerException ?? new TaskCanceledException(task);
                    error = ExceptionDispatchInfo.Capture(e);
                    break;
                }
            }

            if (error != null)
            {
                Debug.LogError("GLTFSceneImporter: " + (_gltfFileName ?? "scene") + " not loaded: " + error.SourceException.Message);
                onLoadComplete?.Invoke(null, error);
            }
            else
            {
                onLoadComplete?.Invoke(_loadedScene, null);
            }
        }

        /// <summary>
        /// The load, one step at a time; LoadScene waits for each step's task before asking for the next,
        /// so later steps see what earlier ones built.
        /// </summary>
        private IEnumerable<Func<Task>> LoadSteps(int sceneIndex, bool showScene)
        {
            if (_gltfRoot == null)
            {
                yield return () => IsMultithreaded ? Task.Run(() => ReadRoot()) : RunNow(ReadRoot);
            }

            _assetCache = new AssetCache(_gltfRoot.Textures.Count, _gltfRoot.Materials.Count);
            for (int i = 0; i < _gltfRoot.Materials.Count; i++)
            {
                int index = i;
                yield return () => ConstructMaterial(_gltfRoot.Materials[index], index);
            }

            bool needsDefault = _gltfRoot.Model.LogicalMeshes.SelectMany(m => m.Primitives).Any(p => p.Material == null);
            if (needsDefault)
            {
                var defaultMaterial = new GLTFMaterial { Name = "Default", PbrMetallicRoughness = new PbrMetallicRoughness() };
                yield return () => ConstructMaterial(defaultMaterial, -1);
            }

            yield return () => RunNow(() => _loadedScene = BuildScene(sceneIndex, showScene));
        }

        private static Task RunNow(Action action)
        {
            action();
            return Task.CompletedTask;
        }

        /// <summary>Reads the file through the loader and parses it; files it refers to come through the loader too.</summary>
        private void ReadRoot()
        {
            var context = ReadContext.Create(uri => new ArraySegment<byte>(ReadThroughLoader(Uri.UnescapeDataString(uri))));
            context.Validation = SharpGLTF.Validation.ValidationMode.TryFix;
            using (var stream = new MemoryStream(ReadThroughLoader(_gltfFileName)))
            {
                _gltfRoot = new GLTFRoot(context.ReadSchema2(stream));
            }
        }

        private byte[] ReadThroughLoader(string path)
        {
            if (_loader.HasSyncLoadMethod)
            {
                _loader.LoadStreamSync(path);
            }
            else
            {
                _loader.LoadStream(path).GetAwaiter().GetResult();
            }

            using (var stream = _loader.LoadedStream)
            using (var bytes = new MemoryStream())
            {
                // A loader may hand over a stream it has just written, still positioned at its end.
                if (stream.CanSeek)
                {
                    stream.Position = 0;
                }
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        /// <summary>
        /// Builds the material of glTF index materialIndex into _assetCache.MaterialCache, or into
        /// _defaultLoadedMaterial when the index is negative. This default gives the base color factor and
        /// texture to a material of the "Standard" shader (or CustomShaderName).
        /// </summary>
        protected virtual async Task ConstructMaterial(GLTFMaterial def, int materialIndex)
        {
            string shaderName = string.IsNullOrEmpty(CustomShaderName) ? "Standard" : CustomShaderName;
            var material = new Material(Shader.Find(shaderName)) { name = def.Name };
            var pbr = def.PbrMetallicRoughness;
            if (pbr != null)
            {
                material.color = pbr.BaseColorFactor.ToUnityColorRaw();
                if (pbr.BaseColorTexture != null)
                {
                    var texId = pbr.BaseColorTexture.Index;
                    await ConstructTexture(texId.Value, texId.Id, !KeepCPUCopyOfTexture, false);
                    material.mainTexture = _assetCache.TextureCache[texId.Id].Texture;
                }
            }

            var data = new MaterialCacheData
            {
                UnityMaterial = material,
                UnityMaterialWithVertexColor = new Material(material),
                GLTFMaterial = def
            };
            if (materialIndex >= 0)
            {
                _assetCache.MaterialCache[materialIndex] = data;
            }
            else
            {
                _defaultLoadedMaterial = data;
            }
        }

        /// <summary>
        /// Decodes the texture's image (PNG or JPEG) into _assetCache.TextureCache[textureIndex] once.
        /// markGpuOnly and isLinear change nothing here: there is no GPU and no color space.
        /// </summary>
        protected Task ConstructTexture(GLTFTexture texture, int textureIndex, bool markGpuOnly, bool isLinear)
        {
            if (_assetCache.TextureCache[textureIndex]?.Texture == null)
            {
                var image = texture.Source.PrimaryImage;
                var unityTexture = new Texture2D(2, 2) { name = image?.Name ?? texture.Source.Name ?? "Texture" + textureIndex };
                if (image != null && !unityTexture.LoadImage(image.Content.Content.ToArray()))
                {
                    Debug.LogError("GLTFSceneImporter: texture " + textureIndex + " is not a PNG or JPEG image.");
                }
                _assetCache.TextureCache[textureIndex] = new TextureCacheData { Texture = unityTexture };
            }
            return Task.CompletedTask;
        }

        /// <summary>The KHR_texture_transform of a texture reference, or null when it has none.</summary>
        protected ExtTextureTransformExtension GetTextureTransform(TextureInfo textureInfo) => textureInfo?.Transform;

        public void Dispose()
        {
            _assetCache = null;
            _defaultLoadedMaterial = null;
            _loadedScene = null;
        }

        private GameObject BuildScene(int sceneIndex, bool showScene)
        {
            var model = _gltfRoot.Model;
            var scene = sceneIndex >= 0 ? model.LogicalScenes[sceneIndex] : model.DefaultScene ?? model.LogicalScenes.FirstOrDefault();
            if (scene == null)
            {
                throw new InvalidDataException("The glTF file has no scene.");
            }

            var root = new GameObject(string.IsNullOrEmpty(scene.Name) ? "GLTFScene" : scene.Name);
            root.SetActive(false);
            if (SceneParent != null)
            {
                root.transform.SetParent(SceneParent, false);
            }
            foreach (var node in scene.VisualChildren)
            {
                BuildNode(node, root.transform);
            }
            if (model.LogicalAnimations.Count > 0)
            {
                root.AddComponent<UnityEngine.Animation>();
            }
            root.SetActive(showScene);
            return root;
        }

        private void BuildNode(Node node, Transform parent)
        {
            var nodeObject = new GameObject(string.IsNullOrEmpty(node.Name) ? "GLTFNode" + node.LogicalIndex : node.Name);
            nodeObject.transform.SetParent(parent, false);

            var local = node.LocalTransform.GetDecomposed();
            nodeObject.transform.localPosition = ToEngine(local.Translation);
            nodeObject.transform.localRotation = new Quaternion(local.Rotation.X, -local.Rotation.Y, -local.Rotation.Z, local.Rotation.W);
            nodeObject.transform.localScale = new Vector3(local.Scale.X, local.Scale.Y, local.Scale.Z);

            if (node.Mesh != null)
            {
                BuildMesh(node.Mesh, nodeObject);
            }
            foreach (var child in node.VisualChildren)
            {
                BuildNode(child, nodeObject.transform);
            }
        }

        private void BuildMesh(SharpGLTF.Schema2.Mesh gltfMesh, GameObject nodeObject)
        {
            // Points and lines are not drawn as surfaces: only triangle lists, strips and fans are built.
            var primitives = gltfMesh.Primitives.Where(p => p.DrawPrimitiveType >= PrimitiveType.TRIANGLES).ToList();
            for (int i = 0; i < primitives.Count; i++)
            {
                var primitive = primitives[i];
                var target = nodeObject;
                if (primitives.Count > 1)
                {
                    target = new GameObject("Primitive_" + i);
                    target.transform.SetParent(nodeObject.transform, false);
                }

                var mesh = new Mesh { name = string.IsNullOrEmpty(gltfMesh.Name) ? "GLTFMesh" + gltfMesh.LogicalIndex : gltfMesh.Name };
                mesh.vertices = primitive.GetVertexAccessor("POSITION").AsVector3Array().Select(ToEngine).ToArray();
                var normals = primitive.GetVertexAccessor("NORMAL");
                if (normals != null)
                {
                    mesh.normals = normals.AsVector3Array().Select(ToEngine).ToArray();
                }
                mesh.triangles = primitive.GetTriangleIndices().SelectMany(t => new[] { t.Item1, t.Item3, t.Item2 }).ToArray();

                target.AddComponent<MeshFilter>().sharedMesh = mesh;
                var cached = primitive.Material == null ? _defaultLoadedMaterial : _assetCache.MaterialCache[primitive.Material.LogicalIndex];
                bool vertexColors = primitive.GetVertexAccessor("COLOR_0") != null;
                target.AddComponent<MeshRenderer>().sharedMaterial = vertexColors ? cached?.UnityMaterialWithVertexColor : cached?.UnityMaterial;

                if (Collider == ColliderType.Mesh || Collider == ColliderType.MeshConvex)
                {
                    target.AddComponent<MeshCollider>().sharedMesh = mesh;
                }
            }
        }

        private static Vector3 ToEngine(System.Numerics.Vector3 v) => new Vector3(-v.X, v.Y, v.Z);
    }
}
