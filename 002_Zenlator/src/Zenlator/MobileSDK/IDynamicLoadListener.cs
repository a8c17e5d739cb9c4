/*
 * Receives notice as a Target's assets start and finish downloading and loading, and gets load
 * errors as plain messages.
 */
using QuanoNix.Model;

namespace Zenlator.MobileSDK
{
    public interface IDynamicLoadListener
    {
        void OnTargetAssetsStartDownloading(Target target);
        void OnTargetAssetsDownloaded(Target target);

        void OnTargetAssetsStartLoading(Target target);
        void OnTargetAssetsLoaded(Target target);

        void OnLoadError(string errorMessage);
    }
}
