/*
 * Holds the string names shared across the product finder: child step types, spare part and URA
 * type names, finder types, and the keys used to read values from a data item's Data dictionary.
 */
namespace LandeRel.ProductIdentification
{
    public static class ProductFinderSettings
    {
        /// <summary>
        /// These are static fields rather than constants, so unlike the const members below they
        /// cannot serve as case labels or attribute arguments.
        /// </summary>
        public static string ChildrenTypePaNumber = "PANumber";
        public static string ChildrenTypeProtectionPlate = "ProtectionPlate";
        public static string ChildrenTypeSiphonBell = "SiphonBell";
        public static string ChildrenTypeRetrofitSet = "RetrofitSet";
        public static string ChildrenTypeAgeGroup = "AgeGroup";
        public static string ChildrenTypeToiletTank = "ToiletTank";
        public static string ChildrenTypeImbue = "Imbue";
        public static string ChildrenTypeInnerLife = "InnerLife";
        public static string ChildrenTypeLink = "Link";

        /// <summary>
        /// Holds the same text as SparePartType below, which is the one
        /// ProductFinderSparePartViewModel passes on.
        /// </summary>
        public static string TypeSparePart = "SparePart";
        
        /// <summary>
        /// Same text as UraType.
        /// </summary>
        internal static string TypeUra = "URA";
        internal const string SparePartType = "SparePart";
        internal const string UraType = "URA";

        public const string CisternFinderType = "cisterns";
        public const string UrinalControlFinderType = "urinals";

        /// <summary>
        /// Keys keep the data's exact casing: Year, ImbueSizeText and Deep start upper-case, and
        /// the others start lower-case.
        /// </summary>
        internal const string GraphicDataKey = "graphic";
        public const string DescriptionDataKey = "description";
        public const string ImagesDataKey = "images";
        internal const string ImageDataKey = "image";
        public const string NameDataKey = "name";
        public const string PaNumberDataKey = "paNumber";
        public const string YearDataKey = "Year";
        public const string ImbueSizeTextDataKey = "ImbueSizeText";
        /// <summary>
        /// Key under which the JSON converter stores a value that has no child tokens.
        /// </summary>
        public const string DataItemDataKey = "dataItem";
        internal const string ActuatorPlateIdDataKey = "actuatorPlateId";
        internal const string IsActuatorPlateSparePartDataKey = "isActuatorPlateSparePart";
        internal const string ActuatorPlateNameDataKey = "actuatorPlateName";
        internal const string ActuatorPlateNrDataKey = "actuatorPlateNr";
        internal const string ActuatorPlateImageDataKey = "actuatorPlateImage";
        internal const string IsSparePartDataKey = "isSparePart";
        internal const string NrDataKey = "nr";
        public const string IdDataKey = "id";
        public const string HeightDataKey = "height";
        public const string DeepDataKey = "Deep";
    }
}
