/*
 * Repairs binding target paths after the project has loaded. Bindings whose target property starts
 * with "Columns." have their numeric column segment rewritten into indexer form. The changed
 * bindings are then written back into the project's binding collection, and the shared validation
 * cache is updated with the same set. PerformMigrationAsync, which runs before load, does nothing.
 */
using System.Linq.Expressions;
using Domain.Core.BindingSystem;
using Domain.Core.BindingSystem.Internal;
using Domain.Core.ValidationSystem;

namespace Domain.Core.Common.Compatibility;

internal class BindingMigrator_To_3_5_100_0 : IMigrationItem, IAfterLoadMigrationItem
{
    private readonly IMigrationDependency _migrationDependency;

    public ObjectType ObjectType => ObjectType.Binding;

    public BindingMigrator_To_3_5_100_0(IMigrationDependency migrationDependency)
    {
        _migrationDependency = migrationDependency;
    }

    public Task PerformAfterLoadMigrationAsync()
    {
        var storeInfo = _migrationDependency.ServiceDependencies.ProjectStoreInfo;
        var cache = _migrationDependency.ServiceDependencies.ServiceProvider.GetService<IBindingsCache>();
        var bindingCollection = cache.GetBindingsCollection(storeInfo);

        // Filled by UpdateColumnPropertyFullName and then handed to both the collection update and
        // the validation cache update, so both see exactly the same bindings.
        var bindingsToUpdate = new HashSet<Binding>();
        UpdateColumnPropertyFullName(bindingCollection, bindingsToUpdate);
        bindingCollection.AddOrUpdateRange(bindingsToUpdate);
        var validationContext = _migrationDependency.ServiceDependencies.ServiceProvider.GetService<IValidationContextFactory>().GetShared(storeInfo);
        var validations = validationContext.Cache;
        validations.UpdateBindings(bindingsToUpdate);

        return Task.CompletedTask;
    }

    private static void UpdateColumnPropertyFullName(IndexedBindingCollection bindingCollection, HashSet<Binding> updatedBindings)
    {
        // Check for bindings which has wrong TargetProperty name
        // i.e. Bindings with name like Columns.0 instead of Columns[0]
        var bindings = bindingCollection.GetByFilter((Expression<Func<IBindingFilter, bool>>)(b => b.TargetProperty.StartsWith("Columns.")));
        foreach (var binding in bindings)
        {
            // Example: if SplitObjectNames yields Columns, 0, Width, the parsed index is folded
            // into the first segment and the second is removed, giving Columns[0].Width after the
            // join. Only the second segment is checked; if it does not parse as int, the segments
            // are joined back unchanged.
            var split = binding.BindingTarget.PropertyFullName.SplitObjectNames().ToList();
            // ReSharper disable once UseIndexFromEndExpression
            if (split.Count > 1 && PrimitiveValueConverter.TryConvert<int>(split[1], out var columnIndex))
            {
                split[0] = $"{split[0]}[{columnIndex}]";
                split.RemoveAt(1);
            }

            binding.BindingTarget.PropertyFullName = string.Join(".", split);
            // Every binding matched by the filter is recorded, whether or not its path actually
            // changed.
            updatedBindings.Add(binding);
        }
    }

    public Task PerformMigrationAsync()
    {
        return Task.CompletedTask;
    }
}
