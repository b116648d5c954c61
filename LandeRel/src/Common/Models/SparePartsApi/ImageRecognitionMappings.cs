/*
 * Spare parts API response mapping each string key to a list of strings.
 */
using System.Collections.Generic;

namespace LandeRel.Common.Models.SparePartsApi
{
    public sealed class ImageRecognitionMappings
    {
        public Dictionary<string, List<string>> Data { get; set; }
    }
}
