/*
 * Defines an internal exception type that adds no members of its own, with each constructor
 * passing its arguments straight to the base Exception.
 */
using System;

namespace FENDANIA.Portal {
    internal class SyncAbortException : Exception {
        public SyncAbortException() {
        }

        public SyncAbortException(string message)
           : base(message) {
        }

        public SyncAbortException(string message, Exception innerException)
           : base(message, innerException) {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data, for use by the deserialization machinery or
        /// derived classes.
        /// </summary>
        protected SyncAbortException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
           : base(info, context) {
        }
    }
}
