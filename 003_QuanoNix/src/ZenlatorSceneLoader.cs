using System;
using UnityEngine;
using QuanoNix.Model;
using QuanoNix.Service;

namespace QuanoNix
{
  /// <summary>
  /// Gets each target's scene loading steps in order, along with any load errors.
  /// </summary>
  public interface IZenlatorSceneLoaderDelegate
  {
    void OnTargetSceneEvent(Target target, GameObject targetGameObject, SceneLoaderEvent ev);
    void OnLoadError(RestError error);
  }

  /// <summary>
  /// Values arrive in the order listed, once per target.
  /// </summary>
  public enum SceneLoaderEvent
  {
    /// Elements have been requested, loader is waiting for the response
    AssetsRequested,
    /// Elements are ready to be instantiated
    AssetsDownloaded,
    /// Action after instantiating and adding them to the scene
    SceneLoaded
  }
}
