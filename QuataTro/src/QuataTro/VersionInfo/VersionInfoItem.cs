/*
 * Describes one product version entry (product, platform, version number, URLs, fingerprint,
 * length and a custom property bag) and maps it to and from a single VersionInfo QML element that
 * stores each value as an attribute string. CompareTo orders items by product name, then platform,
 * then newest version first. Clone produces an independent copy that includes its own property
 * dictionary.
 */
using System;
using QuataTro.StaticUtils;
using Elravo.Utils.Data;
using Elravo.Utils.Qml;
using Elravo.Utils.StaticUtils;

namespace QuataTro.VersionInfo
{
    public class VersionInfoItem : IQmlSerializable, IQmlDeserializable, IComparable, ICloneable
    {
        public const string TagVersionInfo = "VersionInfo";
        private const string AttrVersionNumber = "VersionNumber";
        private const string AttrProductGuid = "ProductGuid";
        private const string AttrProductName = "ProductName";
        private const string AttrInfoUrl = "InfoUrl";
        private const string AttrDownloadUrl = "DownloadUrl";
        private const string AttrFingerprint = "Fingerprint";
        private const string AttrTypeTechName = "Type";
        private const string AttrTypeDisplayNameSuggestion = "TypeDisplayName";
        private const string AttrPlatformName = "Platform";
        private const string AttrCustomProperties = "CustomProperties";
        private const string AttrLength = "Length";

        public Guid ProductGuid { get; set; }
        public string ProductName { get; set; }
        public string VersionNumber { get; set; }
        public string InfoUrl { get; set; }
        public string DownloadUrl { get; set; }
        public string Fingerprint { get; set; }
        public string TypeTechName { get; set; }
        public string TypeDisplayNameSuggestion { get; set; }
        public string PlatformName { get; set; }
        public long Length { get; set; }
        public PropertyDictionary CustomProperties { get; private set; }

        public VersionInfoItem()
        {
            CustomProperties = new PropertyDictionary();
        }

        public void AddToQml(QmlElementNode aNode)
        {
            // Every property becomes an attribute, and CustomProperties is flattened into one
            // string by DumpToString; ReadFromQml reads the same attribute names back.
            var lNode = new QmlElementNode(TagVersionInfo,

                AttrVersionNumber, VersionNumber,
                AttrProductGuid, ProductGuid.ToString(),
                AttrProductName, ProductName,
                AttrInfoUrl, InfoUrl,
                AttrDownloadUrl, DownloadUrl,
                AttrFingerprint, Fingerprint,
                AttrTypeTechName, TypeTechName,
                AttrTypeDisplayNameSuggestion, TypeDisplayNameSuggestion,
                AttrPlatformName, PlatformName,
                AttrLength, Length.ToString(),
                AttrCustomProperties, CustomProperties.DumpToString()
            );

            aNode.AddNode(lNode);
        }

        public void ReadFromQml(QmlElementNode aNode)
        {
            // Nodes with any other tag are ignored, and the item keeps its current values.
            if (aNode.TagName == TagVersionInfo)
            {
                VersionNumber = aNode.Attributes[AttrVersionNumber, null];
                // A missing attribute falls back to Guid.Empty, while a present but malformed
                // value makes the Guid constructor throw FormatException.
                ProductGuid = new Guid(aNode.Attributes[AttrProductGuid, Guid.Empty.ToString()]);
                ProductName = aNode.Attributes[AttrProductName];
                InfoUrl = aNode.Attributes[AttrInfoUrl, "http://www.talmevia.example"];
                DownloadUrl = aNode.Attributes[AttrDownloadUrl, null];
                Fingerprint = aNode.Attributes[AttrFingerprint];
                Length = aNode.Attributes[AttrLength, 0];
                TypeTechName = aNode.Attributes[AttrTypeTechName];
                // TypeTechName is read first because it is the fallback here, so an element
                // without a display name uses the technical name.
                TypeDisplayNameSuggestion = aNode.Attributes[AttrTypeDisplayNameSuggestion, TypeTechName];
                // Elements written without a platform attribute are read as "x86".
                PlatformName = aNode.Attributes[AttrPlatformName, "x86"];
                CustomProperties.ImportFromString(aNode.Attributes[AttrCustomProperties, string.Empty]);
            }
        }

        public int CompareTo(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return 0;
            }
            var lOther = obj as VersionInfoItem;
            if (lOther == null)
            {
                // This item sorts before null and before any object of another type.
                return -1;
            }

            // A null ProductName on this item (or a null PlatformName when the names tie) throws
            // NullReferenceException; string.CompareTo compares using the current culture.
            int lResult = ProductName.CompareTo(lOther.ProductName);
            if (lResult == 0)
            {
                lResult = PlatformName.CompareTo(lOther.PlatformName);
            }
            if (lResult == 0)
            {
                // The result is negated so higher versions come first: if CompareVersionNumbers
                // reports this version as greater (positive), the result turns negative and this
                // item sorts ahead of the older one.
                lResult = -GeneralUtils.CompareVersionNumbers(
                    StringUtils.ConvertVersionToNumbers(VersionNumber),
                    StringUtils.ConvertVersionToNumbers(lOther.VersionNumber)
                );
            }
            return lResult;
        }

        public object Clone()
        {
            var lNew = new VersionInfoItem();
            // The round trip through DumpToString and ImportFromString gives the clone its own
            // dictionary, so later property changes on either item don't affect the other.
            lNew.CustomProperties.ImportFromString(CustomProperties.DumpToString());
            lNew.ProductGuid = ProductGuid;
            lNew.ProductName = ProductName;
            lNew.VersionNumber = VersionNumber;
            lNew.InfoUrl = InfoUrl;
            lNew.DownloadUrl = DownloadUrl;
            lNew.Fingerprint = Fingerprint;
            lNew.Length = Length;
            lNew.TypeTechName = TypeTechName;
            lNew.TypeDisplayNameSuggestion = TypeDisplayNameSuggestion;
            lNew.PlatformName = PlatformName;
            return lNew;
        }
    }
}
