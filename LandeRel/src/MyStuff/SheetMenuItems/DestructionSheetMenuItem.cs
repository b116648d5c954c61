/*
 * Base for menu entries that delete something, such as bookmark removal.
 */
namespace LandeRel.MyStuff
{
    public abstract class DestructionSheetMenuItem : BaseSheetMenuItem
    {
        protected DestructionSheetMenuItem()
        {
        }
    }
}
