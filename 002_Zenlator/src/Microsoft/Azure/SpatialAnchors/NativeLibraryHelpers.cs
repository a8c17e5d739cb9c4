/*
 * Turns native results into managed ones. IntPtrToStringArray unpacks a native string buffer into
 * a string array and frees it, and CheckStatus converts a non-OK status code into a thrown
 * exception. Wrapper classes pass the status of their native calls to CheckStatus along with the
 * handle of the object involved, so error details can be fetched for that object. Library-level
 * failures become standard .NET exceptions, while service-level ones become CloudSpatialException
 * with the error code and correlation vectors kept as separate fields.
 */
using System;
using System.Collections.Generic;

namespace Microsoft.Azure.SpatialAnchors
{
    internal static class NativeLibraryHelpers
    {
        /// <summary>
        /// Takes ownership of the buffer: it is freed with FreeCoTaskMem on both return paths, so
        /// the caller must not use the pointer afterwards.
        /// </summary>
        internal static string[] IntPtrToStringArray(IntPtr result, int result_length)
        {
            // A length of 1 means the buffer holds only its final byte, which is never decoded, so
            // the result is an empty array.
            if (result_length == 1)
            {
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(result);
                return Array.Empty<string>();
            }

            // The last byte is left out of the copy. For a 6-byte buffer a, b, NUL, c, d, NUL, the
            // five bytes a, b, NUL, c, d are copied, decoded as UTF-8 and split on NUL into "ab"
            // and "cd".
            byte[] managedArray = new byte[result_length - 1];
            System.Runtime.InteropServices.Marshal.Copy(result, managedArray, 0, (result_length - 1));
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(result);
            return System.Text.Encoding.UTF8.GetString(managedArray).Split('\0');
        }

        internal static void CheckStatus(IntPtr handle, status value)
        {
            if (value == status.OK)
            {
                return;
            }

            string errorMessage;
            string requestCv;
            string responseCv;
            // Asks the native library, for the handle that reported the failure, for an error
            // message and the request and response correlation vectors.
            status extendedErrorResult = NativeLibrary.ssc_get_error_details(handle, out errorMessage, out requestCv, out responseCv);            
            // If the detail query itself fails, the original status is not mapped; an
            // InvalidOperationException with a fixed message is thrown instead.
            if (extendedErrorResult == status.Failed)
            {
                throw new InvalidOperationException("Unexpected error in exception handling.");
            }

            string extendedMessage;
            // Only a successful detail query puts the native message and both correlation vectors
            // into the text; any other non-Failed result keeps the mapping below but uses a fixed
            // message.
            if(extendedErrorResult == status.OK)
            {
                extendedMessage = errorMessage + ". Request CV: " + requestCv + ". Response CV: " + responseCv + ".";
            }
            else
            {
                extendedMessage = "Exception thrown and an unexpected error in exception handling.";
            }

            // Standard exceptions get the combined message, while CloudSpatialException receives
            // the raw message and the two correlation vectors as separate arguments, so its
            // Message holds no correlation text. A status with no case here leaves the switch, and
            // the method returns without throwing.
            switch (value)
            {
                case status.OK:
                    return;
                case status.Failed:                    
                    throw new InvalidOperationException(extendedMessage);
                case status.ObjectDisposed:
                    throw new ObjectDisposedException(extendedMessage);
                case status.OutOfMemory:
                    throw new OutOfMemoryException(extendedMessage);
                case status.InvalidArgument:
                    throw new ArgumentException(extendedMessage);
                case status.OutOfRange:
                    // The first argument is the parameter-name slot, so the message goes second.
                    throw new ArgumentOutOfRangeException("", extendedMessage);
                case status.NotImplemented:                    
                    throw new NotImplementedException(extendedMessage);
                case status.KeyNotFound:                    
                    throw new KeyNotFoundException(extendedMessage);
                case status.MetadataTooLarge:                    
                    // Each service status maps to the CloudSpatialErrorCode of the same name.
                    throw new CloudSpatialException(CloudSpatialErrorCode.MetadataTooLarge, errorMessage, requestCv, responseCv);
                case status.ApplicationNotAuthenticated:                    
                    throw new CloudSpatialException(CloudSpatialErrorCode.ApplicationNotAuthenticated, errorMessage, requestCv, responseCv);
                case status.ApplicationNotAuthorized:                    
                    throw new CloudSpatialException(CloudSpatialErrorCode.ApplicationNotAuthorized, errorMessage, requestCv, responseCv);
                case status.ConcurrencyViolation:                    
                    throw new CloudSpatialException(CloudSpatialErrorCode.ConcurrencyViolation, errorMessage, requestCv, responseCv);
                case status.NotEnoughSpatialData:                    
                    throw new CloudSpatialException(CloudSpatialErrorCode.NotEnoughSpatialData, errorMessage, requestCv, responseCv);
                case status.NoSpatialLocationHint:                    
                    throw new CloudSpatialException(CloudSpatialErrorCode.NoSpatialLocationHint, errorMessage, requestCv, responseCv);
                case status.CannotConnectToServer:                    
                    throw new CloudSpatialException(CloudSpatialErrorCode.CannotConnectToServer, errorMessage, requestCv, responseCv);
                case status.ServerError:                    
                    throw new CloudSpatialException(CloudSpatialErrorCode.ServerError, errorMessage, requestCv, responseCv);
                case status.AlreadyAssociatedWithADifferentStore:                    
                    throw new CloudSpatialException(CloudSpatialErrorCode.AlreadyAssociatedWithADifferentStore, errorMessage, requestCv, responseCv);
                case status.AlreadyExists:                    
                    throw new CloudSpatialException(CloudSpatialErrorCode.AlreadyExists, errorMessage, requestCv, responseCv);
                case status.NoLocateCriteriaSpecified:                    
                    throw new CloudSpatialException(CloudSpatialErrorCode.NoLocateCriteriaSpecified, errorMessage, requestCv, responseCv);
                case status.NoAccessTokenSpecified:                    
                    throw new CloudSpatialException(CloudSpatialErrorCode.NoAccessTokenSpecified, errorMessage, requestCv, responseCv);
                case status.UnableToObtainAccessToken:                    
                    throw new CloudSpatialException(CloudSpatialErrorCode.UnableToObtainAccessToken, errorMessage, requestCv, responseCv);
                case status.TooManyRequests:                    
                    throw new CloudSpatialException(CloudSpatialErrorCode.TooManyRequests, errorMessage, requestCv, responseCv);
                case status.LocateCriteriaMissingRequiredValues:                    
                    throw new CloudSpatialException(CloudSpatialErrorCode.LocateCriteriaMissingRequiredValues, errorMessage, requestCv, responseCv);
                case status.LocateCriteriaInConflict:                    
                    throw new CloudSpatialException(CloudSpatialErrorCode.LocateCriteriaInConflict, errorMessage, requestCv, responseCv);
                case status.LocateCriteriaInvalid:                    
                    throw new CloudSpatialException(CloudSpatialErrorCode.LocateCriteriaInvalid, errorMessage, requestCv, responseCv);
                case status.LocateCriteriaNotSupported:                    
                    throw new CloudSpatialException(CloudSpatialErrorCode.LocateCriteriaNotSupported, errorMessage, requestCv, responseCv);
                case status.Unknown:
                    throw new CloudSpatialException(CloudSpatialErrorCode.Unknown, errorMessage, requestCv, responseCv);
                case status.HttpTimeout:
                    throw new CloudSpatialException(CloudSpatialErrorCode.HttpTimeout, errorMessage, requestCv, responseCv);
            }
        }
    }
}
