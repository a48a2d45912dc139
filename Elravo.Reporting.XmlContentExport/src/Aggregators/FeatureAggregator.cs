/*
 * Keeps one shared map from feature Id to FeatureProxy for an export, and answers per feature
 * whether it is exported and under which Id and parent Id. Prepare must run for an override
 * feature before ShouldExport or GetExportParentId use it, because both index the map directly and
 * throw KeyNotFoundException for unknown Ids. Instance is created on first access and shared, and
 * Reset empties the map between exports.
 */
using System;
using System.Collections.Generic;
using Elravo.ModelFramework;
using Elravo.Models.General.ModelCustomization;
namespace Elravo.Reporting.XmlContentExport.Aggregators {
	public class FeatureAggregator : Aggregator<FeatureOverride> {
		private readonly Dictionary<Guid, FeatureProxy> mFeatures = new Dictionary<Guid, FeatureProxy>();
		private static FeatureAggregator sInstance;
		public static FeatureAggregator Instance { get { return sInstance ?? ( sInstance = new FeatureAggregator() ); } }
		public override void Add( FeatureOverride aFeature ) {
			if ( aFeature == null ) {
				return;
			}

			if ( mFeatures.ContainsKey( aFeature.Id ) ) {
				return;
			}

			// The base chain is registered first. The recursion stops at a base that is not a
			// FeatureOverride, because the as cast gives null, or at one that is already mapped.
			Add( aFeature.BaseFeature.Model as FeatureOverride );
			mFeatures.Add( aFeature.Id, new FeatureProxy( aFeature ) );
		}

		public override bool Contains( FeatureOverride aValue ) {
			return mFeatures.ContainsKey( aValue.Id );
		}

		public FeatureProxy GetAt( Guid aIndex ) {
			return mFeatures[aIndex];
		}

		public Guid GetExportParentId( FeatureBase aFeature ) {
			Guid id = Guid.Empty;
			FeatureOverride of = aFeature as FeatureOverride;
			if ( of != null ) {
				// Starts from the proxy's export parent and resolves it. A result equal to the
				// feature's own Id is reported as no parent.
				id = ResolveId( mFeatures[aFeature.Id].ExportParentId );
			}
			if ( id == aFeature.Id ) {
				return Guid.Empty;
			}
			return id;
		}

		private Guid ResolveId( Guid aId ) {
			Guid id = aId;
			// Follows substitutes and export parents until a mapped, exported proxy gives its
			// ExportId. An Id not in the map is returned unchanged, and a proxy with neither link
			// yields Guid.Empty.
			while ( id != Guid.Empty ) {
				FeatureProxy proxy;
				if ( mFeatures.TryGetValue( id, out proxy ) ) {
					if ( proxy.ShouldExport ) {
						return proxy.ExportId;
					}
					if ( proxy.HasSubstitute ) {
						id = proxy.ExportId;
						continue;
					}
					if ( proxy.HasExportParent ) {
						id = proxy.ExportParentId;
						continue;
					}
					id = Guid.Empty;
				}
				else {
					return id;
				}
			}
			return id;
		}

		public Guid GetExportId( FeatureBase aFeature ) {
			FeatureOverride of = aFeature as FeatureOverride;
			if ( of != null ) {
				switch ( of.FeatureLayer ) {
					case FeatureOverride.FeatureLayers.FeatureClone:
						return aFeature.Id;
					case FeatureOverride.FeatureLayers.FeatureOverriden:
						return ResolveId( aFeature.Id );
					case FeatureOverride.FeatureLayers.Template:
						// Templates resolve through their base feature instead of themselves.
						return ResolveId( ( ( FeatureOverride ) aFeature ).BaseFeature.Guid );
					default:
						throw new ArgumentOutOfRangeException();
				}
			}

			return Guid.Empty;
		}

		public void Prepare( FeatureBase aFeature ) {
			if ( aFeature is FeatureOverride ) {
				Add( aFeature as FeatureOverride );
			}

			if ( aFeature is FeatureBlueprint ) {
				// Dictionary.Add throws ArgumentException if this Id is already mapped.
				mFeatures.Add( aFeature.Id, new FeatureProxy( aFeature ) );
			}
		}

		public bool ShouldExport( FeatureBase aFeature ) {
			FeatureOverride of = aFeature as FeatureOverride;
			if ( of != null ) {
				switch ( of.FeatureLayer ) {
					case FeatureOverride.FeatureLayers.FeatureClone:
						return true;
					case FeatureOverride.FeatureLayers.FeatureOverriden:
						return mFeatures[aFeature.Id].ShouldExport;
					case FeatureOverride.FeatureLayers.Template:
						return false;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			FeatureBlueprint blueprint = aFeature as FeatureBlueprint;
			if ( blueprint != null ) {
				return true;
			}
			return false;
		}

		public void Reset() {
			mFeatures.Clear();
		}
	}
}
