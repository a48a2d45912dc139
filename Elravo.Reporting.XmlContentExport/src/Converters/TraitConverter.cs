/*
 * Exports trait overrides and the listed trait template types as property-definition elements. The
 * shared TraitAggregator decides which traits are exported and supplies their ids, parent ids and
 * property sets. PrepareConvert hands each trait to the aggregator. ConvertBegin opens an element
 * named after the trait's origin value kind, and Convert writes the properties, including allowed
 * object types for reference traits. ConvertEnd closes the element through the base class. All
 * three phases skip traits the aggregator rejects, so every opened element is also closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elravo.Models.General;
using Elravo.Models.General.ModelCustomization;
using Elravo.Models.General.ModelCustomization.Tools;
using Elravo.ModelFramework;
using Elravo.Reporting.XmlContentExport.Aggregators;
using QuataTro.StaticUtils;
using Elravo.Utils.Data;
using Elravo.Utils.StaticUtils;

namespace Elravo.Reporting.XmlContentExport.Converters
{
    [ExportClass(typeof(BooleanTraitTemplate), ExportName = "BooleanPropertyTemplate", SortOrder = -1000)]
    [ExportClass(typeof(EnumTraitTemplate),    ExportName = "EnumPropertyTemplate",    SortOrder = -1000)]
    [ExportClass(typeof(NumberTraitTemplate),  ExportName = "NumberPropertyTemplate",  SortOrder = -1000)]
    [ExportClass(typeof(MediumTextTraitTemplate), ExportName = "MediumTextPropertyTemplate", SortOrder = -1000)]
    [ExportClass(typeof(ShortTextTraitTemplate), ExportName = "ShortTextPropertyTemplate", SortOrder = -1000)]
    [ExportClass(typeof(LargeTextTraitTemplate), ExportName = "LargeTextPropertyTemplate", SortOrder = -1000)]
    [ExportClass(typeof(ReferenceSlotTraitTemplate), ExportName = "ReferenceSlotPropertyTemplate", SortOrder = -1000)]
    [ExportClass(typeof(ReferenceStripTraitTemplate), ExportName = "ReferenceStripPropertyTemplate", SortOrder = -1000)]
    [ExportClass(typeof(TraitOverride))]
    public class TraitConverter : ConverterBase
    {
        /// <summary>
        /// Set in ConvertBegin for each trait: the text trait's own flag, false for other traits.
        /// </summary>
        private bool mIsLocalizable = false;
        /// <summary>
        /// Set only while Convert runs; the remap and write helpers read it, so they rely on being
        /// called from inside Convert.
        /// </summary>
        protected TraitOverride CurrentTraitOverride { get; private set; }

        /// <summary>
        /// Called by the registry once per ExportClass attribute, so each instance is bound to one
        /// exported type.
        /// </summary>
        private TraitConverter(ExportClassAttribute aBoundAttribute)
            : base(aBoundAttribute)
        {

        }

        /// <summary>
        /// For enumeration traits, the "Value" number is replaced by the value of the enum entry
        /// TraitManager resolves, keeping the raw number when no entry is found; every other number
        /// passes through.
        /// </summary>
        protected virtual Object RemapNumber(string aName, Object aValue)
        {
            if (CurrentTraitOverride.IsEnumeration())
            {
                if (aName == "Value")
                {
                    var traitValueEntry = TraitManager.Instance.GetEnumValueEntry(CurrentTraitOverride);
                    return traitValueEntry == null ? aValue : traitValueEntry.Value;
                }
                return aValue;
            }
            return aValue;
        }

        protected virtual String RemapPropertyName(string aName)
        {
            // Enumeration traits export "Definition" under the name "Values"; every other name
            // goes through TraitHelper.MapPropertyName.
            return CurrentTraitOverride.IsEnumeration() ? aName == "Definition" ? "Values" : TraitHelper.MapPropertyName(aName) : TraitHelper.MapPropertyName(aName);
        }

        protected virtual bool IsPropertyExportable(string aPropertyName)
        {
            // Enumeration traits additionally exclude "Value"; all traits drop what TraitHelper
            // marks as a skipped template property.
            return CurrentTraitOverride.IsEnumeration() ? aPropertyName != "Value" && !TraitHelper.SkipTemplateProperty(aPropertyName) : !TraitHelper.SkipTemplateProperty(aPropertyName);
        }

        protected void WriteProperty(KeyValuePair<string, object> aMetaData, ExportContext aContext)
        {
                var value = aMetaData.Value;
                WriteMetaData(aMetaData.Key, aContext, value);
        }

        private void WriteMetaData (string aMetaData, ExportContext aContext, Object aValue)
        {
            // The name is remapped before the type dispatch, and a null value writes nothing at
            // all.
            var propName = RemapPropertyName(aMetaData);
            if (aValue != null)
            {
                if (aValue is Boolean)
                {
                    aContext.WriteBoolean(propName, (bool)(aValue));
                }
                else if ((aValue is Double) || (aValue is Int32))
                {
                    // On enumerations -1 is skipped as a number, held as an Int32 or a Double.
                    if (!CurrentTraitOverride.IsEnumeration() || System.Convert.ToDouble(aValue) != -1)
                        aContext.WriteNumber(propName, RemapNumber(aMetaData, aValue));
                }
                else if (aValue is String)
                {
                    aContext.WriteString(propName, aValue.ToString());
                }
                else if (aValue is ElravoMultiLanguageText)
                {
                    // Texts are localizable unless the property is "Value", where the trait's own
                    // flag decides; a non-localizable text trait thus writes its value as
                    // non-localizable but any other text property as localizable.
                    aContext.WriteLocalizedText(aValue as ElravoMultiLanguageText, propName,
                                                aMetaData != "Value" ||
                                                mIsLocalizable);
                }
                else if (aValue is EnumTraitValueDefinition)
                {
                    aContext.WriteEnumTraitValueDefinition(propName, aValue as EnumTraitValueDefinition, mIsLocalizable);
                }
                else if (aValue is ReferenceStripTraitValueModelDependencyCollection)
                {
                    aContext.WriteReferenceStripTraitValueModelDependencyCollection(propName, aValue as ReferenceStripTraitValueModelDependencyCollection);
                }
                else if (aValue is ModelDependency)
                {
                    aContext.WriteNamedModelDependency(aValue as ModelDependency, propName);
                }
                else if (aValue is List<char>)
                {
                    // A character list is written as the string it spells.
                    aContext.WriteString(propName, new String((aValue as List<char>).ToArray()));
                }
                else
                {
                    // An unsupported value type is reported to the context as an error and
                    // skipped, so the export carries on.
                    var error = String.Format("Encountered unsupported property {2} of type {0} in Trait {1}", aValue.GetType().FullName,
                        CurrentTraitOverride.GetType().FullName, aMetaData);
                    aContext.AddError(error);
                }
            }
        }

        /// <summary>
        /// For reference traits, the three allowed-object entries are removed from aMetaDatas
        /// itself before the generic loop. This keeps them from being written as plain properties;
        /// WriteAllowedObjects writes them together afterwards.
        /// </summary>
        protected void WriteProperties(Dictionary<string, object> aMetaDatas, TraitOverride aTraitOverride, ExportContext aContext)
        {
            var isReferenceTrait = CurrentTraitOverride.IsReferenceTrait();
            List<TypeInfo> allowedModels = null;
            FileCategory.Names allowedAssetCategories = FileCategory.Names.None;
            List<ModelReference<ModelTemplate>> allowedModelTemplates = null;
            // True when at least one of the three allowed-object keys is present locally; only
            // then is the ObjectTypes block written.
            var thatOneWithTheModelsAndTheAssetsAndTheTemplates = false;

            if (isReferenceTrait)
            {
                object value;
                if (aMetaDatas.TryGetValue("AllowedModelTypes", out value))
                {
                    aMetaDatas.Remove("AllowedModelTypes");
                    thatOneWithTheModelsAndTheAssetsAndTheTemplates = true;
                }

                // fetch resolved allowed model types
                allowedModels = (value as List<TypeInfo>) ?? TraitManager.Instance.GetResolvedMetaData<List<TypeInfo>>(aTraitOverride, "AllowedModelTypes",
                                                                                                                        TraitOverrideMetaData.MetaDataTypes.MemberValue);
                if (aMetaDatas.TryGetValue("AllowedAssetCategories", out value))
                {
                    aMetaDatas.Remove("AllowedAssetCategories");
                    thatOneWithTheModelsAndTheAssetsAndTheTemplates = true;
                }

                // fetch resolved allowed asset categories
                allowedAssetCategories = value != null ? (FileCategory.Names) value:
                    TraitManager.Instance.GetResolvedMetaData<FileCategory.Names>(aTraitOverride, "AllowedAssetCategories",
                                                                                  TraitOverrideMetaData.MetaDataTypes.MemberValue);

                if (aMetaDatas.TryGetValue("AllowedModelTemplates", out value))
                {
                    aMetaDatas.Remove("AllowedModelTemplates");
                    thatOneWithTheModelsAndTheAssetsAndTheTemplates = true;
                }

                // fetch resolved allowed model templates
                allowedModelTemplates = (value as List<ModelReference<ModelTemplate>>) ??
                    TraitManager.Instance.GetResolvedMetaData<List<ModelReference<ModelTemplate>>> (aTraitOverride, "AllowedModelTemplates",
                                                                                                    TraitOverrideMetaData.MetaDataTypes.MemberValue);
            }
            // The remaining properties are written in the order the TraitHelper iterator yields,
            // keyed by property name.
            foreach (var metaData in TraitHelper.GetTraitPropertiesIterator(aMetaDatas, pair => pair.Key))
            {
                WriteProperty(metaData, aContext);
            }
            if (isReferenceTrait)
            {
                if (thatOneWithTheModelsAndTheAssetsAndTheTemplates)
                {
                    WriteAllowedObjects(allowedModels, allowedModelTemplates, allowedAssetCategories, aContext);
                }
            }
        }

        private void WriteAllowedObjects(List<TypeInfo> aAllowedModels, List<ModelReference<ModelTemplate>> aAllowedTemplates, FileCategory.Names aAllowedAssetCategories, ExportContext aContext)
        {
            // Without allowed model types, no ObjectTypes element is written, even if categories
            // or templates are set.
            if ((aAllowedModels == null) || (aAllowedModels.Count == 0))
            {
                return;
            }

            var allowedModels = new List<TypeInfo>(aAllowedModels);
            var allowedCategories = new List<string>();
            foreach (FileCategory.Names name in EnumUtils.GetFlagSetIterator(aAllowedAssetCategories))
            {
                allowedCategories.Add(name.ToString());
            }

            // Without any asset category, Asset is dropped from the list. For example, allowed
            // types [Asset] with no categories leave an empty list, so nothing is written.
            if (allowedCategories.Count == 0)
            {
                allowedModels.Remove(TypeInfoManager.GetTypeInfo(typeof (Elravo.Models.Assets.Asset)));
            }
            if (allowedModels.Count == 0)
            {
                return;
            }

            // Templates are grouped by their model's .NET type, and references whose model does
            // not resolve are left out.
            var templatesByModelTypes = new Dictionary<Type, List<ModelTemplate>>();
            foreach (var templateRef in aAllowedTemplates)
            {
                var template = templateRef.Model;
                if (template != null)
                {
                    var modelType = template.ModelType.DotNetType;
                    List<ModelTemplate> templatesByModelType;
                    if (!templatesByModelTypes.TryGetValue(modelType, out templatesByModelType))
                    {
                        templatesByModelType = new List<ModelTemplate>();
                        templatesByModelTypes[modelType] = templatesByModelType;
                    }

                    templatesByModelType.Add(template);
                }
            }
            aContext.Begin("ObjectTypes");
            // The count reflects the list after Asset may have been removed.
            aContext.SetKey("Count"); aContext.SetValue(allowedModels.Count);
            foreach (var allowedModel in allowedModels)
            {
                Type interestingType = allowedModel.DotNetType;
                var converter = ConverterRegistration.Instance.GetConverter(interestingType);
                var allowsUnsetTemplate = false;
                var allowsAllTemplates = false;
                List<ModelTemplate> templatesToList;
                if (!templatesByModelTypes.TryGetValue(interestingType, out templatesToList))
                {
                    templatesToList = new List<ModelTemplate>();
                }
                // TraitManager supplies per-type marker ids meaning "unset template allowed" and
                // "all templates allowed"; they are detected through the list's Contains.
                if (aAllowedTemplates.Contains (new ModelReference<ModelTemplate>(TraitManager.GetUnsetModelTemplateAllowedId(interestingType))))
                {
                    allowsUnsetTemplate = true;
                }
                if (aAllowedTemplates.Contains(new ModelReference<ModelTemplate>(TraitManager.GetAllModelTemplatesAllowedId(interestingType))))
                {
                    allowsAllTemplates = true;
                }
                var items = templatesToList.Cast<object>().ToList();

                aContext.Begin("ObjectType");
                aContext.SetKey("Type");aContext.SetValue(converter.ExportName);
                aContext.AddProperty("AllowUnsetTemplate", allowsUnsetTemplate ? 1 : 0);
                // When all templates are allowed, the individual templates are not listed, though
                // asset categories are still appended below.
                if (allowsAllTemplates)
                {
                    items.Clear();
                }
                aContext.AddProperty("AllowAllTemplates", allowsAllTemplates ? 1 : 0);
                if (interestingType == typeof(Elravo.Models.Assets.Asset))
                {
                    items.AddRange(allowedCategories.Cast<Object>());
                }
                // An empty item list writes an explicit Count of 0 instead of a collection.
                if (items.Count == 0)
                {
                    aContext.SetKey("Count"); aContext.SetValue(0);
                }
                else
                {
                    // Templates become AllowedTemplate elements, and category names become
                    // AllowedCategory elements with a Name key.
                    aContext.WriteCollection(items, (aCtx, aItem) =>
                     {
                         var aAllowedTemplate = aItem as ModelTemplate;
                         if (aAllowedTemplate != null)
                         {
                             WriteAllowedTemplateReference(aItem as ModelTemplate, aContext);
                         }
                         else
                         {
                             string aAllowedCategory = aItem as String;
                             if (aAllowedCategory != null)
                             {
                                 aCtx.Begin("AllowedCategory");
                                 aCtx.SetKey("Name"); aCtx.SetValue(aAllowedCategory); aCtx.End();
                             }
                         }
                     });
                }
                // Closes this ObjectType; the outer End below closes ObjectTypes.
                aContext.End();
            }
            aContext.End();
        }

        private void WriteAllowedTemplateReference (ModelTemplate aTemplate, ExportContext aContext)
        {
            aContext.Begin("AllowedTemplate");
            aContext.AddProperty("Name", aTemplate.TechnicalName);
            aContext.AddGuidRefProperty("GuidRef", aTemplate.Id);
            aContext.End();
        }

        /// <summary>
        /// A null model is ignored; otherwise the trait is handed to the shared TraitAggregator
        /// ahead of the convert phases, which query that same aggregator.
        /// </summary>
        public override void PrepareConvert(BaseModel aModel, ExportContext aContext)
        {
            if (aModel != null)
            {
                var trait = aModel as TraitOverride;
                if (trait == null)
                {
                    throw new ArgumentException("aModel is not of type TraitOverride!");
                }
                TraitAggregator.Instance.Prepare(trait);
            }
        }

        public override bool ConvertBegin(BaseModel aModel, ExportContext aContext)
        {
            if ((aModel == null) || (aContext == null))
            {
                // Missing input ends with false and opens no element.
                return false;
            }
            var aBTT = aModel as TraitOverride;
            if (aBTT == null)
            {
                throw new ArgumentException("aModel is not of type TraitOverride!");
            }
            if (!TraitAggregator.Instance.ShouldExport (aBTT))
            {
                // A trait the aggregator rejects returns true without opening an element; Convert
                // and ConvertEnd skip it the same way, so no unmatched End is written.
                return true;
            }

            // The element name follows the type of the trait's origin value. A NumberTraitValue
            // origin opens "NumberPropertyDefinition", and unrecognised kinds keep
            // "UnknownPropertyDefinition".
            string templateType = "UnknownPropertyDefinition";
            // Reset for each trait so a previous text trait's flag does not carry over; only text
            // traits set it.
            mIsLocalizable = false;
            var tv = TraitManager.Instance.GetOriginTraitValue(aBTT);
            if (tv is BooleanTraitValue)
            {
                templateType = "BooleanPropertyDefinition";
            }
            else if (tv is NumberTraitValue)
            {
                templateType = "NumberPropertyDefinition";
            }
            else if (tv is TextTraitValue)
            {
                templateType = "TextPropertyDefinition";
                mIsLocalizable = aBTT.IsLocalizable();
            }
            else if (tv is EnumTraitValue)
            {
                templateType = "EnumerationPropertyDefinition";
            }
            else if (tv is ReferenceSlotTraitValue)
            {
                templateType = "ReferenceSlotPropertyDefinition";
            }
            else if (tv is ReferenceStripTraitValue)
            {
                templateType = "ReferenceStripPropertyDefinition";
            }

            var id = TraitAggregator.Instance.GetExportId (aBTT);
            var parentId = TraitAggregator.Instance.GetExportParentId (aBTT);
            aContext.Begin(templateType);
            aContext.AddGuidProperty("Guid", id);
            aContext.AddGuidRefProperty("BasedOn", parentId, true);
            return true;
        }

        public override bool Convert(BaseModel aModel, ExportContext aContext)
        {
            var aBTT = aModel as TraitOverride;
            if (aBTT == null)
            {
                throw new ArgumentException("aModel is not of type TraitOverride!");
            }
            if (!TraitAggregator.Instance.ShouldExport(aBTT))
            {
                return true;
            }

            CurrentTraitOverride = aBTT;
            var id = TraitAggregator.Instance.GetExportId(CurrentTraitOverride);
            var proxy = TraitAggregator.Instance.GetAt(id);
            // A full export uses the resolved property set; otherwise a fresh copy of the proxy's
            // own properties is used, so the removals in WriteProperties leave the proxy's
            // dictionary unchanged.
            var propertyDictionary = proxy.FullExport 
                                         ? TraitProxy.ResolveProperties(proxy) 
                                         : new Dictionary<string, object>(proxy.Properties);

            WriteProperties(propertyDictionary, aBTT, aContext);
            // Cleared after writing, so the helpers only see a trait while its properties are
            // written.
            CurrentTraitOverride = null;

            return true;
        }

        public override bool ConvertEnd(BaseModel aModel, ExportContext aContext)
        {
            var aBTT = aModel as TraitOverride;
            if (aBTT == null)
            {
                throw new ArgumentException("aModel is not of type TraitOverride!");
            }
            if (!TraitAggregator.Instance.ShouldExport(aBTT))
            {
                return true;
            }
            // The base class closes the element that ConvertBegin opened.
            return base.ConvertEnd(aModel, aContext);
        }
    }
}
