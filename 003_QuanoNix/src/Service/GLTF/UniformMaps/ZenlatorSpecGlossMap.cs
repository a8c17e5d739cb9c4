using UnityEngine;
using UnityGLTF;

namespace QuanoNix.Service.GLTF.UniformMaps
{
	/// <summary>
	/// Zenlator map for glTF specular-glossiness materials (KHR_materials_pbrSpecularGlossiness).
	/// Textures and factors go into the material; texture coordinates and texture transforms are kept
	/// on the map.
	/// </summary>
	public class ZenlatorSpecGlossMap : ZenlatorStandardMap, ISpecGlossUniformMap
	{
		private const string DefaultShaderName = "GLTF/PbrSpecularGlossiness";

		/// <summary>
		/// Create a specular-glossiness map using the default shader
		/// </summary>
		/// <param name="MaxLOD">The maximum lod value supported by the shader.</param>
		public ZenlatorSpecGlossMap(int MaxLOD) : base(DefaultShaderName, MaxLOD)
		{
		}

		/// <summary>
		/// Create a specular-glossiness map using the given shader
		/// </summary>
		/// <param name="shaderName">Name of the shader to use.</param>
		/// <param name="MaxLOD">The maximum lod value supported by the shader.</param>
		public ZenlatorSpecGlossMap(string shaderName, int MaxLOD) : base(shaderName, MaxLOD)
		{
		}

		public Texture DiffuseTexture
		{
			get { return _material.GetTexture("_MainTex"); }
			set { _material.SetTexture("_MainTex", value); }
		}

		public int DiffuseTexCoord { get; set; }

		public Vector2 DiffuseXOffset { get; set; }

		public double DiffuseXRotation { get; set; }

		public Vector2 DiffuseXScale { get; set; } = Vector2.one;

		public int DiffuseXTexCoord { get; set; }

		/// <summary>
		/// Stored as the material color, so Material.color reads it back.
		/// </summary>
		public Color DiffuseFactor
		{
			get { return _material.GetColor("_Color"); }
			set { _material.SetColor("_Color", value); }
		}

		public Texture SpecularGlossinessTexture
		{
			get { return _material.GetTexture("_SpecGlossMap"); }
			set { _material.SetTexture("_SpecGlossMap", value); }
		}

		public Vector2 SpecularGlossinessXOffset { get; set; }

		public double SpecularGlossinessXRotation { get; set; }

		public Vector2 SpecularGlossinessXScale { get; set; } = Vector2.one;

		public int SpecularGlossinessXTexCoord { get; set; }

		/// <summary>
		/// Stored as the specular color, with alpha 1.
		/// </summary>
		public Vector3 SpecularFactor
		{
			get
			{
				var color = _material.GetColor("_SpecColor");
				return new Vector3(color.r, color.g, color.b);
			}
			set { _material.SetColor("_SpecColor", new Color(value.x, value.y, value.z, 1)); }
		}

		public double GlossinessFactor
		{
			get { return _material.GetFloat("_Glossiness"); }
			set { _material.SetFloat("_Glossiness", (float)value); }
		}
	}
}
