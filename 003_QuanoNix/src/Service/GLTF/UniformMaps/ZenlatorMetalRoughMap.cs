using UnityEngine;
using UnityGLTF;

namespace QuanoNix.Service.GLTF.UniformMaps
{
	/// <summary>
	/// Zenlator map for glTF metallic-roughness materials. Textures and factors go into the material;
	/// texture coordinates and texture transforms are kept on the map.
	/// </summary>
	public class ZenlatorMetalRoughMap : ZenlatorStandardMap, IMetalRoughUniformMap
	{
		private const string DefaultShaderName = "GLTF/PbrMetallicRoughness";

		/// <summary>
		/// Create a metallic-roughness map using the default shader
		/// </summary>
		/// <param name="MaxLOD">The maximum lod value supported by the shader.</param>
		public ZenlatorMetalRoughMap(int MaxLOD) : base(DefaultShaderName, MaxLOD)
		{
		}

		/// <summary>
		/// Create a metallic-roughness map using the given shader
		/// </summary>
		/// <param name="shaderName">Name of the shader to use.</param>
		/// <param name="MaxLOD">The maximum lod value supported by the shader.</param>
		public ZenlatorMetalRoughMap(string shaderName, int MaxLOD) : base(shaderName, MaxLOD)
		{
		}

		public Texture BaseColorTexture
		{
			get { return _material.GetTexture("_MainTex"); }
			set { _material.SetTexture("_MainTex", value); }
		}

		public int BaseColorTexCoord { get; set; }

		public Vector2 BaseColorXOffset { get; set; }

		public double BaseColorXRotation { get; set; }

		public Vector2 BaseColorXScale { get; set; } = Vector2.one;

		public int BaseColorXTexCoord { get; set; }

		/// <summary>
		/// Stored as the material color, so Material.color reads it back.
		/// </summary>
		public Color BaseColorFactor
		{
			get { return _material.GetColor("_Color"); }
			set { _material.SetColor("_Color", value); }
		}

		public Texture MetallicRoughnessTexture
		{
			get { return _material.GetTexture("_MetallicGlossMap"); }
			set { _material.SetTexture("_MetallicGlossMap", value); }
		}

		public int MetallicRoughnessTexCoord { get; set; }

		public Vector2 MetallicRoughnessXOffset { get; set; }

		public double MetallicRoughnessXRotation { get; set; }

		public Vector2 MetallicRoughnessXScale { get; set; } = Vector2.one;

		public int MetallicRoughnessXTexCoord { get; set; }

		public double MetallicFactor
		{
			get { return _material.GetFloat("_Metallic"); }
			set { _material.SetFloat("_Metallic", (float)value); }
		}

		public double RoughnessFactor
		{
			get { return _material.GetFloat("_Roughness"); }
			set { _material.SetFloat("_Roughness", (float)value); }
		}
	}
}
