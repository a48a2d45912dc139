/*
 * Converter registered for Asset models: it writes the preview image, file name, a relative asset
 * path and the original source into the export context, with text export switched on.
 */
using System;
using Elravo.Models.Assets;
using Elravo.Models.Assets.Tools;
using Elravo.ModelFramework;

namespace Elravo.Reporting.XmlContentExport.Converters
{
    [ExportClass (typeof (Asset))]
    public class AssetConverter : ConverterBase
    {
        protected AssetConverter ()
        {
            ExportText = true;
        }

        #region Converter implementation

        public override bool Convert(BaseModel aModel, ExportContext aContext)
        {
            var lAsset = aModel as Asset;
            if (lAsset == null)
            {
                // Any other model type throws instead of returning false.
                throw new InvalidOperationException("aModel must be of type Elravo.Models.Assets.Asset.");
            }
            aContext.WritePreviewImage(lAsset);
            aContext.WriteString("AssetFilename", lAsset.AssetFilename);
            // A subdirectory of "Images" gives "Assets\Images\", always with a trailing backslash.
            aContext.WriteString("AssetPath", String.Format("{0}\\{1}\\", "Assets", lAsset.GetSubdir()));
            aContext.WriteString("OriginalSource", lAsset.OriginalSource);
            return true;
        }

        #endregion
    }
}
