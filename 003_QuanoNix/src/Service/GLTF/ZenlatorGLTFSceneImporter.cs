/*
 * Builds the Unity materials for a glTF scene through the Zenlator uniform maps instead of the
 * base importer's maps. For each glTF material it picks a specular-glossiness or metal-roughness
 * map, loads every referenced texture into the asset cache, and copies factors, texture
 * coordinates and texture transforms onto the map. It then clones the map with vertex colors
 * enabled and stores both materials together as one cache entry.
 */
using GLTF.Schema;
using QuanoNix.Service.GLTF.UniformMaps;
using System.Threading.Tasks;
using UnityEngine;
using UnityGLTF;
using UnityGLTF.Cache;
using UnityGLTF.Extensions;

namespace QuanoNix.Service.GLTF
{
	/// <summary>
	/// Importer that builds materials through the Zenlator uniform maps, with a vertex-color copy
	/// of each material.
	/// </summary>
	public class ZenlatorGLTFSceneImporter : GLTFSceneImporter
	{
		public ZenlatorGLTFSceneImporter(string gltfFileName, UnityGLTF.Loader.ILoader externalDataLoader, AsyncCoroutineHelper asyncCoroutineHelper)
			 : base(gltfFileName, externalDataLoader, asyncCoroutineHelper)
		{ }

		public ZenlatorGLTFSceneImporter(GLTFRoot rootNode, UnityGLTF.Loader.ILoader externalDataLoader, AsyncCoroutineHelper asyncCoroutineHelper, System.IO.Stream glbStream = null)
			: base(rootNode, externalDataLoader, asyncCoroutineHelper, glbStream)
		{ }

		protected override async System.Threading.Tasks.Task ConstructMaterial(GLTFMaterial def, int materialIndex)
		{
			IUniformMap mapper;

			// The specular-glossiness map is chosen only when the file's ExtensionsUsed lists the
			// extension and this material's own Extensions also holds it. The null checks
			// short-circuit, so a file without extension lists falls through to metal-roughness.
			if (_gltfRoot.ExtensionsUsed != null
				&& _gltfRoot.ExtensionsUsed.Contains(KHR_materials_pbrSpecularGlossinessExtensionFactory.EXTENSION_NAME)
				&& def.Extensions != null
				&& def.Extensions.ContainsKey(KHR_materials_pbrSpecularGlossinessExtensionFactory.EXTENSION_NAME))
			{
				// A non-empty CustomShaderName selects the shader by name, and otherwise the map's
				// own default shader is used; both paths pass MaximumLod.
				if (!string.IsNullOrEmpty(CustomShaderName))
				{
					mapper = new ZenlatorSpecGlossMap(CustomShaderName, MaximumLod);
				}
				else
				{
					mapper = new ZenlatorSpecGlossMap(MaximumLod);
				}
			}
			else if (!string.IsNullOrEmpty(CustomShaderName))
			{
				mapper = new ZenlatorMetalRoughMap(CustomShaderName, MaximumLod);
			}
			else
			{
				mapper = new ZenlatorMetalRoughMap(MaximumLod);
			}

			mapper.Material.name = def.Name;

			// Vertex colors are switched off explicitly here, so this material is the plain
			// variant and only the clone made further down turns them on.
			mapper.VertexColorsEnabled = false;
			mapper.AlphaMode = def.AlphaMode;
			mapper.DoubleSided = def.DoubleSided;

			// Metal-roughness values are applied only when the mapper implements
			// IMetalRoughUniformMap; otherwise this block is skipped even if the glTF material
			// carries PBR data.
			if (def.PbrMetallicRoughness != null)
			{
				if (mapper is IMetalRoughUniformMap mrMapper)
				{
					var pbr = def.PbrMetallicRoughness;
					mrMapper.BaseColorFactor = pbr.BaseColorFactor.ToUnityColorRaw();
					if (pbr.BaseColorTexture != null)
					{
						var texId = pbr.BaseColorTexture.Index;
						// The await must finish before the next line reads TextureCache at
						// texId.Id, since that entry is filled by ConstructTexture. The last
						// argument is true for the metallic-roughness, normal and occlusion
						// textures and false for the color textures.
						await ConstructTexture(texId.Value, texId.Id, !KeepCPUCopyOfTexture, false);

						mrMapper.BaseColorTexture = _assetCache.TextureCache[texId.Id].Texture;
						mrMapper.BaseColorTexCoord = pbr.BaseColorTexture.TexCoord;

						// A null transform leaves the map's offset, rotation, scale and transform
						// texture-coordinate values untouched.
						var texTransform = GetTextureTransform(pbr.BaseColorTexture);
						if (texTransform != null)
						{
							mrMapper.BaseColorXOffset = texTransform.Offset.ToUnityVector2Raw();
							mrMapper.BaseColorXRotation = texTransform.Rotation;
							mrMapper.BaseColorXScale = texTransform.Scale.ToUnityVector2Raw();
							mrMapper.BaseColorXTexCoord = texTransform.TexCoord;
						}
					}

					mrMapper.MetallicFactor = pbr.MetallicFactor;
					if (pbr.MetallicRoughnessTexture != null)
					{
						var texId = pbr.MetallicRoughnessTexture.Index;
						await ConstructTexture(texId.Value, texId.Id, !KeepCPUCopyOfTexture, true);

						mrMapper.MetallicRoughnessTexture = _assetCache.TextureCache[texId.Id].Texture;
						mrMapper.MetallicRoughnessTexCoord = pbr.MetallicRoughnessTexture.TexCoord;

						var texTransform = GetTextureTransform(pbr.MetallicRoughnessTexture);
						if (texTransform != null)
						{
							mrMapper.MetallicRoughnessXOffset = texTransform.Offset.ToUnityVector2Raw();
							mrMapper.MetallicRoughnessXRotation = texTransform.Rotation;
							mrMapper.MetallicRoughnessXScale = texTransform.Scale.ToUnityVector2Raw();
							mrMapper.MetallicRoughnessXTexCoord = texTransform.TexCoord;
						}
					}

					mrMapper.RoughnessFactor = pbr.RoughnessFactor;
				}
			}

			if (mapper is ISpecGlossUniformMap sgMapper)
			{
				// When the mapper came from the specular-glossiness branch above, that branch
				// already checked that def.Extensions holds this key, so the lookup finds it.
				var specGloss = def.Extensions[KHR_materials_pbrSpecularGlossinessExtensionFactory.EXTENSION_NAME] as KHR_materials_pbrSpecularGlossinessExtension;
				sgMapper.DiffuseFactor = specGloss.DiffuseFactor.ToUnityColorRaw();
				if (specGloss.DiffuseTexture != null)
				{
					var texId = specGloss.DiffuseTexture.Index;
					await ConstructTexture(texId.Value, texId.Id, !KeepCPUCopyOfTexture, false);

					sgMapper.DiffuseTexture = _assetCache.TextureCache[texId.Id].Texture;
					sgMapper.DiffuseTexCoord = specGloss.DiffuseTexture.TexCoord;
					var texTransform = GetTextureTransform(specGloss.DiffuseTexture);
					if (texTransform != null)
					{
						sgMapper.DiffuseXOffset = texTransform.Offset.ToUnityVector2Raw();
						sgMapper.DiffuseXRotation = texTransform.Rotation;
						sgMapper.DiffuseXScale = texTransform.Scale.ToUnityVector2Raw();
						sgMapper.DiffuseXTexCoord = texTransform.TexCoord;
					}
				}

				sgMapper.SpecularFactor = specGloss.SpecularFactor.ToUnityVector3Raw();
				sgMapper.GlossinessFactor = specGloss.GlossinessFactor;

				if (specGloss.SpecularGlossinessTexture != null)
				{
					var texId = specGloss.SpecularGlossinessTexture.Index;
					await ConstructTexture(texId.Value, texId.Id, !KeepCPUCopyOfTexture, false);

					sgMapper.SpecularGlossinessTexture = _assetCache.TextureCache[texId.Id].Texture;

					var texTransform = GetTextureTransform(specGloss.SpecularGlossinessTexture);
					if (texTransform != null)
					{
						sgMapper.SpecularGlossinessXOffset = texTransform.Offset.ToUnityVector2Raw();
						sgMapper.SpecularGlossinessXRotation = texTransform.Rotation;
						sgMapper.SpecularGlossinessXScale = texTransform.Scale.ToUnityVector2Raw();
						sgMapper.SpecularGlossinessXTexCoord = texTransform.TexCoord;
					}
				}
			}

			if (def.NormalTexture != null)
			{
				var texId = def.NormalTexture.Index;
				await ConstructTexture(texId.Value, texId.Id, !KeepCPUCopyOfTexture, true);

				mapper.NormalTexture = _assetCache.TextureCache[texId.Id].Texture;
				mapper.NormalTexCoord = def.NormalTexture.TexCoord;
				mapper.NormalTexScale = def.NormalTexture.Scale;

				var texTransform = GetTextureTransform(def.NormalTexture);
				if (texTransform != null)
				{
					mapper.NormalXOffset = texTransform.Offset.ToUnityVector2Raw();
					mapper.NormalXRotation = texTransform.Rotation;
					mapper.NormalXScale = texTransform.Scale.ToUnityVector2Raw();
					mapper.NormalXTexCoord = texTransform.TexCoord;
				}
			}

			if (def.OcclusionTexture != null)
			{
				// Strength is set before the texture is built, so it is applied even though the
				// texture is awaited afterwards.
				mapper.OcclusionTexStrength = def.OcclusionTexture.Strength;

				var texId = def.OcclusionTexture.Index;
				await ConstructTexture(texId.Value, texId.Id, !KeepCPUCopyOfTexture, true);

				mapper.OcclusionTexture = _assetCache.TextureCache[texId.Id].Texture;

				var texTransform = GetTextureTransform(def.OcclusionTexture);
				if (texTransform != null)
				{
					mapper.OcclusionXOffset = texTransform.Offset.ToUnityVector2Raw();
					mapper.OcclusionXRotation = texTransform.Rotation;
					mapper.OcclusionXScale = texTransform.Scale.ToUnityVector2Raw();
					mapper.OcclusionXTexCoord = texTransform.TexCoord;
				}
			}
			if (def.EmissiveTexture != null)
			{
				var texId = def.EmissiveTexture.Index;
				await ConstructTexture(texId.Value, texId.Id, !KeepCPUCopyOfTexture, false);

				mapper.EmissiveTexture = _assetCache.TextureCache[texId.Id].Texture;
				mapper.EmissiveTexCoord = def.EmissiveTexture.TexCoord;

				var texTransform = GetTextureTransform(def.EmissiveTexture);
				if (texTransform != null)
				{
					mapper.EmissiveXOffset = texTransform.Offset.ToUnityVector2Raw();
					mapper.EmissiveXRotation = texTransform.Rotation;
					mapper.EmissiveXScale = texTransform.Scale.ToUnityVector2Raw();
					mapper.EmissiveXTexCoord = texTransform.TexCoord;
				}
			}

			// The emissive factor is applied whether or not the material has an emissive texture.
			mapper.EmissiveFactor = def.EmissiveFactor.ToUnityColorRaw();

			// export another copy of this material with a vertex color shader
			var mapperWithVertexColor = mapper.Clone();
			// Cloning happens only after every other setting has been applied, and vertex colors
			// are switched on only on the clone, while the first material keeps them off.
			mapperWithVertexColor.VertexColorsEnabled = true;

			var materialWrapper = new MaterialCacheData
			{
				UnityMaterial = mapper.Material,
				UnityMaterialWithVertexColor = mapperWithVertexColor.Material,
				GLTFMaterial = def
			};

			// A non-negative index stores the pair in that slot of the material cache. A negative
			// index makes it the default material instead, so nothing in the cache is overwritten.
			if (materialIndex >= 0)
			{
				_assetCache.MaterialCache[materialIndex] = materialWrapper;
			}
			else
			{
				_defaultLoadedMaterial = materialWrapper;
			}
		}
	}
}
