// Stand-in for the engine's rendering types: renderers, meshes, materials, shaders and probes keep their values; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ReflectionProbeMode
    {
        Baked,
        Realtime,
        Custom
    }

    public enum ReflectionProbeUsage
    {
        Off,
        BlendProbes,
        BlendProbesAndSkybox,
        Simple
    }

    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}

namespace UnityEngine
{
    // The state of the components below is kept in [SerializeField] fields so that Instantiate copies it.

    public class Renderer : Component
    {
        [SerializeField]
        private bool _enabled = true;

        [SerializeField]
        private Material _sharedMaterial;

        [SerializeField]
        private ReflectionProbeUsage _reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;

        [SerializeField]
        private Transform _probeAnchor;

        [SerializeField]
        private ShadowCastingMode _shadowCastingMode = ShadowCastingMode.On;

        // True once _sharedMaterial is this renderer's own copy (not copied by Instantiate: a clone makes its own).
        private bool _ownsMaterial;

        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public Material sharedMaterial
        {
            get { return _sharedMaterial; }
            set
            {
                _sharedMaterial = value;
                _ownsMaterial = false;
            }
        }

        /// <summary>
        /// The renderer's own material: the first read replaces the shared material with a copy named
        /// "name (Instance)", which the caller destroys when done.
        /// </summary>
        public Material material
        {
            get
            {
                if (!_ownsMaterial && _sharedMaterial != null)
                {
                    _sharedMaterial = new Material(_sharedMaterial) { name = _sharedMaterial.name + " (Instance)" };
                    _ownsMaterial = true;
                }
                return _sharedMaterial;
            }
            set
            {
                _sharedMaterial = value;
                _ownsMaterial = true;
            }
        }

        /// <summary>World-space box around the mesh of the MeshFilter beside it; an empty box at the position otherwise.</summary>
        public Bounds bounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                var mesh = filter != null ? filter.sharedMesh : null;
                if (mesh == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }

                Bounds local = mesh.bounds;
                Matrix4x4 toWorld = transform.localToWorldMatrix;
                Bounds world = new Bounds(toWorld.MultiplyPoint3x4(local.center), Vector3.zero);
                for (int corner = 0; corner < 8; corner++)
                {
                    var offset = new Vector3(
                        (corner & 1) == 0 ? -local.extents.x : local.extents.x,
                        (corner & 2) == 0 ? -local.extents.y : local.extents.y,
                        (corner & 4) == 0 ? -local.extents.z : local.extents.z);
                    world.Encapsulate(new Bounds(toWorld.MultiplyPoint3x4(local.center + offset), Vector3.zero));
                }
                return world;
            }
        }

        public ReflectionProbeUsage reflectionProbeUsage
        {
            get { return _reflectionProbeUsage; }
            set { _reflectionProbeUsage = value; }
        }

        public Transform probeAnchor
        {
            get { return _probeAnchor; }
            set { _probeAnchor = value; }
        }

        public ShadowCastingMode shadowCastingMode
        {
            get { return _shadowCastingMode; }
            set { _shadowCastingMode = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField]
        private bool _updateWhenOffscreen;

        public bool updateWhenOffscreen
        {
            get { return _updateWhenOffscreen; }
            set { _updateWhenOffscreen = value; }
        }
    }

    public class MeshFilter : Component
    {
        [SerializeField]
        private Mesh _mesh;

        // The engine copies the mesh on the first read of `mesh`; here both names share one mesh.
        public Mesh mesh
        {
            get { return _mesh; }
            set { _mesh = value; }
        }

        public Mesh sharedMesh
        {
            get { return _mesh; }
            set { _mesh = value; }
        }
    }

    /// <summary>Vertex data in local space; the arrays are copied in and out, as the engine does.</summary>
    public class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private int[] _triangles = new int[0];
        private Vector3[] _normals = new Vector3[0];

        public Vector3[] vertices
        {
            get { return (Vector3[])_vertices.Clone(); }
            set { _vertices = (Vector3[])value?.Clone() ?? new Vector3[0]; }
        }

        /// <summary>Three vertex indices per triangle; setting them recalculates the bounds.</summary>
        public int[] triangles
        {
            get { return (int[])_triangles.Clone(); }
            set
            {
                _triangles = (int[])value?.Clone() ?? new int[0];
                RecalculateBounds();
            }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])_normals.Clone(); }
            set { _normals = (Vector3[])value?.Clone() ?? new Vector3[0]; }
        }

        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Bounds box = new Bounds(_vertices[0], Vector3.zero);
            foreach (var v in _vertices)
            {
                box.Encapsulate(new Bounds(v, Vector3.zero));
            }
            bounds = box;
        }
    }

    /// <summary>A shader known by name only: Find always answers, one Shader per name.</summary>
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> Known = new Dictionary<string, Shader>();

        private Shader(string shaderName)
        {
            name = shaderName;
        }

        public static Shader Find(string name)
        {
            lock (Known)
            {
                if (!Known.TryGetValue(name, out var shader))
                {
                    shader = new Shader(name);
                    Known[name] = shader;
                }
                return shader;
            }
        }
    }

    /// <summary>
    /// Shader properties and keywords stored by name. `color` is "_Color" and `mainTexture` is "_MainTex",
    /// as in the engine. Ints are kept as floats, as the engine does.
    /// </summary>
    public class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        /// <summary>A new material starts white, as the engine's standard shaders do.</summary>
        public Material(Shader shader)
        {
            this.shader = shader;
            _colors["_Color"] = Color.white;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            renderQueue = source.renderQueue;
            _colors = new Dictionary<string, Color>(source._colors);
            _floats = new Dictionary<string, float>(source._floats);
            _textures = new Dictionary<string, Texture>(source._textures);
            _keywords = new HashSet<string>(source._keywords);
        }

        public Shader shader { get; set; }

        /// <summary>Geometry queue (2000) until set.</summary>
        public int renderQueue { get; set; } = 2000;

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Color GetColor(string name) => _colors.TryGetValue(name, out var value) ? value : default(Color);

        public void SetColor(string name, Color value) => _colors[name] = value;

        public float GetFloat(string name) => _floats.TryGetValue(name, out var value) ? value : 0f;

        public void SetFloat(string name, float value) => _floats[name] = value;

        public int GetInt(string name) => (int)GetFloat(name);

        public void SetInt(string name, int value) => SetFloat(name, value);

        public Texture GetTexture(string name) => _textures.TryGetValue(name, out var value) ? value : null;

        public void SetTexture(string name, Texture value) => _textures[name] = value;

        public void EnableKeyword(string keyword) => _keywords.Add(keyword);

        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);

        public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);
    }

    public class Collider : Component
    {
    }

    public class MeshCollider : Collider
    {
        [SerializeField]
        private Mesh _sharedMesh;

        public Mesh sharedMesh
        {
            get { return _sharedMesh; }
            set { _sharedMesh = value; }
        }
    }

    public class ReflectionProbe : Behaviour
    {
        [SerializeField]
        private ReflectionProbeMode _mode;

        [SerializeField]
        private Texture _customBakedTexture;

        [SerializeField]
        private Vector3 _size = new Vector3(10f, 10f, 10f);

        public ReflectionProbeMode mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        public Texture customBakedTexture
        {
            get { return _customBakedTexture; }
            set { _customBakedTexture = value; }
        }

        public Vector3 size
        {
            get { return _size; }
            set { _size = value; }
        }
    }

    /// <summary>Six square faces of `width` pixels; the faces hold no pixels here.</summary>
    public class Cubemap : Texture
    {
        public Cubemap(int width, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            height = width;
        }
    }
}
