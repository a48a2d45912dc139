#region Using Directives

using System;

#endregion

namespace Elravo.Reporting.XmlContentExport
{
    /// <summary>
    /// Attribute for the registering a class for exporting by the XML export parser.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ExportClassAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExportClassAttribute"/> class.
        /// </summary>
        /// <param name="aExportClassType">Type of the class to be exported by the XML Export parcelapp.</param>
        public ExportClassAttribute(Type aExportClassType)
        {
            ExportClassType = aExportClassType;
            // By default the export name is the short class name. The ExportName named argument
            // overrides it, as in FeatureOverrideConverter.
            ExportName = aExportClassType.Name;
            // Types marked Exportable = false still get a converter, but PreConversion never
            // registers them as nodes.
            Exportable = true;
            SortOrder = 0;
        }

        /// <summary>
        /// Gets or sets the type of the export class.
        /// </summary>
        /// <value>The type of the export class.</value>
        public Type ExportClassType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ExportClassAttribute"/> is exportable'
        /// </summary>
        /// <value>True if this exports should be exported.</value>
        public bool Exportable { get; set; }

        /// <summary>
        /// Gets or sets the name of the export.
        /// </summary>
        /// <value>The name of the export.</value>
        public string ExportName { get; set; }

        /// <summary>
        /// Gets or sets the sort order when exportin multiple entities. Lower sort orders are exported first.
        /// </summary>
        /// <value>The sort order.</value>
        public int SortOrder { get; set; }
    }
}
