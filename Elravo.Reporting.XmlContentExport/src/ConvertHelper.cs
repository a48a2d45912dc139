/*
 * Static helpers for the XML content export. They turn language ids into culture names and detect
 * texts stored under the unlocalized-language id. They also fetch a model's per-language texts
 * from its attached localized-text model and build dotted technical names for trait overrides.
 * GetLanguageTextsDictionary feeds the model-and-property overload of CheckIfNonLocalizableString,
 * while the other two overloads check a dictionary or a multi-language text directly.
 */
using System;
using System.Linq;
using Elravo.Localization;
using Elravo.ModelFramework;
using Elravo.Models.General;
using Elravo.Models.General.ModelCustomization;
using System.Globalization;
using Elravo.Models.Assets;
using Elravo.Models.Assets.Tools;
using Elravo.Models.Flow;
using Elravo.Reporting.Shared;
using QuataTro.StaticUtils;
using Elravo.Utils.Qml;

namespace Elravo.Reporting.XmlContentExport
{
    public static class ConvertHelper
    {
        /// <summary>
        /// Looked up once and reused as the key into each model's AttachedModels collection.
        /// </summary>
        static readonly TypeInfo sElravoLocalizedTextAttachedModelTypeInfo = TypeInfoManager.GetTypeInfo(typeof(ElravoLocalizedTextAttachedModel));


        public static String GetLCIDString(int aLCID)
        {
            // The unlocalized-language id maps to an empty name without asking CultureInfo.
            if (aLCID == CommonConsts.sUnlocalizedStringLanguageId)
                return String.Empty;
            try
            {
                // Ids that CultureInfo cannot resolve make GetCultureInfo throw; the catches below
                // turn that into an empty string instead of failing the export.
                return CultureInfo.GetCultureInfo(aLCID).Name;
            }
            catch(ArgumentNullException)
            {
                return String.Empty;
            }
            catch (ArgumentException)
            {
                return String.Empty;
            }
        }

        public static bool CheckIfNonLocalizableString(LanguageTextsDictionary aLangTextDict)
        {
            // A text counts as non-localizable as soon as it has an entry under the unlocalized
            // id, whatever other languages it also holds.
            return aLangTextDict.ContainsKey(CommonConsts.sUnlocalizedStringLanguageId);
        }

        public static bool CheckIfNonLocalizableString(ElravoMultiLanguageText aMultiLanguageText)
        {
            return CheckIfNonLocalizableString(aMultiLanguageText.Strings);
        }

        public static bool CheckIfNonLocalizableString(BusinessModel aModel, string aPropertyName)
        {
            var lLangTextDict = GetLanguageTextsDictionary(aModel, aPropertyName);
            // A model with no localized text for the property gives null here, so the result is
            // false rather than an exception.
            return lLangTextDict != null && CheckIfNonLocalizableString(lLangTextDict);
        }

        public static LanguageTextsDictionary GetLanguageTextsDictionary(BusinessModel aModel, string aPropertyName)
        {
            LanguageTextsDictionary lLangTextDict = null;
            // The result stays null when the model has no attached localized-text model, the
            // property value is null, or the value holds no strings.
            var lAAM = aModel.AttachedModels[sElravoLocalizedTextAttachedModelTypeInfo] as ElravoLocalizedTextAttachedModel;
            if (lAAM != null)
            {
                var lText = lAAM.GetPropertyValue(aPropertyName);
                if ((lText != null) && lText.HasStrings)
                {
                    lLangTextDict = lText.Strings;
                }
            }

            return lLangTextDict;
        }

        public static String GetFullQualifiedTechnicalName(TraitOverride aTrait)
        {
            var lFO = aTrait.Parent as FeatureOverride;
            // The trait's parent is expected to be a FeatureOverride; for example, feature name
            // "Color" and trait name "Red" give "Color.Red".
            return String.Concat(lFO.GetCmtTechnicalName(), ".", aTrait.GetCmtTechnicalName());
        }
           
    }
}
