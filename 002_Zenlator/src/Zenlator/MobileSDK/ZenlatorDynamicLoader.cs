using System.Collections.Generic;
using QuanoNix.Model;
using QuanoNix.Service;
using QuanoNix.Util;
using UnityEngine;

namespace Zenlator.MobileSDK
{
    /// <summary>
    /// Loads targets' content on spawn points through the asset loader and tells one listener how
    /// each load goes. Clear removes what it loaded.
    /// </summary>
    public class ZenlatorDynamicLoader : SingletonBase<ZenlatorDynamicLoader>, ITargetLoadingDelegate
    {
        private readonly List<SpawnPoint> _spawnPoints = new List<SpawnPoint>();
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
            foreach (var spawnPoint in _spawnPoints)
            {
                if (spawnPoint == null)
                {
                    continue;
                }
                if (destroySpawnPoints)
                {
                    Object.Destroy(spawnPoint.gameObject);
                    continue;
                }
                foreach (Transform content in spawnPoint.transform)
                {
                    Object.Destroy(content.gameObject);
                }
            }
            _spawnPoints.Clear();
        }

        void ITargetLoadingDelegate.OnElementsRequested(Target target, GameObject root)
        {
            _listener?.OnTargetAssetsStartDownloading(target);
        }

        void ITargetLoadingDelegate.OnElementsDownloaded(Target target, GameObject root)
        {
            _listener?.OnTargetAssetsDownloaded(target);
            _listener?.OnTargetAssetsStartLoading(target);
        }

        void ITargetLoadingDelegate.OnElementsLoaded(Target target, GameObject root)
        {
            _listener?.OnTargetAssetsLoaded(target);
        }
    }
}
