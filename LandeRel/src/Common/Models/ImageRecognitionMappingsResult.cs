/*
 * Result exposing the mapping dictionary taken from an ImageRecognitionMappings response.
 */
using LandeRel.Common.Models.SparePartsApi;
using System.Collections.Generic;

namespace LandeRel.Common.Models
{
    public class ImageRecognitionMappingsResult : BaseResult<ImageRecognitionMappingsResult>
    {
        public ImageRecognitionMappingsResult(ImageRecognitionMappings imageRecognitionMappings)
        {
            Data = imageRecognitionMappings.Data;
        }

        /// <summary>
        /// Used by BaseResult's error factories; Data stays null here, unlike the image recognition
        /// results.
        /// </summary>
        public ImageRecognitionMappingsResult()
        {
        }

        public Dictionary<string, List<string>> Data { get; }
    }
}
