/*
 * Applies a client patch to a converter in two passes: operations that need special handling are
 * inspected or consumed first, and whatever remains is handed to PatchHelper.ApplyPatches at the
 * end. Name and converter-type operations are removed from the patch once applied. Range, from/to
 * type and expression operations stay in it after their side effects (limit checks, default
 * values, list change results, binding removals) are recorded. Every outcome goes into the shared
 * ChangeResult: changes, bindings to create and binding ids to remove.
 */
using System;
using System.Linq;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using static Bellero.Shared.Exceptions;

namespace Domain.Core.ConverterManagement
{
    internal class ConverterCustomPatcher
    {
        private readonly IApplicationLimits _applicationLimits;
        private readonly IPropertyObjectFactoryInternal _propertyObjectFactory;

        public ConverterCustomPatcher(IApplicationLimits applicationLimits, IPropertyObjectFactoryInternal propertyObjectFactory)
        {
            _applicationLimits = applicationLimits ?? throw ArgumentNull(nameof(applicationLimits));
            _propertyObjectFactory = propertyObjectFactory ?? throw new ArgumentNullException(nameof(propertyObjectFactory));
        }

        public void ApplyPatch(Converter converter, IPatch<Converter> patch, ChangeResult<Converter> patchResult)
        {
            if (converter == null)
                throw ArgumentNull(nameof(converter));
            if (patch == null)
                throw ArgumentNull(nameof(patch));
            if (patchResult == null) throw new ArgumentNullException(nameof(patchResult));

            ApplyPatchCore(converter, patch, patchResult);
        }

        private void ApplyPatchCore(Converter converter, IPatch<Converter> patch, ChangeResult<Converter> patchResult)
        {
            // The name operation is taken out before the loop, so neither the loop nor the final
            // generic pass sees it.
            ApplyNamePatch(converter, patch, patchResult);

            for (var i = 0; i < patch.Operations.Count; i++)
            {
                var patchOperation = patch.Operations[i];

                if (patchOperation.Path == Constants.ConverterTypeProperty)
                {
                    ChangeConverterType(converter, patchOperation, patchResult);
                    // The loop walks the live operation list; after removing the current entry the
                    // index steps back so the operation that shifted into this slot is not
                    // skipped.
                    patch.RemoveOperationAt(i);
                    i--;
                    continue;
                }

                // The switch reads the converter's type as it stands when each operation is
                // reached, so a type change earlier in the list decides how later operations are
                // handled.
                switch (converter.ConverterType)
                {
                    case ConverterType.Range:
                        // These branches only record side effects; the operation stays in the
                        // patch and is applied later by ApplyPendingPatches, so from/to type
                        // defaults are written into the range items before the type value itself
                        // lands.
                        if (patchOperation.Path.Contains(Constants.RangePropertyWithDotSeparator))
                            ProcessRangePatch(converter, patchOperation, patchResult);
                        else if (patchOperation.Path == Constants.FromTypeProperty ||
                                 patchOperation.Path == Constants.ToTypeProperty)
                            RangeConverterTypeChangePatcher.ApplyPatch(patchOperation, converter, patchResult);
                        break;
                    case ConverterType.Expression:
                        if (patchOperation.Path == Constants.Expression)
                            ProcessExpressionPatch(converter, patchResult);
                        break;
                }

                // A binding as the new value is queued for creation; any other value landing on a
                // currently bound property queues the old binding id for removal.
                if (patchOperation.Value is BindingValue newBindingValue)
                    patchResult.BindingsToCreate.Add(CreateBindingInfo(newBindingValue, converter, patchOperation.Path));
                else if (converter.GetValue(patchOperation.Path) is BindingValue oldBindingValue)
                    patchResult.BindingIdsToRemove.Add(oldBindingValue.BindingId);
            }

            ApplyPendingPatches(converter, patch, patchResult);
        }

        private static void ApplyNamePatch(Converter converter, IPatch<Converter> patch, ChangeResult<Converter> patchResult)
        {
            var nameIndex = patch.Operations.FindIndex(p => p.Path == "Name");
            if (nameIndex < 0)
                return;

            var nameOperation = patch.Operations[nameIndex];
            patch.RemoveOperationAt(nameIndex);
            converter.Name = PrimitiveValueConverter.ConvertToString(nameOperation.Value);

            var changeInfo = ChangeInfo.FromPropertyObject(converter);
            changeInfo.PropertyFullNames.Add(nameof(converter.Name));
            patchResult.Changes.Add(ChangeType.ModelNameChanged, changeInfo);
        }

        private static void ApplyPendingPatches(Converter converter, IPatch<Converter> patch, ChangeResult<Converter> patchResult)
        {
            // Nothing is left here when every operation was a name or type change.
            if (patch.Operations.Count <= 0)
                return;

            PatchHelper.ApplyPatches(converter, patch, () => ChangeInfo.FromPropertyObject(converter), patchResult);
        }

        private void ProcessRangePatch(Converter converter, PatchOperation patchOperation, ChangeResult<Converter> patchResult)
        {
            // The count is the list length before this operation; an Add adds its item count, so
            // with 399 items and an Add of 2 the check sees 401, which exceeds a limit of 400 and
            // throws.
            var rangeListCount = ((IListProperty)converter.GetProperty(Constants.RangeProperty)).Count;
            var (startIndex, count, _) = PatchHelper.ParseListPatch(patchOperation.Path);

            if (startIndex < 0 || count <= 0)
                throw new PatchException(converter, patchOperation, PatchErrorMessages.InvalidCount(count));

            if (patchOperation.OperationType.Equals(PatchOperationType.Add))
                rangeListCount += count;

            if(_applicationLimits == null)
                throw InvalidOperation(ServiceErrorMessages.InstanceCannotBeNull(nameof(_applicationLimits)));

            // Replace keeps the list length, so only other operations are checked; a user-defined
            // limit, when present, takes precedence over the application limit.
            if (patchOperation.OperationType != PatchOperationType.Replace)
            {
                var rangeLimit = _applicationLimits.UserDefinedLimits?.RangeConverter ?? _applicationLimits.RangeConverter;
                if (rangeListCount > rangeLimit)
                    throw ApplicationLimitExceeded(ServiceErrorMessages.ApplicationLimitExceededForProperty(Constants.RangeProperty, ObjectType.Converter.ToString(), Constants.MaxRangeLimit), Constants.MaxRangeLimit);
            }
            PatchHelper.PrepareListChangeResults(patchResult, converter, Constants.RangeProperty, startIndex);
        }

        private static void ProcessExpressionPatch(Converter converter, ChangeResult<Converter> patchResult)
        {
            // Any operation on the Expression path drops the existing expression binding, if there
            // is one; a new binding value is queued again by the loop.
            if (converter.GetValue(Constants.Expression) is BindingValue bindingValue)
                patchResult.BindingIdsToRemove.Add(bindingValue.BindingId);
        }

        private void ChangeConverterType(Converter converter, PatchOperation patchOperation,
            ChangeResult<Converter> patchResult)
        {
            var value = patchOperation.Value?.ToString();
            // Enum.TryParse is case-sensitive here and also accepts numeric strings; a null value
            // or an unknown name throws.
            if (value == null || !Enum.TryParse(value, out ConverterType converterType))
                throw InvalidFormat("Converter Type is not supported.");

            if (converter.ConverterType == converterType)
                return;

            // Every existing binding is queued for removal before the type switch, and the
            // description is saved and written back around ChangeType so it carries over to the
            // new type.
            patchResult.BindingIdsToRemove.AddRange(
                converter.EnumerateAllBoundProperties().Select(b => b.Item2.BindingId));
            var description = converter.Description;
            _propertyObjectFactory.ChangeType(converter, value);
            converter.Description = description;
            // A converter switched to Range gets its else range when it has exactly one range
            // item.
            if(converterType == ConverterType.Range)
                ConverterModelFactory.UpdateRangeListProperties(converter);
            var changeInfo = new ChangeInfo(converter.Type, converter.SubType, converter.UniqueId, converter.Name);
            changeInfo.PropertyFullNames.Add(Constants.ConverterTypeProperty);
            patchResult.Changes.Add(ChangeType.Replaced, changeInfo);
        }

        private static BindingInfo CreateBindingInfo(BindingValue bindingValue, PropertyObject converter, string propertyName)
        {
            // The binding targets the patched property path on this converter, identified by type,
            // subtype, id, full name and parent ids.
            return bindingValue.CreateBindingInfo(converter.Type, converter.SubType, converter.UniqueId, converter.FullName, propertyName, converter.ParentIds);
        }
    }
}
