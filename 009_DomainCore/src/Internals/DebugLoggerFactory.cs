/*
 * Supplies one shared logger factory, reachable only through the static LoggerFactory field
 * because the constructor is private. It hands the same discarding DebugLogger to every category,
 * and AddProvider and Dispose do nothing, so added providers never receive messages.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;

namespace Domain.Core.Internals
{
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    public class DebugLoggerFactory : ILoggerFactory
    {
        public static readonly ILoggerFactory LoggerFactory = new DebugLoggerFactory();

        private readonly DebugLogger _logger;

        private DebugLoggerFactory()
        {
            _logger = new DebugLogger();
        }

        public ILogger CreateLogger(string categoryName)
        {
            return _logger;
        }

        [ExcludeFromCodeCoverage]
        public void AddProvider(ILoggerProvider provider)
        {
            //needed for SqlServer and ExternalProviders
        }

        [ExcludeFromCodeCoverage]
        public void Dispose()
        {
            //needed for SqlServer and ExternalProviders
        }
    }
}
