/*
 * Full catalog product record: identifiers and name plus one wrapper per detail section, such as
 * gallery, articles, technical data, delivery scope, accessories, spare parts, documents and
 * videos. Every section is a reference type, so one missing from the response stays null after
 * deserialization.
 */
namespace LandeRel.Common.Models.CatalogApi
{
    public sealed class ProductDefinition
    {
        public string ProductId { get; set; }

        public string Key { get; set; }

        public string Name { get; set; }

        public Gallery Gallery { get; set; }

        public Articles Articles { get; set; }

        public TechnicalDataList TechnicalDataList { get; set; }

        public AdditionalInformation AdditionalInformation { get; set; }

        public ScopeOfDeliveryList ScopeOfDelivery { get; set; }

        public Characteristics Characteristics { get; set; }

        public ApplicationPurposes ApplicationPurposes { get; set; }

        public Accessories Accessories { get; set; }

        public CanBeCombinedWith CanBeCombinedWith { get; set; }

        public SparePartsList SpareParts { get; set; }

        public Documents Documents { get; set; }

        public Videos Videos { get; set; }

        public IntendedUseOverviews IntendedUseOverviews { get; set; }
    }
}
