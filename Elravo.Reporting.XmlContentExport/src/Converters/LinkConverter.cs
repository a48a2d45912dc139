/*
 * Converter registered for Link models: it exports a display name built by LinkHelper and marked
 * non-localizable, then writes the link target as a named model dependency.
 */
using Elravo.Models.General;
using Elravo.Models.Tools;
using Elravo.ModelFramework;
using System;

namespace Elravo.Reporting.XmlContentExport.Converters
{
    [ExportClass(typeof(Link))]
    public class LinkConverter : ConverterBase
    {
        protected LinkConverter() : base()
        {
            ExportDisplayName = true;
            LocalizableDisplayName = false;
            ExportText = true;
        }

        protected override string GetDisplayName(BaseModel aModel)
        {
            return LinkHelper.GetLinkDisplayName(aModel as Link);
        }

        public override bool Convert(BaseModel aModel, ExportContext aContext)
        {
            var lLink = aModel as Link;
            if (lLink == null)
            {
                throw new ArgumentException("aModel is not of type Link");
            }

            // The target is written as a dependency named "Target" rather than as inline content.
            aContext.WriteNamedModelDependency(lLink.Target, "Target");
            
            return true;
        }
    }
}
