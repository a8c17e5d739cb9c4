// Stand-in for UnityGLTF's GLTF.Schema and GLTF.Math: the parts of a glTF file the importer's callers read, filled from SharpGLTF.
using System.Collections.Generic;
using System.Linq;
using SharpGLTF.Schema2;
using SharpTexture = SharpGLTF.Schema2.Texture;

namespace GLTF.Math
{
    public struct Color
    {
        public Color(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public float R { get; set; }
        public float G { get; set; }
        public float B { get; set; }
        public float A { get; set; }
    }

    public struct Vector2
    {
        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }
        public float Y { get; set; }
    }

    public struct Vector3
    {
        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
    }
}

namespace GLTF.Schema
{
    using Color = GLTF.Math.Color;
    using Vector2 = GLTF.Math.Vector2;
    using Vector3 = GLTF.Math.Vector3;

    public enum AlphaMode
    {
        OPAQUE,
        MASK,
        BLEND
    }

    /// <summary>An extension object found in a material or a texture reference.</summary>
    public interface IExtension
    {
    }

    /// <summary>The parsed file: the model SharpGLTF read, with the materials and textures in glTF order.</summary>
    public class GLTFRoot
    {
        internal GLTFRoot(ModelRoot model)
        {
            Model = model;
            // Always a list here, empty when the file uses no extension; UnityGLTF leaves
            // ExtensionsUsed null when the file has none.
            ExtensionsUsed = model.ExtensionsUsed.ToList();
            Textures = model.LogicalTextures.Select(t => new Texture(t)).ToList();
            Materials = model.LogicalMaterials.Select(m => new GLTFMaterial(m, this)).ToList();
        }

        public List<string> ExtensionsUsed { get; }

        internal ModelRoot Model { get; }

        /// <summary>
        /// Internal here, so code outside this assembly cannot read it; in UnityGLTF,
        /// GLTFRoot.Textures is public, and Materials is too.
        /// </summary>
        internal List<Texture> Textures { get; }

        internal List<GLTFMaterial> Materials { get; }
    }

    /// <summary>A glTF texture; its image bytes are decoded by GLTFSceneImporter.ConstructTexture.</summary>
    public class Texture
    {
        internal Texture(SharpTexture source)
        {
            Source = source;
        }

        /// <summary>
        /// This is the SharpGLTF texture itself, whose PrimaryImage holds the image bytes; in
        /// UnityGLTF a texture's Source is an image id into the root's images, and the sampler is
        /// kept apart.
        /// </summary>
        internal SharpTexture Source { get; }
    }

    public class TextureId
    {
        public int Id { get; set; }

        /// <summary>
        /// Set directly by TextureInfo.From here; in UnityGLTF a texture id holds its root and
        /// looks Value up as Root.Textures[Id].
        /// </summary>
        public Texture Value { get; set; }
    }

    public class TextureInfo
    {
        public TextureId Index { get; set; }

        public int TexCoord { get; set; }

        /// <summary>The KHR_texture_transform of this reference, or null.</summary>
        internal ExtTextureTransformExtension Transform { get; set; }

        /// <summary>The channel's texture reference, or null when the channel has no texture.</summary>
        internal static T From<T>(MaterialChannel? channel, GLTFRoot root) where T : TextureInfo, new()
        {
            var texture = channel?.Texture;
            if (texture == null)
            {
                return null;
            }
            var info = new T
            {
                Index = new TextureId { Id = texture.LogicalIndex, Value = root.Textures[texture.LogicalIndex] },
                TexCoord = channel.Value.TextureCoordinate
            };
            var transform = channel.Value.TextureTransform;
            if (transform != null)
            {
                // The transform goes into the internal Transform property, which
                // GLTFSceneImporter.GetTextureTransform returns; UnityGLTF keeps
                // KHR_texture_transform in the texture reference's Extensions dictionary, and this
                // TextureInfo has no such dictionary.
                info.Transform = new ExtTextureTransformExtension
                {
                    Offset = new Vector2(transform.Offset.X, transform.Offset.Y),
                    Rotation = transform.Rotation,
                    Scale = new Vector2(transform.Scale.X, transform.Scale.Y),
                    TexCoord = transform.TextureCoordinateOverride ?? info.TexCoord
                };
            }
            return info;
        }
    }

    public class NormalTextureInfo : TextureInfo
    {
        public double Scale { get; set; } = 1;
    }

    public class OcclusionTextureInfo : TextureInfo
    {
        public double Strength { get; set; } = 1;
    }

    /// <summary>KHR_texture_transform.</summary>
    public class ExtTextureTransformExtension : IExtension
    {
        public Vector2 Offset { get; set; }

        public double Rotation { get; set; }

        public Vector2 Scale { get; set; } = new Vector2(1, 1);

        public int TexCoord { get; set; }
    }

    public class PbrMetallicRoughness
    {
        public Color BaseColorFactor { get; set; } = new Color(1, 1, 1, 1);

        public TextureInfo BaseColorTexture { get; set; }

        public double MetallicFactor { get; set; } = 1;

        public double RoughnessFactor { get; set; } = 1;

        public TextureInfo MetallicRoughnessTexture { get; set; }
    }

    public class KHR_materials_pbrSpecularGlossinessExtension : IExtension
    {
        public Color DiffuseFactor { get; set; } = new Color(1, 1, 1, 1);

        public TextureInfo DiffuseTexture { get; set; }

        public Vector3 SpecularFactor { get; set; } = new Vector3(1, 1, 1);

        public double GlossinessFactor { get; set; } = 1;

        public TextureInfo SpecularGlossinessTexture { get; set; }
    }

    public static class KHR_materials_pbrSpecularGlossinessExtensionFactory
    {
        public const string EXTENSION_NAME = "KHR_materials_pbrSpecularGlossiness";
    }

    /// <summary>
    /// A glTF material. PbrMetallicRoughness is null when the file's material has none; the
    /// spec-gloss extension, when present, is in Extensions under its EXTENSION_NAME.
    /// </summary>
    public class GLTFMaterial
    {
        /// <summary>The glTF defaults: opaque, single-sided, no emission, no metal-rough block.</summary>
        public GLTFMaterial()
        {
        }

        internal GLTFMaterial(Material source, GLTFRoot root)
        {
            Name = source.Name;
            AlphaMode = source.Alpha == SharpGLTF.Schema2.AlphaMode.BLEND ? AlphaMode.BLEND
                : source.Alpha == SharpGLTF.Schema2.AlphaMode.MASK ? AlphaMode.MASK
                : AlphaMode.OPAQUE;
            DoubleSided = source.DoubleSided;

            var baseColor = source.FindChannel("BaseColor");
            if (baseColor != null)
            {
                var metallicRoughness = source.FindChannel("MetallicRoughness");
                PbrMetallicRoughness = new PbrMetallicRoughness
                {
                    BaseColorFactor = ToColor(baseColor.Value.Color),
                    BaseColorTexture = TextureInfo.From<TextureInfo>(baseColor, root),
                    MetallicFactor = metallicRoughness?.GetFactor("MetallicFactor") ?? 1,
                    RoughnessFactor = metallicRoughness?.GetFactor("RoughnessFactor") ?? 1,
                    MetallicRoughnessTexture = TextureInfo.From<TextureInfo>(metallicRoughness, root)
                };
            }

            var diffuse = source.FindChannel("Diffuse");
            if (diffuse != null)
            {
                var specularGlossiness = source.FindChannel("SpecularGlossiness");
                var specular = (System.Numerics.Vector3?)specularGlossiness?.Parameters
                    .FirstOrDefault(p => p.Name == "SpecularFactor")?.Value ?? System.Numerics.Vector3.One;
                Extensions[KHR_materials_pbrSpecularGlossinessExtensionFactory.EXTENSION_NAME] =
                    new KHR_materials_pbrSpecularGlossinessExtension
                    {
                        DiffuseFactor = ToColor(diffuse.Value.Color),
                        DiffuseTexture = TextureInfo.From<TextureInfo>(diffuse, root),
                        SpecularFactor = new Vector3(specular.X, specular.Y, specular.Z),
                        GlossinessFactor = specularGlossiness?.GetFactor("GlossinessFactor") ?? 1,
                        SpecularGlossinessTexture = TextureInfo.From<TextureInfo>(specularGlossiness, root)
                    };
            }

            var normal = source.FindChannel("Normal");
            NormalTexture = TextureInfo.From<NormalTextureInfo>(normal, root);
            if (NormalTexture != null)
            {
                NormalTexture.Scale = normal.Value.GetFactor("NormalScale");
            }

            var occlusion = source.FindChannel("Occlusion");
            OcclusionTexture = TextureInfo.From<OcclusionTextureInfo>(occlusion, root);
            if (OcclusionTexture != null)
            {
                OcclusionTexture.Strength = occlusion.Value.GetFactor("OcclusionStrength");
            }

            var emissive = source.FindChannel("Emissive");
            EmissiveTexture = TextureInfo.From<TextureInfo>(emissive, root);
            if (emissive != null)
            {
                EmissiveFactor = ToColor(emissive.Value.Color);
            }
        }

        public string Name { get; set; }

        public AlphaMode AlphaMode { get; set; } = AlphaMode.OPAQUE;

        public bool DoubleSided { get; set; }

        public PbrMetallicRoughness PbrMetallicRoughness { get; set; }

        public NormalTextureInfo NormalTexture { get; set; }

        public OcclusionTextureInfo OcclusionTexture { get; set; }

        public TextureInfo EmissiveTexture { get; set; }

        public Color EmissiveFactor { get; set; } = new Color(0, 0, 0, 1);

        public Dictionary<string, IExtension> Extensions { get; } = new Dictionary<string, IExtension>();

        // SharpGLTF gives RGB channels (emission) with w = 1.
        private static Color ToColor(System.Numerics.Vector4 c) => new Color(c.X, c.Y, c.Z, c.W);
    }
}
