/*
 * Maps each ObjectType to the source info provider that serves it, resolving the backing domain
 * service from the injected IServiceFactory for the given store and, for types that live on a
 * screen, for that screen's id. GetSourceInfoProvider is the single dispatch point, and
 * GetModelToPropertyCollectionConverter reuses it. The private Create and Get helpers check the
 * screen id and build providers that need a screen-scoped factory, service or repository. Types
 * without a dedicated provider class go through the generic SourceInfoProviderBase. IsGlobalType
 * separately flags a fixed set of types without touching the service factory.
 */
using System;
using Domain.Core.ValidationSystem;
using Domain.Core.VariableManagement;
using Domain.Core.ScreenDesign;
using Domain.Core.ScreenDesign.Internals;
using Domain.Core.RecipeManagement;
using Domain.Core.ConverterManagement;
using Domain.Core.LanguageManagement;
using Domain.Core.SystemArchitecture;
using Domain.Core.AlarmManagement;
using Domain.Core.Scripting;
using Domain.Core.ProjectManagement;
using Domain.Core.AccessoryManagement;
using Domain.Core.TargetManagement;
using Domain.Core.UserManagement;
using Domain.Core.DataLoggingManagement;
using static Bellero.Shared.Exceptions;

namespace Domain.Core.Common
{
    /// <summary>
    /// The service factory is its only state, so one instance can hand out providers for any store
    /// and screen, and each call builds a new provider instance.
    /// </summary>
    public class SourceInfoProviderFactory : ISourceInfoProviderFactory
    {
        private readonly IServiceFactory _serviceFactory;

        public SourceInfoProviderFactory(IServiceFactory serviceFactory)
        {
            // Checking at construction means later calls never dereference a null factory.
            _serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
        }

        public IModelToPropertyCollectionConverter GetModelToPropertyCollectionConverter(ObjectType objectType, StoreInfo storeInfo, Guid? screenUniqueId)
        {
            // Returns null, not an exception, when the provider chosen for objectType does not
            // implement IModelToPropertyCollectionConverter; argument and unsupported-type
            // exceptions from GetSourceInfoProvider still propagate.
            return this.GetSourceInfoProvider(objectType, storeInfo, screenUniqueId) as IModelToPropertyCollectionConverter;
        }

        /// <summary>
        /// screenUniqueId is required by LocalVariable, GraphicObject, Block, ScriptSection,
        /// Screen, MasterScreen and Content. Most other cases ignore it, but the folder and keypad
        /// navigation cases pass it through as given.
        /// </summary>
        public ISourceInfoProvider GetSourceInfoProvider(ObjectType objectType, StoreInfo storeInfo, Guid? screenUniqueId)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            // Resolved before the switch for the given store and screen, but only the Target case
            // passes it on.
            IConditionChecker conditionChecker = _serviceFactory.GetService<IConditionChecker>(storeInfo, screenUniqueId);

            // Several types share one service resolved store-wide per call, e.g. all five recipe
            // types get IRecipeService and the five alarm-related types get IAlarmService.
            switch (objectType)
            {
                case ObjectType.LocalVariable:
                    return this.CreateLocalVariableInfoProvider(screenUniqueId, storeInfo);

                case ObjectType.RecipeFamily:
                    return new RecipeFamilySourceInfoProvider(this.GetService<IRecipeService>(storeInfo));

                case ObjectType.RecipeGroup:
                    return new RecipeGroupSourceInfoProvider(this.GetService<IRecipeService>(storeInfo));

                case ObjectType.Ingredient:
                    return new IngredientSourceInfoProvider(this.GetService<IRecipeService>(storeInfo));

                case ObjectType.Recipe:
                    return new RecipeSourceInfoProvider(this.GetService<IRecipeService>(storeInfo));

                case ObjectType.RecipeControl:
                    return new RecipeControlSourceInfoProvider(this.GetService<IRecipeService>(storeInfo));

                case ObjectType.Screen:
                    // All eight screen-navigation types build the same provider class, differing
                    // only in the ObjectType passed along; GetScreenNavProvider decides which of
                    // them need a screen id.
                    return this.GetScreenNavProvider(ObjectType.Screen, storeInfo, screenUniqueId);

                case ObjectType.Content:
                    return this.GetScreenNavProvider(ObjectType.Content, storeInfo, screenUniqueId);

                case ObjectType.MasterScreen:
                    return this.GetScreenNavProvider(ObjectType.MasterScreen, storeInfo, screenUniqueId);

                case ObjectType.Folder:
                    return this.GetScreenNavProvider(ObjectType.Folder, storeInfo, screenUniqueId);

                case ObjectType.ScreensFolder:
                    return this.GetScreenNavProvider(ObjectType.ScreensFolder, storeInfo, screenUniqueId);

                case ObjectType.SystemNumericKeypad:
                    return this.GetScreenNavProvider(ObjectType.SystemNumericKeypad, storeInfo, screenUniqueId);

                case ObjectType.SystemStringKeypad:
                    return this.GetScreenNavProvider(ObjectType.SystemStringKeypad, storeInfo, screenUniqueId);

                case ObjectType.ContentFolder:
                    return this.GetScreenNavProvider(ObjectType.ContentFolder, storeInfo, screenUniqueId);

                case ObjectType.GraphicObject:
                    return this.CreateGraphicObjectSourceInfoProvider(screenUniqueId, storeInfo);

                case ObjectType.Block:
                    return this.CreateScriptBlockSourceInfoProvider(screenUniqueId, storeInfo);

                case ObjectType.Converter:
                    return new ConverterSourceInfoProvider(this.GetService<IConverterService>(storeInfo));

                case ObjectType.LanguageTable:
                    return new LanguageTableSourceInfoProvider(this.GetService<ILanguageService>(storeInfo));

                case ObjectType.LanguageText:
                    return new LanguageTextSourceInfoProvider(this.GetService<ILanguageService>(storeInfo));

                case ObjectType.Equipment:
                    // Equipment and Driver have no dedicated provider class and get the generic
                    // base provider over IDriverService; the other GetDefaultProvider cases work
                    // the same way with their own service.
                    return this.GetDefaultProvider<Equipment, IDriverService>(storeInfo);

                case ObjectType.Driver:
                    return this.GetDefaultProvider<Driver, IDriverService>(storeInfo);

                case ObjectType.AllAlarm:
                    return new AllAlarmSourceInfoProvider(this.GetService<IAlarmService>(storeInfo));

                case ObjectType.SystemErrorGroup:
                    return this.GetDefaultProvider<SystemErrorGroup, IAlarmService>(storeInfo);

                case ObjectType.OperationLog:
                    return new OperationLogSourceInfoProvider(this.GetService<IAlarmService>(storeInfo));

                case ObjectType.AlarmGroup:
                    return new AlarmGroupSourceInfoProvider(this.GetService<IAlarmService>(storeInfo));

                case ObjectType.Alarm:
                    return new AlarmSourceInfoProvider(this.GetService<IAlarmService>(storeInfo));

                case ObjectType.Variable:
                    return new VariableSourceInfoProvider(this.GetService<IVariableService>(storeInfo));

                case ObjectType.VariableType:
                    return new VariableTypeSourceInfoProvider(this.GetService<IVariableService>(storeInfo));

                case ObjectType.VariableFolder:
                    return this.GetDefaultProvider<VariableFolder, IVariableService>(storeInfo);

                case ObjectType.Project:
                    return new ProjectInfoProvider(this.GetService<IProjectService>(storeInfo));

                case ObjectType.ScanRate:
                    return new ScanRateSourceInfoProvider(this.GetService<IScanRateService>(storeInfo));

                case ObjectType.Accessory:
                    return this.GetDefaultProvider<Accessory, IAccessoryService>(storeInfo);

                case ObjectType.Target:
                    // Target is the only provider that also receives the condition checker and the
                    // StoreInfo itself.
                    return new TargetSourceInfoProvider(this.GetService<ITargetService>(storeInfo), conditionChecker, storeInfo);

                case ObjectType.UserGroup:
                    return this.GetDefaultProvider<UserGroup, IUserManagementService>(storeInfo);

                case ObjectType.User:
                    return this.GetDefaultProvider<User, IUserManagementService>(storeInfo);

                case ObjectType.UserSetting:
                    return new UserSettingSourceInfoProvider(this.GetService<IUserManagementService>(storeInfo));

                case ObjectType.AllDataLogging:
                    return new AllLoggingSourceInfoProvider(this.GetService<ILoggingService>(storeInfo));

                case ObjectType.LoggingGroup:
                    return this.GetDefaultProvider<LoggingGroup, ILoggingService>(storeInfo);

                case ObjectType.LoggingRecord:
                    return new LoggingRecordInfoProvider(this.GetService<ILoggingService>(storeInfo));

                case ObjectType.ScriptSection:
                    return this.CreateScriptSectionSourceInfoProvider(screenUniqueId, storeInfo);

                default:
                    // Any ObjectType value without a case fails here with the exception built by
                    // NotSupported rather than returning null.
                    throw NotSupported($"SourceProvider not found for {objectType}.");
            }
        }

        /// <summary>
        /// A null id throws before any service is resolved, and the provider receives the id, the
        /// store and a screen-scoped factory rather than a ready service.
        /// </summary>
        private ISourceInfoProvider CreateGraphicObjectSourceInfoProvider(Guid? screenUniqueId, StoreInfo storeInfo)
        {
            if (screenUniqueId == null)
            {
                throw new ArgumentNullException(nameof(screenUniqueId));
            }
            IScreenServiceFactory screenServiceFactory = _serviceFactory.GetService<IScreenServiceFactory>(storeInfo, screenUniqueId.Value);

            return new GraphicObjectSourceInfoProvider(screenUniqueId.Value, storeInfo, screenServiceFactory);
        }

        private ISourceInfoProvider CreateScriptBlockSourceInfoProvider(Guid? screenUniqueId, StoreInfo storeInfo)
        {
            if (screenUniqueId == null)
            {
                throw new ArgumentNullException(nameof(screenUniqueId));
            }
            // Block and ScriptSection resolve the same factory type for the screen and differ only
            // in the provider they wrap it in.
            IScriptBlockServiceFactory scriptBlockServiceFactory = _serviceFactory.GetService<IScriptBlockServiceFactory>(storeInfo, screenUniqueId.Value);

            return new ScriptBlockSourceInfoProvider(screenUniqueId.Value, storeInfo, scriptBlockServiceFactory);
        }


        private ISourceInfoProvider CreateScriptSectionSourceInfoProvider(Guid? screenUniqueId, StoreInfo storeInfo)
        {
            if (screenUniqueId == null)
            {
                throw new ArgumentNullException(nameof(screenUniqueId));
            }
            IScriptBlockServiceFactory scriptBlockServiceFactory = _serviceFactory.GetService<IScriptBlockServiceFactory>(storeInfo, screenUniqueId.Value);

            return new ScriptSectionSourceInfoProvider(screenUniqueId.Value, storeInfo, scriptBlockServiceFactory);
        }

        /// <summary>
        /// Unlike the other screen-bound helpers, this one resolves the ILocalVariableService for
        /// the screen itself and hands the provider the service, not a factory.
        /// </summary>
        private ISourceInfoProvider CreateLocalVariableInfoProvider(Guid? screenUniqueId, StoreInfo storeInfo)
        {
            if (screenUniqueId == null)
            {
                throw ArgumentNull(nameof(screenUniqueId));
            }

            ILocalVariableService localVariableService = this.GetService<ILocalVariableService>(storeInfo, screenUniqueId);

            return new LocalVariableSourceInfoProvider(screenUniqueId.Value, localVariableService);
        }

        /// <summary>
        /// Builds the generic provider for model types without a dedicated class; the constraints
        /// reject, at compile time, a TModel that is not a reference type implementing IUniqueModel
        /// or a TService that is not a reference type implementing IServiceBase.
        /// </summary>
        private ISourceInfoProvider GetDefaultProvider<TModel, TService>(StoreInfo storeInfo)
            where TModel : class, IUniqueModel
            where TService : class, IServiceBase
        {
            return new SourceInfoProviderBase<TService, TModel>(this.GetService<TService>(storeInfo));
        }

        private ISourceInfoProvider GetScreenNavProvider(ObjectType objectType, StoreInfo storeInfo, Guid? screenUniqueId)
        {
            // Screen, MasterScreen and Content need a screen id. Folder, ScreensFolder, the two
            // keypads and ContentFolder pass a null id through to the provider.
            if (screenUniqueId == null && (objectType == ObjectType.Screen || objectType == ObjectType.MasterScreen || objectType == ObjectType.Content))
            {
                throw ArgumentNull(nameof(screenUniqueId));
            }

            // The repository is resolved store-wide, without the screen id; the id goes to the
            // provider instead and may be null for the folder and keypad types.
            IScreenDesignRepository repo = this.GetService<IScreenDesignRepository>(storeInfo);

            return new ScreenNavigationSourceInfoProvider(objectType, repo, screenUniqueId);
        }

        /// <summary>
        /// screenId defaults to null, so the single-argument calls above resolve services without
        /// screen scope; only CreateLocalVariableInfoProvider passes an id through this helper.
        /// </summary>
        private TService GetService<TService>(StoreInfo storeInfo, Guid? screenId = null)
            where TService : class
        {
            return _serviceFactory.GetService<TService>(storeInfo, screenId);
        }

        /// <summary>
        /// Returns true for exactly five types, Target, UserSetting, OperationLog, AllAlarm and
        /// AllDataLogging, and false for every other value, including ones GetSourceInfoProvider
        /// rejects.
        /// </summary>
        public bool IsGlobalType(ObjectType objectType)
        {
            switch (objectType)
            {
                case ObjectType.Target:
                case ObjectType.UserSetting:
                case ObjectType.OperationLog:
                case ObjectType.AllAlarm:
                case ObjectType.AllDataLogging:
                    return true;

                default:
                    return false;
            }
        }
    }
}
