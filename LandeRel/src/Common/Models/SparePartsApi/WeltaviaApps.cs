/*
 * Spare parts API list of apps, each with name, description, icon and a dictionary of store URLs
 * keyed by string.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LandeRel.Common.Models.SparePartsApi
{
    public class WeltaviaApps
    {
        public List<WeltaviaApp> Data { get; set; }
    }
    
    public class WeltaviaApp
    {
        public string AppName { get; set; }

        public string Description { get; set; }

        public string Icon { get; set; }

        public Dictionary<string, string> StoreUrl { get; set; }
    }
}
