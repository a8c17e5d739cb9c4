/*
 * Downloads assets from the REST API into a folder per asset oid under the asset loader's
 * directory, then tells the waiting callers when each attempt ends. The public singleton passes
 * every call to a private implementation. That implementation keeps pending callbacks keyed by
 * asset oid, so concurrent requests for one asset share a single coroutine posted to the
 * scheduler. The coroutine checks the singleton's Mode to decide whether to fetch, picks a URL and
 * write path by asset type, then runs and clears the callbacks. The image helpers build on that
 * path: the task version looks up the asset data, downloads it and decodes the cached file into a
 * Texture2D, and the callback version polls that task.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityGLTF;
using QuanoNix.Util;
using QuanoNix.Model;

namespace QuanoNix.Service
{
    internal class ZenlatorAssetDownloader : SingletonBase<ZenlatorAssetDownloader>
    {
        /// <summary>
        /// Chooses when a fetch happens: Never keeps whatever is on disk, IfNotPresent fetches only
        /// when the target file is missing, and Always fetches again even over an existing file.
        /// </summary>
        public enum DownloadMode
        {
            Never,
            IfNotPresent,
            Always,
        }

        /// <summary>
        /// Read through the singleton Instance when each coroutine reaches its file check, so a
        /// change affects every download that has not yet reached that check.
        /// </summary>
        public DownloadMode Mode { get; set; } = DownloadMode.IfNotPresent;

        private readonly ZenlatorAssetDownloaderImplementation _implementation = new ZenlatorAssetDownloaderImplementation();

        /// <summary>
        /// Returns at once, and onAssetDownloaded runs later from the coroutine whether the fetch
        /// succeeded, failed or was skipped, so callers have to check for the file themselves.
        /// </summary>
        public void DownloadAsset(Asset asset, string containerType, string containerOid, System.Action onAssetDownloaded)
        {
            _implementation.DownloadAsset(asset, containerType, containerOid, onAssetDownloaded);
        }

        public Task<Texture2D> DownloadImageAsTextureTask(string assetOid)
        {
            return _implementation.DownloadImageAsTextureTask(assetOid);
        }

        public void DownloadImageAsTexture(string assetOid, Action<Texture> onDownloaded)
        {
            _implementation.DownloadImageAsTexture(assetOid, onDownloaded);
        }

        [Obsolete]
        public Texture2D DownloadImageAsTexture(string filename, string assetOid, string token = null)
        {
            return _implementation.DownloadImageAsTexture(filename, assetOid, token);
        }
        
        private class ZenlatorAssetDownloaderImplementation
        {
            /// <summary>
            /// Holds the callers waiting on each oid; an entry lives from the first request until
            /// the coroutine has run its callbacks, and its presence is how DownloadAsset knows a
            /// download is already under way.
            /// </summary>
            private Dictionary<string, List<System.Action>> _onAssetDownloadedCallbacks = new Dictionary<string, List<System.Action>>();

            /// <summary>
            /// With no auth manager instance this logs and yields null, which string interpolation
            /// renders as empty, so the URLs then carry an empty token value.
            /// </summary>
            private string Token
            {
                get
                {
                    if (ZenlatorAuthManager.Instance == null)
                    {
                        Debug.Log("No auth token has been provided!");
                        return null;
                    }

                    return ZenlatorAuthManager.Instance.Token;
                }
            }

            private string AssetDir => ZenlatorAssetLoader.Instance.AssetDir;

            /// <summary>
            /// Only the first request for an oid creates the list and posts the coroutine; for
            /// example, three calls for the same oid before it finishes give one download and three
            /// callbacks.
            /// </summary>
            public void DownloadAsset(Asset asset, string containerType, string containerOid, System.Action onAssetDownloaded)
            {
                var startDownload = false;

                // If there is another coroutine downloading the same asset, wait for it
                if (_onAssetDownloadedCallbacks.ContainsKey(asset.Oid))
                {
                    _onAssetDownloadedCallbacks[asset.Oid].Add(onAssetDownloaded);
                }
                else
                {
                    var callbacks = new List<System.Action> { onAssetDownloaded };
                    _onAssetDownloadedCallbacks.Add(asset.Oid, callbacks);
                    startDownload = true;
                }

                if (startDownload)
                {
                    Scheduler.Instance.PostCoroutine(DownloadAssetCoroutine(asset, containerType, containerOid));
                }
            }
            
            private IEnumerator DownloadAssetCoroutine(Asset asset, string containerType, string containerOid)
            {
                // Check if it exists in local storage
                var hasSecurity = ZenlatorAssetLoader.Instance.Security == ZenlatorAssetLoader.CryptoMode.Encrypted;
                // The cache path is AssetDir/oid/app file name, and that name depends on whether
                // encryption is on; readers such as DownloadImageAsTextureTask have to build it
                // the same way to find the file.
                var filePath = Path.Combine(AssetDir, asset.Oid, asset.GetAppFileName(hasSecurity));
                // When no fetch is needed, all type branches are skipped and execution goes
                // straight to the callbacks, which then run without any request being made.
                if (CheckMustDownload(filePath))
                {
                    // Both container parameters are appended only when containerType is not null;
                    // with null, as DownloadImageAsTextureTask passes, the query holds just the
                    // token.
                    var containerTypeParam = containerType != null ? $"&containerType={containerType}" : "";
                    var containerOidParam = containerType != null ? $"&containerOid={containerOid}" : "";

                    // Download image directly as a texture
                    if (asset.Type == AssetType.Image)
                    {
                        // Images come from the uploaded filename, escaped for the URL path, and
                        // the whole body is kept in memory before it is written.
                        var url = $"{ZenlatorRestService.Instance.ApiUrl}/assets/{asset.Oid}/{Uri.EscapeUriString(asset.Filename)}?token={Token}{containerTypeParam}{containerOidParam}";
                        var imageRequest = UnityWebRequest.Get(url);
                        yield return imageRequest.SendWebRequest();

                        // On an HTTP or network error nothing is written, so an existing file
                        // stays as it was and a missing one stays missing.
                        if (!imageRequest.isHttpError && !imageRequest.isNetworkError)
                        {
                            var file = new FileInfo(filePath);
                            if (!file.Directory.Exists)
                            {
                                file.Directory.Create();
                            }

                            // Yields on the asynchronous write so that the callbacks below come
                            // after it.
                            yield return WriteAllBytesAsync(file.FullName, imageRequest.downloadHandler.data).AsCoroutine();
                        }
                        imageRequest.Dispose();
                    }
                    // Download object, video or audio
                    else if (asset.Type == AssetType.Object3D)
                    {
                        // 3D objects come from the server's converted GLB rather than from the
                        // uploaded filename, and the body streams straight to disk instead of into
                        // memory.
                        var url = $"{ZenlatorRestService.Instance.ApiUrl}/assets/{asset.Oid}/converted/scene.glb?token={Token}{containerTypeParam}{containerOidParam}";

                        var file = new FileInfo(filePath);
                        if (file.Directory != null && !file.Directory.Exists)
                        {
                            file.Directory.Create();
                        }

                        var compressedRequest = UnityWebRequest.Get(url);

                        // Use crypto download handler if necessary
                        DownloadHandler downloadHandler;
                        // With encryption on, a CryptoDownloadHandler is given the target path;
                        // otherwise DownloadHandlerFile writes the body to that path and removes
                        // the partial file if the request is aborted.
                        if (hasSecurity)
                        {
                            downloadHandler = new CryptoDownloadHandler(file.FullName);
                        }
                        else
                        {
                            downloadHandler = new DownloadHandlerFile(file.FullName) { removeFileOnAbort = true };
                        }

                        compressedRequest.downloadHandler = downloadHandler;
                        yield return compressedRequest.SendWebRequest();
                        // An error's body is not the asset: nothing stays cached.
                        if (compressedRequest.isHttpError || compressedRequest.isNetworkError) file.Delete();
                        compressedRequest.Dispose();
                    }
                    else if (asset.Type == AssetType.Video)
                    {
                        // Videos come from the converted MP4 and are always written through
                        // DownloadHandlerFile, whatever hasSecurity is, although the path name was
                        // still chosen using hasSecurity.
                        var url = $"{ZenlatorRestService.Instance.ApiUrl}/assets/{asset.Oid}/converted/video.mp4?token={Token}{containerTypeParam}{containerOidParam}";

                        var file = new FileInfo(filePath);
                        if (file.Directory != null && !file.Directory.Exists)
                        {
                            file.Directory.Create();
                        }
                        
                        var compressedRequest = UnityWebRequest.Get(url);
                        
                        var downloadHandler = new DownloadHandlerFile(file.FullName) { removeFileOnAbort = true };

                        compressedRequest.downloadHandler = downloadHandler;
                        yield return compressedRequest.SendWebRequest();
                        // An error's body is not the asset: nothing stays cached.
                        if (compressedRequest.isHttpError || compressedRequest.isNetworkError) file.Delete();
                        compressedRequest.Dispose();
                        
                    }
                    else if (asset.Type == AssetType.Audio)
                    {
                        // Audio uses the same URL form as images but streams to disk like 3D
                        // objects and videos.
                        var url = $"{ZenlatorRestService.Instance.ApiUrl}/assets/{asset.Oid}/{Uri.EscapeUriString(asset.Filename)}?token={Token}{containerTypeParam}{containerOidParam}";
                        
                        var file = new FileInfo(filePath);
                        if (!file.Directory.Exists)
                        {
                            file.Directory.Create();
                        }
                        
                        var compressedRequest = UnityWebRequest.Get(url);
                        var downloadHandler = new DownloadHandlerFile(file.FullName) { removeFileOnAbort = true };

                        compressedRequest.downloadHandler = downloadHandler;
                        yield return compressedRequest.SendWebRequest();
                        // An error's body is not the asset: nothing stays cached.
                        if (compressedRequest.isHttpError || compressedRequest.isNetworkError) file.Delete();
                        compressedRequest.Dispose();
                    }
                    else if (asset.Type == AssetType.Cubemap)
                    {
                        // Download compressed cubemap
                        var compressedUrl = $"{ZenlatorRestService.Instance.ApiUrl}/assets/{asset.Oid}/{Uri.EscapeUriString(asset.Filename)}?token={Token}";
                        // The cubemap URL carries only the token; the container parameters built
                        // above are not appended to it.
                        var compressedRequest = UnityWebRequest.Get(compressedUrl);
                        yield return compressedRequest.SendWebRequest();

                        if (!compressedRequest.isHttpError && !compressedRequest.isNetworkError)
                        {
                            var file = new FileInfo(filePath);
                            if (file.Directory != null && !file.Directory.Exists)
                            {
                                file.Directory.Create();
                            }

                            // The body is buffered in memory and written in one go, as for images.
                            yield return WriteAllBytesAsync(file.FullName, compressedRequest.downloadHandler.data).AsCoroutine();
                        }
                        compressedRequest.Dispose();
                    }
                }

                // Callbacks run once whatever the outcome, and the entry is then removed, so the
                // next request for the oid starts a fresh download. One that throws does not keep
                // the others from running.
                if (_onAssetDownloadedCallbacks.TryGetValue(asset.Oid, out var callbacks))
                {
                    foreach (var callback in callbacks)
                    {
                        try
                        {
                            callback();
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }

                    _onAssetDownloadedCallbacks.Remove(asset.Oid);
                }
            }

            /// <summary>
            /// Completes with the image decoded into a new texture, read from the app filename the
            /// download caches it under. If asset data cannot be fetched or the file was not
            /// downloaded, it completes with null.
            /// </summary>
            public Task<Texture2D> DownloadImageAsTextureTask(string assetOid)
            {
                var tcs = new TaskCompletionSource<Texture2D>();

                // The error argument is ignored; only a null asset decides the failure path, which
                // completes the task with null.
                ZenlatorRestService.Instance.GetAssetData(assetOid, (asset, error) =>
                {
                    if (asset != null)
                    {
                        DownloadAsset(asset, null, null, () =>
                        {
                            // Load asset as a Texture2D
                            var assetPath = Path.Combine(AssetDir, asset.Oid, asset.GetAppFileName(ZenlatorAssetLoader.Instance.Security == ZenlatorAssetLoader.CryptoMode.Encrypted));
                            // The callback also runs after a failed or skipped download, so a
                            // missing file yields a null texture instead of a read exception.
                            var bytes = File.Exists(assetPath) ? File.ReadAllBytes(assetPath) : null;

                            Texture2D texture = null;

                            if (bytes != null)
                            {
                                // A 2x2 size is only a starting point: LoadImage replaces it with
                                // the decoded image's own dimensions.
                                texture = new Texture2D(2, 2);
                                texture.LoadImage(bytes);
                            }

                            tcs.SetResult(texture);
                        });
                    }
                    else
                    {
                        tcs.SetResult(null);
                    }
                });

                return tcs.Task;
            }

            public void DownloadImageAsTexture(string assetOid, Action<Texture> onDownloaded)
            {
                Scheduler.Instance.PostCoroutine(DownloadImageAsTextureCoroutine(assetOid, onDownloaded));
            }

            private IEnumerator DownloadImageAsTextureCoroutine(string assetOid, Action<Texture> onDownloaded)
            {
                // Polls once per frame until the task is complete, then hands its result, possibly
                // null, to onDownloaded.
                var task = DownloadImageAsTextureTask(assetOid);
                while (!task.IsCompleted) yield return null;  // wait for task
                onDownloaded?.Invoke(task.Result);
            }

            [Obsolete]
            public Texture2D DownloadImageAsTexture(string filename, string assetOid, string token)
            {
                byte[] texBytes = null;

                string filepath = Path.Combine(AssetDir, assetOid, filename);

                // An existing file is read in every mode except Always, so Never still returns a
                // cached texture; Never with no file returns null, and every other case downloads.
                if (File.Exists(filepath) && ZenlatorAssetDownloader.Instance.Mode != DownloadMode.Always)
                {
                    texBytes = File.ReadAllBytes(filepath);
                }
                else if (ZenlatorAssetDownloader.Instance.Mode != DownloadMode.Never)
                {
                    // An explicit token takes priority over the auth manager's token.
                    var tokenToUse = token ?? Token;
                    string texurl = ZenlatorRestService.Instance.ApiUrl + "/assets/" + assetOid + "/" + Uri.EscapeUriString(filename) + "?token=" + tokenToUse;
                    // The logged URL is cut off at "?token=", so the token value is not printed.
                    Debug.Log("File doesn't exist, downloading from " + texurl.Substring(0, texurl.IndexOf("?token=", StringComparison.Ordinal)));
                    var www = UnityWebRequest.Get(texurl);
                    www.SendWebRequest();

                    while (!www.isDone)
                    {
                    }

                    if (!www.isHttpError && !www.isNetworkError)
                    {
                        var file = new FileInfo(filepath);
                        if (file.Directory != null && !file.Directory.Exists)
                        {
                            file.Directory.Create();
                        }

                        // The received bytes are both cached and decoded, so a later call finds
                        // the file without another request.
                        File.WriteAllBytes(file.FullName, www.downloadHandler.data);
                        texBytes = www.downloadHandler.data;
                    }
                }
                else
                {
                    texBytes = null;
                }

                Texture2D tex = null;
                if (texBytes != null)
                {
                    tex = new Texture2D(2, 2);
                    tex.LoadImage(texBytes);
                }

                return tex;
            }

            /// <summary>
            /// Always gives true, IfNotPresent gives true only for a missing file, and Never gives
            /// false even when the file is absent, in which case the callbacks run with no file.
            /// </summary>
            private bool CheckMustDownload(string filePath)
            {
                if (ZenlatorAssetDownloader.Instance.Mode == DownloadMode.Always ||
                    (ZenlatorAssetDownloader.Instance.Mode == DownloadMode.IfNotPresent && !File.Exists(filePath)))
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// File.Create truncates any existing file, so a refetch replaces the old copy instead
            /// of appending to it.
            /// </summary>
            private async Task WriteAllBytesAsync(string path, byte[] data)
            {
                using (var stream = File.Create(path))
                {
                    await stream.WriteAsync(data, 0, data.Length);
                }
            }
        }
    }
}
