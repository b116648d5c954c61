/*
 * Shares a link through whatever sharing the implementation provides.
 */
namespace LandeRel.Common.Services
{
    public interface IShareService
    {
        void ShareLink(string link);
    }
}
