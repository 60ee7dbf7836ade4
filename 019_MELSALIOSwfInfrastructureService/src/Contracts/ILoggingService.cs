/*
 * Declares four logging calls; each takes a message object plus source, service and method labels,
 * with user and correlation id defaulting to empty strings.
 */
using System;

namespace MELSALIO.Swf.Infrastructure.Contracts
{
    /// <summary>
    /// Writes one entry per call, labelled with where it comes from.
    /// </summary>
    public interface ILoggingService
    {
        void Error(object message, string source, string service, string method, string user = "", string correlationId = "");

        void Info(object message, string source, string service, string method, string user = "", string correlationId = "");

        void Warning(object message, string source, string service, string method, string user = "", string correlationId = "");

        /// <summary>
        /// Only this call also carries the caught exception.
        /// </summary>
        void Exception(object message, string source, string service, string method, Exception exception, string user = "", string correlationId = "");
    }
}
