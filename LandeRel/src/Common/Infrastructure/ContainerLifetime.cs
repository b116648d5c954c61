/*
 * Lifetimes for container registrations; ConfigureLacyService defaults to Singleton.
 */
namespace LandeRel.Common.Infrastructure
{
    public enum ContainerLifetime
    {
        Transient,

        Singleton,
    }
}
