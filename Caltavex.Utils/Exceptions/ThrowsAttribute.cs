using System;

namespace Caltavex.Utils.Exceptions
{
    /// <summary>Documents an error or exception type a method may throw, and when.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property, AllowMultiple = true)]
    public sealed class ThrowsAttribute : Attribute
    {
        public ThrowsAttribute(Errors error, string description)
        {
            Error = error;
            Description = description;
        }

        public ThrowsAttribute(Type exceptionType, string description)
        {
            ExceptionType = exceptionType;
            Description = description;
        }

        public Errors? Error { get; private set; }

        public Type ExceptionType { get; private set; }

        public string Description { get; private set; }
    }
}
