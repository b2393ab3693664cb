using System;

namespace Fenrirex.PasswordAuditTool
{
    /// <summary> Base exception for the password audit tool. </summary>
    public class PasswordToolException : Exception
    {
        /// <summary>
        /// Base type for the tool's errors, so callers can catch every tool failure through one
        /// type.
        /// </summary>
        public PasswordToolException() { }
        public PasswordToolException(String message) : base(message) { }
        public PasswordToolException(String message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary> Exception used for errors related to file system access or resources needed by the password audit tool. </summary>
    public class PasswordToolResourceException : Exception
    {
        /// <summary>
        /// This type derives from Exception directly, not from PasswordToolException, so a catch of
        /// PasswordToolException does not receive it.
        /// </summary>
        public PasswordToolResourceException() { }
        public PasswordToolResourceException(String message) : base(message) { }
        public PasswordToolResourceException(String message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary> Exception used for errors related to command line parameters for the password audit tool. </summary>
    public class CommandException : PasswordToolException
    {
        /// <summary>
        /// Derives from PasswordToolException and carries only a message and an optional inner
        /// exception.
        /// </summary>
        public CommandException() { }
        public CommandException(String message) : base(message) { }
        public CommandException(String message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary> Exception used for errors related to invalid or missing password audit tool API keys. </summary>
    public class InvalidApiKeyException : PasswordToolException
    {
        /// <summary>
        /// Thrown by the hash lookup calls when the service answers 403 Forbidden.
        /// </summary>
        public InvalidApiKeyException() { }
        public InvalidApiKeyException(String message) : base(message) { }
        public InvalidApiKeyException(String message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary> Exception used for web request errors </summary>
    public class WebRequestException : PasswordToolException
    {
        /// <summary>
        /// Thrown by the hash lookup calls for any status other than OK, NotFound or Forbidden.
        /// Those throws carry no message.
        /// </summary>
        public WebRequestException() { }
        public WebRequestException(String message) : base(message) { }
        public WebRequestException(String message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary> Exception used for Hash Lookup errors </summary>
    public class HashLookupException : PasswordToolException
    {
        /// <summary>
        /// HashLookup wraps failures of whole lookup passes in this type. The inner exception,
        /// where one is given, holds the original cause.
        /// </summary>
        public HashLookupException() { }
        public HashLookupException(String message) : base(message) { }
        public HashLookupException(String message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary> Exception used for NTDS process errors </summary>
    public class NtdsProcessException : PasswordToolException
    {
        /// <summary>
        /// Carries only a message and an optional inner exception. Nothing else is attached to it.
        /// </summary>
        public NtdsProcessException() { }
        public NtdsProcessException(String message) : base(message) { }
        public NtdsProcessException(String message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary> Exception used for Workstation process errors </summary>
    public class WorkstationProcessException : PasswordToolException
    {
        /// <summary>
        /// Carries only a message and an optional inner exception. Nothing else is attached to it.
        /// </summary>
        public WorkstationProcessException() { }
        public WorkstationProcessException(String message) : base(message) { }
        public WorkstationProcessException(String message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary> Exception used for report creation errors </summary>
    public class ReportException : PasswordToolException
    {
        /// <summary>
        /// Carries only a message and an optional inner exception. Nothing else is attached to it.
        /// </summary>
        public ReportException() { }
        public ReportException(String message) : base(message) { }
        public ReportException(String message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary> Base exception used when environment requirements are not met or invalid </summary>
    public class ValidationException : PasswordToolException
    {
        /// <summary>
        /// Base for the environment checks, so a single catch covers both the framework and file
        /// system failures.
        /// </summary>
        public ValidationException() { }
        public ValidationException(String message) : base(message) { }
        public ValidationException(String message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary> Exception used when .net framework requirements are not met </summary>
    public class FrameworkValidationException : ValidationException
    {
        /// <summary>
        /// Derives from ValidationException, so a catch of ValidationException or
        /// PasswordToolException also receives it.
        /// </summary>
        public FrameworkValidationException() { }
        public FrameworkValidationException(String message) : base(message) { }
        public FrameworkValidationException(String message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary> Exception used when file system validation fails </summary>
    public class FileSystemValidationException : ValidationException
    {
        /// <summary>
        /// Derives from ValidationException, so a catch of ValidationException or
        /// PasswordToolException also receives it.
        /// </summary>
        public FileSystemValidationException() { }
        public FileSystemValidationException(String message) : base(message) { }
        public FileSystemValidationException(String message, Exception innerException) : base(message, innerException) { }
    }
}

namespace Fenrirex.PasswordAuditTool
{
    using System;

    /// <summary>
    /// Helpers that walk an exception's InnerException chain, starting with the exception itself.
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary> Finds an exception of the specified type in the current exceptions inner exceptions </summary>
        public static bool HasException<T>(this System.Exception e) where T : Exception
        {
            try
            {
                while (e != null)
                {
                    // Matches the exact type only. A subclass of T is not a match, so asking for
                    // ValidationException does not find a FrameworkValidationException.
                    if (e.GetType().Equals(typeof(T))) return true;
                    else e = e.InnerException;
                }
            }
            catch { }

            // Returns false for a null exception, for a chain without T, or when the walk throws.
            return false;
        }

        public static T FindInnerException<T>(this System.Exception e) where T : Exception
        {
            try
            {
                while (e != null)
                {
                    // Matches the exact type, as HasException does. The first match along the
                    // chain wins.
                    if (e.GetType().Equals(typeof(T)))
                        return (T)e;
                    else
                        e = e.InnerException;
                }
            }
            catch { }

            // Returns null when no exact match is found.
            return null;
        }
    }
}
