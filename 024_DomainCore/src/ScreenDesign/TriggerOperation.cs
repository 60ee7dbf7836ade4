/*
 * Pairs a trigger with a flat object list of what it runs. OperationGroup holds plain Operation
 * entries and an optional StatementContainer of conditional Statements. GetAllItems merges them
 * into one list, which is why Operations is typed as object.
 */
namespace Domain.Core.ScreenDesign
{
    using global::System.Collections.Generic;
    public class TriggerOperation
    {
        /// <summary>
        /// A null group throws, but a null trigger is accepted. The list is built once, so
        /// reassigning the group's Operations or Statements later does not change it.
        /// </summary>
        public TriggerOperation(Trigger trigger, OperationGroup operation)
        {
            if (operation == null)
            {
                throw new global::System.ArgumentNullException(nameof(operation));
            }

            Trigger = trigger;
            Operations = operation.GetAllItems();
        }

        /// <summary>
        /// Wraps the operations in a group that has no statements.
        /// </summary>
        public TriggerOperation(Trigger trigger, IList<Operation> operations) :
            this(trigger, new OperationGroup(operations))
        {

        }
        /// <summary>
        /// Stores the given list reference as it is, without a null check.
        /// </summary>
        public TriggerOperation(Trigger trigger, IList<object> operations)
        {
            Trigger = trigger;
            Operations = operations;
        }

        /// <summary>
        /// Gets or sets the events.
        /// </summary>
        public Trigger? Trigger { get; set; }

        /// <summary>
        /// Gets the operations.
        /// </summary>
        public IList<object> Operations { get; }
    }

    /// <summary>
    /// Operation group
    /// </summary>
    public class OperationGroup
    {
        /// <summary>
        /// Creates a new instance of <see cref="OperationGroup"/> class
        /// </summary>
        /// <param name="operations">Statement lines of operation or operation</param>
        /// <param name="statements">List of statement</param>
        public OperationGroup(IList<Operation> operations, StatementContainer statements = null)
        {
            Operations = operations;
            Statements = statements;
        }

        public StatementContainer? Statements { get; set; }

        public IList<Operation>? Operations { get; set; }

        /// <summary>
        /// Operations come first, in order, and the statement container is appended last only if it
        /// holds at least one statement. For example, 2 operations plus a container with 1
        /// statement give 3 items, while an empty container gives 2.
        /// </summary>
        public IList<object> GetAllItems()
        {
            List<object> allItems = new List<object>();
            if (Operations != null)
            {
                allItems.AddRange(Operations);
            }

            if (Statements?.Statements != null)
            {
                if (global::System.Linq.Enumerable.Any(Statements.Statements))
                {
                    allItems.Add(Statements);
                }
            }

            return allItems;
        }
    }

    /// <summary>
    /// A statement container
    /// </summary>
    public class StatementContainer
    {
        public StatementContainer(IList<Statements> statements)
        {
            Statements = statements;
        }

        public IList<Statements> Statements { get; }
    }
}
