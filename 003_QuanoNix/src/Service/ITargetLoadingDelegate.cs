using QuanoNix.Model;
using UnityEngine;

namespace QuanoNix.Service
{
    /// <summary>
    /// Callbacks come in the listed order for each target, with the target's root object.
    /// </summary>
    public interface ITargetLoadingDelegate
    {
        /// Elements have been requested, loader is waiting for the response
        void OnElementsRequested(Target target, GameObject root);
        /// Elements are ready to be instantiated
        void OnElementsDownloaded(Target target, GameObject root);
        /// Action after instantiating and adding them to the scene
        void OnElementsLoaded(Target target, GameObject root);
    }
}
