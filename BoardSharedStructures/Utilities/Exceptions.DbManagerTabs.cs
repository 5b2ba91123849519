/*
 * Adds to BoardClientException a constructor that tags the error with an ExceptionTypeEnum kind,
 * which handlers read from ExceptionType.
 */
using System;

namespace BoardSharedStructures
{
    /// <summary>How the client reports an error.</summary>
    public enum ExceptionTypeEnum
    {
        GENERIC_CLIENT_ERROR,
        ErrorWarning,
        Information,
        IgnorableException,
        ProgrammingError,
        Security
    }

    public partial class BoardClientException
    {
        public BoardClientException(string message, ExceptionTypeEnum exceptionType) : base(message)
        {
            ExceptionType = exceptionType;
        }

        /// <summary>
        /// Only that constructor sets it; the other constructors leave GENERIC_CLIENT_ERROR, the
        /// enum's zero value.
        /// </summary>
        public ExceptionTypeEnum ExceptionType { get; private set; }
    }
}
