/*
 * Exercises Bellero.Core's undo commands, duplicate naming and event manager against the shared
 * TestHost. The undo tests build user commands over an InMemoryService, wrap them in a composite,
 * and call RedoAsync and UndoAsync in turn. After each call they check the service's object list,
 * the users' values and the selections that TestHost's editor records. The composite's CleanUp is
 * what removes the delete's backup folder. The name parser and duplicate context run on their own,
 * and the event manager gets its own EventAggregator rather than TestHost's, so its subscriptions
 * see nothing published elsewhere.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Core.CutCopyPaste;
using Bellero.Core.Duplicate;
using Bellero.Core.Events;
using Bellero.Core.UndoRedo;
using Domain.Core.Common;
using Domain.Core.UserManagement;
using Prism.Events;
using Xunit;

namespace Bellero.Core.Tests
{
    public class UndoAndEventTests
    {
        /// <summary>
        /// A user's property edit as the editor records it: the patches of the change, undone and redone through
        /// the store's service.
        /// </summary>
        private sealed class UserPatchCommand : UpdateByPatchUndoCommand<User>
        {
            public UserPatchCommand(IServiceBase service, IList<PatchInfo> patches)
                : base(service, patches, new UpdateByPatchDescriptionInfo(null, "Description"))
            {
            }

            /// <summary>
            /// The factory is the one TestHost's static constructor registers, so TestHost must be
            /// initialised before a command runs; each test's first TestHost.Create call does that.
            /// </summary>
            protected override IPatchFactory PatchFactory => DomainServiceProvider.Instance.GetService<IPatchFactory>();

            protected override ObjectType ObjectType => ObjectType.User;

            protected override NavigateToViewEventArgs GetViewToNavigateOverride() => null;

            protected override void InternalCleanUp()
            {
            }
        }

        /// <summary>
        /// A delete of users: each redo backs them up before deleting them, each undo adds them back from the backup.
        /// </summary>
        private sealed class UserDeleteCommand : DeletePropertyObjectUndoCommandByBackup<User>
        {
            /// <summary>
            /// The backup data is given the same service as the command, so the redo's backup and
            /// the undo's re-add both go through the in-memory list.
            /// </summary>
            public UserDeleteCommand(IServiceBase service, IList<Guid> ids)
                : base(service, new CommonBackupData<User>(service, ids) { ObjectType = ObjectType.User })
            {
            }

            protected override ObjectType ObjectType => ObjectType.User;

            protected override NavigateToViewEventArgs GetViewToNavigateOverride() => null;

            protected override void InternalCleanUp()
            {
            }
        }

        private sealed class Composite : CompositeUndoCommand
        {
            /// <summary>
            /// Redo runs the steps in list order. Undo's order is shown by the second test.
            /// </summary>
            public Composite(IList<UndoCommand> commands) : base(null, commands, UndoableAction.Update)
            {
            }

            public override string CommandDescription => "composite";

            protected override ObjectType ObjectType => default;

            protected override NavigateToViewEventArgs GetViewToNavigateOverride() => null;
        }

        [Fact]
        public async Task APatchAndABackedUpDeleteAreRedoneAndUndoneTogether()
        {
            var ann = TestHost.Create<User>(ObjectType.User, "Ann", "Description", "Operator");
            var bob = TestHost.Create<User>(ObjectType.User, "Bob", "Description", "Engineer");
            var service = InMemoryService.Create<IServiceBase>(ann, bob);
            var objects = ((InMemoryService)(object)service).Objects;
            // The command is kept in a variable so that its BackupFolderPath can be read after the
            // redo.
            var delete = new UserDeleteCommand(service, new List<Guid> { bob.UniqueId });
            var composite = new Composite(new List<UndoCommand>
            {
                new UserPatchCommand(service, new List<PatchInfo> { PatchInfo.Create(ann, "Description", "Supervisor") }),
                delete
            });
            // Editor and its Selections list are static in TestHost and shared by every test, so
            // the list is emptied here to make index 0 this composite's selection.
            TestHost.Editor.Selections.Clear();

            Assert.True(await composite.RedoAsync());
            Assert.Equal("Supervisor", ann.GetValue("Description"));
            Assert.Equal(new[] { ann }, objects);
            // The patched user is selected as a change of mixed kind, on the first run.
            var selection = TestHost.Editor.Selections[0];
            Assert.Equal((ChangeType.Mixed, true), (selection.ChangeType, selection.IsFirstTimeExecution));
            // Bob's id is not among the changed ids, even though the delete step also ran.
            Assert.Equal(new[] { ann.UniqueId }, selection.ChangedIds);

            Assert.True(await composite.UndoAsync());
            Assert.Equal("Operator", ann.GetValue("Description"));
            // Bob is found by name and then checked by id and value, so the restore must keep his
            // UniqueId and his Description of Engineer.
            var restored = Assert.IsType<User>(objects.Single(o => o.Name == "Bob"));
            Assert.Equal((bob.UniqueId, "Engineer"), (restored.UniqueId, restored.Description));

            // A second redo works from the same commands: Bob is deleted again and only Ann, with
            // Supervisor, is left.
            Assert.True(await composite.RedoAsync());
            Assert.Equal(new[] { "Supervisor" }, objects.Select(o => o.GetValue("Description")));

            // The backup folder outlives undo and redo; CleanUp on the composite removes it,
            // reaching the delete step through the composite.
            var backupFolder = delete.BackupFolderPath;
            Assert.True(Directory.Exists(backupFolder));
            composite.CleanUp();
            Assert.False(Directory.Exists(backupFolder));
        }

        [Fact]
        public async Task TheStepsOfACompositeAreUndoneLastFirst()
        {
            var ann = TestHost.Create<User>(ObjectType.User, "Ann", "Description", "Operator");
            var service = InMemoryService.Create<IServiceBase>(ann);
            // first is made while Ann reads Operator. Setting Supervisor before making second
            // means the two patches chain Operator to Supervisor to Manager.
            var first = PatchInfo.Create(ann, "Description", "Supervisor");
            ann.SetValue("Description", "Supervisor");
            var second = PatchInfo.Create(ann, "Description", "Manager");
            var composite = new Composite(new List<UndoCommand>
            {
                new UserPatchCommand(service, new List<PatchInfo> { first }),
                new UserPatchCommand(service, new List<PatchInfo> { second })
            });

            // Manager as the end value shows that the second patch ran last. In reverse order the
            // value would end at Supervisor.
            Assert.True(await composite.RedoAsync());
            Assert.Equal("Manager", ann.GetValue("Description"));
            // The second step is undone first, so the first step's old value is the one left.
            Assert.True(await composite.UndoAsync());
            Assert.Equal("Operator", ann.GetValue("Description"));
        }

        [Fact]
        public void DuplicateNamesCountOnFromTheTrailingNumberAndTheContextKeepsOneError()
        {
            // "Pump9" splits into the text "Pump" and the number 9. Each GetNextName counts on by
            // one from the last name, giving 10 and then 11, and a name with no number starts at
            // 1.
            var parser = new NameParser("Pump9");
            Assert.Equal("Pump", parser.TextPart);
            Assert.Equal("Pump10", parser.GetNextName());
            Assert.Equal("Pump11", parser.GetNextName());
            Assert.Equal("Valve1", new NameParser("Valve").GetNextName());

            var context = new DuplicateContext();
            var changed = new List<string>();
            context.ErrorsChanged += (_, e) => changed.Add(e.PropertyName);
            // Two SetError calls leave one error: the second replaces the first, and both are
            // filed under NumberOfDuplicates.
            context.SetError("first");
            context.SetError("too many");
            Assert.True(context.HasErrors);
            Assert.Equal(new[] { "too many" }, context.GetErrors(nameof(DuplicateContext.NumberOfDuplicates)));
            context.ClearErrors();
            Assert.False(context.HasErrors);
            // Three notifications: one for each SetError and one for ClearErrors.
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
            // Unsubscribing with the same delegate instance stops delivery, so the second payload
            // never arrives and received holds only first.
            eventManager.Unsubscribe(subscriber);
            eventManager.Publish(new ProjectClosedEventArgs());

            Assert.Equal(new[] { first }, received);
        }
    }
}
