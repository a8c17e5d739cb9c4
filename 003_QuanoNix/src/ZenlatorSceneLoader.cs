using System;
using System.Collections.Generic;
using UnityEngine;
using QuanoNix.Model;
using QuanoNix.Service;
using QuanoNix.Util;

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

  /// <summary>
  /// Fetches a target through the smart REST service and builds its scene with the asset loader,
  /// reporting each step to the delegate. Once the elements are in place it tags the target and
  /// element objects with their metadata, registers their events and fires the OnSceneLoad events.
  /// Every loader's targets stay listed until ClearTargets.
  /// </summary>
  public class ZenlatorSceneLoader : ITargetLoadingDelegate
  {
    private static readonly List<GameObject> _targetObjects = new List<GameObject>();

    private IZenlatorSceneLoaderDelegate _delegate;

    public void SetDelegate(IZenlatorSceneLoaderDelegate sceneLoaderDelegate)
    {
      _delegate = sceneLoaderDelegate;
    }

    /// <summary>
    /// The target object is made at the scene root, named after the target's oid.
    /// </summary>
    public void LoadTargetInScene(string targetOid)
    {
      ZenlatorSmartRestService.Instance.GetTarget(targetOid, (target, error) =>
      {
        if (error != null || target == null)
        {
          _delegate?.OnLoadError(error ?? new RestError("Target " + targetOid + " not found"));
          return;
        }

        ZenlatorAssetLoader.Instance.LoadTarget(target, null, this);
      });
    }

    /// <summary>
    /// Destroys every loaded target object and drops its events; stopEvents also stops the event
    /// manager, for when no scene follows (false keeps it running for a reload).
    /// </summary>
    public static void ClearTargets(bool stopEvents)
    {
      var eventManager = ZenlatorEventManager.Instance;
      foreach (var targetObject in _targetObjects)
      {
        eventManager.RemoveTargetEvents(targetObject);
        // Objects the caller already destroyed compare equal to null.
        if (targetObject != null)
        {
          UnityEngine.Object.Destroy(targetObject);
        }
      }
      _targetObjects.Clear();

      if (stopEvents)
      {
        eventManager.Stop();
      }
    }

    /// <summary>
    /// Fires the OnSceneLoad events of the target, then of each element.
    /// </summary>
    protected virtual void TriggerOnLoadedEvents(Target target, GameObject targetObject)
    {
      var eventManager = ZenlatorEventManager.Instance;
      eventManager.TriggerEvent(targetObject, null, Model.EventType.OnSceneLoad);
      foreach (var element in target.Elements)
      {
        var elementTransform = targetObject.transform.FindDeep(element.Oid);
        if (elementTransform != null)
        {
          eventManager.TriggerEvent(targetObject, elementTransform.gameObject, Model.EventType.OnSceneLoad);
        }
      }
    }

    void ITargetLoadingDelegate.OnElementsRequested(Target target, GameObject root)
    {
      _targetObjects.Add(root);
      _delegate?.OnTargetSceneEvent(target, root, SceneLoaderEvent.AssetsRequested);
    }

    void ITargetLoadingDelegate.OnElementsDownloaded(Target target, GameObject root)
    {
      _delegate?.OnTargetSceneEvent(target, root, SceneLoaderEvent.AssetsDownloaded);
    }

    void ITargetLoadingDelegate.OnElementsLoaded(Target target, GameObject root)
    {
      // Element objects carry their element's oid as name once the hierarchy is built.
      root.AddComponent<TargetMetaData>().Data = target;
      foreach (var element in target.Elements)
      {
        var elementTransform = root.transform.FindDeep(element.Oid);
        if (elementTransform != null)
        {
          elementTransform.gameObject.AddComponent<ElementMetaData>().Data = element;
        }
      }
      ZenlatorEventManager.Instance.LoadTargetEvents(root);

      _delegate?.OnTargetSceneEvent(target, root, SceneLoaderEvent.SceneLoaded);
      TriggerOnLoadedEvents(target, root);
    }
  }
}
