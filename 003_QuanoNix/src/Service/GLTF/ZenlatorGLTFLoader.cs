/*
 * Loads a glTF file from disk as a Unity scene inside a coroutine, placing it under a shared
 * parent object named "ZenlatorGLTFLoader" that is found or created on each call. The non-generic
 * overload uses FileLoader, and the generic overload builds any ILoader type from the file's
 * directory. Settings from GLTFLoadingOptions are copied onto a ZenlatorGLTFSceneImporter, whose
 * completion callback disposes it and then hands the loaded object to the caller.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityGLTF.Loader;
using UnityGLTF;
using QuanoNix.Util;

namespace QuanoNix.Service.GLTF
{
	public class ZenlatorGLTFLoader : SingletonBase<ZenlatorGLTFLoader>
	{
		public IEnumerator LoadGLTF(string filepath, GLTFLoadingOptions options, Action<GameObject> onLoadComplete)
		{
			return LoadGLTF<FileLoader>(filepath, options, onLoadComplete);
		}

		public IEnumerator LoadGLTF<LoaderType>(string filepath, GLTFLoadingOptions options, Action<GameObject> onLoadComplete) where LoaderType : ILoader
		{
			ZenlatorGLTFSceneImporter sceneImporter = null;
			ILoader loader = null;
			try
			{
				string directory = URIHelper.GetDirectoryName(filepath);

				// The loader type must have a public constructor that takes one string, the
				// directory, or CreateInstance throws.
				loader = (ILoader)Activator.CreateInstance(typeof(LoaderType), directory);

				sceneImporter = new ZenlatorGLTFSceneImporter(URIHelper.GetFileFromUri(new Uri(filepath)), loader, null);

				var parent = GameObject.Find ("ZenlatorGLTFLoader");
				if (parent == null) 
				{
					Debug.Log ("Parent gameobject for ZenlatorGLTFLoader doesn't exist. Creating...");
					parent = new GameObject ("ZenlatorGLTFLoader");					
				}
				sceneImporter.SceneParent = parent.transform;
				sceneImporter.Collider = options.Collider;
				sceneImporter.MaximumLod = options.MaximumLod;
				sceneImporter.CustomShaderName = options.CustomShaderName;
				sceneImporter.IsMultithreaded = options.Multithreaded;
				sceneImporter.KeepCPUCopyOfTexture = false;
				yield return sceneImporter.LoadScene(-1, options.InitiallyVisible, (loadedScene, exception) =>
				{
					sceneImporter.Dispose();
					sceneImporter = null;
					loader = null;					
					onLoadComplete.Invoke(loadedScene);
				});
			}
			finally
			{
				// The completion callback sets loader to null, so this cleanup runs only when the
				// try block ends before that callback runs.
				if (loader != null)
				{
					sceneImporter?.Dispose();
					sceneImporter = null;
					loader = null;
				}
			}
		}
	}
}
