/*
 * Spare parts API shapes for product finders: a titled list of finder entries with images, item
 * counts and types, and a separate tree of data items. ProductFinderDataItem nests through
 * Children, and MainProductFinderDataItem is the root node that adds a main title and a base image
 * path.
 */
using Newtonsoft.Json;
using LandeRel.ProductIdentification;
using System.Collections.Generic;

namespace LandeRel.Common.Models.SparePartsApi
{
    public class ProductFinders
    {
        public DataProductFinders Data { get; set; }
    }

    public class DataProductFinders
    {
        public string Title { get; set; }

        public string SubTitle { get; set; }

        public List<ProductFinder> Productfinders { get; set; }
    }

    public sealed class ProductFinder
    {
        public string Title { get; set; }

        public string SubTitle { get; set; }

        public string ImagePath { get; set; }

        public int ItemCount { get; set; }

        public string Type { get; set; }

        public string BaseImagePath { get; set; }
    }

    public sealed class ProductFinderDataItems
    {
        public MainProductFinderDataItem Data { get; set; }
    }

    public sealed class MainProductFinderDataItem : ProductFinderDataItem
    {
        public string MainTitle { get; set; }

        public string BaseImagePath { get; set; }
    }

    public class ProductFinderDataItem
    {
        public string Title { get; set; }

        public string Id { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// Free-form payload decoded by ProductFinderDataItemDataJsonConverter instead of
        /// Json.NET's default dictionary handling.
        /// </summary>
        [JsonConverter(typeof(ProductFinderDataItemDataJsonConverter))]
        public Dictionary<string, object> Data { get; set; }

        public string ChildrenType { get; set; }

        /// <summary>
        /// Child nodes of the same type, so the tree can nest to any depth.
        /// </summary>
        public List<ProductFinderDataItem> Children { get; set; }
    }
}
