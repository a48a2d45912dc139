using System;
using Elravo.Utils.Qml;

namespace QuataTro.Licensing
{
    /// <summary>
    /// One entry of a license file: &lt;License&gt;&lt;Type Value="Product"/&gt;&lt;Name Guid="..."/&gt;&lt;Expiry Value="ticks"/&gt;&lt;/License&gt;.
    /// Product entries are read as ProductLicense.
    /// </summary>
    public class License
    {
        public Guid Id { get; private set; }

        public LicenseType Type { get; private set; }

        /// <summary>
        /// Expiry in ticks; an entry without Expiry never expires (DateTime.MaxValue).
        /// </summary>
        public long Expiry { get; private set; }

        /// <summary>
        /// Returns null when the entry has no known type or no license Guid.
        /// </summary>
        public static License ParseLicense(QmlElementNode aNode)
        {
            LicenseType lType;
            if (!Enum.TryParse(aNode["Type", "Value"], out lType) || aNode["Name", "Guid"] == null)
            {
                return null;
            }

            License lLicense = lType == LicenseType.Product ? new ProductLicense() : new License();
            lLicense.ParseFromQml(aNode);
            return lLicense;
        }

        public virtual void ParseFromQml(QmlElementNode aRoot)
        {
            Type = (LicenseType)Enum.Parse(typeof(LicenseType), aRoot["Type", "Value"]);
            Id = new Guid(aRoot["Name", "Guid"]);
            string lExpiry = aRoot["Expiry", "Value"];
            Expiry = lExpiry != null ? long.Parse(lExpiry) : DateTime.MaxValue.Ticks;
        }
    }
}
