/*
 * Handles Hub models in the export. It sets ExportText in its constructor, and its Convert method
 * only checks the model type and writes nothing else.
 */
using Elravo.Models.Story;
using Elravo.ModelFramework.Metadata;
using Elravo.Models.General.ModelCustomization;
using System;
using System.Windows;

namespace Elravo.Reporting.XmlContentExport.Converters
{
    [ExportClass(typeof(Hub))]
    public class HubConverter : ConverterBase
    {
        protected HubConverter()
        {
            this.ExportText = true;
        }

        public override bool Convert(Elravo.ModelFramework.BaseModel aModel, ExportContext aContext)
        {
            var hub = aModel as Hub;
            if (hub == null)
            {
                throw new ArgumentException("aModel is not of type Hub!");
            }

            // Returning true after the type check reports the hub as converted even though no
            // elements are written here.
            return true;
        }
    }
}
