using LandeRel.Common.Models.CatalogApi;

namespace LandeRel.Common.Models
{
    /// <summary>
    /// This class is used as the ApiResult in ProductCatgeory.cs, if we need more info about the Category, we should put it here!
    /// </summary>
    public class CategorySearchResult : BaseResult<CategorySearchResult>
    {
        public CategoryDefinition Category { get; set; }
    }
}
