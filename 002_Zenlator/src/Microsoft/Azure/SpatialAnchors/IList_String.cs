/*
 * Wraps a native list of strings behind an opaque handle and exposes it through the index-based
 * hooks of BasePrivateList. Each hook forwards its index or value to the matching native call and
 * passes the status to CheckStatus, so native failures surface as managed exceptions.
 */
using System;

namespace Microsoft.Azure.SpatialAnchors
{
    internal class IList_String : BasePrivateList<string>
    {
        internal IntPtr handle;

        internal IList_String(IntPtr ahandle, bool transfer)
        {
            this.handle = ahandle;

            if (!transfer)
            {
                NativeLibrary.ssc_ilist_string_addref(ahandle);
            }
        }

        /// <summary>
        /// Releases the reference obtained or adopted in the constructor and clears the handle; the
        /// object holds exactly one native reference for its lifetime.
        /// </summary>
        ~IList_String()
        {
            NativeLibraryHelpers.CheckStatus(this.handle, NativeLibrary.ssc_ilist_string_release(this.handle));

            this.handle = IntPtr.Zero;
        }

        protected override int InternalGetCount()
        {
            var result = default(int);
            NativeLibraryHelpers.CheckStatus(this.handle, NativeLibrary.ssc_ilist_string_get_count(this.handle, out result));

            return result;
        }

        protected override string InternalGetItem(int index)
        {
            var result = default(string);
            NativeLibraryHelpers.CheckStatus(this.handle, NativeLibrary.ssc_ilist_string_get_item(this.handle, index, out result));

            return result;
        }

        protected override void InternalSetItem(int index, string value)
        {
            NativeLibraryHelpers.CheckStatus(this.handle, NativeLibrary.ssc_ilist_string_set_item(this.handle, index, value));
        }

        protected override void InternalRemoveItem(int index)
        {
            NativeLibraryHelpers.CheckStatus(this.handle, NativeLibrary.ssc_ilist_string_remove_item(this.handle, index));
        }
    }
}
