/*
 * Wraps an Android billing client response code in an exception so that callers can branch on the
 * kind of billing failure. The code is read-only and can be set only through the constructors that
 * take a BillingResponseCode.
 */
using System;
using System.Runtime.Serialization;
using Android.BillingClient.Api;

namespace LivetimingMedleyReader.Droid.Helpers
{
    [Serializable()]
    public class BillingClientException : Exception
    {
        /// <summary>
        /// Keeps the enum's default value when the exception is built by a constructor without an
        /// error code.
        /// </summary>
        public BillingResponseCode BillingClientError { get; }

        public BillingClientException(BillingResponseCode error, Exception ex) : base()
        {
            BillingClientError = error;
        }
        public BillingClientException(BillingResponseCode error) : base()
        {
            BillingClientError = error;
        }
        /// <summary>
        /// Keeps both the response code and a readable message for logs or display.
        /// </summary>
        public BillingClientException(BillingResponseCode error, string message) : base(message)
        {
            BillingClientError = error;
        }


        protected BillingClientException(SerializationInfo serializationInfo, StreamingContext streamingContext) { }
        public BillingClientException() { }
        public BillingClientException(string message) : base(message) { }
        public BillingClientException(string message, System.Exception innerException) : base(message, innerException) { }

    }
}
