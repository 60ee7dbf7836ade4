/*
 * Turns property bindings into binding script entries on a ScreenOutput. For a single property,
 * AddBindingToScreenOutputAsync checks that the property is available on its object, decides
 * whether to skip the binding, and builds a BindingGeneratorContext. Script generators, chosen by
 * object type, then produce the target script and the source script, and the source is wrapped in
 * a converter expression when one is set. A BindingInfoItem is appended to screenOutput.Bindings
 * unless the binding is skipped. GenerateMasterScreenAsync instead reads stored bindings per
 * target object type from the binding service and feeds each one through the same populate step.
 * GenerateSourceAsync only builds the source script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.DataLoggingManagement;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.ValidationSystem;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Holds no per-call state; the only thing that changes during generation is the ScreenOutput
    /// passed into each call.
    /// </summary>
    internal class BindingGenerator
    {
        /// <summary>
        /// Provides the PropertyValueCache used for availability checks and the StoreInfo used to
        /// resolve the binding service.
        /// </summary>
        private readonly CodeGenerationContext _codeGenerationContext;
        private readonly IBindingScriptGeneratorFactory _bindingScriptGeneratorFactory;
        private readonly IServiceFactory _serviceFactory;

        /// <summary>
        /// created with service factory and code generation context
        /// </summary>
        public BindingGenerator(IServiceFactory serviceFactory, CodeGenerationContext codeGenerationContext, IBindingScriptGeneratorFactory bindingScriptGeneratorFactory)
        {
            _serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
            _codeGenerationContext = codeGenerationContext;
            _bindingScriptGeneratorFactory = bindingScriptGeneratorFactory;
        }

        /// <summary>
        /// This method is not async, so the argument checks throw at the call itself instead of
        /// inside the returned task.
        /// </summary>
        internal Task<BindingPointItem> AddBindingToScreenOutputAsync(IProperty property, PropertyObject targetPropertyObject, ScreenOutput screenOutput, Guid? screenId = null)
        {
            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }
            if (screenOutput == null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }
            return AddBindingToScreenOutputInternalAsync(property, targetPropertyObject, screenOutput, screenId);
        }

        private async Task<BindingPointItem> AddBindingToScreenOutputInternalAsync(IProperty property, PropertyObject targetPropertyObject, ScreenOutput screenOutput, Guid? screenId)
        {
            // A property missing from the cached list of available names yields an empty item. The
            // system header and footer canvases of a master screen bypass this check.
            if (!await IsPropertyAvailableForBindingAsync(property, targetPropertyObject, screenId).ConfigureAwait(false) && !IsMasterScreenHeaderFooter(targetPropertyObject))
            {
                return new BindingPointItem();
            }

            // When this flag is set, the source script is still built and returned, but no
            // BindingInfoItem is added to screenOutput.Bindings.
            var skipBindingGeneration = (BindingGeneratorHelper.IsGenerate(targetPropertyObject.Name) || IsClickTriggerProperty(property) ||
                                               BindingGeneratorHelper.IsPropertyGenerate(targetPropertyObject.SubType, property.Name) ||IsLanguageTextBinding(property) ||
                                               IsDataLoggingValueChangeWithConverterBinding(targetPropertyObject, property));

            // A Variable property on these two subtypes gets an empty item, with no target or
            // source script built at all.
            if ((targetPropertyObject.SubType == "N-StateLamp" && property.Name == "Variable") ||
                (targetPropertyObject.SubType == "BlockTrend" && property.Name == "Variable"))
            {
                return new BindingPointItem();
            }

            return await PopulateBindingForPropertyAsync(property, targetPropertyObject, screenOutput, skipBindingGeneration, screenId).ConfigureAwait(false);
        }

        /// <summary>
        /// True only for a system GraphicObject of subtype Canvas named _HeaderCanvas or
        /// _FooterCanvas.
        /// </summary>
        private static bool IsMasterScreenHeaderFooter(PropertyObject propertyObject)
        {
            return propertyObject is GraphicObject graphicObject
                   && graphicObject.IsSystem
                   && propertyObject.SubType == "Canvas"
                   && propertyObject.Name is "_HeaderCanvas" or "_FooterCanvas";
        }

        /// <summary>
        /// A null property gives false through the null-conditional call.
        /// </summary>
        private static bool IsLanguageTextBinding(IProperty? property)
        {
            return property?.GetValue() is BindingValue { BindingType: BindingType.LanguageTextConstVariable };
        }

        /// <summary>
        /// Matches a value-change LoggingGroup whose TriggerVariable is bound through a converter.
        /// The master screen pass separately drops logging group bindings that carry a converter
        /// name.
        /// </summary>
        private static bool IsDataLoggingValueChangeWithConverterBinding(PropertyObject targetPropertyObject, IProperty property)
        {
            return targetPropertyObject is LoggingGroup { ConditionType: ConditionType.OnValueChange } &&
                   property.FullName == "TriggerVariable" && property.GetValue() is BindingValue binding && binding.ConverterId != null;
        }

        /// <summary>
        /// Available names are keyed by type, subtype, unique id and screen id, and the property is
        /// matched by its FullName.
        /// </summary>
        private async Task<bool> IsPropertyAvailableForBindingAsync(IProperty property, PropertyObject targetPropertyObject, Guid? screenId)
        {
            return (await _codeGenerationContext.PropertyValueCache.GetAvailablePropertyNamesAsync(targetPropertyObject.Type, targetPropertyObject.SubType, targetPropertyObject.UniqueId, screenId).ConfigureAwait(false)).Contains(property.FullName);
        }

        /// <summary>
        /// Unlike the populate path, a non-binding value returns a null result rather than an empty
        /// item, so callers must handle null. getSourceWithoutExpression returns the raw source
        /// even when a converter is set.
        /// </summary>
        internal Task<BindingPointItem> GenerateSourceAsync(IProperty targetProperty, PropertyObject targetPropertyObject, ScreenOutput screenOutput, Guid? screenId, bool getSourceWithoutExpression)
        {
            if (targetProperty is null)
            {
                throw new ArgumentNullException(nameof(targetProperty));
            }

            if (targetPropertyObject is null)
            {
                throw new ArgumentNullException(nameof(targetPropertyObject));
            }

            if (screenOutput == null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }

            if (targetProperty.GetValue() is not BindingValue bindingValue) return Task.FromResult<BindingPointItem>(null!);

            return GenerateSourceInternalAsync(targetProperty, targetPropertyObject, screenOutput, bindingValue, screenId, getSourceWithoutExpression);
        }

        /// <summary>
        /// The steps run one after another, and each appends to screenOutput.Bindings, so the order
        /// of the entries follows this sequence.
        /// </summary>
        internal async Task GenerateMasterScreenAsync(ScreenOutput screenOutput)
        {
            await GenerateBindingForVariableAsync(screenOutput).ConfigureAwait(false);
            await GenerateBindingForAlarmAsync(screenOutput).ConfigureAwait(false);
            await GenerateBindingForAllAlarmAsync(screenOutput).ConfigureAwait(false);
            await GenerateBindingForIngredientAsync(screenOutput).ConfigureAwait(false);
            await GenerateBindingForRecipeControlAsync(screenOutput).ConfigureAwait(false);
            await GenerateBindingForOperationLogAsync(screenOutput).ConfigureAwait(false);
            await GenerateBindingForLoggingGroupAsync(screenOutput).ConfigureAwait(false);
            await GenerateBindingForAlarmGroupAsync(screenOutput).ConfigureAwait(false);
            await GenerateBindingForTargetAsync(screenOutput).ConfigureAwait(false);
        }

        /// <summary>
        /// Uses the first entry of context.Sources, whereas the populate path uses
        /// TryGetPrimarySource on the binding value.
        /// </summary>
        private async Task<BindingPointItem> GenerateSourceInternalAsync(IProperty targetProperty, PropertyObject targetPropertyObject, ScreenOutput screenOutput, BindingValue bindingValue, Guid? screenId, bool getSourceWithoutExpression)
        {
            var context = BindingGeneratorHelper.GetBindingGeneratorContext(_serviceFactory, targetProperty, targetPropertyObject, _codeGenerationContext, bindingValue, screenId);

            var dataSource = context.Sources.FirstOrDefault();
            var sourceObjectType = dataSource?.ObjectType;

            // An empty Sources collection leads here, because FirstOrDefault returns null.
            if (null == sourceObjectType)
            {
                throw CodeGenerationExceptionHelper.CreateException("Source cannot be null", screenOutput);
            }

            // The generator is chosen by the source's object type, not the target's.
            var customGeneratorSource = _bindingScriptGeneratorFactory.GetBindingGenerator(sourceObjectType.Value);
            var sourceValue = await customGeneratorSource.GetSourceScriptAsync(context, screenOutput).ConfigureAwait(false);

            // With a converter present and raw output not requested, the plain source script is
            // passed in and wrapped as an expression.
            return context.ConverterId.HasValue && !getSourceWithoutExpression
                ? await customGeneratorSource.GetSourceScriptForExpressionAsync(context, sourceValue, screenOutput).ConfigureAwait(false)
                : sourceValue;
        }

        private async Task GenerateBindingForIngredientAsync(ScreenOutput screenOutput)
        {
            IBindingServiceInternal bindingService = GetBindingServiceInternal();
            // Only bindings on the "Value" property are requested, going by the property filter
            // argument.
            var bindings = bindingService.GetBindingsByTargetTypeAsync(ObjectType.Ingredient, new List<string> { "Value" });

            // Unlike the calls that use ConfigureAwait(false), this await resumes on the captured
            // context.
            await IterateAndPopulateBindingAsync(screenOutput, bindings, ObjectType.Ingredient).ConfigureAwait(true);
        }

        private async Task GenerateBindingForRecipeControlAsync(ScreenOutput screenOutput)
        {
            IBindingServiceInternal bindingService = GetBindingServiceInternal();
            var bindings = bindingService.GetBindingsByTargetTypeAsync(ObjectType.RecipeControl, new List<string> { "Value" });

            await IterateAndPopulateBindingAsync(screenOutput, bindings, ObjectType.RecipeControl).ConfigureAwait(true);
        }

        /// <summary>
        /// The filter's result becomes the skip flag. Matching bindings have their source built but
        /// are not added, and with no filter every binding is added.
        /// </summary>
        private async Task IterateAndPopulateBindingAsync(ScreenOutput screenOutput, IAsyncEnumerable<Binding> bindings, ObjectType objectType, Func<Binding, bool> filter = null)
        {
            await foreach (var binding in bindings.ConfigureAwait(false))
            {
                // Language text and undefined bindings get no scripts at all, not even source
                // scripts.
                if (binding.Type == BindingType.LanguageTextConstVariable) continue;
                if (binding.IsUndefined) continue;

                // The context is built from the stored binding, and objectType sets the target
                // type that selects the target script generator.
                var context = BindingGeneratorHelper.GetBindingGeneratorContext(_serviceFactory, binding, _codeGenerationContext, objectType);

                var bindingValue = binding.ToBindingValue(null);

                //Set false as populate should be called ignoring filter condition.
                await PopulateBindingAndDependentAttributesAsync(screenOutput, context, bindingValue, filter?.Invoke(binding) ?? false).ConfigureAwait(false);
            }
        }

        private async Task GenerateBindingForAlarmAsync(ScreenOutput screenOutput)
        {
            IBindingServiceInternal bindingService = GetBindingServiceInternal();
            // An empty property filter is passed, and the callback below marks bindings that
            // target VariableName as skipped. For example, an AlarmVariable binding on
            // VariableName builds its source script but adds no BindingInfoItem.
            var bindings = bindingService.GetBindingsByTargetTypeAsync(ObjectType.AlarmVariable, propertyFilter: new List<string> { });

            await IterateAndPopulateBindingAsync(screenOutput, bindings, ObjectType.AlarmVariable, filter:
                b => b.BindingTarget.PropertyFullName == "VariableName").ConfigureAwait(true);
        }

        private async Task GenerateBindingForAlarmGroupAsync(ScreenOutput screenOutput)
        {
            IBindingServiceInternal bindingService = GetBindingServiceInternal();
            var bindings = bindingService.GetBindingsByTargetTypeAsync(ObjectType.AlarmGroup, propertyFilter: []);

            await IterateAndPopulateBindingAsync(screenOutput, bindings, ObjectType.AlarmGroup).ConfigureAwait(true);
        }

        private async Task GenerateBindingForVariableAsync(ScreenOutput screenOutput)
        {
            IBindingServiceInternal bindingService = GetBindingServiceInternal();
            // Restricts variable bindings to the Source and ScanRate properties.
            var bindings = bindingService.GetBindingsByTargetTypeAsync(ObjectType.Variable,
                new List<string> { nameof(VariableManagement.Variable.Source), nameof(VariableManagement.Variable.ScanRate) });

            await IterateAndPopulateBindingAsync(screenOutput, bindings, ObjectType.Variable).ConfigureAwait(true);
        }

        private async Task GenerateBindingForAllAlarmAsync(ScreenOutput screenOutput)
        {
            IBindingServiceInternal bindingService = GetBindingServiceInternal();
            var bindings = bindingService.GetBindingsByTargetTypeAsync(ObjectType.AllAlarms, propertyFilter: []);

            await IterateAndPopulateBindingAsync(screenOutput, bindings, ObjectType.AllAlarms).ConfigureAwait(true);
        }

        private async Task GenerateBindingForLoggingGroupAsync(ScreenOutput screenOutput)
        {
            IBindingServiceInternal bindingService = GetBindingServiceInternal();
            // The Where runs over the async stream and drops Interlock targets and any binding
            // with a converter name.
            var bindings = bindingService.GetBindingsByTargetTypeAsync(ObjectType.LoggingGroup,
                new List<string> { nameof(LoggingGroup.TriggerVariable) }).Where(x => x.BindingTarget.PropertyFullName != "Interlock" && string.IsNullOrEmpty(x.ConverterName));

            await IterateAndPopulateBindingAsync(screenOutput, bindings, ObjectType.LoggingGroup).ConfigureAwait(true);
        }

        private async Task GenerateBindingForOperationLogAsync(ScreenOutput screenOutput)
        {
            IBindingServiceInternal bindingService = GetBindingServiceInternal();
            var bindings = bindingService.GetBindingsByTargetTypeAsync(ObjectType.OperationLog, null, false);

            await IterateAndPopulateBindingAsync(screenOutput, bindings, ObjectType.OperationLog).ConfigureAwait(true);
        }

        private async Task GenerateBindingForTargetAsync(ScreenOutput screenOutput)
        {
            IBindingServiceInternal bindingService = GetBindingServiceInternal();
            var bindings = bindingService.GetBindingsByTargetTypeAsync(ObjectType.Target, null, false);

            await IterateAndPopulateBindingAsync(screenOutput, bindings, ObjectType.Target).ConfigureAwait(true);
        }

        /// <summary>
        /// A non-binding value gives an empty item, matching the early returns in
        /// AddBindingToScreenOutputInternalAsync.
        /// </summary>
        private async Task<BindingPointItem> PopulateBindingForPropertyAsync(IProperty targetProperty, PropertyObject targetPropertyObject, ScreenOutput screenOutput, bool skipBindingGeneration, Guid? screenId = null)
        {
            if (targetProperty.GetValue() is not BindingValue bindingValue) return new BindingPointItem();

            var context = BindingGeneratorHelper.GetBindingGeneratorContext(_serviceFactory, targetProperty, targetPropertyObject, _codeGenerationContext, bindingValue, screenId);

            return await PopulateBindingAndDependentAttributesAsync(screenOutput, context, bindingValue, skipBindingGeneration).ConfigureAwait(false);
        }

        private async Task<BindingPointItem> PopulateBindingAndDependentAttributesAsync(ScreenOutput screenOutput, BindingGeneratorContext context,
            BindingValue bindingValue, bool skipBindingGeneration = false)
        {
            // The target script is built first, so it is evaluated even for bindings that end up
            // skipped.
            var value = await _bindingScriptGeneratorFactory.GetBindingGenerator(context.TargetObjectType).GetTargetScriptAsync(context, screenOutput).ConfigureAwait(false);

            var primarySource = bindingValue.TryGetPrimarySource();
            var sourceObjectType = primarySource?.ObjectType;

            // A binding value with no primary source cannot produce a source script, so generation
            // stops with an exception tied to this screen output.
            if (null == sourceObjectType)
            {
                throw CodeGenerationExceptionHelper.CreateException("Source cannot be null", screenOutput);
            }

            var customGeneratorSource = _bindingScriptGeneratorFactory.GetBindingGenerator(sourceObjectType.Value);
            var sourceValue = await customGeneratorSource.GetSourceScriptAsync(context, screenOutput).ConfigureAwait(false);

            // A converter turns the plain source script into an expression script built from it.
            var sourceItem = context.ConverterId.HasValue
                ? await customGeneratorSource.GetSourceScriptForExpressionAsync(context, sourceValue, screenOutput)
                    .ConfigureAwait(false)
                : sourceValue;

            // Skipped bindings still return their source item, so callers receive a usable source
            // either way.
            if (skipBindingGeneration) return sourceItem;

            // The mode comes from the binding value itself, not from context.BindingMode.
            screenOutput.Bindings.Add(new BindingInfoItem { Target = value, Source = sourceItem, Mode = GetBindingMode(bindingValue.BindingMode) });

            return sourceItem;

            // None maps to a null mode. An enum value outside the three cases throws.
            static string? GetBindingMode(BindingMode bindingValueBindingMode)
            {
                return bindingValueBindingMode switch
                {
                    BindingMode.None => null,
                    BindingMode.OneWay => "OneWay",
                    BindingMode.TwoWay => "TwoWay",
                    _ => throw new ArgumentOutOfRangeException(nameof(bindingValueBindingMode), bindingValueBindingMode, null)
                };
            }
        }

        private IBindingServiceInternal GetBindingServiceInternal()
        {
            // The service is resolved again on each call, using the store info from the generation
            // context.
            return _serviceFactory.GetService<IBindingServiceInternal>(_codeGenerationContext.StoreInfo);
        }

        private static bool IsClickTriggerProperty(IProperty property)
        {
            // Plain substring match, so any FullName containing ClickTrigger counts. A null
            // FullName gives false.
            return property.FullName?.Contains("ClickTrigger") ?? false;
        }
    }
}
