using System.Collections.Generic;
using QuanoNix;
using QuanoNix.Model;
using QuanoNix.Service;
using QuanoNix.Util;
using UnityEngine;

namespace Zenlator.MobileSDK
{
    /// <summary>
    /// Loads targets' content on spawn points through the asset loader and tells one listener how
    /// each load goes; the scene loader tags each loaded scene, registers its events and fires its
    /// OnSceneLoad events. Clear removes what it loaded.
    /// </summary>
    public class ZenlatorDynamicLoader : SingletonBase<ZenlatorDynamicLoader>, ITargetLoadingDelegate
    {
        private readonly List<SpawnPoint> _spawnPoints = new List<SpawnPoint>();
        private readonly ITargetLoadingDelegate _sceneLoader = new ZenlatorSceneLoader();
        private IDynamicLoadListener _listener;

        public void Init(IDynamicLoadListener listener)
        {
            _listener = listener;
        }

        public void LoadTarget(Target target, SpawnPoint spawnPoint)
        {
            if (spawnPoint == null)
            {
                _listener?.OnLoadError("There is no place to load " + target.Name);
                return;
            }
            _spawnPoints.Add(spawnPoint);
            ZenlatorAssetLoader.Instance.LoadTarget(target, spawnPoint.transform, this);
        }

        /// <param name="destroySpawnPoints">
        /// Removes the spawn points too; false keeps them (the tracker's) and removes only the
        /// content loaded on them.
        /// </param>
        public void Clear(bool destroySpawnPoints = true)
        {
            ZenlatorSceneLoader.ClearTargets(false);
            foreach (var spawnPoint in _spawnPoints)
            {
                if (destroySpawnPoints && spawnPoint != null)
                {
                    Object.Destroy(spawnPoint.gameObject);
                }
            }
            _spawnPoints.Clear();
        }

        void ITargetLoadingDelegate.OnElementsRequested(Target target, GameObject root)
        {
            _sceneLoader.OnElementsRequested(target, root);
            _listener?.OnTargetAssetsStartDownloading(target);
        }

        void ITargetLoadingDelegate.OnElementsDownloaded(Target target, GameObject root)
        {
            _sceneLoader.OnElementsDownloaded(target, root);
            _listener?.OnTargetAssetsDownloaded(target);
            _listener?.OnTargetAssetsStartLoading(target);
        }

        void ITargetLoadingDelegate.OnElementsLoaded(Target target, GameObject root)
        {
            _sceneLoader.OnElementsLoaded(target, root);
            _listener?.OnTargetAssetsLoaded(target);
        }
    }
}
