using UnityEngine;
using UnityGLTF;

namespace QuanoNix.Service.GLTF.UniformMaps
{
	/// <summary>
	/// Base for the Zenlator maps. Vertex-color support is switched through shader keywords.
	/// </summary>
	public class ZenlatorStandardMap : StandardMap
	{
		/// <summary>
		/// Create a Zenlator Standard Map using the given shader 
		/// </summary>
		/// <param name="shaderName">Name of the shader to use.</param>
		/// <param name="MaxLOD">The maximum lod value supported by the shader.</param>
		protected ZenlatorStandardMap(string shaderName, int MaxLOD = 1000) : base(shaderName, MaxLOD)
		{			
		}

		/// <summary>
		/// Create a Zenlator Standard Map using the given underlying material.
		/// </summary>
		/// <param name="mat">The material to wrap.</param>
		/// <param name="MaxLOD">The maximum lod value supported by the material.</param>
		protected ZenlatorStandardMap(Material mat, int MaxLOD = 1000) : base(mat, MaxLOD)
		{
		}


		/// <summary>
		/// The setter always leaves exactly one of the two keywords enabled. The getter reads only
		/// _VERTEXCOLOR, so a material with neither keyword reports false.
		/// </summary>
		public override bool VertexColorsEnabled
		{
			get { return _material.IsKeywordEnabled("_VERTEXCOLOR"); }
			set
			{
				if (value)
				{
					_material.DisableKeyword("_VERTEXCOLOR_OFF");
					_material.EnableKeyword("_VERTEXCOLOR");
				}
				else
				{
					_material.DisableKeyword("_VERTEXCOLOR");
					_material.EnableKeyword("_VERTEXCOLOR_OFF");
				}
			}
		}

		public override IUniformMap Clone()
		{
			// The material is copied so keyword changes on the clone leave the original alone. The
			// clone is always this base type with LOD 1000, whatever the original was.
			var clone = new ZenlatorStandardMap(new Material(_material), 1000);
			Copy(clone);
			return clone;
		}
	}
}
