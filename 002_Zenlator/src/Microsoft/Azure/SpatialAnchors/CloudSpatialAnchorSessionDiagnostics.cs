/*
 * Exposes a native session's diagnostics settings as properties that read and write through one
 * shared handle, and runs manifest creation and submission off the calling thread. Each accessor
 * calls one native function, routes its status to NativeLibraryHelpers.CheckStatus and returns the
 * out value. The handle is adopted or add-referenced at construction and released in the
 * finalizer.
 */
using System;
using System.Threading.Tasks;

namespace Microsoft.Azure.SpatialAnchors
{
    public class CloudSpatialAnchorSessionDiagnostics
    {
        // Native handle
        internal IntPtr handle;

        internal CloudSpatialAnchorSessionDiagnostics(
            IntPtr ahandle,
            bool transfer)
        {
            handle = ahandle;
            if (!transfer)
            {
                NativeLibrary.ssc_cloud_spatial_anchor_session_diagnostics_addref(ahandle);
            }
        }

        /// <summary>
        /// Releases resources
        /// </summary>
        ~CloudSpatialAnchorSessionDiagnostics()
        {
            NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_cloud_spatial_anchor_session_diagnostics_release(handle));
            handle = IntPtr.Zero;
        }

        public SessionLogLevel LogLevel
        {
            get
            {
                SessionLogLevel v;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_cloud_spatial_anchor_session_diagnostics_get_log_level(handle, out v));
                return v;
            }
            set
            {
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_cloud_spatial_anchor_session_diagnostics_set_log_level(handle, value));
            }
        }

        public string LogDirectory
        {
            get
            {
                string v;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_cloud_spatial_anchor_session_diagnostics_get_log_directory(handle, out v));
                return v;
            }
            set
            {
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_cloud_spatial_anchor_session_diagnostics_set_log_directory(handle, value));
            }
        }

        public int MaxDiskSizeInMB
        {
            get
            {
                int v;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_cloud_spatial_anchor_session_diagnostics_get_max_disk_size_in_mb(handle, out v));
                return v;
            }
            set
            {
                // The value is passed to native code unchanged; the managed side applies no range
                // check, so zero or negative sizes go through as given.
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_cloud_spatial_anchor_session_diagnostics_set_max_disk_size_in_mb(handle, value));
            }
        }

        public bool ImagesEnabled
        {
            get
            {
                bool v;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_cloud_spatial_anchor_session_diagnostics_get_images_enabled(handle, out v));
                return v;
            }
            set
            {
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_cloud_spatial_anchor_session_diagnostics_set_images_enabled(handle, value));
            }
        }

        public async Task<string> CreateManifestAsync(string description)
        {
            // Task.Run moves the blocking native call onto a thread-pool thread. The native
            // function fills result through its out parameter before the lambda returns, and any
            // exception thrown inside the lambda surfaces when the caller awaits the task.
            return await Task.Run(() =>
            {
                string result;
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_cloud_spatial_anchor_session_diagnostics_create_manifest_async(handle, description, out result));
                return result;
            });
        }

        public async Task SubmitManifestAsync(string manifestPath)
        {
            // This follows the same pattern without a result: the native submit runs on a
            // thread-pool thread, and the await finishes only after that call and its status check
            // are done.
            await Task.Run(() =>
            {
                NativeLibraryHelpers.CheckStatus(handle, NativeLibrary.ssc_cloud_spatial_anchor_session_diagnostics_submit_manifest_async(handle, manifestPath));
            });
        }
    }
}
