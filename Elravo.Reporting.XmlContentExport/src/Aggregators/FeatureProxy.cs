/*
 * Wraps one feature (a blueprint or an override) with the ids that the export needs: its own id,
 * its parent's id, and the id of the feature that is exported in its place. A feature is exported
 * under its own id only when that base id equals its own id. The parent that is exported is found
 * at read time by walking up the parent chain through FeatureAggregator.Instance, so the proxies
 * of ancestors must already be registered there for these lookups to succeed.
 */
using System;
using Elravo.Models.General.ModelCustomization;

namespace Elravo.Reporting.XmlContentExport.Aggregators
{
    [System.Diagnostics.DebuggerDisplay("Id: {Id} - ExId:{ExportId} - Overrides:{Overrides} - Layer:{Layer} - ForExport:{ShouldExport}")]
    public class FeatureProxy
    {
        public FeatureBase Feature { get; private set; }
        public FeatureOverride.FeatureLayers Layer { get; private set; }
        public Guid BaseId { get; internal set; }
        public Guid Id { get; private set; }
        public Guid ParentId { get; private set; }

        // refined export id, that is the last group id defined or the feature id itself, because it is the last group.
        public Guid ExportId { get { return BaseId; } }

        /// <summary>
        /// Walks up from the direct parent and returns the ExportId of the first ancestor that
        /// exports itself. It returns Guid.Empty when the feature has no parent or when the chain
        /// ends (GetAt yields null) without finding one.
        /// </summary>
        public Guid ExportParentId
        {
            get
            {
                if (this.ParentId == Guid.Empty)
                {
                    return Guid.Empty;
                }

                for (var proxy = FeatureAggregator.Instance.GetAt(ParentId); proxy != null; proxy = FeatureAggregator.Instance.GetAt(proxy.ParentId))
                {
                    if (proxy.ShouldExport)
                    {
                        return proxy.ExportId;
                    }
                }
                return System.Guid.Empty;
            }
        }
        public bool Overrides { get; private set; }

        public bool IsOverride { get { return Feature is FeatureOverride; } }

        public bool IsBlueprint { get { return Feature is FeatureBlueprint; } }

        /// <summary>
        /// A blueprint always has BaseId equal to Id, so it qualifies whenever its id is non-empty.
        /// An override qualifies only when GetBaseId resolved to the override itself.
        /// </summary>
        public bool ShouldExport { get { return ExportId != Guid.Empty && ExportId == this.Id; } }

        public bool HasSubstitute { get { return ExportId != Guid.Empty && ExportId != this.Id; } }

        /// <summary>
        /// True only when the nearest exported ancestor is the direct parent. HasParentSubstitute
        /// covers the case where a more distant ancestor stands in for it.
        /// </summary>
        public bool HasExportParent { get { return ExportParentId != Guid.Empty && ExportParentId == ParentId; } }

        public bool HasParentSubstitute { get { return ExportParentId != Guid.Empty && ExportParentId != ParentId; } }

        /// <summary>
        /// Any FeatureBase that is neither an override nor a blueprint is rejected with
        /// InvalidOperationException.
        /// </summary>
        public FeatureProxy(FeatureBase aFeature)
        {
            if (aFeature is FeatureOverride)
            {
                InitFeatureOverride(aFeature as FeatureOverride);
            }
            else if (aFeature is FeatureBlueprint)
            {
                InitFeatureBlueprint(aFeature as FeatureBlueprint);
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        private void InitFeatureBlueprint(FeatureBlueprint aBlueprint)
        {
            this.Feature = aBlueprint;
            this.Layer = FeatureOverride.FeatureLayers.Blueprint;
            this.BaseId = aBlueprint.Id;
            this.Id = aBlueprint.Id;
            // Blueprints are roots, so they have no parent and override nothing.
            this.ParentId = Guid.Empty;
            this.Overrides = false;
        }

        private void InitFeatureOverride(FeatureOverride aFeature)
        {
            this.Feature = aFeature;
            this.Layer = aFeature.FeatureLayer;
            // BaseId is the id under which this override is exported; ShouldExport compares it
            // against Id.
            this.BaseId = FeatureHelper.GetBaseId(aFeature);
            this.Id = aFeature.Id;
            this.ParentId = aFeature.BaseFeature.Guid;
            this.Overrides = FeatureHelper.OverridesAnyTrait(aFeature);
        }
    }
}
