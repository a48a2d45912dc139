/*
 * Converts feature models. FeatureBaseConverter's PrepareConvert registers each trait of a feature
 * with the context as an additional object and prepares the traits and the feature with
 * TraitAggregator and FeatureAggregator; WriteTraitsRef later writes references using the ids
 * those aggregators return. FeatureBlueprintConverter writes a "FeatureDefinition" section only
 * when FeatureAggregator says the blueprint should be exported, and otherwise returns true from
 * each step without writing.
 */
using System.Linq;
using Elravo.Models.General.ModelCustomization;
using Elravo.Models.General.ModelCustomization.Tools;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Utils;
using Elravo.Reporting.XmlContentExport.Aggregators;

namespace Elravo.Reporting.XmlContentExport.Converters
{
	public class FeatureBaseConverter : ConverterBase
	{
		public override void Clear()
		{
			// nothing to clear
		}

		/// <summary>
		/// Throws for models that are not FeatureBase. Traits are registered and prepared before
		/// the feature itself.
		/// </summary>
		public override void PrepareConvert(BaseModel aModel, ExportContext aContext)
		{
			FeatureBase feature = aModel as FeatureBase;
			if (feature == null)
				throw new System.ArgumentException("aModel is not of type Feature!");

			foreach (TraitOverride trait in feature.Traits)
			{
				aContext.RegisterAdditionalObject(trait);

				TraitAggregator.Instance.Prepare(trait);
			}


			FeatureAggregator.Instance.Prepare(feature);
		}

		protected void WriteTraitsRef(FeatureBase aFeature, ExportContext aContext)
		{
			aContext.Begin("PropertyDefinitions");
			// Only exportable traits are referenced, and Count equals the number of references
			// written.
			var traits = aFeature.Traits.Where(t => t.IsExportable()).ToList();
			aContext.AddProperty("Count", traits.Count);
			foreach (TraitOverride trait in traits)
			{
				var guid = TraitAggregator.Instance.GetExportId(trait);
				aContext.Begin("PropertyDefinitionRef");
				aContext.AddGuidRefProperty("GuidRef", guid);
				aContext.End();
			}
			aContext.End();
		}
	}

	[ExportClass(typeof(FeatureBlueprint), ExportName = "FeatureDefinition")]
	public class FeatureBlueprintConverter : FeatureBaseConverter
	{
		public override bool ConvertBegin(Elravo.ModelFramework.BaseModel aModel, ExportContext aContext)
		{
			FeatureBlueprint feature = aModel as FeatureBlueprint;
			if (feature == null)
				throw new System.ArgumentException("aModel is not of type Feature!");

			if (!FeatureAggregator.Instance.ShouldExport(feature))
				return true;

			// Makes base.ConvertBegin skip ExternalId/ShortId; Convert writes them after
			// TechnicalName instead.
			ExportAdditionalIds = false;


			return base.ConvertBegin(aModel, aContext);
		}

		public override bool ConvertEnd(Elravo.ModelFramework.BaseModel aModel, ExportContext aContext)
		{
			FeatureBlueprint feature = aModel as FeatureBlueprint;
			if (feature == null)
				throw new System.ArgumentException("aModel is not of type Feature!");

			if (!FeatureAggregator.Instance.ShouldExport(feature))
				return true;

			return base.ConvertEnd(aModel, aContext);
		}


		public override bool Convert(Elravo.ModelFramework.BaseModel aModel, ExportContext aContext)
		{
			FeatureBlueprint feature = aModel as FeatureBlueprint;
			if (feature == null)
				throw new System.ArgumentException("aModel is not of type FeatureBlueprint!");

			// Skipped blueprints return true here as in ConvertBegin and ConvertEnd, so nothing is
			// written for them at any step.
			if (!FeatureAggregator.Instance.ShouldExport(feature))
				return true;

			// needed for compatibility with version before 1.3.2
			aContext.WriteString("TechnicalName", feature.TechnicalName);


			aContext.WriteString("ExternalId", ((IDiagramItem) aModel).ExternalId);
			aContext.WriteString("ShortId", ModelHelper.GetFormattedShortId((IDiagramItem) aModel));

			WriteTraitsRef(feature, aContext);

			return true;
		}
	}
}
