/*
 * Runs free-text searches, with an optional result limit and offset for paging, and searches by
 * article number.
 */
using System.Threading.Tasks;
using LandeRel.Common.Models;
using PropertyChanged;

namespace LandeRel.Common.Services
{
    public interface ITextSearchService
    {
        Task<TextSearchResult> Search(string searchTerm, int? limit, int? offset);
        Task<TextSearchResult> SearchByArticleNumber(string articleNumber);
    }
}
