/*
 * Enumerates the four build configurations Dev, Test, UiTest and Production.
 */
namespace LandeRel.Common.Infrastructure
{
    public enum BuildConfig
    {
        Dev,
        Test,
        UiTest,
        Production
    }
}
