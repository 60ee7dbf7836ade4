using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Core.ApplicationServices;
using Bellero.Core.Duplicate;
using Bellero.Core.Events;
using Bellero.Core.UndoRedo;
using Domain.Core.Common;
using Bellero.UI.Shared.Common;
using Prism.Events;
using Xunit;

namespace Bellero.Core.Tests
{
    public class UndoAndEventTests
    {
        private static readonly StoreInfo Store = new StoreInfo { StoreType = StoreType.Project, StoreId = Guid.NewGuid() };

        /// <summary>
        /// The shell's progress service is a window; here every call does nothing.
        /// </summary>
        public class SilentProxy : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
        }

        static UndoAndEventTests()
        {
            // The application context the commands read their store from, registered as the
            // program's start registers it.
            var provider = UIServiceProvider.Instance;
            provider.RegisterInstance<IApplicationContext>(new ApplicationContext(
                new EventManagerImpl(new EventAggregator()), DispatchProxy.Create<IProgressService, SilentProxy>(), provider));
        }

        private sealed class RecordingCommand : UndoCommand
        {
            private readonly string _name;
            private readonly List<string> _log;

            public RecordingCommand(string name, List<string> log) : base(null, UndoableAction.Update, Store)
            {
                _name = name;
                _log = log;
            }

            public override string CommandDescription => _name;

            protected override ObjectType ObjectType => default;

            protected override NavigateToViewEventArgs GetViewToNavigateOverride() => null;

            protected override Task<bool> UndoOverrideAsync(CancellationToken cancellationToken = default)
            {
                _log.Add("undo " + _name);
                return Task.FromResult(true);
            }

            protected override Task<bool> RedoOverrideAsync(CancellationToken cancellationToken = default)
            {
                _log.Add("redo " + _name);
                return Task.FromResult(true);
            }
        }

        private sealed class Composite : CompositeUndoCommand
        {
            public Composite(IList<UndoCommand> commands) : base(null, commands, UndoableAction.Update)
            {
            }

            public override string CommandDescription => "composite";

            protected override ObjectType ObjectType => default;

            protected override NavigateToViewEventArgs GetViewToNavigateOverride() => null;
        }

        [Fact]
        public async Task CompositeCommandRedoesAndUndoesItsStepsAndTracksTheFirstRun()
        {
            var log = new List<string>();
            var composite = new Composite(new List<UndoCommand> { new RecordingCommand("a", log), new RecordingCommand("b", log) })
            {
                StoreInfo = Store
            };

            Assert.True(composite.IsInitialExecution);
            Assert.True(await composite.RedoAsync());
            Assert.False(composite.IsInitialExecution);
            Assert.True(await composite.UndoAsync());

            Assert.Equal(new[] { "redo a", "redo b", "undo a", "undo b" }, log);
        }

        [Fact]
        public void DuplicateNamesCountOnFromTheTrailingNumberAndTheContextKeepsOneError()
        {
            var parser = new NameParser("Pump9");
            Assert.Equal("Pump", parser.TextPart);
            Assert.Equal("Pump10", parser.GetNextName());
            Assert.Equal("Pump11", parser.GetNextName());
            Assert.Equal("Valve1", new NameParser("Valve").GetNextName());

            var context = new DuplicateContext();
            var changed = new List<string>();
            context.ErrorsChanged += (_, e) => changed.Add(e.PropertyName);
            context.SetError("first");
            context.SetError("too many");
            Assert.True(context.HasErrors);
            Assert.Equal(new[] { "too many" }, context.GetErrors(nameof(DuplicateContext.NumberOfDuplicates)));
            context.ClearErrors();
            Assert.False(context.HasErrors);
            Assert.Equal(3, changed.Count);
        }

        [Fact]
        public void EventManagerDeliversPayloadsUntilUnsubscribed()
        {
            var eventManager = new EventManagerImpl(new EventAggregator());
            var received = new List<ProjectClosedEventArgs>();
            Action<ProjectClosedEventArgs> subscriber = received.Add;
            eventManager.Subscribe(subscriber);

            var first = new ProjectClosedEventArgs();
            eventManager.Publish(first);
            eventManager.Unsubscribe(subscriber);
            eventManager.Publish(new ProjectClosedEventArgs());

            Assert.Equal(new[] { first }, received);
        }
    }
}
