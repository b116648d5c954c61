/*
 * Newtonsoft converter for data item values. Writing passes the value straight to the serializer.
 * Reading wraps a token that has no child values in a dictionary under the dataItem key, or else
 * fills a new instance of the requested type, and it turns any failure into null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LandeRel.ProductIdentification
{
    internal sealed class ProductFinderDataItemDataJsonConverter : JsonConverter 
    {
        #region Methods

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }

        /// <summary>
        /// Accepts every type, so which values it handles depends only on where it is attached.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                JToken token = JToken.Load(reader);

                // Example: the JSON string "abc" becomes { dataItem: abc }; an empty object {} is
                // wrapped as well, as the text {}.
                if (!token.HasValues)
                    return new Dictionary<string, object>
                    {
                        { ProductFinderSettings.DataItemDataKey, token.ToString() }
                    };

                // Needs a parameterless constructor on objectType; if there is none, the exception
                // is caught below and null is returned.
                var target = Activator.CreateInstance(objectType);
                serializer.Populate(token.CreateReader(), target);

                return target;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion
    }
}
