/*
 * Result wrapping a HomeDto; the parameterless constructor, which BaseResult's error factories
 * call, sets an empty HomeDto instead of null.
 */
namespace LandeRel.Common.Models.ImageRecognitionApi
{
    public class HomeResult : BaseResult<HomeResult>
    {
        public HomeResult(HomeDto homeDto)
        {
            Data = homeDto;
        }

        public HomeResult()
        {
            Data = new HomeDto();
        }

        public HomeDto Data { get; }
    }
}
