/*
 * The contract for a service container. Types can be registered by mapping, by factory, as
 * singletons (optionally named) or as ready-made instances, and resolved generically, by Type, or
 * by name. Every registration method returns the provider, so calls can be chained.
 * LoadConfiguration takes the name of a configuration file-map setting.
 */
using System;

namespace Bellero.UI.Shared.Common
{
    public interface IUIServiceProvider
    {
        /// <summary>
        /// The constraint means only types assignable to TFrom can be mapped to it.
        /// </summary>
        IUIServiceProvider Register<TFrom, TTo>() where TTo : TFrom;

        IUIServiceProvider Register<T>(Func<object> factoryMethod);

        IUIServiceProvider RegisterSingleton<T>();

        IUIServiceProvider RegisterSingleton<TFrom, TTo>() where TTo : TFrom;

        IUIServiceProvider RegisterSingleton<TFrom, TTo>(string name) where TTo : TFrom;

        IUIServiceProvider RegisterSingleton<T>(Func<IUIServiceProvider, object> factoryMethod);

        IUIServiceProvider RegisterInstance<TInterface>(TInterface instance);
        IUIServiceProvider RegisterInstance<TInterface>(string name, TInterface instance);

        IUIServiceProvider RegisterSingleton<T>(Func<object> factoryMethod);

        IUIServiceProvider RegisterManySingleton<T>(params Type[] serviceTypes);

        T Resolve<T>();

        T Resolve<T>(string name);

        object Resolve(Type t);

        object Resolve(Type type, string name);

        IUIServiceProvider LoadConfiguration(string configurationFileMapSettingName);
    }
}
