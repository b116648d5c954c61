using System;
using System.Diagnostics.CodeAnalysis;

namespace LandeRel.Common.Infrastructure
{
    /// <summary>
    /// Interface for a self implemented IoC container.
    /// </summary>
    public interface IContainer
    {
        TServiceInterface GetService<TServiceInterface>();

        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        void ConfigureService<TServiceInterface>(TServiceInterface serviceInstance);

        /// <summary>
        /// The factory runs on the first GetService call. With the default Singleton lifetime, that
        /// first result is kept.
        /// </summary>
        void ConfigureLacyService<TServiceInterface>
            (Func<TServiceInterface> valueFactory, ContainerLifetime containerLifetime = ContainerLifetime.Singleton);

        /// <summary>
        /// Resets all Services which are injected with a Lazy Value Factory.The new Value will be received after calling GetService.
        /// Typically used for unit testing.
        /// </summary>
        /// <typeparam name="TServiceInterface">Service type</typeparam>
        void RestLacyServiceWithNoValue<TServiceInterface>();
    }
}
