/*
 * Callbacks for a context being activated and then deactivated.
 */
namespace LandeRel.Common.Infrastructure
{
    public interface INavigationAwareContext
    {
        void OnContextActivated();

        void OnContextDeactivated();
    }
}
