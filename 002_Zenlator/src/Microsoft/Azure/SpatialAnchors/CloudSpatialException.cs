/*
 * Carries a CloudSpatialErrorCode alongside the usual exception message, plus the request and
 * response correlation vectors when the thrower has them. The parameterless constructor sets the
 * code to Unknown, and the other constructors store the code they are given and chain the message
 * and inner exception to Exception.
 */
using System;

namespace Microsoft.Azure.SpatialAnchors
{
    public class CloudSpatialException : Exception
    {
        public CloudSpatialException() 
        {
            this.ErrorCode = CloudSpatialErrorCode.Unknown;
        }

        public CloudSpatialException(CloudSpatialErrorCode code)
        {
            this.ErrorCode = code;
        }

        public CloudSpatialException(CloudSpatialErrorCode code, string message) :
            base(message)
        {
            this.ErrorCode = code;
        }

        public CloudSpatialException(CloudSpatialErrorCode code, string message, string requestCorrelationVector, string responseCorrelationVector) :
            base(message)
        {
            this.ErrorCode = code;
            this.RequestCorrelationVector = requestCorrelationVector;
            this.ResponseCorrelationVector = responseCorrelationVector;
        }

        public CloudSpatialException(CloudSpatialErrorCode code, string message, string requestCorrelationVector, string responseCorrelationVector, Exception inner) :
            base(message, inner)
        {
            this.ErrorCode = code;
            this.RequestCorrelationVector = requestCorrelationVector;
            this.ResponseCorrelationVector = responseCorrelationVector;
        }

        /// <summary>
        /// Read-only and set only in a constructor; CheckStatus in NativeLibraryHelpers fills it
        /// from the native status it is mapping.
        /// </summary>
        public CloudSpatialErrorCode ErrorCode { get; }

        public string RequestCorrelationVector { get; }

        public string ResponseCorrelationVector { get; }
    }
}
