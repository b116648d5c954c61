/*
 * Image recognition entry response listing URLs for posting predictions, checking availability and
 * reading the version.
 */
namespace LandeRel.Common.Models.ImageRecognitionApi
{
    public class HomeDto : BaseDto
    {
        public string ActuatorsPredictionsPostUrl { get; set; }

        public string IsAvailableUrl { get; set; }

        public string VersionUrl { get; set; }
    }
}
