#region Using Directives

using System;
using Elravo.Models;
using Elravo.ModelFramework;
using Elravo.Models.General.ModelCustomization;
using Elravo.Utils;
using Elravo.Models.General.ModelCustomization.Tools;
using Elravo.Reporting.XmlContentExport.Aggregators;

#endregion

namespace Elravo.Reporting.XmlContentExport.Converters
{
    /// <summary>
    /// Converter for FeatureOverride model class
    /// </summary>
    [ExportClass(typeof(FeatureOverride), ExportName = "FeatureDefinition")]
    public class FeatureOverrideConverter : FeatureBaseConverter
    {
        /// <summary>
        /// The display name is taken from the home feature of this override, not from the override
        /// itself.
        /// </summary>
        protected override void WriteLocalizeableDisplayName(BusinessModel aModel, ExportContext aContext)
        {
            FeatureOverride lFeatureOverride = aModel as FeatureOverride;
            base.WriteLocalizeableDisplayName(TraitManager.Instance.GetHomeFeature(lFeatureOverride), aContext);
        }
        #region Converting Methods

        /// <summary>
        /// Converts the given model into the context
        /// </summary>
        /// <param name="aModel">Model to convert</param>
        /// <param name="aContext">Active context</param>
        /// <returns>True on success</returns>
        public override bool ConvertBegin(BaseModel aModel, ExportContext aContext)
        {
            FeatureOverride lFeatureOverride = aModel as FeatureOverride;
            if (lFeatureOverride == null)
            {
                throw new ArgumentException("aModel is not of type Feature!");
            }

            // ignore features which have no use in the export
            if (!FeatureAggregator.Instance.ShouldExport(lFeatureOverride))
            {
                // This returns true while writing nothing. Convert and ConvertEnd then run as
                // well, and each repeats this check so that they stay silent too.
                return true;
            }

            // feature definitions should have a BasedOn attribute to indicate the basic settings
            // technically, only the root level feature will lack the entry - everything else should
            // be a sublevel (Mood, ...)
            bool lResult = base.ConvertBegin(aModel, aContext);
            if (lResult)
            {
                // BasedOn is only added once the base has opened the element. It points at the
                // feature's export parent, so a sublevel feature refers to the feature it is based
                // on.
                aContext.AddGuidRefProperty("BasedOn", FeatureAggregator.Instance.GetExportParentId(lFeatureOverride), true);
            }

            return lResult;
        }

        /// <summary>
        /// Writes end of the current node export, but only if properties were written.
        /// </summary>
        /// <param name="aModel">Model to convert</param>
        /// <param name="aContext">Active context</param>
        /// <returns>True on success</returns>
        public override bool ConvertEnd(BaseModel aModel, ExportContext aContext)
        {
            FeatureOverride lFeatureOverride = aModel as FeatureOverride;
            if (lFeatureOverride == null)
            {
                throw new ArgumentException("aModel is not of type Feature!");
            }

            // ignore features which have no use in the export
            if (!FeatureAggregator.Instance.ShouldExport(lFeatureOverride))
            {
                // This check must match the one in ConvertBegin. Otherwise an element would be
                // closed that was never opened.
                return true;
            }

            return base.ConvertEnd(aModel, aContext);
        }

        /// <summary>
        /// Converts the given model into the context
        /// </summary>
        /// <param name="aModel">Model to convert</param>
        /// <param name="aContext">Active context</param>
        /// <returns>True on success</returns>
        public override bool Convert(BaseModel aModel, ExportContext aContext)
        {
            FeatureOverride lFeatureOverride = aModel as FeatureOverride;
            if (lFeatureOverride == null)
            {
                throw new ArgumentException("aModel is not of type FeatureOverride!");
            }

            // ignore features which have no use in the export
            if (!FeatureAggregator.Instance.ShouldExport(lFeatureOverride))
            {
                return true;
            }

            // Written feature information should include technical name of cultured model tree
            // and the references to its traits.
            aContext.WriteString("TechnicalName", lFeatureOverride.GetCmtTechnicalName());

            WriteTraitsRef(lFeatureOverride, aContext);

            return true;
        }
        #endregion
    }
}
