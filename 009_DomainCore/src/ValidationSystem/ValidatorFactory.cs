/*
 * Builds the validators used across the validation system, choosing a concrete class for each
 * object type. Count validators check object counts against target limits, cross-data validators
 * check relations between objects, and property validators check property values either
 * generically from stored definitions or with type-specific rules. Each method returns a new
 * instance tied to the given validation context, or null when the object type has no validator of
 * that kind, so callers must handle null. The stores and services held here are only passed on to
 * the validators created.
 */
using System;
using Domain.Core.Common;
using Domain.Core.LanguageManagement;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.SystemArchitecture;
using Domain.Core.AlarmManagement;
using Domain.Core.DataLoggingManagement;
using Domain.Core.ConverterManagement;
using Domain.Core.UserManagement;
using Domain.Core.VariableManagement;
using Domain.Core.RecipeManagement;
using Domain.Core.Scripting;
using Domain.Core.TargetManagement;

namespace Domain.Core.ValidationSystem
{
	internal class ValidatorFactory : IValidatorFactory
	{
		/// <summary>
		/// Set once in the constructor and never null afterwards; each is handed to the validators
		/// that need it, the limits mostly to count validators.
		/// </summary>
		private readonly IPropertyDefinitionStore _propertyDefinitionStore;
		private readonly IEnumDefinitionStore _enumDefinitionStore;
		private readonly IFunctionProvider _functionProvider;
		private readonly IErrorInfoFactory _errorInfoFactory;
		private readonly ITargetLimits _targetLimits;

		public ValidatorFactory(IPropertyDefinitionStore propertyDefinitionStore, IEnumDefinitionStore enumDefinitionStore, IFunctionProvider functionProvider, IErrorInfoFactory errorInfoFactory, ITargetLimits targetLimits)
		{
			// A missing dependency throws at construction, not later when a validator is first
			// built.
			_propertyDefinitionStore = propertyDefinitionStore ?? throw new ArgumentNullException(nameof(propertyDefinitionStore));
			_enumDefinitionStore = enumDefinitionStore ?? throw new ArgumentNullException(nameof(enumDefinitionStore));
			_functionProvider = functionProvider ?? throw new ArgumentNullException(nameof(functionProvider));
			_errorInfoFactory = errorInfoFactory ?? throw new ArgumentNullException(nameof(errorInfoFactory));
			_targetLimits = targetLimits ?? throw new ArgumentNullException(nameof(targetLimits));
		}

		/// <summary>
		/// Maps an object type to the validator that checks how many objects of that type exist.
		/// Several types share one class, which receives the type so it knows what to count.
		/// </summary>
		public IObjectCountValidator CreateTypeSpecificCountValidator(ObjectType objectType, string subType, IValidationContext validationContext, Guid? screenUniqueId)
		{
			if (validationContext == null)
			{
				throw new ArgumentNullException(nameof(validationContext));
			}
			if (objectType == ObjectType.LanguageTable)
			{
				return new LanguageTableValidator(validationContext, _targetLimits);
			}
			if (objectType == ObjectType.LanguageText)
			{
				return new LanguageTextValidator(validationContext, _targetLimits);
			}
			// Regex, RecipeGroup, Ingredient and Recipe all map to RecipeCountValidator with their
			// own type.
			if (objectType == ObjectType.Regex)
			{
				return new RecipeCountValidator(objectType, _targetLimits, validationContext);
			}
			if (objectType == ObjectType.RecipeGroup)
			{
				return new RecipeCountValidator(objectType, _targetLimits, validationContext);
			}
			if (objectType == ObjectType.Ingredient)
			{
				return new RecipeCountValidator(objectType, _targetLimits, validationContext);
			}
			if (objectType == ObjectType.Recipe)
			{
				return new RecipeCountValidator(objectType, _targetLimits, validationContext);
			}
			if (objectType == ObjectType.Driver)
			{
				return new DriverValidator(objectType, validationContext, _targetLimits);
			}
			if (objectType == ObjectType.Equipment)
			{
				return new DriverValidator(objectType, validationContext, _targetLimits);
			}
			if (objectType == ObjectType.AlarmGroup)
			{
				return new AlarmCountValidator(objectType, validationContext, _targetLimits);
			}
			if (objectType == ObjectType.Alarm)
			{
				return new AlarmCountValidator(objectType, validationContext, _targetLimits);
			}
			if (objectType == ObjectType.LoggingGroup)
			{
				return new LoggingCountValidator(objectType, validationContext, _targetLimits);
			}
			if (objectType == ObjectType.LoggingRecord)
			{
				return new LoggingCountValidator(objectType, validationContext, _targetLimits);
			}
			if (objectType == ObjectType.Converter)
			{
				return new ConverterCountValidator(validationContext, _targetLimits);
			}
			if (objectType == ObjectType.User)
			{
				return new UserCountValidator(validationContext, _targetLimits);
			}
			if (objectType == ObjectType.UserGroup)
			{
				return new UserGroupCountValidator(validationContext, _targetLimits);
			}
			if (objectType == ObjectType.VariableFolder)
			{
				return new VariableCountValidator(objectType, validationContext, _targetLimits);
			}
			if (objectType == ObjectType.Variable)
			{
				return new VariableCountValidator(objectType, validationContext, _targetLimits);
			}
			// Local variables are counted per screen, so this validator takes the screen id
			// instead of target limits.
			if (objectType == ObjectType.LocalVariable)
			{
				return new LocalVariableCountValidator(validationContext, screenUniqueId);
			}
			if (objectType == ObjectType.ScanRate)
			{
				return new ScanRateCountValidator(validationContext, _targetLimits);
			}
			// Screen, Content and Folder share ScreenCountValidator, each passing its own type.
			if (objectType == ObjectType.Screen)
			{
				return new ScreenCountValidator(ObjectType.Screen, validationContext, _targetLimits);
			}
			if (objectType == ObjectType.Content)
			{
				return new ScreenCountValidator(ObjectType.Content, validationContext, _targetLimits);
			}
			if (objectType == ObjectType.Folder)
			{
				return new ScreenCountValidator(ObjectType.Folder, validationContext, _targetLimits);
			}
			// Types with no count limit get null, not an always-valid validator.
			return null;
		}

		/// <summary>
		/// Returns a validator for checks that look across objects, or null for types without one.
		/// Alarm and AlarmGroup share AlarmDataValidator, while AllAlarm has its own.
		/// </summary>
		public ICrossDataValidator CreateCrossDataValidator(ObjectType objectType, string subType, Guid? screenUniqueId, IValidationContext validationContext)
		{
			if (objectType == ObjectType.AlarmGroup)
			{
				return new AlarmDataValidator(validationContext);
			}
			if (objectType == ObjectType.AllAlarm)
			{
				return new AllAlarmDataValidator(validationContext);
			}
			if (objectType == ObjectType.Alarm)
			{
				return new AlarmDataValidator(validationContext);
			}
			if (objectType == ObjectType.LoggingRecord)
			{
				return new LoggingRecordValidator(validationContext);
			}
			if (objectType == ObjectType.Driver)
			{
				return new DriverServiceValidator(validationContext);
			}
			if (objectType == ObjectType.Ingredient)
			{
				return new IngredientValidator(validationContext, _errorInfoFactory);
			}
			if (objectType == ObjectType.ScriptSection)
			{
				// Which validator a script section gets depends on the global script mode at the
				// time of the call: in text mode there is none.
				return ScriptModeConfiguration.IsTextScriptMode ? null : new ScriptSectionCountValidator(validationContext, screenUniqueId);
			}
			return null;
		}

		/// <summary>
		/// Every object type gets the same generic validator, which receives the type, subtype and
		/// all stores needed to read property definitions and evaluate functions.
		/// </summary>
		public IValidator CreateGenericPropertyValidator(ObjectType type, string subType, IValidationContext validationContext)
		{
			if (validationContext == null)
			{
				throw new ArgumentNullException(nameof(validationContext));
			}
			return new GenericPropertyValidator(type, subType, _propertyDefinitionStore, _enumDefinitionStore, _functionProvider, _errorInfoFactory, validationContext);
		}

		/// <summary>
		/// Returns a fresh set of eleven service-level validators, one per service, all sharing the
		/// given context.
		/// </summary>
		public System.Collections.Generic.IList<IBelleRoValidator> CreateBelleRoValidators(IValidationContext validationContext)
		{
			if (validationContext == null)
			{
				throw new ArgumentNullException(nameof(validationContext));
			}
			// A fixed-size array: callers can read or replace items through IList, but Add or
			// Remove throws NotSupportedException.
			return new IBelleRoValidator[]
			{
				new AlarmServiceValidator(validationContext),
				new ConverterServiceValidator(validationContext),
				new DataLoggingServiceValidator(validationContext),
				new DriverServiceValidator(validationContext),
				new LanguageServiceValidator(validationContext),
				new RecipeServiceValidator(validationContext),
				new ScreenServiceValidator(validationContext),
				new ScriptServiceValidator(validationContext),
				new UserManagementServiceValidator(validationContext),
				new VariableServiceValidator(validationContext),
				new TargetServiceValidator(validationContext)
			};
		}

		/// <summary>
		/// Adds rules beyond the generic property checks for six object types; each call returns a
		/// new instance.
		/// </summary>
		public IValidator CreateTypeSpecificPropertyValidator(ObjectType type, string subType, IValidationContext validationContext)
		{
			if (validationContext == null)
			{
				throw new ArgumentNullException(nameof(validationContext));
			}

			switch (type)
			{
				case ObjectType.LanguageText:
					return new LanguageTextValidator(validationContext, _targetLimits);

				case ObjectType.Ingredient:
					return new IngredientValidator(validationContext, _errorInfoFactory);

				case ObjectType.Equipment:
					return new EquipmentValidator(_errorInfoFactory, validationContext);

				case ObjectType.Block:
					return new ScriptBlockValidator(validationContext);

				case ObjectType.Driver:
					return new DriverValidator(validationContext);

				case ObjectType.Target:
					return new TargetValidator(validationContext);
			}

			// Types without extra rules get null.
			return null;
		}
	}
}
