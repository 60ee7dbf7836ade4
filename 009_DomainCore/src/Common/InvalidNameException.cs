using System;

namespace Domain.Core.Common
{
    /// <summary>
    /// Thrown when a name cannot be used: it is taken by another object of the same type, it
    /// refers to itself, or it is not a valid name or path.
    /// </summary>
    [Serializable]
    public class InvalidNameException : Exception
    {
        public InvalidNameException(string message) : base(message)
        {
        }
    }
}
