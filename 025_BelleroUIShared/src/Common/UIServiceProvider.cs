/*
 * Forwards registrations and lookups to a Unity container, and each Register method returns the
 * provider so that calls can be chained. The constructor registers the provider itself as
 * IUIServiceProvider, so resolved types can take it as a dependency. LoadConfiguration reads type
 * mappings from an XML file named in the app settings. The static Instance is built on first use
 * of the class, with its own new container.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace Bellero.UI.Shared.Common
{
    /// <summary>
    /// The UI service container over a Unity container. The program's start registers the shell
    /// services in Instance; the editor framework resolves them from there.
    /// </summary>
    public class UIServiceProvider : IUIServiceProvider
    {
        private readonly IUnityContainer _container;

        public UIServiceProvider() : this(new UnityContainer())
        {
        }

        public UIServiceProvider(IUnityContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _container.RegisterInstance<IUIServiceProvider>(this);
        }

        public static IUIServiceProvider Instance { get; } = new UIServiceProvider();

        public IUIServiceProvider Register<TFrom, TTo>() where TTo : TFrom
        {
            _container.RegisterType<TFrom, TTo>();
            return this;
        }

        public IUIServiceProvider Register<T>(Func<object> factoryMethod)
        {
            // No lifetime manager is given, so the factory runs on every resolve and each
            // Resolve<T> gets whatever factoryMethod returns at that moment.
            _container.RegisterFactory<T>(_ => factoryMethod());
            return this;
        }

        public IUIServiceProvider RegisterSingleton<T>()
        {
            _container.RegisterSingleton<T>();
            return this;
        }

        public IUIServiceProvider RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            _container.RegisterSingleton<TFrom, TTo>();
            return this;
        }

        public IUIServiceProvider RegisterSingleton<TFrom, TTo>(string name) where TTo : TFrom
        {
            _container.RegisterSingleton<TFrom, TTo>(name);
            return this;
        }

        public IUIServiceProvider RegisterSingleton<T>(Func<IUIServiceProvider, object> factoryMethod)
        {
            // The container-controlled lifetime runs the factory once, on the first resolve, and
            // keeps the result for the life of the container; the factory receives this provider,
            // not the Unity container.
            _container.RegisterFactory<T>(_ => factoryMethod(this), new ContainerControlledLifetimeManager());
            return this;
        }

        public IUIServiceProvider RegisterInstance<TInterface>(TInterface instance)
        {
            _container.RegisterInstance(instance);
            return this;
        }

        public IUIServiceProvider RegisterInstance<TInterface>(string name, TInterface instance)
        {
            _container.RegisterInstance(name, instance);
            return this;
        }

        public IUIServiceProvider RegisterSingleton<T>(Func<object> factoryMethod)
        {
            _container.RegisterFactory<T>(_ => factoryMethod(), new ContainerControlledLifetimeManager());
            return this;
        }

        public IUIServiceProvider RegisterManySingleton<T>(params Type[] serviceTypes)
        {
            // One instance of T answers for every listed service type.
            _container.RegisterSingleton<T>();
            foreach (var serviceType in serviceTypes)
            {
                // These factories carry no lifetime, yet each returns the container-owned T, so
                // they need no caching of their own; an empty list registers only T.
                _container.RegisterFactory(serviceType, c => c.Resolve<T>());
            }

            return this;
        }

        public T Resolve<T>() => _container.Resolve<T>();

        public T Resolve<T>(string name) => _container.Resolve<T>(name);

        public object Resolve(Type t) => _container.Resolve(t);

        public object Resolve(Type type, string name) => _container.Resolve(type, name);

        /// <summary>
        /// The app setting names a configuration file; each &lt;register type="..." mapTo="..."
        /// name="..."/&gt; element in it (Unity's configuration layout) becomes a registration, a
        /// singleton when it has &lt;lifetime type="singleton"/&gt;. A missing setting or file
        /// registers nothing.
        /// </summary>
        public IUIServiceProvider LoadConfiguration(string configurationFileMapSettingName)
        {
            var path = ConfigurationManager.AppSettings[configurationFileMapSettingName];
            if (string.IsNullOrEmpty(path))
            {
                return this;
            }

            if (!Path.IsPathRooted(path))
            {
                // A relative path is taken from the application's base directory, not the current
                // working directory, e.g. "unity.config" becomes that file in the base directory.
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
            }

            if (!File.Exists(path))
            {
                return this;
            }

            foreach (var register in XDocument.Load(path).Descendants().Where(e => e.Name.LocalName == "register"))
            {
                // With throwOnError set to true, an unknown type name fails the whole load;
                // registrations made by earlier elements stay in place.
                var from = Type.GetType((string)register.Attribute("type"), true);
                var mapTo = (string)register.Attribute("mapTo");
                // Without mapTo, the type is registered onto itself.
                var to = mapTo == null ? from : Type.GetType(mapTo, true);
                // A missing name attribute gives null, which registers the default, unnamed
                // mapping.
                var name = (string)register.Attribute("name");
                // Only a lifetime child whose type is "singleton", in any letter case, counts; any
                // other lifetime, or none, gives a transient registration.
                var isSingleton = register.Elements().Any(e => e.Name.LocalName == "lifetime" &&
                    string.Equals((string)e.Attribute("type"), "singleton", StringComparison.OrdinalIgnoreCase));
                ITypeLifetimeManager lifetime = isSingleton ? new ContainerControlledLifetimeManager() : new TransientLifetimeManager();
                _container.RegisterType(from, to, name, lifetime, Array.Empty<InjectionMember>());
            }

            return this;
        }
    }
}
