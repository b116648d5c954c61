/*
 * Settings payload: version metadata plus raw data bytes, which Json.NET encodes as base64.
 */
using Newtonsoft.Json;

namespace LandeRel.Common.Models.MobileAppsApi
{
    public class SettingsJson
    {
        [JsonProperty]
        public MetaJsonData Meta { get; set; }

        [JsonProperty]
        public byte[] Data { get; set; }
    }
}
