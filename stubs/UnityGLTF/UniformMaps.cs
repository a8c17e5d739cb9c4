// Stand-in for UnityGLTF's uniform maps: they turn glTF material values into engine Material properties.
using GLTF.Schema;
using UnityEngine;
using Texture = UnityEngine.Texture;

namespace UnityGLTF
{
    /// <summary>Material values shared by every glTF material model.</summary>
    public interface IUniformMap
    {
        Material Material { get; }

        bool VertexColorsEnabled { get; set; }

        AlphaMode AlphaMode { get; set; }

        bool DoubleSided { get; set; }

        Texture NormalTexture { get; set; }
        int NormalTexCoord { get; set; }
        double NormalTexScale { get; set; }
        Vector2 NormalXOffset { get; set; }
        double NormalXRotation { get; set; }
        Vector2 NormalXScale { get; set; }
        int NormalXTexCoord { get; set; }

        Texture OcclusionTexture { get; set; }
        double OcclusionTexStrength { get; set; }
        Vector2 OcclusionXOffset { get; set; }
        double OcclusionXRotation { get; set; }
        Vector2 OcclusionXScale { get; set; }
        int OcclusionXTexCoord { get; set; }

        Texture EmissiveTexture { get; set; }
        int EmissiveTexCoord { get; set; }
        Vector2 EmissiveXOffset { get; set; }
        double EmissiveXRotation { get; set; }
        Vector2 EmissiveXScale { get; set; }
        int EmissiveXTexCoord { get; set; }
        Color EmissiveFactor { get; set; }

        /// <summary>A map over a copy of the material.</summary>
        IUniformMap Clone();
    }

    /// <summary>The pbrMetallicRoughness values.</summary>
    public interface IMetalRoughUniformMap : IUniformMap
    {
        Texture BaseColorTexture { get; set; }
        int BaseColorTexCoord { get; set; }
        Vector2 BaseColorXOffset { get; set; }
        double BaseColorXRotation { get; set; }
        Vector2 BaseColorXScale { get; set; }
        int BaseColorXTexCoord { get; set; }
        Color BaseColorFactor { get; set; }

        Texture MetallicRoughnessTexture { get; set; }
        int MetallicRoughnessTexCoord { get; set; }
        Vector2 MetallicRoughnessXOffset { get; set; }
        double MetallicRoughnessXRotation { get; set; }
        Vector2 MetallicRoughnessXScale { get; set; }
        int MetallicRoughnessXTexCoord { get; set; }
        double MetallicFactor { get; set; }
        double RoughnessFactor { get; set; }
    }

    /// <summary>The KHR_materials_pbrSpecularGlossiness values.</summary>
    public interface ISpecGlossUniformMap : IUniformMap
    {
        Texture DiffuseTexture { get; set; }
        int DiffuseTexCoord { get; set; }
        Vector2 DiffuseXOffset { get; set; }
        double DiffuseXRotation { get; set; }
        Vector2 DiffuseXScale { get; set; }
        int DiffuseXTexCoord { get; set; }
        Color DiffuseFactor { get; set; }

        Texture SpecularGlossinessTexture { get; set; }
        Vector2 SpecularGlossinessXOffset { get; set; }
        double SpecularGlossinessXRotation { get; set; }
        Vector2 SpecularGlossinessXScale { get; set; }
        int SpecularGlossinessXTexCoord { get; set; }
        Vector3 SpecularFactor { get; set; }
        double GlossinessFactor { get; set; }
    }

    /// <summary>
    /// The values every material has, on a Material of the given shader. Textures, factors and the cull
    /// mode go into the material under the engine's standard names (_BumpMap, _BumpScale, _OcclusionMap,
    /// _OcclusionStrength, _EmissionMap, _EmissionColor, _Cull); the alpha mode sets the render queue.
    /// Texture coordinates and texture transforms are only kept on the map: nothing is drawn here.
    /// </summary>
    public class StandardMap : IUniformMap
    {
        protected Material _material;

        private AlphaMode _alphaMode;
        private bool _doubleSided;

        /// <summary>MaxLOD is accepted for the engine's shader level of detail, which the stand-in does not have.</summary>
        public StandardMap(string shaderName, int MaxLOD = 1000)
            : this(new Material(Shader.Find(shaderName)), MaxLOD)
        {
        }

        public StandardMap(Material mat, int MaxLOD = 1000)
        {
            _material = mat;
        }

        public Material Material => _material;

        public virtual bool VertexColorsEnabled { get; set; }

        public virtual AlphaMode AlphaMode
        {
            get { return _alphaMode; }
            set
            {
                _alphaMode = value;
                // Only the render queue follows the alpha mode here (BLEND 3000, MASK 2450, OPAQUE
                // 2000). UnityGLTF's map also switches the material's blend, depth-write and
                // shader keyword state for the mode, and none of that happens in this stub.
                _material.renderQueue = value == AlphaMode.BLEND ? 3000 : value == AlphaMode.MASK ? 2450 : 2000;
            }
        }

        public virtual bool DoubleSided
        {
            get { return _doubleSided; }
            set
            {
                _doubleSided = value;
                // Cull mode: 0 draws both faces, 2 culls back faces.
                _material.SetInt("_Cull", value ? 0 : 2);
            }
        }

        public virtual Texture NormalTexture
        {
            get { return _material.GetTexture("_BumpMap"); }
            set { _material.SetTexture("_BumpMap", value); }
        }

        public virtual int NormalTexCoord { get; set; }

        public virtual double NormalTexScale
        {
            get { return _material.GetFloat("_BumpScale"); }
            set { _material.SetFloat("_BumpScale", (float)value); }
        }

        public virtual Vector2 NormalXOffset { get; set; }
        public virtual double NormalXRotation { get; set; }
        public virtual Vector2 NormalXScale { get; set; } = Vector2.one;
        public virtual int NormalXTexCoord { get; set; }

        public virtual Texture OcclusionTexture
        {
            get { return _material.GetTexture("_OcclusionMap"); }
            set { _material.SetTexture("_OcclusionMap", value); }
        }

        public virtual double OcclusionTexStrength
        {
            get { return _material.GetFloat("_OcclusionStrength"); }
            set { _material.SetFloat("_OcclusionStrength", (float)value); }
        }

        public virtual Vector2 OcclusionXOffset { get; set; }
        public virtual double OcclusionXRotation { get; set; }
        public virtual Vector2 OcclusionXScale { get; set; } = Vector2.one;
        public virtual int OcclusionXTexCoord { get; set; }

        public virtual Texture EmissiveTexture
        {
            get { return _material.GetTexture("_EmissionMap"); }
            set { _material.SetTexture("_EmissionMap", value); }
        }

        public virtual int EmissiveTexCoord { get; set; }
        public virtual Vector2 EmissiveXOffset { get; set; }
        public virtual double EmissiveXRotation { get; set; }
        public virtual Vector2 EmissiveXScale { get; set; } = Vector2.one;
        public virtual int EmissiveXTexCoord { get; set; }

        public virtual Color EmissiveFactor
        {
            get { return _material.GetColor("_EmissionColor"); }
            set { _material.SetColor("_EmissionColor", value); }
        }

        public virtual IUniformMap Clone()
        {
            var clone = new StandardMap(new Material(_material));
            Copy(clone);
            return clone;
        }

        /// <summary>Gives `other` this map's shared values (the vertex-color switch excepted).</summary>
        protected virtual void Copy(IUniformMap other)
        {
            other.AlphaMode = AlphaMode;
            other.DoubleSided = DoubleSided;

            other.NormalTexture = NormalTexture;
            other.NormalTexCoord = NormalTexCoord;
            other.NormalTexScale = NormalTexScale;
            other.NormalXOffset = NormalXOffset;
            other.NormalXRotation = NormalXRotation;
            other.NormalXScale = NormalXScale;
            other.NormalXTexCoord = NormalXTexCoord;

            other.OcclusionTexture = OcclusionTexture;
            other.OcclusionTexStrength = OcclusionTexStrength;
            other.OcclusionXOffset = OcclusionXOffset;
            other.OcclusionXRotation = OcclusionXRotation;
            other.OcclusionXScale = OcclusionXScale;
            other.OcclusionXTexCoord = OcclusionXTexCoord;

            other.EmissiveTexture = EmissiveTexture;
            other.EmissiveTexCoord = EmissiveTexCoord;
            other.EmissiveXOffset = EmissiveXOffset;
            other.EmissiveXRotation = EmissiveXRotation;
            other.EmissiveXScale = EmissiveXScale;
            other.EmissiveXTexCoord = EmissiveXTexCoord;
            other.EmissiveFactor = EmissiveFactor;
        }
    }
}
