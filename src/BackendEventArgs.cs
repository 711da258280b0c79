using System;

namespace BELLAREN.Api
{
    /// <summary>
    /// Base for all asynchronous completion events; handlers should check Error before reading
    /// result fields.
    /// </summary>
    public class BackendEventArgs : EventArgs
    {
        /// <summary>
        /// If an error occurred this is the exception or null.
        /// </summary>
        public Exception Error;

        /// <summary>
        /// User supplied object to identify the call.
        /// </summary>
        public Object UserData;
    }
}
