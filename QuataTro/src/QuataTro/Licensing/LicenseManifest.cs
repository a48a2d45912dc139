/*
 * Holds a decrypted license: key strings, licensee data, a property bag and the parsed licenses,
 * built from a QML document with Content/Global, Content/Licensee and Content/Licenses/License
 * nodes. Two process-wide slots, PrimaryManifest and SecondaryManifest, hold the active manifests,
 * and assigning either one calls the static Changed handler. Callers query a manifest through
 * ProductLicense and HasLicense.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elravo.Utils.Data;
using Elravo.Utils.Qml;

namespace QuataTro.Licensing
{
    public class LicenseManifest
    {
        public static readonly object ManifestLock = new object();

        public string Key { get; set; }

        public string BindingKey { get; set; }

        public LicenseeInfo Licensee { get; private set; }

        public List<License> Licenses { get; private set; }

        private static LicenseManifest sPrimaryManifest;
        private static LicenseManifest sSecondaryManifest;

        /// <summary>
        /// Properties of the license. This property bag is rather intended for vendors to 
        /// store additional information (i.e. Product Guid) inside the file.
        /// </summary>
        public PropertyDictionary Properties { get; private set; }

        /// <summary>
        /// This is a public static delegate field, not an event, so any caller can replace or clear
        /// the whole handler list. Both setters invoke it with the newly assigned manifest
        /// (possibly null) as sender, so a handler can't tell from the arguments which slot
        /// changed.
        /// </summary>
        public static EventHandler Changed;

        public static LicenseManifest PrimaryManifest
        {
            get
            {
                return sPrimaryManifest;
            }
            set
            {
                // Changed fires on every assignment, even when the same manifest is assigned
                // again.
                sPrimaryManifest = value;
                if (Changed != null)
                {
                    Changed(sPrimaryManifest, EventArgs.Empty);
                }
            }
        }

        public static LicenseManifest SecondaryManifest
        {
            get
            {
                return sSecondaryManifest;
            }
            set
            {
                sSecondaryManifest = value;
                if (Changed != null)
                {
                    Changed(sSecondaryManifest, EventArgs.Empty);
                }
            }
        }

        public ProductLicense ProductLicense
        {
            get
            {
                // Returns the first ProductLicense in list order, or null when none was parsed.
                return Licenses.OfType<ProductLicense>().FirstOrDefault();
            }
        }

        public LicenseManifest()
        {
            this.Licenses = new List<License>();

            this.Licensee = new LicenseeInfo();
        }

        public LicenseManifest(QmlDocument aDoc)
            : this()
        {
            var lNode = aDoc.DocumentElement.SelectSingleNode("/Content/Global");

            this.Key = lNode["Key", "Value"];
            this.BindingKey = lNode["BindingKey", "Value"];

            // Properties is only created by this constructor; a manifest from the parameterless
            // constructor keeps it null.
            this.Properties = new PropertyDictionary();
            QmlElementNode lPropertiesNode = lNode["Properties"];
            if (lPropertiesNode != null)
            {
                this.Properties.ImportFromString(lPropertiesNode.InnerText);
            }
            
            this.Licensee.ParseFromQml(aDoc.DocumentElement.SelectSingleNode("/Content/Licensee"));

            QmlNodeList lLicenseList = aDoc.DocumentElement.SelectNodes("/Content/Licenses/License");
            foreach (QmlElementNode lNode2 in lLicenseList)
            {
                if (lNode2.TagName == "License")
                {
                    License lLicense = License.ParseLicense(lNode2);
                    // ParseLicense may return null for an entry, and such entries are dropped
                    // instead of stopping the load.
                    if (lLicense != null)
                    {
                        this.Licenses.Add(lLicense);
                    }
                }
            }
        }

        public bool HasLicense(Guid aRequiredLicense)
        {
            // Linear scan by Id; an empty list yields false, and with duplicate Ids the first
            // match already returns true.
            foreach (License lLicense in Licenses)
            {
                if (lLicense.Id == aRequiredLicense)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
