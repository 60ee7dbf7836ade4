/*
 * Pairs a stored file path with the path shown to the user; both are required, and ToString
 * returns the user's path.
 */
using System;

namespace Domain.Core.Common
{
    public class ResourceFileNameMap
    {
        public string ActualFilePath { get; }
        public string UserFilePath { get; }

        public ResourceFileNameMap(string actualFilePath, string userFilePath)
        {
            this.ActualFilePath = actualFilePath ?? throw new ArgumentNullException(nameof(actualFilePath));
            this.UserFilePath = userFilePath ?? throw new ArgumentNullException(nameof(userFilePath));
        }

        public override string ToString() => this.UserFilePath;
    }
}
