/*
 * Enumerates image recognition DTO kinds: Home, ServiceVersion and Prediction.
 */
using Newtonsoft.Json;

namespace LandeRel.Common.Models.ImageRecognitionApi
{
    public enum DtoTypeId
    {
        Home,
        ServiceVersion,
        Prediction
    }
}
