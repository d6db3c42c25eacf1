namespace Foundation.Logging
{
    using System;

    /// <summary>
    /// Simple interface for logging which can be useful for a Service interface.
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// The caller attributes are filled in by the compiler at the call site; callers should
        /// leave them unset.
        /// </summary>
        void LogException(string version, Exception ex, string message = "", [System.Runtime.CompilerServices.CallerMemberName] string memberName = "unknown", [System.Runtime.CompilerServices.CallerFilePath] string filePath = "unknown", [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = -1);
        /// <summary>
        /// Message is paired with formatArguments as a composite format string.
        /// </summary>
        void LogError(string version, string message, params object[] formatArguments);
        void LogInfo(string message, params object[] formatArguments);
    }
}
