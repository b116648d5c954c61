/*
 * Settings metadata holding a version number, serialized by Json.NET.
 */
using Newtonsoft.Json;

namespace LandeRel.Common.Models.MobileAppsApi
{
    public class MetaJsonData
    {
        [JsonProperty] public long SettingsVersion { get; set; }
    }
}
