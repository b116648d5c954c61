/*
 * Shared image recognition response fields: type id parsed from its enum name, creation time and
 * this resource's URL.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace LandeRel.Common.Models.ImageRecognitionApi
{
    public class BaseDto
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public DtoTypeId DtoTypeId { get; set; }

        public DateTime DtoCreatedDate { get; set; }

        public string ThisUrl { get; set; }
    }
}
