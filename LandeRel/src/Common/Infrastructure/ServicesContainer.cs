using System;
using System.Collections.Generic;

namespace LandeRel.Common.Infrastructure
{
    /// <summary>
    /// Plain IoC container: one registration per service type; an unregistered type resolves to
    /// the default value (null for interfaces).
    /// </summary>
    public sealed class ServicesContainer : IContainer
    {
        private readonly Dictionary<Type, Func<object>> mResolvers = new Dictionary<Type, Func<object>>();
        private readonly Dictionary<Type, Func<object>> mLazySingletonFactories = new Dictionary<Type, Func<object>>();

        /// <summary>
        /// Returns the registered instance, the lazily created singleton, or a new transient value.
        /// The factory runs outside the lock, so it may resolve other services.
        /// </summary>
        public TServiceInterface GetService<TServiceInterface>()
        {
            Func<object> resolver;
            lock (mResolvers)
            {
                if (!mResolvers.TryGetValue(typeof(TServiceInterface), out resolver))
                {
                    return default(TServiceInterface);
                }
            }

            return (TServiceInterface)resolver();
        }

        /// <summary>
        /// Registers a ready instance, replacing any earlier registration of the type.
        /// </summary>
        public void ConfigureService<TServiceInterface>(TServiceInterface serviceInstance)
        {
            lock (mResolvers)
            {
                mLazySingletonFactories.Remove(typeof(TServiceInterface));
                mResolvers[typeof(TServiceInterface)] = () => serviceInstance;
            }
        }

        /// <summary>
        /// Singleton: the factory runs on the first GetService and its result is kept.
        /// Transient: the factory runs on every GetService.
        /// </summary>
        public void ConfigureLacyService<TServiceInterface>(Func<TServiceInterface> valueFactory,
            ContainerLifetime containerLifetime = ContainerLifetime.Singleton)
        {
            Func<object> factory = () => valueFactory();
            lock (mResolvers)
            {
                if (containerLifetime == ContainerLifetime.Singleton)
                {
                    mLazySingletonFactories[typeof(TServiceInterface)] = factory;
                    mResolvers[typeof(TServiceInterface)] = CreateSingletonResolver(factory);
                }
                else
                {
                    mLazySingletonFactories.Remove(typeof(TServiceInterface));
                    mResolvers[typeof(TServiceInterface)] = factory;
                }
            }
        }

        /// <summary>
        /// Drops the value of a lazy singleton, so the next GetService runs its factory again.
        /// </summary>
        public void RestLacyServiceWithNoValue<TServiceInterface>()
        {
            lock (mResolvers)
            {
                if (mLazySingletonFactories.TryGetValue(typeof(TServiceInterface), out var factory))
                {
                    mResolvers[typeof(TServiceInterface)] = CreateSingletonResolver(factory);
                }
            }
        }

        private static Func<object> CreateSingletonResolver(Func<object> factory)
        {
            var lazy = new Lazy<object>(factory);
            return () => lazy.Value;
        }
    }
}
