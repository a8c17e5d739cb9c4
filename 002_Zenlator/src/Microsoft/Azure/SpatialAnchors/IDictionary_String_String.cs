/*
 * Presents a native string-to-string dictionary, reached through an opaque handle, as a managed
 * dictionary by implementing the Internal hooks of BasePrivateDictionary. Each hook passes the
 * handle to one native call and hands the returned status to CheckStatus, which throws a matching
 * exception on anything but OK. Keys are fetched by position rather than enumerated, and values
 * are fetched by key.
 */
using System;

namespace Microsoft.Azure.SpatialAnchors
{
    internal class IDictionary_String_String : BasePrivateDictionary<string, string>
    {
        internal IntPtr handle;

        /// <summary>
        /// With transfer true, the wrapper adopts a reference the caller already holds; with false,
        /// it adds its own reference. Either way, the finalizer's single release balances it.
        /// </summary>
        internal IDictionary_String_String(IntPtr ahandle, bool transfer)
        {
            this.handle = ahandle;

            if (!transfer)
            {
                NativeLibrary.ssc_idictionary_string_string_addref(ahandle);
            }
        }

        ~IDictionary_String_String()
        {
            NativeLibraryHelpers.CheckStatus(this.handle, NativeLibrary.ssc_idictionary_string_string_release(this.handle));

            this.handle = IntPtr.Zero;
        }

        protected override int InternalGetCount()
        {
            var result = default(int);
            NativeLibraryHelpers.CheckStatus(this.handle, NativeLibrary.ssc_idictionary_string_string_get_count(this.handle, out result));

            return result;
        }

        protected override string InternalGetKey(int index)
        {
            var result = default(string);
            NativeLibraryHelpers.CheckStatus(this.handle, NativeLibrary.ssc_idictionary_string_string_get_key(this.handle, index, out result));

            return result;
        }

        protected override string InternalGetItem(string key)
        {
            var result = default(string);
            NativeLibraryHelpers.CheckStatus(this.handle, NativeLibrary.ssc_idictionary_string_string_get_item(this.handle, key, out result));

            return result;
        }

        protected override void InternalSetItem(string key, string value)
        {
            NativeLibraryHelpers.CheckStatus(this.handle, NativeLibrary.ssc_idictionary_string_string_set_item(this.handle, key, value));
        }

        protected override void InternalRemoveKey(string key)
        {
            NativeLibraryHelpers.CheckStatus(this.handle, NativeLibrary.ssc_idictionary_string_string_remove_key(this.handle, key));
        }
    }
}
