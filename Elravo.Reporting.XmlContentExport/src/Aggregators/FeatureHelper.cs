/*
 * Finds the Id an override feature is based on for export by walking its base chain. The trait
 * overrides of each overridden layer decide where the walk stops, and checking them also registers
 * each trait with TraitAggregator.
 */
using System;
using Elravo.ModelFramework;
using Elravo.Models.General.ModelCustomization;
using Elravo.Models.General.ModelCustomization.Tools;
namespace Elravo.Reporting.XmlContentExport.Aggregators {
	public static class FeatureHelper {
		public static Guid GetBaseId( FeatureOverride aFeature ) {
			FeatureBase featureBase = aFeature;
			while ( featureBase != null ) {
				FeatureOverride currentFeature = featureBase as FeatureOverride;
				if ( currentFeature == null ) {
					return featureBase.Id;
				}
				switch ( currentFeature.FeatureLayer ) {
					case FeatureOverride.FeatureLayers.Template:
						break;
					case FeatureOverride.FeatureLayers.FeatureOverriden:
						if ( currentFeature.OverridesAnyTrait() ) {
							return featureBase.Id;
						}
						break;
					default:
						// Any other layer, FeatureClone included, throws
						// InvalidOperationException.
						throw new InvalidOperationException();
				}
				featureBase = currentFeature.BaseFeature.Model;
			}
			return Guid.Empty;
		}

		public static bool OverridesAnyTrait( this FeatureOverride aFeature ) {
			foreach ( TraitOverride traitOverride in aFeature.Traits )
			{
				TraitAggregator.Instance.Add(traitOverride);
				if ( !traitOverride.IsExportable() )
				{
				    continue;
				}
				Guid id = TraitAggregator.Instance.GetExportId( traitOverride );
				if ( id != Guid.Empty )
				{
                    if (id == traitOverride.Id)
					{
						return true;
					}
					var baseTrait = ModelRepository.Instance.GetModel<TraitOverride>( id );
					if (!baseTrait.IsExportable())
					{
					    return true;
					}
				}

			}
			return false;
		}
	}
}
