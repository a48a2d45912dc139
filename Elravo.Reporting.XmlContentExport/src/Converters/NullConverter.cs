#region Using Directives

using Elravo.Localization;
using Elravo.ModelFramework;
using Elravo.ModelFramework.ProjPartitioning;
using Elravo.Models;
using Elravo.Models.Entities;
using Elravo.Models.General;
using Elravo.Models.General.ModelCustomization;
using Elravo.Models.Story;
using Elravo.Models.Worlds;
using Elravo.Models.Journeys;
using Elravo.Models.General.ProjectSettings;
using Elravo.Utils;

#endregion

namespace Elravo.Reporting.XmlContentExport.Converters
{
    /// <summary>
    /// Null converter for Substance model classes
    /// </summary>
    [ExportClass(typeof(ProjPartitionConfModel), Exportable = false)]
    [ExportClass(typeof(ElravoMultiLanguageText), Exportable = false)]
    [ExportClass(typeof(ProjectSettingsFlow), Exportable = false)]
    [ExportClass(typeof(SupportingCharacterTraitsGroup), Exportable = false)]
    [ExportClass(typeof(MainCharacterTraitsGroup), Exportable = false)]
    [ExportClass(typeof(EntityTraitLocalizedString), Exportable = false)]
    [ExportClass(typeof(EntityTraitString), Exportable = false)]
    [ExportClass(typeof(TraitOverrideMetaData), Exportable = false)]
    [ExportClass(typeof(ReferenceStripTraitValueModelDependencyCollection), Exportable = false)]
    [ExportClass(typeof(EnumTraitValueDefinition), Exportable = false)]
    [ExportClass(typeof(EnumTraitValueEntry), Exportable = false)]
    [ExportClass(typeof(ProjPartitionRootModel), Exportable = false)]
    [ExportClass(typeof (ProjPartitionTypeRestrictedModel), Exportable = false)]
    [ExportClass(typeof(BasicTraitsGroup), Exportable = false)]
    [ExportClass(typeof(ModelDependency), Exportable = false)]
    [ExportClass(typeof(Pin), Exportable = false)]
    [ExportClass(typeof(FeatureStorage), Exportable = false)]
    [ExportClass(typeof(WorldPoint), Exportable = false)]
    [ExportClass(typeof(JourneySettings), Exportable = false)]
    [ExportClass(typeof(JourneyPoint), Exportable = false)]
    [ExportClass(typeof(JourneyPointSettings), Exportable = false)]
    [ExportClass(typeof(ProjectSettingsFolder), Exportable = false)]
    [ExportClass(typeof(ProjectSettingsGeneral), Exportable = false)]
    [ExportClass(typeof(ProjectSettingsJourneys), Exportable = false)]
    public class NullConverter : ConverterBase
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="NullConverter"/> class.
        /// </summary>
        /// <param name="aBoundAttribute">The bound attribute.</param>
        protected NullConverter(ExportClassAttribute aBoundAttribute)
            : base(aBoundAttribute)
        {
        }

        #endregion
    }
}
