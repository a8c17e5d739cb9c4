// Stands in for the spatial anchors SDK's native library: a managed table of counted objects whose getters and setters store values.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Status = Microsoft.Azure.SpatialAnchors.status;

namespace Microsoft.Azure.SpatialAnchors
{
    /// <summary>
    /// Result of every native call; NativeLibraryHelpers.CheckStatus turns any other than OK into an exception.
    /// </summary>
    internal enum status
    {
        OK,
        Failed,
        ObjectDisposed,
        OutOfMemory,
        InvalidArgument,
        OutOfRange,
        NotImplemented,
        KeyNotFound,
        MetadataTooLarge,
        ApplicationNotAuthenticated,
        ApplicationNotAuthorized,
        ConcurrencyViolation,
        NotEnoughSpatialData,
        NoSpatialLocationHint,
        CannotConnectToServer,
        ServerError,
        AlreadyAssociatedWithADifferentStore,
        AlreadyExists,
        NoLocateCriteriaSpecified,
        NoAccessTokenSpecified,
        UnableToObtainAccessToken,
        TooManyRequests,
        LocateCriteriaMissingRequiredValues,
        LocateCriteriaInConflict,
        LocateCriteriaInvalid,
        LocateCriteriaNotSupported,
        Unknown,
        HttpTimeout
    }

    /// <summary>
    /// Each object is a handle to a bag of named values with a reference count: create and addref add a reference,
    /// release drops one and frees the object (and the references it holds) at zero. Releasing handle zero is OK.
    /// A getter of an unset value gives the type's default; a getter of an object hands out a new reference.
    /// </summary>
    internal static class NativeLibrary
    {
        /// <summary>The wrappers also name the result as NativeLibrary.status; it converts to and from status.</summary>
        internal struct status
        {
            private Status _value;

            public static implicit operator status(Status value) => new status { _value = value };

            public static implicit operator Status(status value) => value._value;
        }

        private sealed class Entry
        {
            internal int Refs = 1;
            internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        }

        /// <summary>A value holding a counted reference to another object.</summary>
        private sealed class Counted
        {
            internal IntPtr Handle;
        }

        private static readonly Dictionary<IntPtr, Entry> Entries = new Dictionary<IntPtr, Entry>();
        private static long _lastHandle;

        /// <summary>
        /// Kept per thread and not reset by a successful call, so ssc_get_error_details reports the
        /// most recent failure noted on its own thread, however many calls ago it happened.
        /// </summary>
        [ThreadStatic]
        private static string _lastError;

        /// <summary>A new object with one reference, owned by the caller.</summary>
        internal static IntPtr New()
        {
            lock (Entries)
            {
                var handle = new IntPtr(++_lastHandle);
                Entries[handle] = new Entry();
                return handle;
            }
        }

        /// <summary>The object behind a live handle, else null with the error noted for ssc_get_error_details.</summary>
        private static Entry Find(IntPtr handle)
        {
            if (Entries.TryGetValue(handle, out var entry))
            {
                return entry;
            }
            _lastError = "The handle " + handle + " is not a live object";
            return null;
        }

        private static Status Fail(Status result, string message)
        {
            _lastError = message;
            return result;
        }

        private static Status Create(out IntPtr handle)
        {
            handle = New();
            return Status.OK;
        }

        private static Status AddRef(IntPtr handle)
        {
            lock (Entries)
            {
                var entry = Find(handle);
                if (entry == null)
                {
                    return Status.ObjectDisposed;
                }
                entry.Refs++;
                return Status.OK;
            }
        }

        private static Status Release(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return Status.OK;
            }
            lock (Entries)
            {
                var entry = Find(handle);
                if (entry == null)
                {
                    return Status.ObjectDisposed;
                }
                if (--entry.Refs == 0)
                {
                    Entries.Remove(handle);
                    foreach (var counted in entry.Values.Values.OfType<Counted>())
                    {
                        Release(counted.Handle);
                    }
                }
                return Status.OK;
            }
        }

        internal static Status Get<T>(IntPtr handle, string key, out T value)
        {
            value = default(T);
            lock (Entries)
            {
                var entry = Find(handle);
                if (entry == null)
                {
                    return Status.ObjectDisposed;
                }
                if (entry.Values.TryGetValue(key, out var stored))
                {
                    value = (T)stored;
                }
                return Status.OK;
            }
        }

        internal static Status Set<T>(IntPtr handle, string key, T value)
        {
            lock (Entries)
            {
                var entry = Find(handle);
                if (entry == null)
                {
                    return Status.ObjectDisposed;
                }
                entry.Values[key] = value;
                return Status.OK;
            }
        }

        /// <summary>Hands out a new reference to the object a value holds (zero if none); make creates a missing one.</summary>
        private static Status GetRef(IntPtr handle, string key, out IntPtr value, bool make = false)
        {
            value = IntPtr.Zero;
            lock (Entries)
            {
                var entry = Find(handle);
                if (entry == null)
                {
                    return Status.ObjectDisposed;
                }
                if (!entry.Values.TryGetValue(key, out var stored) && make)
                {
                    entry.Values[key] = stored = new Counted { Handle = New() };
                }
                if (stored is Counted counted)
                {
                    value = counted.Handle;
                    Entries[value].Refs++;
                }
                return Status.OK;
            }
        }

        /// <summary>The value takes a reference to the object (zero clears it) and drops the one it held.</summary>
        internal static Status SetRef(IntPtr handle, string key, IntPtr value)
        {
            lock (Entries)
            {
                var entry = Find(handle);
                if (entry == null || (value != IntPtr.Zero && Find(value) == null))
                {
                    return Status.ObjectDisposed;
                }
                if (value != IntPtr.Zero)
                {
                    Entries[value].Refs++;
                }
                if (entry.Values.TryGetValue(key, out var old) && old is Counted counted)
                {
                    Release(counted.Handle);
                }
                entry.Values.Remove(key);
                if (value != IntPtr.Zero)
                {
                    entry.Values[key] = new Counted { Handle = value };
                }
                return Status.OK;
            }
        }

        /// <summary>The strings as one CoTaskMem buffer of NUL-terminated UTF-8; the length counts the last NUL.</summary>
        private static Status GetStrings(IntPtr handle, string key, out IntPtr data, out int length)
        {
            data = IntPtr.Zero;
            length = 0;
            var result = Get(handle, key, out string[] values);
            if (result != Status.OK)
            {
                return result;
            }
            var bytes = Encoding.UTF8.GetBytes(string.Join("\0", values ?? new string[0]) + "\0");
            data = Marshal.AllocCoTaskMem(bytes.Length);
            Marshal.Copy(bytes, 0, data, bytes.Length);
            length = bytes.Length;
            return Status.OK;
        }

        private static Status SetStrings(IntPtr handle, string key, string[] values, int count) => Set(handle, key, values.Take(count).ToArray());

        /// <summary>Runs an operation on the object's collection (made when missing); its failures become statuses.</summary>
        private static Status Items<T, TValue>(IntPtr handle, Func<T, TValue> operation, out TValue value) where T : class, new()
        {
            value = default(TValue);
            lock (Entries)
            {
                var entry = Find(handle);
                if (entry == null)
                {
                    return Status.ObjectDisposed;
                }
                if (!entry.Values.TryGetValue("items", out var items))
                {
                    entry.Values["items"] = items = new T();
                }
                try
                {
                    value = operation((T)items);
                    return Status.OK;
                }
                catch (ArgumentOutOfRangeException e)
                {
                    return Fail(Status.OutOfRange, e.Message);
                }
                catch (KeyNotFoundException e)
                {
                    return Fail(Status.KeyNotFound, e.Message);
                }
                catch (ArgumentException e)
                {
                    return Fail(Status.InvalidArgument, e.Message);
                }
            }
        }

        /// <summary>
        /// The handle is ignored. The message comes from the calling thread's last noted failure,
        /// or a fixed text if there is none. Both correlation vectors come back empty, unlike the
        /// SDK, whose error details carry the request and response correlation vectors of the
        /// failed service call.
        /// </summary>
        internal static Status ssc_get_error_details(IntPtr handle, out string message, out string requestCv, out string responseCv)
        {
            message = _lastError ?? "Unknown error";
            requestCv = "";
            responseCv = "";
            return Status.OK;
        }

        internal static Status ssc_anchor_locate_criteria_create(out IntPtr handle) => Create(out handle);
        internal static Status ssc_anchor_locate_criteria_addref(IntPtr handle) => AddRef(handle);
        internal static Status ssc_anchor_locate_criteria_release(IntPtr handle) => Release(handle);
        internal static Status ssc_anchor_locate_criteria_get_bypass_cache(IntPtr handle, out bool value) => Get(handle, "bypass_cache", out value);
        internal static Status ssc_anchor_locate_criteria_set_bypass_cache(IntPtr handle, bool value) => Set(handle, "bypass_cache", value);
        internal static Status ssc_anchor_locate_criteria_get_requested_categories(IntPtr handle, out AnchorDataCategory value) => Get(handle, "requested_categories", out value);
        internal static Status ssc_anchor_locate_criteria_set_requested_categories(IntPtr handle, AnchorDataCategory value) => Set(handle, "requested_categories", value);
        internal static Status ssc_anchor_locate_criteria_get_strategy(IntPtr handle, out LocateStrategy value) => Get(handle, "strategy", out value);
        internal static Status ssc_anchor_locate_criteria_set_strategy(IntPtr handle, LocateStrategy value) => Set(handle, "strategy", value);
        internal static Status ssc_anchor_locate_criteria_get_identifiers(IntPtr handle, out IntPtr data, out int length) => GetStrings(handle, "identifiers", out data, out length);
        internal static Status ssc_anchor_locate_criteria_set_identifiers(IntPtr handle, string[] values, int count) => SetStrings(handle, "identifiers", values, count);
        internal static Status ssc_anchor_locate_criteria_get_near_anchor(IntPtr handle, out IntPtr value) => GetRef(handle, "near_anchor", out value);
        internal static Status ssc_anchor_locate_criteria_set_near_anchor(IntPtr handle, IntPtr value) => SetRef(handle, "near_anchor", value);
        internal static Status ssc_anchor_locate_criteria_get_near_device(IntPtr handle, out IntPtr value) => GetRef(handle, "near_device", out value);
        internal static Status ssc_anchor_locate_criteria_set_near_device(IntPtr handle, IntPtr value) => SetRef(handle, "near_device", value);

        internal static Status ssc_anchor_located_event_args_addref(IntPtr handle) => AddRef(handle);
        internal static Status ssc_anchor_located_event_args_release(IntPtr handle) => Release(handle);
        internal static Status ssc_anchor_located_event_args_get_anchor(IntPtr handle, out IntPtr value) => GetRef(handle, "anchor", out value);
        internal static Status ssc_anchor_located_event_args_get_identifier(IntPtr handle, out string value) => Get(handle, "identifier", out value);
        internal static Status ssc_anchor_located_event_args_get_status(IntPtr handle, out LocateAnchorStatus value) => Get(handle, "status", out value);
        internal static Status ssc_anchor_located_event_args_get_strategy(IntPtr handle, out LocateStrategy value) => Get(handle, "strategy", out value);
        internal static Status ssc_anchor_located_event_args_get_watcher(IntPtr handle, out IntPtr value) => GetRef(handle, "watcher", out value);

        internal static Status ssc_cloud_spatial_anchor_create(out IntPtr handle) => Create(out handle);
        internal static Status ssc_cloud_spatial_anchor_addref(IntPtr handle) => AddRef(handle);
        internal static Status ssc_cloud_spatial_anchor_release(IntPtr handle) => Release(handle);
        internal static Status ssc_cloud_spatial_anchor_get_local_anchor(IntPtr handle, out IntPtr value) => Get(handle, "local_anchor", out value);
        internal static Status ssc_cloud_spatial_anchor_set_local_anchor(IntPtr handle, IntPtr value) => Set(handle, "local_anchor", value);
        internal static Status ssc_cloud_spatial_anchor_get_expiration(IntPtr handle, out long value) => Get(handle, "expiration", out value);
        internal static Status ssc_cloud_spatial_anchor_set_expiration(IntPtr handle, long value) => Set(handle, "expiration", value);
        internal static Status ssc_cloud_spatial_anchor_get_identifier(IntPtr handle, out string value) => Get(handle, "identifier", out value);
        internal static Status ssc_cloud_spatial_anchor_get_app_properties(IntPtr handle, out IntPtr value) => GetRef(handle, "app_properties", out value, true);
        internal static Status ssc_cloud_spatial_anchor_get_version_tag(IntPtr handle, out string value) => Get(handle, "version_tag", out value);

        internal static Status ssc_cloud_spatial_anchor_session_deferral_addref(IntPtr handle) => AddRef(handle);
        internal static Status ssc_cloud_spatial_anchor_session_deferral_release(IntPtr handle) => Release(handle);
        /// <summary>
        /// Only stores a flag, and no session is held up waiting on it, unlike the SDK, where the
        /// session waits for the deferral to complete before it uses the token set on the event
        /// args.
        /// </summary>
        internal static Status ssc_cloud_spatial_anchor_session_deferral_complete(IntPtr handle) => Set(handle, "completed", true);

        internal static Status ssc_cloud_spatial_anchor_session_diagnostics_addref(IntPtr handle) => AddRef(handle);
        internal static Status ssc_cloud_spatial_anchor_session_diagnostics_release(IntPtr handle) => Release(handle);
        internal static Status ssc_cloud_spatial_anchor_session_diagnostics_get_log_level(IntPtr handle, out SessionLogLevel value) => Get(handle, "log_level", out value);
        internal static Status ssc_cloud_spatial_anchor_session_diagnostics_set_log_level(IntPtr handle, SessionLogLevel value) => Set(handle, "log_level", value);
        internal static Status ssc_cloud_spatial_anchor_session_diagnostics_get_log_directory(IntPtr handle, out string value) => Get(handle, "log_directory", out value);
        internal static Status ssc_cloud_spatial_anchor_session_diagnostics_set_log_directory(IntPtr handle, string value) => Set(handle, "log_directory", value);
        internal static Status ssc_cloud_spatial_anchor_session_diagnostics_get_max_disk_size_in_mb(IntPtr handle, out int value) => Get(handle, "max_disk_size_in_mb", out value);
        internal static Status ssc_cloud_spatial_anchor_session_diagnostics_set_max_disk_size_in_mb(IntPtr handle, int value) => Set(handle, "max_disk_size_in_mb", value);
        internal static Status ssc_cloud_spatial_anchor_session_diagnostics_get_images_enabled(IntPtr handle, out bool value) => Get(handle, "images_enabled", out value);
        internal static Status ssc_cloud_spatial_anchor_session_diagnostics_set_images_enabled(IntPtr handle, bool value) => Set(handle, "images_enabled", value);

        /// <summary>Writes the description as a manifest file in the log directory (else the temp folder) and gives its path.</summary>
        internal static Status ssc_cloud_spatial_anchor_session_diagnostics_create_manifest_async(IntPtr handle, string description, out string path)
        {
            path = null;
            var result = Get(handle, "log_directory", out string directory);
            if (result == Status.OK)
            {
                path = Path.Combine(directory ?? Path.GetTempPath(), "manifest-" + handle + ".txt");
                // Runs at once on the calling thread. An I/O failure surfaces as the exception
                // File.WriteAllText throws rather than as a status, and a second call for the same
                // handle overwrites the same file.
                File.WriteAllText(path, description);
            }
            return result;
        }

        /// <summary>There is no service to take the manifest: a manifest that exists counts as submitted.</summary>
        internal static Status ssc_cloud_spatial_anchor_session_diagnostics_submit_manifest_async(IntPtr handle, string path)
            => File.Exists(path) ? Status.OK : Fail(Status.InvalidArgument, "No manifest at " + path);

        internal static Status ssc_cloud_spatial_anchor_watcher_addref(IntPtr handle) => AddRef(handle);
        internal static Status ssc_cloud_spatial_anchor_watcher_release(IntPtr handle) => Release(handle);
        internal static Status ssc_cloud_spatial_anchor_watcher_get_identifier(IntPtr handle, out int value) => Get(handle, "identifier", out value);
        internal static Status ssc_cloud_spatial_anchor_watcher_stop(IntPtr handle) => Set(handle, "stopped", true);

        internal static Status ssc_geo_location_create(out IntPtr handle) => Create(out handle);
        internal static Status ssc_geo_location_addref(IntPtr handle) => AddRef(handle);
        internal static Status ssc_geo_location_release(IntPtr handle) => Release(handle);
        internal static Status ssc_geo_location_get_latitude(IntPtr handle, out double value) => Get(handle, "latitude", out value);
        internal static Status ssc_geo_location_set_latitude(IntPtr handle, double value) => Set(handle, "latitude", value);
        internal static Status ssc_geo_location_get_longitude(IntPtr handle, out double value) => Get(handle, "longitude", out value);
        internal static Status ssc_geo_location_set_longitude(IntPtr handle, double value) => Set(handle, "longitude", value);
        internal static Status ssc_geo_location_get_horizontal_error(IntPtr handle, out float value) => Get(handle, "horizontal_error", out value);
        internal static Status ssc_geo_location_set_horizontal_error(IntPtr handle, float value) => Set(handle, "horizontal_error", value);
        internal static Status ssc_geo_location_get_altitude(IntPtr handle, out float value) => Get(handle, "altitude", out value);
        internal static Status ssc_geo_location_set_altitude(IntPtr handle, float value) => Set(handle, "altitude", value);
        internal static Status ssc_geo_location_get_vertical_error(IntPtr handle, out float value) => Get(handle, "vertical_error", out value);
        internal static Status ssc_geo_location_set_vertical_error(IntPtr handle, float value) => Set(handle, "vertical_error", value);

        internal static Status ssc_idictionary_string_string_addref(IntPtr handle) => AddRef(handle);
        internal static Status ssc_idictionary_string_string_release(IntPtr handle) => Release(handle);
        internal static Status ssc_idictionary_string_string_get_count(IntPtr handle, out int value) => Items(handle, (Dictionary<string, string> items) => items.Count, out value);
        internal static Status ssc_idictionary_string_string_get_key(IntPtr handle, int index, out string value) => Items(handle, (Dictionary<string, string> items) => items.Keys.ElementAt(index), out value);
        internal static Status ssc_idictionary_string_string_get_item(IntPtr handle, string key, out string value) => Items(handle, (Dictionary<string, string> items) => items[key], out value);
        internal static Status ssc_idictionary_string_string_set_item(IntPtr handle, string key, string value) => Items(handle, (Dictionary<string, string> items) => items[key] = value, out _);
        internal static Status ssc_idictionary_string_string_remove_key(IntPtr handle, string key)
            => Items(handle, (Dictionary<string, string> items) => items.Remove(key) ? key : throw new KeyNotFoundException(key), out _);

        internal static Status ssc_ilist_string_addref(IntPtr handle) => AddRef(handle);
        internal static Status ssc_ilist_string_release(IntPtr handle) => Release(handle);
        internal static Status ssc_ilist_string_get_count(IntPtr handle, out int value) => Items(handle, (List<string> items) => items.Count, out value);
        internal static Status ssc_ilist_string_get_item(IntPtr handle, int index, out string value) => Items(handle, (List<string> items) => items[index], out value);

        /// <summary>Setting the index one past the end appends.</summary>
        internal static Status ssc_ilist_string_set_item(IntPtr handle, int index, string value)
            => Items(handle, (List<string> items) => index == items.Count ? Append(items, value) : items[index] = value, out _);

        internal static Status ssc_ilist_string_remove_item(IntPtr handle, int index) => Items(handle, (List<string> items) => { items.RemoveAt(index); return index; }, out _);

        private static string Append(List<string> items, string value)
        {
            items.Add(value);
            return value;
        }

        internal static Status ssc_locate_anchors_completed_event_args_addref(IntPtr handle) => AddRef(handle);
        internal static Status ssc_locate_anchors_completed_event_args_release(IntPtr handle) => Release(handle);
        internal static Status ssc_locate_anchors_completed_event_args_get_cancelled(IntPtr handle, out bool value) => Get(handle, "cancelled", out value);
        internal static Status ssc_locate_anchors_completed_event_args_get_watcher(IntPtr handle, out IntPtr value) => GetRef(handle, "watcher", out value);

        internal static Status ssc_near_anchor_criteria_create(out IntPtr handle) => Create(out handle);
        internal static Status ssc_near_anchor_criteria_addref(IntPtr handle) => AddRef(handle);
        internal static Status ssc_near_anchor_criteria_release(IntPtr handle) => Release(handle);
        internal static Status ssc_near_anchor_criteria_get_source_anchor(IntPtr handle, out IntPtr value) => GetRef(handle, "source_anchor", out value);
        internal static Status ssc_near_anchor_criteria_set_source_anchor(IntPtr handle, IntPtr value) => SetRef(handle, "source_anchor", value);
        internal static Status ssc_near_anchor_criteria_get_distance_in_meters(IntPtr handle, out float value) => Get(handle, "distance_in_meters", out value);
        internal static Status ssc_near_anchor_criteria_set_distance_in_meters(IntPtr handle, float value) => Set(handle, "distance_in_meters", value);
        internal static Status ssc_near_anchor_criteria_get_max_result_count(IntPtr handle, out int value) => Get(handle, "max_result_count", out value);
        internal static Status ssc_near_anchor_criteria_set_max_result_count(IntPtr handle, int value) => Set(handle, "max_result_count", value);

        internal static Status ssc_near_device_criteria_create(out IntPtr handle) => Create(out handle);
        internal static Status ssc_near_device_criteria_addref(IntPtr handle) => AddRef(handle);
        internal static Status ssc_near_device_criteria_release(IntPtr handle) => Release(handle);
        internal static Status ssc_near_device_criteria_get_distance_in_meters(IntPtr handle, out float value) => Get(handle, "distance_in_meters", out value);
        internal static Status ssc_near_device_criteria_set_distance_in_meters(IntPtr handle, float value) => Set(handle, "distance_in_meters", value);
        internal static Status ssc_near_device_criteria_get_max_result_count(IntPtr handle, out int value) => Get(handle, "max_result_count", out value);
        internal static Status ssc_near_device_criteria_set_max_result_count(IntPtr handle, int value) => Set(handle, "max_result_count", value);

        internal static Status ssc_on_log_debug_event_args_addref(IntPtr handle) => AddRef(handle);
        internal static Status ssc_on_log_debug_event_args_release(IntPtr handle) => Release(handle);
        internal static Status ssc_on_log_debug_event_args_get_message(IntPtr handle, out string value) => Get(handle, "message", out value);

        internal static Status ssc_platform_location_provider_create(out IntPtr handle) => Create(out handle);
        internal static Status ssc_platform_location_provider_addref(IntPtr handle) => AddRef(handle);
        internal static Status ssc_platform_location_provider_release(IntPtr handle) => Release(handle);
        internal static Status ssc_platform_location_provider_get_sensors(IntPtr handle, out IntPtr value) => GetRef(handle, "sensors", out value, true);
        internal static Status ssc_platform_location_provider_get_geo_location_status(IntPtr handle, out GeoLocationStatusResult value) => Get(handle, "geo_location_status", out value);
        internal static Status ssc_platform_location_provider_get_wifi_status(IntPtr handle, out WifiStatusResult value) => Get(handle, "wifi_status", out value);
        internal static Status ssc_platform_location_provider_get_bluetooth_status(IntPtr handle, out BluetoothStatusResult value) => Get(handle, "bluetooth_status", out value);
        internal static Status ssc_platform_location_provider_get_location_estimate(IntPtr handle, out IntPtr value) => GetRef(handle, "location_estimate", out value);
        /// <summary>
        /// Starting and stopping only flip a stored flag, and no sensors run. The geo location,
        /// Wi-Fi and Bluetooth status getters give their enum defaults, and the location estimate
        /// is zero, unless values were stored under those keys. The SDK's provider, by contrast,
        /// starts reading the device's sensors.
        /// </summary>
        internal static Status ssc_platform_location_provider_start(IntPtr handle) => Set(handle, "started", true);
        internal static Status ssc_platform_location_provider_stop(IntPtr handle) => Set(handle, "started", false);

        internal static Status ssc_sensor_capabilities_addref(IntPtr handle) => AddRef(handle);
        internal static Status ssc_sensor_capabilities_release(IntPtr handle) => Release(handle);
        internal static Status ssc_sensor_capabilities_get_geo_location_enabled(IntPtr handle, out bool value) => Get(handle, "geo_location_enabled", out value);
        internal static Status ssc_sensor_capabilities_set_geo_location_enabled(IntPtr handle, bool value) => Set(handle, "geo_location_enabled", value);
        internal static Status ssc_sensor_capabilities_get_wifi_enabled(IntPtr handle, out bool value) => Get(handle, "wifi_enabled", out value);
        internal static Status ssc_sensor_capabilities_set_wifi_enabled(IntPtr handle, bool value) => Set(handle, "wifi_enabled", value);
        internal static Status ssc_sensor_capabilities_get_bluetooth_enabled(IntPtr handle, out bool value) => Get(handle, "bluetooth_enabled", out value);
        internal static Status ssc_sensor_capabilities_set_bluetooth_enabled(IntPtr handle, bool value) => Set(handle, "bluetooth_enabled", value);
        internal static Status ssc_sensor_capabilities_get_known_beacon_proximity_uuids(IntPtr handle, out IntPtr data, out int length) => GetStrings(handle, "known_beacon_proximity_uuids", out data, out length);
        internal static Status ssc_sensor_capabilities_set_known_beacon_proximity_uuids(IntPtr handle, string[] values, int count) => SetStrings(handle, "known_beacon_proximity_uuids", values, count);

        internal static Status ssc_sensor_fingerprint_event_args_addref(IntPtr handle) => AddRef(handle);
        internal static Status ssc_sensor_fingerprint_event_args_release(IntPtr handle) => Release(handle);
        internal static Status ssc_sensor_fingerprint_event_args_get_geo_position(IntPtr handle, out IntPtr value) => GetRef(handle, "geo_position", out value);
        internal static Status ssc_sensor_fingerprint_event_args_set_geo_position(IntPtr handle, IntPtr value) => SetRef(handle, "geo_position", value);

        internal static Status ssc_session_configuration_addref(IntPtr handle) => AddRef(handle);
        internal static Status ssc_session_configuration_release(IntPtr handle) => Release(handle);
        internal static Status ssc_session_configuration_get_account_domain(IntPtr handle, out string value) => Get(handle, "account_domain", out value);
        internal static Status ssc_session_configuration_set_account_domain(IntPtr handle, string value) => Set(handle, "account_domain", value);
        internal static Status ssc_session_configuration_get_account_id(IntPtr handle, out string value) => Get(handle, "account_id", out value);
        internal static Status ssc_session_configuration_set_account_id(IntPtr handle, string value) => Set(handle, "account_id", value);
        internal static Status ssc_session_configuration_get_authentication_token(IntPtr handle, out string value) => Get(handle, "authentication_token", out value);
        internal static Status ssc_session_configuration_set_authentication_token(IntPtr handle, string value) => Set(handle, "authentication_token", value);
        internal static Status ssc_session_configuration_get_account_key(IntPtr handle, out string value) => Get(handle, "account_key", out value);
        internal static Status ssc_session_configuration_set_account_key(IntPtr handle, string value) => Set(handle, "account_key", value);
        internal static Status ssc_session_configuration_get_access_token(IntPtr handle, out string value) => Get(handle, "access_token", out value);
        internal static Status ssc_session_configuration_set_access_token(IntPtr handle, string value) => Set(handle, "access_token", value);

        internal static Status ssc_session_error_event_args_addref(IntPtr handle) => AddRef(handle);
        internal static Status ssc_session_error_event_args_release(IntPtr handle) => Release(handle);
        internal static Status ssc_session_error_event_args_get_error_code(IntPtr handle, out CloudSpatialErrorCode value) => Get(handle, "error_code", out value);
        internal static Status ssc_session_error_event_args_get_error_message(IntPtr handle, out string value) => Get(handle, "error_message", out value);
        internal static Status ssc_session_error_event_args_get_watcher(IntPtr handle, out IntPtr value) => GetRef(handle, "watcher", out value);

        internal static Status ssc_session_status_addref(IntPtr handle) => AddRef(handle);
        internal static Status ssc_session_status_release(IntPtr handle) => Release(handle);
        /// <summary>
        /// No tracking feeds the session status, so the progress values, hashes and user feedback
        /// are zero or the enum default unless something stored them under these keys. In the SDK
        /// they follow the spatial data the session has gathered.
        /// </summary>
        internal static Status ssc_session_status_get_ready_for_create_progress(IntPtr handle, out float value) => Get(handle, "ready_for_create_progress", out value);
        internal static Status ssc_session_status_get_recommended_for_create_progress(IntPtr handle, out float value) => Get(handle, "recommended_for_create_progress", out value);
        internal static Status ssc_session_status_get_session_create_hash(IntPtr handle, out int value) => Get(handle, "session_create_hash", out value);
        internal static Status ssc_session_status_get_session_locate_hash(IntPtr handle, out int value) => Get(handle, "session_locate_hash", out value);
        internal static Status ssc_session_status_get_user_feedback(IntPtr handle, out SessionUserFeedback value) => Get(handle, "user_feedback", out value);

        internal static Status ssc_session_updated_event_args_addref(IntPtr handle) => AddRef(handle);
        internal static Status ssc_session_updated_event_args_release(IntPtr handle) => Release(handle);
        internal static Status ssc_session_updated_event_args_get_status(IntPtr handle, out IntPtr value) => GetRef(handle, "status", out value);

        internal static Status ssc_token_required_event_args_addref(IntPtr handle) => AddRef(handle);
        internal static Status ssc_token_required_event_args_release(IntPtr handle) => Release(handle);
        internal static Status ssc_token_required_event_args_get_access_token(IntPtr handle, out string value) => Get(handle, "access_token", out value);
        internal static Status ssc_token_required_event_args_set_access_token(IntPtr handle, string value) => Set(handle, "access_token", value);
        internal static Status ssc_token_required_event_args_get_authentication_token(IntPtr handle, out string value) => Get(handle, "authentication_token", out value);
        internal static Status ssc_token_required_event_args_set_authentication_token(IntPtr handle, string value) => Set(handle, "authentication_token", value);
        internal static Status ssc_token_required_event_args_get_deferral(IntPtr handle, out IntPtr value) => GetRef(handle, "deferral", out value, true);
    }
}
