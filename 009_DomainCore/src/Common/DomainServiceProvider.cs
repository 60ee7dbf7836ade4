/*
 * Holds one process-wide dependency-injection container that collects service registrations and
 * builds a Microsoft.Extensions.DependencyInjection provider from them on demand. Each Add method
 * replaces any earlier registration for the same service type and marks the container dirty. The
 * next lookup then rebuilds the provider from the whole collection. RegisterServices fills in the
 * domain's services, including factory lambdas that expose one singleton under a second interface.
 * SyncLock guards the singleton creation, every registration and every rebuild.
 * DisposeServiceProvider releases the built provider and starts again from an empty registration
 * set.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Domain.Core.Common
{
    // Main service provider class
    public class DomainServiceProvider : IDomainServiceProvider
    {
        #region DSP class members

        /// <summary>
        /// The provider built from the descriptors. It is rebuilt lazily by the ServiceProvider
        /// property whenever _isDirty is set, and stays null until the first lookup or
        /// CreateInstance call.
        /// </summary>
        private ServiceProvider _serviceProvider;
        /// <summary>
        /// Volatile so that a thread passing the unlocked null check in Instance sees a fully
        /// constructed object rather than a reference published before construction finished.
        /// </summary>
        private static volatile DomainServiceProvider _instance;
        /// <summary>
        /// One static lock shared by Instance, every Add method and the provider rebuild.
        /// Registration and rebuilding therefore never interleave.
        /// </summary>
        private static readonly object SyncLock = new object();

        /// <summary>
        /// Double-checked lazy singleton. The first check avoids taking the lock once the instance
        /// exists. The second check inside the lock stops two threads that both saw null from each
        /// creating an instance.
        /// </summary>
        public static DomainServiceProvider Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                lock (SyncLock)
                {
                    // Another thread may have created the instance while this one waited for the
                    // lock.
                    if (_instance != null)
                        return _instance;

                    // Creating the instance registers nothing. RegisterServices must be called
                    // before services can be resolved.
                    _instance = new DomainServiceProvider();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Starts true so that the first lookup builds a provider. Every Add sets it again, so the
        /// next lookup picks up the new registration.
        /// </summary>
        private volatile bool _isDirty = true;
        /// <summary>
        /// Registrations accumulate here. Because every Add removes the previous descriptor for its
        /// service type first, the collection holds at most one descriptor per service type.
        /// </summary>
        private ServiceCollection _serviceDescriptors = new ServiceCollection();

        /// <summary>
        /// Private so that Instance is the only way to obtain an object.
        /// </summary>
        private DomainServiceProvider()
        {
        } // Private constructor for singleton pattern

        #endregion

        /// <summary>
        /// Registration order does not matter for resolution, because nothing is resolved until the
        /// provider is built on the first lookup. Factory lambdas such as the script service
        /// forwarding, which names a type registered further down, only run when their service is
        /// first requested.
        /// </summary>
        public void RegisterServices()
        {
            // Registers this object as an existing instance. Services that take
            // IDomainServiceProvider in their constructor receive this same singleton rather than
            // a new copy.
            AddSingleton<IDomainServiceProvider>(this);
            AddSingleton<IAppEnvService, AppEnvService>();
            
            #region Register PropertySystem
            
            AddSingleton<PropertySystem.IEnumDefinitionStore, PropertySystem.EnumDefinitionStore>();
            AddSingleton<PropertySystem.ITypeDefinitionStore, PropertySystem.TypeDefinitionStore>();
            AddSingleton<PropertySystem.IPropertyDefinitionStore, PropertySystem.PropertyDefinitionStore>();
            AddSingleton<PropertySystem.IDriverDefinitionStore, PropertySystem.DriverDefinitionStore>();
            AddSingleton<PropertySystem.IDeviceAddressPropertyDefinitionReader, PropertySystem.DeviceAddressPropertyDefinitionReader>();
            AddSingleton<PropertySystem.IPropertyObjectFactory, PropertySystem.PropertyObjectFactory>();
            // Forwarding registration: the lambda resolves IPropertyObjectFactory and casts it.
            // The internal interface therefore yields the same singleton PropertyObjectFactory
            // instance instead of a second one. The cast throws InvalidCastException if that
            // implementation does not also implement the internal interface.
            AddSingleton<PropertySystem.IPropertyObjectFactoryInternal, PropertySystem.IPropertyObjectFactoryInternal>(sp => (PropertySystem.IPropertyObjectFactoryInternal)sp.GetService<PropertySystem.IPropertyObjectFactory>());
            AddSingleton<PropertySystem.IDeviceAddressPropertyObjectFactory, PropertySystem.DeviceAddressPropertyObjectFactory>();
            AddSingleton<IDataChangeTracker, DataChangeTracker>();
            AddSingleton<Serialization.IPropertyObjectSerializer, Serialization.PropertyObjectSerializer>();
            AddSingleton<ValidationSystem.IValidationDataChangeTracker, ValidationSystem.ValidationDataChangeTracker>();
            AddSingleton<IFontInfoProvider, FontInfoProvider>();
            #endregion
            
            AddSingleton<IResourceProviderFactory, ResourceProviderFactory>();

            #region Register PackageManager
            
            AddSingleton<PackageManagement.IPackageService, PackageManagement.PackageService>();
            
            #endregion
            
            #region Register ProjectManager
            
            AddSingleton<ProjectManagement.IProjectService, ProjectManagement.ProjectService>();
                       
            #endregion
            
            #region Register Compatibility
            
            AddTransient<ICompatibilityService, Compatibility.CompatibilityService>();
            
            #endregion

            #region Register Validation
            
            // A second Add for a service type already registered earlier in this method replaces
            // the earlier descriptor through RemoveDescriptor. Only the last registration for that
            // type takes effect.
            AddSingleton<ValidationSystem.IValidationDataChangeTracker, ValidationSystem.ValidationDataChangeTracker>();
            AddSingleton<ValidationSystem.IFunctionProvider, ValidationSystem.FunctionProvider>();
            AddSingleton<ValidationSystem.IValidationContextFactory, ValidationSystem.ValidationContextFactory>();
            AddSingleton<ValidationSystem.IConditionChecker, ValidationSystem.ConditionChecker>();
            AddSingleton<ValidationSystem.IDeviceAddressConditionChecker, ValidationSystem.DeviceAddressConditionChecker>();
            AddSingleton<ValidationSystem.IErrorInfoFactory, ValidationSystem.ErrorInfoFactory>();
            AddSingleton<ValidationSystem.IValidationRepositoryFactory, ValidationSystem.ValidationRepositoryFactory>();
            AddSingleton<ITargetLimits, TargetLimits>();
            AddSingleton<ValidationSystem.IValidatorFactory, ValidationSystem.ValidatorFactory>();
            AddSingleton<ValidationSystem.IDeviceAddressValidator, ValidationSystem.DeviceAddressValidator>();
            AddSingleton<ValidationSystem.IValidationServiceFactory, ValidationSystem.ValidationServiceFactory>();
            AddSingleton<ValidationSystem.IValidationDataProviderService, ValidationSystem.ValidationDataProviderService>();
            AddSingleton<IApplicationLimits, ApplicationLimits>();
            
            #endregion
            
            #region Register Bindings
            
            AddSingleton<BindingSystem.IBindingsCache, BindingSystem.BindingsCache>();
            // Binding dependencies are all transient, so inject dependencies instead of using factories.
            AddTransient<BindingSystem.IBindingServiceDependencies, BindingSystem.BindingServiceDependencies>();
            AddSingleton<BindingSystem.IBindingServiceFactory, BindingSystem.BindingServiceFactory>();
            AddSingleton<BindingSystem.IBindingFactory, BindingSystem.BindingFactory>();
            AddSingleton<IBindingQueryProviderSource, BindingQueryProviderSource>();
            
            #endregion
            
            
            #region Register RecipeManager
            
            AddSingleton<RecipeManagement.IRecipeService, RecipeManagement.RecipeService>();  
            AddSingleton<CrossReferenceManagement.ICrossReferenceService, CrossReferenceManagement.CrossReferenceService>();           
            
            #endregion
            
            #region Register SimulationManager

            AddTransient<SimulationManagement.IProjectTargetGenerator, SimulationManagement.ProjectTargetGenerator>();
            #endregion

            #region Register CodeGenerator
            
            AddTransient<CodeGeneration.IBindingScriptGeneratorFactory, CodeGeneration.BindingScriptGeneratorFactory>();
            AddTransient<CodeGeneration.ICodeGeneratorFactory, CodeGeneration.CodeGeneratorFactory>();
            AddTransient<CodeGeneration.IComponentCodeGeneratorFactory, CodeGeneration.ComponentCodeGeneratorFactory>();
            AddTransient<CodeGeneration.ICodeGenerator, CodeGeneration.ProjectCodeGenerator>();

            #endregion
            
            
            #region Register ScreenManager
            
            AddSingleton<ScreenDesign.IThemeService, ScreenDesign.ThemeService>();
            
            #endregion
            
            #region Register ResourceSubsystem
            AddSingleton<IResourceManager, DomainLayerResourceManager>();
            #endregion

            #region Register DownloadManager

            AddSingleton<DownloadManagement.IDownloadService, Modules.DownloadManagement.DownloadService>();
            AddSingleton<IVersionLicenseState, VersionLicenseState>();
            // The target validation asks the same licence state.
            AddSingleton<ValidationSystem.ITargetLicenseValidator, ValidationSystem.ITargetLicenseValidator>(sp => (ValidationSystem.ITargetLicenseValidator)sp.GetService<IVersionLicenseState>());
            
            #endregion
            
            #region Register ServiceFactories
            
            AddSingleton<IServiceFactory, ServiceFactory>();
            // Both binding-service factory interfaces forward to whatever IBindingServiceFactory
            // resolves to. Callers asking for either generic factory therefore share that one
            // singleton.
            AddSingleton<IServiceFactory<BindingSystem.IBindingService>, IServiceFactory<BindingSystem.IBindingService>>(sp => (IServiceFactory<BindingSystem.IBindingService>)sp.GetService<BindingSystem.IBindingServiceFactory>());
            AddSingleton<IServiceFactory<BindingSystem.IBindingServiceInternal>, IServiceFactory<BindingSystem.IBindingServiceInternal>>(sp => (IServiceFactory<BindingSystem.IBindingServiceInternal>)sp.GetService<BindingSystem.IBindingServiceFactory>());
            AddSingleton<IServiceFactory<ConverterManagement.IConverterService>, ConverterManagement.ConverterServiceFactory>();
            AddSingleton<IServiceFactory<LanguageManagement.ILanguageService>, LanguageManagement.LanguageServiceFactory>();
            AddSingleton<IServiceFactory<VariableManagement.IVariableService>, VariableManagement.VariableServiceFactory>();
            AddSingleton<IServiceFactory<SystemArchitecture.IDriverService>, SystemArchitecture.DriverServiceFactory>();
            AddSingleton<IServiceFactory<VariableManagement.ILocalVariableService>, VariableManagement.LocalVariableServiceFactory>();
            AddSingleton<IServiceFactory<VariableManagement.IScanRateService>, VariableManagement.ScanRateServiceFactory>();
            AddSingleton<IServiceFactory<AccessoryManagement.IAccessoryService>, AccessoryManagement.AccessoryServiceFactory>();
            AddSingleton<IServiceFactory<UserManagement.IUserManagementService>, UserManagement.UserManagementServiceFactory>();
            AddSingleton<IServiceFactory<ScreenDesign.IScreenService>, ScreenDesign.ScreenServiceFactory>();
            // The screen-service factory is reachable both as IScreenServiceFactory and as the
            // generic IServiceFactory. This lambda casts the generic registration so that the two
            // interfaces share one instance.
            AddSingleton<ScreenDesign.IScreenServiceFactory, ScreenDesign.IScreenServiceFactory>(sp => (ScreenDesign.IScreenServiceFactory)sp.GetService<IServiceFactory<ScreenDesign.IScreenService>>());
            AddSingleton<IServiceFactory<SimulationManagement.ISimulationService>, SimulationManagement.SimulationServiceFactory>();
            // Unlike the neighbouring forwards, this one uses GetRequiredService. A missing script
            // block factory registration therefore surfaces as an InvalidOperationException from
            // the container rather than a null being cast.
            AddSingleton<IServiceFactory<Scripting.IScriptService>, IServiceFactory<Scripting.IScriptService>>(provider => (IServiceFactory<Scripting.IScriptService>)provider.GetRequiredService<Scripting.IScriptBlockServiceFactory>());
            
            #endregion

            #region Register Miscellaneous
            
            AddSingleton<TargetManagement.ITargetService, TargetManagement.TargetService>();
            AddSingleton<DataLoggingManagement.ILoggingService, DataLoggingManagement.LoggingService>();
            AddSingleton<DataLoggingManagement.ILoggingService, DataLoggingManagement.LoggingService>();
            AddSingleton<AlarmManagement.IAlarmService, AlarmManagement.AlarmService>();
            AddTransient<IServiceDependencies, ServiceDependencies>();
            AddTransient<IPatchFactory, PatchFactory>();
            AddTransient<SystemArchitecture.ITargetProvider, TargetManagement.TargetProvider>();
            AddSingleton<TargetManagement.IAppConfiguration, TargetManagement.AppConfiguration>();
            AddSingleton<TargetManagement.ISupportedTargetProvider, TargetManagement.SupportedTargetProvider>();
            AddSingleton<CrossReferenceManagement.ICrossReferenceService, CrossReferenceManagement.CrossReferenceService>();
            AddTransient<CrossReferenceManagement.ICrossReferenceSearcher<BindingSystem.BindingSearchInfo>, CrossReferenceManagement.BindingSearcher>();
            AddTransient<CrossReferenceManagement.ICrossReferenceSearcher<CrossReferenceManagement.NonBindingSearchInfo>, CrossReferenceManagement.NonBindingSearcher>();
            AddTransient<CrossReferenceManagement.ICrossReferenceReplacer<BindingSystem.BindingReplaceInfo>, CrossReferenceManagement.BindingReplacer>();
            AddTransient<CrossReferenceManagement.ICrossReferenceReplacer<CrossReferenceManagement.NonBindingReplaceInfo>, CrossReferenceManagement.NonBindingReplacer>();
            AddSingleton<Intellisense.IAutoCompletionService, Intellisense.AutoCompletionService>();
            AddSingleton<Intellisense.IAutoCompletionProviders, Intellisense.AutoCompletionProviders>();
            AddSingleton<Scripting.IScriptDefinitionStore, Scripting.ScriptDefinitionStore>();
            AddSingleton<Scripting.IScriptSectionsSerializer, Scripting.ScriptSectionsSerializer>();
            AddSingleton<Scripting.IScriptBlockServiceFactory, Scripting.ScriptBlockServiceFactory>();
            AddSingleton<Scripting.IScriptBlockRepository, Scripting.ScriptBlockRepository>();
            AddTransient<Scripting.IScriptServiceDependencies, Scripting.ScriptServiceDependencies>();

            // Built through CreateBindingListeners so that the listener collection receives the
            // existing singleton repositories and services rather than new instances.
            AddSingleton<BindingSystem.IBindingListeners, BindingSystem.BindingListeners>(CreateBindingListeners);
            AddSingleton<IInMemoryObjectStoreFactory, InMemoryObjectStoreFactory>();
            // Same pattern as the binding listeners: the cached store collection is assembled from
            // already-registered singletons.
            AddSingleton<ICachedDataStores, CachedDataStores>(CreateCachedDataStore);
            // The size calculators are registered under their concrete types. They are resolved by
            // class, and each request creates a new instance.
            AddTransient<TargetManagement.AlarmSizeCalculator, TargetManagement.AlarmSizeCalculator>();
            AddTransient<TargetManagement.DataLoggingSizeCalculator, TargetManagement.DataLoggingSizeCalculator>();
            AddTransient<TargetManagement.OperationLogSizeCalculator, TargetManagement.OperationLogSizeCalculator>();
            AddTransient<TargetManagement.VariableSizeCalculator, TargetManagement.VariableSizeCalculator>();
            
            AddSingleton<TextScripting.ITextScriptService, TextScripting.TextScriptService>();
            AddSingleton<BindingSystem.IBindingTextParser, BindingSystem.BindingTextParser>();
            AddSingleton<ISourceInfoProviderFactory, SourceInfoProviderFactory>();
            
            #endregion
            
            #region Screen

            AddTransient<ScreenDesign.Internals.IScreenDesignStore, ScreenDesign.Internals.ScreenDesignStore>();
            AddSingleton<ScreenDesign.IScreenDesignFactory, ScreenDesign.ScreenDesignFactory>();
            AddSingleton<ScreenDesign.Internals.IMasterScreenModifierFactory, ScreenDesign.Internals.MasterScreenModifierFactory>();
            AddSingleton<ScreenDesign.Internals.IScreenDesignRepository, ScreenDesign.Internals.ScreenDesignRepository>();
            AddSingleton<ScreenDesign.IScreenDesignService, ScreenDesign.ScreenDesignService>();

            #endregion
            
            #region System Architecture

            AddSingleton<ISignatureValidator, SignatureValidator>();
            AddSingleton<SystemArchitecture.IDriverManagerInterface, SystemArchitecture.DriverManagerInterface>();
            AddSingleton<SystemArchitecture.ITargetConfigurationProvider, SystemArchitecture.TargetConfigurationProvider>();
            AddSingleton<IAppEnvService, AppEnvService>();
            // The factory ignores the container argument and goes through CreateInstance on this
            // object. ActivatorUtilities then builds DeviceInfo, filling its constructor
            // parameters from the current provider.
            AddSingleton<SystemArchitecture.IDeviceInfo, SystemArchitecture.DeviceInfo>((_) => CreateInstance<SystemArchitecture.DeviceInfo>());

            #endregion
            
            # region User Management

            AddTransient<UserManagement.IUserExporter, UserManagement.UserExporter>();

            #endregion
            
            #region CodeGeneration

            AddSingleton<ILuaCompilerService, CodeGeneration.LuaCompilerService>();
            #endregion
        }

        /// <summary>
        /// Gathers five registered services into one BindingListeners object, in the order script
        /// block repository, screen design repository, in-memory object store factory, alarm
        /// service, logging service. Each explicit cast throws InvalidCastException if the resolved
        /// implementation does not implement IBindingListener. The object store factory needs no
        /// cast because its interface already converts to IBindingListener.
        /// </summary>
        private static BindingSystem.BindingListeners CreateBindingListeners(IServiceProvider provider)
        {
            return new BindingSystem.BindingListeners(new BindingSystem.IBindingListener[]
            {
                (BindingSystem.IBindingListener)provider.GetRequiredService<Scripting.IScriptBlockRepository>(),
                (BindingSystem.IBindingListener)provider.GetRequiredService<ScreenDesign.Internals.IScreenDesignRepository>(),
                provider.GetRequiredService<IInMemoryObjectStoreFactory>(),
                (BindingSystem.IBindingListener)provider.GetRequiredService<AlarmManagement.IAlarmService>(),
                (BindingSystem.IBindingListener)provider.GetRequiredService<DataLoggingManagement.ILoggingService>()
            });
        }

        /// <summary>
        /// Gathers the script block repository, screen design repository, bindings cache and
        /// in-memory object store factory into one CachedDataStores. The first two are cast to
        /// ICachedDataStore and fail with InvalidCastException if their implementations do not
        /// implement it. The last two interfaces already convert implicitly.
        /// </summary>
        private static CachedDataStores CreateCachedDataStore(IServiceProvider provider)
        {
            return new CachedDataStores(new ICachedDataStore[]
            {
                (ICachedDataStore)provider.GetRequiredService<Scripting.IScriptBlockRepository>(),
                (ICachedDataStore)provider.GetRequiredService<ScreenDesign.Internals.IScreenDesignRepository>(),
                provider.GetRequiredService<BindingSystem.IBindingsCache>(),
                provider.GetRequiredService<IInMemoryObjectStoreFactory>()
            });
        }

        /// <summary>
        /// All Add overloads follow the same steps under SyncLock: remove the old descriptor, add
        /// the new one, mark the provider dirty, and return this so that calls can be chained.
        /// </summary>
        public IDomainServiceProvider AddTransient(Type serviceType, Type implementationType)
        {
            lock (SyncLock)
            {
                // Removing first keeps one descriptor per service type. Otherwise the container
                // would resolve the last one added, while GetServices would return every one of
                // them.
                RemoveDescriptor(serviceType);

                _serviceDescriptors.AddTransient(serviceType, implementationType);
                //rebuild the provider
                _isDirty = true;
                return this;
            }
        }

        /// <summary>
        /// Transient means the rebuilt provider creates a new TImplementation on every resolution.
        /// </summary>
        public IDomainServiceProvider AddTransient<TService, TImplementation>() 
            where TService : class
            where TImplementation : class, TService
        {
            lock (SyncLock)
            {
                RemoveDescriptor(typeof(TService));

                _serviceDescriptors.AddTransient<TService, TImplementation>();
                _isDirty = true;
                return this;
            }
        }

        public IDomainServiceProvider AddTransient<TService, TImplementation>(Func<IServiceProvider, TImplementation> implementationFactory) 
            where TService : class
            where TImplementation : class, TService
        {
            // Checked before taking the lock, so a null factory leaves the existing registration
            // and the dirty flag untouched.
            if(implementationFactory == null)
                throw new ArgumentNullException(nameof(implementationFactory));
            
            lock (SyncLock)
            {
                RemoveDescriptor(typeof(TService));

                _serviceDescriptors.AddTransient<TService, TImplementation>(implementationFactory);
                _isDirty = true;
                return this;
            }
        }
        
        /// <summary>
        /// Linear scan that counts how many descriptors come before the first one with a matching
        /// service type, then removes that entry. With descriptors [A, B, C] and serviceType B, the
        /// index stops at 1 and B is removed. For a type D that is absent, the index reaches 3,
        /// which equals Count, and nothing is removed. Only the first match is removed, which is
        /// enough while every Add goes through this method. Callers must hold SyncLock.
        /// </summary>
        private void RemoveDescriptor(Type serviceType)
        {
            int index = 0;
            
            foreach (var descriptor in _serviceDescriptors)
            {
                if (descriptor.ServiceType == serviceType)
                    break;
                ++index;
            }

            // No matching descriptor was found, so the collection stays as it is.
            if (index == _serviceDescriptors.Count)
                return;
            _serviceDescriptors.RemoveAt(index);
        }
        
        public IDomainServiceProvider AddSingleton(Type serviceType, Type implementationType)
        {
            lock (SyncLock)
            {
                RemoveDescriptor(serviceType);
                _serviceDescriptors.AddSingleton(serviceType, implementationType);
                _isDirty = true;
                return this;
            }
        }

        /// <summary>
        /// The given object is returned as-is for every resolution. Because the container did not
        /// create it, the container does not dispose it when the provider is disposed.
        /// </summary>
        public IDomainServiceProvider AddSingleton(Type serviceType, object implementationInstance)
        {
            lock (SyncLock)
            {
                RemoveDescriptor(serviceType);
                _serviceDescriptors.AddSingleton(serviceType, implementationInstance);
                _isDirty = true;
                return this;
            }
        }

        public IDomainServiceProvider AddSingleton<TService, TImplementation>() 
            where TService : class
            where TImplementation : class, TService
        {
            lock (SyncLock)
            {
                RemoveDescriptor(typeof(TService));

                _serviceDescriptors.AddSingleton<TService, TImplementation>();
                _isDirty = true;
                return this;
            }
        }
        
        /// <summary>
        /// The service type comes from the generic argument, so the instance is registered under
        /// TService even if its runtime type is more specific.
        /// </summary>
        public IDomainServiceProvider AddSingleton<TService>(TService implementationInstance) where TService : class
        {
            lock (SyncLock)
            {
                RemoveDescriptor(typeof(TService));

                _serviceDescriptors.AddSingleton(implementationInstance);
                _isDirty = true;
                return this;
            }
        }

        public IDomainServiceProvider AddSingleton<TService, TImplementation>(Func<IServiceProvider, TImplementation> implementationFactory) 
            where TService : class
            where TImplementation : class, TService
        {
            if(implementationFactory == null)
                throw new ArgumentNullException(nameof(implementationFactory));
            
            lock (SyncLock)
            {
                RemoveDescriptor(typeof(TService));

                _serviceDescriptors.AddSingleton<TService, TImplementation>(implementationFactory);
                _isDirty = true;
                return this;
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when nothing is registered for TService.
        /// GetOptionalService is the variant that returns null instead. Either lookup may first
        /// rebuild the provider if a registration changed since the last build.
        /// </summary>
        public TService GetService<TService>()
        {
            return ServiceProvider.GetRequiredService<TService>();
        }
        
        public object GetService(Type serviceType)
        {
            return ServiceProvider.GetRequiredService(serviceType);
        }

        /// <summary>
        /// ActivatorUtilities constructs TService even when it is not registered itself. It matches
        /// the given args to constructor parameters by type and resolves the remaining parameters
        /// from the current provider. The result is not tracked by the container, and a fresh
        /// object is built on each call.
        /// </summary>
        public TService CreateInstance<TService>(params object[] args)
        {
            return ActivatorUtilities.CreateInstance<TService>(ServiceProvider, args);
        }

        public object CreateInstance(Type type, params object[] args)
        {
            return ActivatorUtilities.CreateInstance(ServiceProvider, type, args);
        }

        /// <summary>
        /// Lazily builds the provider, again with double-checked locking on the volatile _isDirty
        /// flag. After any Add, the next access builds a new provider from the full descriptor set.
        /// The previous provider is replaced without being disposed, and the new one creates its
        /// own singleton instances. Singletons resolved before a later Add are therefore not the
        /// same objects resolved afterwards.
        /// </summary>
        private ServiceProvider ServiceProvider
        {
            get
            {
                // Fast path with no lock when no registration changed since the last build.
                if (!_isDirty)
                    return _serviceProvider;
                
                lock (SyncLock)
                {
                    // Another thread may have finished the rebuild while this one waited for
                    // SyncLock.
                    if (!_isDirty)
                        return _serviceProvider;
                    
                    // Built inside the lock so that no Add can modify the collection while the
                    // provider is being constructed from it.
                    _serviceProvider = _serviceDescriptors.BuildServiceProvider();
                    _isDirty = false;
                    return _serviceProvider;
                }
            }
        }

        /// <summary>
        /// Returns default, which is null for reference types, instead of throwing when TService is
        /// not registered.
        /// </summary>
        public TService GetOptionalService<TService>()
        {
            return ServiceProvider.GetService<TService>();
        }

        public object GetOptionalService(Type serviceType)
        {
            return ServiceProvider.GetService(serviceType);
        }

        /// <summary>
        /// Because each service type keeps a single descriptor here, this normally yields at most
        /// one item per registered type, or an empty sequence when the type was never registered.
        /// </summary>
        public System.Collections.Generic.IEnumerable<TService> GetServices<TService>()
        {
            return ServiceProvider.GetServices<TService>();
        }

        /// <summary>
        /// Disposes the built provider, which also disposes the disposable singletons and scoped
        /// services it created. It then discards every registration and leaves an empty provider in
        /// place. Services must be registered again, for example through RegisterServices, before
        /// lookups succeed. If no provider was ever built, nothing is disposed and the
        /// registrations are kept.
        /// </summary>
        public void DisposeServiceProvider()
        {
            // Nothing has been built yet, so the pending registrations are left for the first
            // lookup to build from.
            if (_serviceProvider == null)
                return;
            
            _serviceProvider.Dispose();
            // After this reset, every GetService call throws until new registrations are added.
            // Any Add sets _isDirty again, so the next lookup rebuilds from the new descriptors.
            _serviceDescriptors = new ServiceCollection();
            
            // build it so we don't have to initialize when new project is loaded
            _serviceProvider = _serviceDescriptors.BuildServiceProvider();
        }
    }
}
