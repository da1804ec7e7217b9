/*
 * Exception type in the FileHelper namespace with only the standard Exception constructors,
 * including the protected one that rebuilds a [Serializable] instance during deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace FileHelper
{
    [Serializable]
    class MaximumRetryAttemptedException : Exception
    {
        public MaximumRetryAttemptedException()
        {
        }

        public MaximumRetryAttemptedException(string message) : base(message)
        {
        }

        public MaximumRetryAttemptedException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected MaximumRetryAttemptedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
