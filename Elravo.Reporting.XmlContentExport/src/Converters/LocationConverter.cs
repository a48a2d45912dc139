#region Using Directives

using System;
using Elravo.Localization;
using Elravo.ModelFramework;
using Elravo.Models;
using Elravo.Models.Parcel;
using Elravo.Models.Project;
using Elravo.Models.Worlds;
using Elravo.Utils;
using Elravo.Utils.Aspects;
using Elravo.Utils.StaticTools;
using Color = Elravo.Utils.Color;
using Utils = Elravo.Models.Utils;


#endregion

namespace Elravo.Reporting.XmlContentExport.Converters
{
    /// <summary>
    /// Converter for Location model class
    /// </summary>
    [ExportClass(typeof(Location))]
    public class LocationConverter : ConverterBase
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="LocationConverter"/> class.
        /// </summary>
        protected LocationConverter()
        {
            // Locations are exported with their text.
            ExportText = true;
        }

        #endregion

        #region Methodes

        /// <summary>
        /// Converts the given model into the context
        /// </summary>
        /// <param name="aModel">Model to convert</param>
        /// <param name="aContext">Active context</param>
        /// <returns>True on success</returns>
        public override bool Convert(BaseModel aModel, ExportContext aContext)
        {
            Location lLocation = aModel as Location;
            if (lLocation == null)
            {
                throw new ArgumentException("aModel must be of type Location!");
            }

            // The background image and its size are written only when the dependency check passes.
            // Otherwise all three values are omitted together.
            if (aContext.CheckModelDependency(lLocation.BackgroundImageAsset))
            {
                aContext.WriteNamedModelDependency(lLocation.BackgroundImageAsset, "BackgroundImage");
                // Width and height are only meaningful together with the image, so they stay
                // inside the same check.
                aContext.WriteNumber("BackgroundWidth", lLocation.BackgroundWidth);
                aContext.WriteNumber("BackgroundHeight", lLocation.BackgroundHeight);
            }

            return true;
        }

        #endregion
    }
}
