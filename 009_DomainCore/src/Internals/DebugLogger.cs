/*
 * A logger that discards everything: IsEnabled always reports false, Log ignores its input, and
 * BeginScope returns default, which is null, instead of a scope object.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;

namespace Domain.Core.Internals
{
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    [ExcludeFromCodeCoverage]
    internal class DebugLogger : ILogger
    {
        public System.IDisposable BeginScope<TState>(TState state)
        {
            return default;
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return false;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, System.Exception exception, System.Func<TState, System.Exception, string> formatter)
        {
        }
    }
}
