/*
 * Chooses how a calculator tile opens: as an in-app page or in an external browser.
 */
namespace LandeRel.Common.Infrastructure
{
    public enum ToolType
    {
        App,
        Browser
    }
}
