/*
 * Looks up an EAN barcode asynchronously and returns an EanSearchResult.
 */
using System.Threading.Tasks;
using LandeRel.Common.Models;
using PropertyChanged;

namespace LandeRel.Common.Services
{
    public interface IEanSearchService
    {
        Task<EanSearchResult> SearchEan(string ean);
    }
}
