/*
 * Settable bag of callbacks, paths, the event manager and SystemFacade. No member is validated or
 * given a default, so each may be null.
 */
namespace Bellero.UI.Shared
{
    using System;
    using System.Threading.Tasks;

    using Domain.Core.Common;

    using MELSALIO.Swf.T2TSystemEnvironment;

    public class SystemProjectExplorerInvokeContext
    {
        public Action AfterPublish { get; set; }

        public Action BeforePublish { get; set; }

        public Action CanOpenLockedProject { get; set; }

        public string CurrentOpenProject { get; set; }

        public IEventManager EventManager { get; set; }

        public string ParticipantProjectPath { get; set; }

        public SystemFacade SystemFacade { get; set; }

        /// <summary>
        /// A public field and not a property. It takes three strings and completes with a bool.
        /// </summary>
        public Func<string, string, string, Task<bool>> SaveAsCallBack;
    }
}
