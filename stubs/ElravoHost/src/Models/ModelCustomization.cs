// Stand-in for the desktop host application (Elravo.Models.General.ModelCustomization): features
// and traits (the host's properties), layered by base references.
//
// A trait layer points at its base through BaseTrait; the chain ends in the origin TraitValue
// that gives the trait its kind. Built-in property templates (layer OverrideMetaData, created by
// TraitManager) sit on the origin value; feature blueprints' traits (OverrideForAllFlows) on a
// property template; a template's feature traits (OverrideForCurrentFlow when they change
// something, Template when they only pass the base on) on a blueprint trait; an object's traits
// (Value) on a template's trait. Each layer keeps its properties as metadata; TraitManager
// resolves a property through the chain, the nearest layer first.

using System;
using System.Collections;
using System.Collections.Generic;
using Elravo.ModelFramework;
using Elravo.Models.General.ModelCustomization.Tools;

namespace Elravo.Models.General.ModelCustomization
{
    /// <summary>
    /// Whether a property reaches exports (metadata "ExportPolicy").
    /// </summary>
    public enum TraitExportPolicies
    {
        Export,
        DontExport
    }

    public class TraitBase : BusinessModel
    {
        public virtual bool IsExportable()
        {
            return true;
        }
    }

    public class TraitOverride : TraitBase
    {
        /// <summary>
        /// The plug-in reads the layers under three sets of names; the names of one layer share
        /// its value. Ordered from the base: template, metadata, all flows, current flow, value.
        /// </summary>
        public enum TraitLayers
        {
            Template = 0,
            Unknown = Template,
            OverrideMetaData = 1,
            Manage = OverrideMetaData,
            Basic = OverrideMetaData,
            OverrideForAllFlows = 2,
            Project = OverrideForAllFlows,
            Type = OverrideForAllFlows,
            OverrideForCurrentFlow = 3,
            Export = OverrideForCurrentFlow,
            Subtype = OverrideForCurrentFlow,
            Value = 4,
            Instance = Value
        }

        public TraitOverride()
        {
            BaseTrait = new ModelReference<TraitBase>(Guid.Empty);
            MetaDatas = new Dictionary<string, TraitOverrideMetaData>();
        }

        public ModelReference<TraitBase> BaseTrait { get; set; }

        public TraitLayers TraitLayer { get; set; }

        public IDictionary<string, TraitOverrideMetaData> MetaDatas { get; private set; }

        public ElravoMultiLanguageText DisplayNameMultiLanguageText { get; set; }

        /// <summary>
        /// This layer sets a property: the value stands for every metadata type and marks the
        /// property as overridden here.
        /// </summary>
        public void SetProperty(string aPropertyName, object aValue)
        {
            TraitOverrideMetaData lMetaData;
            if (!MetaDatas.TryGetValue(aPropertyName, out lMetaData))
            {
                lMetaData = new TraitOverrideMetaData { PropertyName = aPropertyName, Parent = this };
                MetaDatas.Add(aPropertyName, lMetaData);
            }
            lMetaData.MetaData[TraitOverrideMetaData.MetaDataTypes.Value] = aValue;
            lMetaData.MetaData[TraitOverrideMetaData.MetaDataTypes.OverrideValue] = aValue;
        }

        public override bool IsExportable()
        {
            object lPolicy = TraitManager.Instance.GetResolvedMetaData<object>(this, "ExportPolicy", TraitOverrideMetaData.MetaDataTypes.OverrideValue);
            return !(lPolicy is TraitExportPolicies) || (TraitExportPolicies)lPolicy != TraitExportPolicies.DontExport;
        }

        public bool IsEnumeration()
        {
            return TraitManager.Instance.GetOriginTraitValue(this) is EnumTraitValue;
        }

        public bool IsReferenceTrait()
        {
            var lOrigin = TraitManager.Instance.GetOriginTraitValue(this);
            return lOrigin is ReferenceSlotTraitValue || lOrigin is ReferenceStripTraitValue;
        }

        public bool IsLocalizable()
        {
            return (TraitManager.Instance.GetResolvedMetaData<object>(this, "IsLocalized", TraitOverrideMetaData.MetaDataTypes.OverrideValue) as bool?) == true;
        }

        /// <summary>
        /// The technical name of the nearest layer that has one.
        /// </summary>
        public string GetCmtTechnicalName()
        {
            for (var lTrait = this; lTrait != null; lTrait = lTrait.BaseTrait.Model as TraitOverride)
            {
                if (!string.IsNullOrEmpty(lTrait.TechnicalName))
                {
                    return lTrait.TechnicalName;
                }
            }
            return null;
        }
    }

    public class TraitTemplate : TraitOverride
    {
    }

    public class BooleanTraitTemplate : TraitTemplate
    {
    }

    public class EnumTraitTemplate : TraitTemplate
    {
    }

    public class NumberTraitTemplate : TraitTemplate
    {
    }

    public class MediumTextTraitTemplate : TraitTemplate
    {
    }

    public class ShortTextTraitTemplate : TraitTemplate
    {
    }

    public class LargeTextTraitTemplate : TraitTemplate
    {
    }

    public class ReferenceSlotTraitTemplate : TraitTemplate
    {
    }

    public class ReferenceStripTraitTemplate : TraitTemplate
    {
    }

    /// <summary>
    /// The origin of a trait chain; its type is the trait's kind.
    /// </summary>
    public class TraitValue : TraitBase
    {
    }

    public class BooleanTraitValue : TraitValue
    {
    }

    public class NumberTraitValue : TraitValue
    {
    }

    public class TextTraitValue : TraitValue
    {
    }

    public class EnumTraitValue : TraitValue
    {
    }

    public class ReferenceSlotTraitValue : TraitValue
    {
    }

    public class ReferenceStripTraitValue : TraitValue
    {
    }

    /// <summary>
    /// One property of a trait layer, its values by metadata type.
    /// </summary>
    public class TraitOverrideMetaData : BaseModel
    {
        public enum MetaDataTypes
        {
            Value,
            OverrideValue,
            DefaultValue,
            MemberValue
        }

        public TraitOverrideMetaData()
        {
            MetaData = new Dictionary<MetaDataTypes, object>();
        }

        public string PropertyName { get; set; }

        public Dictionary<MetaDataTypes, object> MetaData { get; private set; }
    }

    public class TraitValidationResult
    {
        public string ViolatedPropertyName { get; set; }
    }

    public class FeatureBase : BusinessModel
    {
        private readonly List<TraitOverride> mTraits = new List<TraitOverride>();

        public IEnumerable<TraitOverride> Traits { get { return mTraits; } }

        public T AddTrait<T>(T aTrait) where T : TraitOverride
        {
            aTrait.Parent = this;
            mTraits.Add(aTrait);
            return aTrait;
        }

        /// <summary>
        /// A feature's technical name is a customisation name (GetCmtTechnicalName), not an object
        /// technical name.
        /// </summary>
        public override bool HasTechnicalName()
        {
            return false;
        }
    }

    public class FeatureOverride : FeatureBase
    {
        public enum FeatureLayers
        {
            Template,
            FeatureOverriden,
            FeatureClone,
            Blueprint
        }

        public FeatureOverride()
        {
            BaseFeature = new ModelReference<FeatureBase>(Guid.Empty);
        }

        public FeatureLayers FeatureLayer { get; set; }

        public ModelReference<FeatureBase> BaseFeature { get; set; }

        /// <summary>
        /// The technical name of the nearest layer that has one.
        /// </summary>
        public string GetCmtTechnicalName()
        {
            for (FeatureBase lFeature = this; lFeature != null; lFeature = (lFeature as FeatureOverride) == null ? null : ((FeatureOverride)lFeature).BaseFeature.Model)
            {
                if (!string.IsNullOrEmpty(lFeature.TechnicalName))
                {
                    return lFeature.TechnicalName;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// A feature as designed in the template design; the root of feature chains.
    /// </summary>
    public class FeatureBlueprint : FeatureBase, IDiagramItem
    {
        public string ExternalId { get; set; }

        public long ShortId { get; set; }
    }

    /// <summary>
    /// The features of a customisable model and the template they came from.
    /// </summary>
    public class FeatureStorage : HierarchicalModel
    {
        public FeatureStorage()
        {
            OriginTemplate = new ModelReference<ModelTemplate>(Guid.Empty);
            Features = new List<FeatureOverride>();
        }

        public ModelReference<ModelTemplate> OriginTemplate { get; set; }

        public List<FeatureOverride> Features { get; private set; }

        public FeatureOverride AddFeature(FeatureOverride aFeature)
        {
            aFeature.Parent = this;
            Features.Add(aFeature);
            return aFeature;
        }
    }

    public interface ICustomizableModel
    {
        FeatureStorage FeatureStorage { get; }
    }

    public class EnumTraitValueDefinition : BaseModel
    {
        public EnumTraitValueDefinition()
        {
            Entries = new List<EnumTraitValueEntry>();
        }

        public List<EnumTraitValueEntry> Entries { get; private set; }
    }

    /// <summary>
    /// One choice of an enumeration trait; a trait's value is the index of its entry.
    /// </summary>
    public class EnumTraitValueEntry : BusinessModel
    {
        public int Value { get; set; }
    }

    public class ReferenceStripTraitValueModelDependencyCollection : BaseModel
    {
        private readonly ArrayList mModelDependencies = new ArrayList();

        public ICollection ModelDependencies { get { return mModelDependencies; } }
    }

    public class BasicTraitsGroup : HierarchicalModel
    {
    }

    public class MainCharacterTraitsGroup : HierarchicalModel
    {
    }

    public class SupportingCharacterTraitsGroup : HierarchicalModel
    {
    }

    public class EntityTraitLocalizedString : BaseModel
    {
    }

    public class EntityTraitString : BaseModel
    {
    }
}
