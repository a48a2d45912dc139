// Stand-in for the desktop host application (Elravo.Models.General.ModelCustomization.Tools):
// TraitManager resolves trait and feature chains, validates trait values and owns the built-in
// property templates (the basic traits).

using System;
using System.Collections.Generic;
using Elravo.ModelFramework;
using Elravo.Utils.StaticUtils;

namespace Elravo.Models.General.ModelCustomization.Tools
{
    public class TraitManager
    {
        #region Fields

        private static TraitManager sInstance;
        private readonly Dictionary<Type, TraitTemplate> mBasicTraits = new Dictionary<Type, TraitTemplate>();

        #endregion

        #region Construction

        public static TraitManager Instance
        {
            get { return sInstance ?? (sInstance = new TraitManager()); }
        }

        private TraitManager()
        {
            AddBasicTrait(new BooleanTraitTemplate(), new BooleanTraitValue(), false);
            AddBasicTrait(new NumberTraitTemplate(), new NumberTraitValue(), 0.0);
            AddBasicTrait(new ShortTextTraitTemplate(), new TextTraitValue(), new ElravoMultiLanguageText());
            AddBasicTrait(new EnumTraitTemplate(), new EnumTraitValue(), -1);
            AddBasicTrait(new ReferenceSlotTraitTemplate(), new ReferenceSlotTraitValue(), new ModelDependency());
            AddBasicTrait(new ReferenceStripTraitTemplate(), new ReferenceStripTraitValue(), new ReferenceStripTraitValueModelDependencyCollection());
        }

        private void AddBasicTrait(TraitTemplate aTemplate, TraitValue aOrigin, object aDefaultValue)
        {
            aTemplate.TraitLayer = TraitOverride.TraitLayers.OverrideMetaData;
            aTemplate.BaseTrait = new ModelReference<TraitBase>(aOrigin.Id);
            aTemplate.SetProperty("IsMandatory", false);
            aTemplate.SetProperty("Value", aDefaultValue);
            if (aOrigin is NumberTraitValue)
            {
                aTemplate.SetProperty("DisplayThousandsSeparator", false);
            }
            if (aOrigin is TextTraitValue)
            {
                aTemplate.SetProperty("IsLocalized", true);
                aTemplate.SetProperty("AllowsLinebreaks", false);
            }
            if (aOrigin is EnumTraitValue)
            {
                aTemplate.SetProperty("IsLocalized", true);
            }
            mBasicTraits.Add(aTemplate.GetType(), aTemplate);
        }

        #endregion

        #region Basic traits

        /// <summary>
        /// The built-in property templates every project has.
        /// </summary>
        public HashSet<ModelReference<TraitOverride>> BasicTraitsReferences
        {
            get
            {
                var lRefs = new HashSet<ModelReference<TraitOverride>>();
                foreach (var lTrait in mBasicTraits.Values)
                {
                    lRefs.Add(new ModelReference<TraitOverride>(lTrait.Id));
                }
                return lRefs;
            }
        }

        /// <summary>
        /// The built-in property template of a kind, e.g. NumberTraitTemplate, to base new
        /// properties on.
        /// </summary>
        public TraitTemplate GetBasicTrait<T>() where T : TraitTemplate
        {
            return mBasicTraits[typeof(T)];
        }

        /// <summary>
        /// Marker id that, in a reference trait's AllowedModelTemplates, allows models of the type
        /// without a template.
        /// </summary>
        public static Guid GetUnsetModelTemplateAllowedId(Type aModelType)
        {
            return MakeMarkerId("UnsetModelTemplate:", aModelType);
        }

        /// <summary>
        /// Marker id that, in a reference trait's AllowedModelTemplates, allows models of the type
        /// with any template.
        /// </summary>
        public static Guid GetAllModelTemplatesAllowedId(Type aModelType)
        {
            return MakeMarkerId("AllModelTemplates:", aModelType);
        }

        private static Guid MakeMarkerId(string aKind, Type aModelType)
        {
            return new Guid(CryptoUtils.GetHashAsString(HashType.MD5, aKind + aModelType.FullName));
        }

        #endregion

        #region Resolution

        /// <summary>
        /// The property's metadata of the given type from the nearest layer that has it; a
        /// layer's plain Value stands for every type. default(T) when no layer has the property.
        /// </summary>
        public T GetResolvedMetaData<T>(TraitOverride aTrait, string aPropertyName, TraitOverrideMetaData.MetaDataTypes aType)
        {
            object lValue;
            return TryResolve(aTrait, aPropertyName, aType, false, out lValue) && lValue is T ? (T)lValue : default(T);
        }

        /// <summary>
        /// As GetResolvedMetaData, but only the user's layers count, not the built-in property
        /// templates.
        /// </summary>
        public bool TryToGetResolvedUserMetaData(TraitOverride aTrait, string aPropertyName, TraitOverrideMetaData.MetaDataTypes aType, ref object aValue)
        {
            object lValue;
            if (!TryResolve(aTrait, aPropertyName, aType, true, out lValue))
            {
                return false;
            }
            aValue = lValue;
            return true;
        }

        private static bool TryResolve(TraitOverride aTrait, string aPropertyName, TraitOverrideMetaData.MetaDataTypes aType, bool aUserLayersOnly, out object aValue)
        {
            for (var lTrait = aTrait; lTrait != null; lTrait = lTrait.BaseTrait.Model as TraitOverride)
            {
                if (aUserLayersOnly && lTrait.TraitLayer == TraitOverride.TraitLayers.OverrideMetaData)
                {
                    break;
                }
                TraitOverrideMetaData lMetaData;
                if (lTrait.MetaDatas.TryGetValue(aPropertyName, out lMetaData)
                    && (lMetaData.MetaData.TryGetValue(aType, out aValue) || lMetaData.MetaData.TryGetValue(TraitOverrideMetaData.MetaDataTypes.Value, out aValue)))
                {
                    return true;
                }
            }
            aValue = null;
            return false;
        }

        /// <summary>
        /// The TraitValue at the end of the trait's base chain; its type is the trait's kind.
        /// </summary>
        public TraitValue GetOriginTraitValue(TraitOverride aTrait)
        {
            TraitBase lTrait = aTrait;
            while (lTrait is TraitOverride)
            {
                lTrait = ((TraitOverride)lTrait).BaseTrait.Model;
            }
            return lTrait as TraitValue;
        }

        /// <summary>
        /// The entry an enumeration trait's value (an index into its Definition) selects, or null.
        /// </summary>
        public EnumTraitValueEntry GetEnumValueEntry(TraitOverride aTrait)
        {
            var lDefinition = GetResolvedMetaData<EnumTraitValueDefinition>(aTrait, "Definition", TraitOverrideMetaData.MetaDataTypes.Value);
            object lIndex = GetResolvedMetaData<object>(aTrait, "Value", TraitOverrideMetaData.MetaDataTypes.DefaultValue);
            if (lDefinition == null || !(lIndex is int) || (int)lIndex < 0 || (int)lIndex >= lDefinition.Entries.Count)
            {
                return null;
            }
            return lDefinition.Entries[(int)lIndex];
        }

        /// <summary>
        /// The feature at the end of the feature's base chain, the one the user designed.
        /// </summary>
        public FeatureBase GetHomeFeature(FeatureOverride aFeature)
        {
            FeatureBase lFeature = aFeature;
            while (lFeature is FeatureOverride && ((FeatureOverride)lFeature).BaseFeature.Model != null)
            {
                lFeature = ((FeatureOverride)lFeature).BaseFeature.Model;
            }
            return lFeature;
        }

        /// <summary>
        /// Checks a trait's property against the constraints its layers set: IsMandatory, and
        /// MinValue/MaxValue for numbers.
        /// </summary>
        public List<TraitValidationResult> ValidateTrait(TraitOverride aTrait, string aPropertyName, bool aStopAtFirst)
        {
            var lResults = new List<TraitValidationResult>();
            object lValue = GetResolvedMetaData<object>(aTrait, aPropertyName, TraitOverrideMetaData.MetaDataTypes.DefaultValue);

            bool lMandatory = GetResolvedMetaData<object>(aTrait, "IsMandatory", TraitOverrideMetaData.MetaDataTypes.OverrideValue) as bool? == true;
            var lText = lValue as ElravoMultiLanguageText;
            if (lMandatory && (lValue == null || (lText != null && !lText.HasStrings) || (lValue is int && (int)lValue == -1 && aTrait.IsEnumeration())))
            {
                lResults.Add(new TraitValidationResult { ViolatedPropertyName = "IsMandatory" });
            }

            if (lValue is double)
            {
                object lMin = GetResolvedMetaData<object>(aTrait, "MinValue", TraitOverrideMetaData.MetaDataTypes.OverrideValue);
                object lMax = GetResolvedMetaData<object>(aTrait, "MaxValue", TraitOverrideMetaData.MetaDataTypes.OverrideValue);
                if (lMin is double && (double)lValue < (double)lMin)
                {
                    lResults.Add(new TraitValidationResult { ViolatedPropertyName = "MinValue" });
                }
                if (lMax is double && (double)lValue > (double)lMax)
                {
                    lResults.Add(new TraitValidationResult { ViolatedPropertyName = "MaxValue" });
                }
            }
            return lResults;
        }

        #endregion
    }
}
