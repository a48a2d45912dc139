#region Using Directives

using System;
using Elravo.Models;
using Elravo.Models.Story;
using Elravo.ModelFramework;
using Elravo.Models.Parcel;

using Elravo.Models.Project;
using Elravo.Utils;

#endregion

namespace Elravo.Reporting.XmlContentExport.Converters
{
    /// <summary>
    /// Converter for Fragment model class
    /// </summary>
    [ExportClass(typeof(FlowFragment))]
    public class FlowFragmentConverter : ConverterBase
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="FlowFragmentConverter"/> class.
        /// </summary>
        protected FlowFragmentConverter()
        {
            // Fragments are exported with their text, and Convert adds no further fields.
            ExportText = true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Converts the given model into the context
        /// </summary>
        /// <param name="aModel">Model to convert</param>
        /// <param name="aContext">Active context</param>
        /// <returns>True on success</returns>
        public override bool Convert(BaseModel aModel, ExportContext aContext)
        {
            FlowFragment lFragModel = aModel as FlowFragment;
            if (lFragModel == null)
            {
                // A wrong model type throws instead of writing nothing silently.
                throw new ArgumentException("aModel is not of type FlowFragment!");
            }

            return true;
        }

        #endregion
    }
}
