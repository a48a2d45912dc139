#region Using Directives

using System.Collections.Generic;
using Elravo.Models;
using Elravo.ModelFramework;
using Elravo.Reporting.Shared;
using Elravo.Utils.Manifests;

#endregion

namespace Elravo.Reporting.XmlContentExport
{
    /// <summary>
    /// Xml export parcelapp is used for exporting complete xml files.
    /// </summary>
    /// <seealso cref="Elravo.Reporting.Shared.IReport" />
    public class ReportXmlContentExport: IReport
    {
        #region Constants 

        /// <summary>
        /// Unique ID for this parcelapp
        /// </summary>
        public static string Id { get { return sId; } }

        /// <summary>
        /// Backing value of the unique ID
        /// </summary>
        public static string sId = "419C0B37-7717-424c-945E-26B9C261B5F3";
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the export settings.
        /// </summary>
        /// <value>The export settings.</value>
        public XmlReportSettingsModel ExportSettings { get; set; }

        /// <summary>
        /// Creates a report worker object to execute the report
        /// </summary>
        /// <param name="aSelectedModels"></param>
        /// <returns>Report worker.</returns>
        public IReportWorker CreateReportWorker(List<BusinessModel> aSelectedModels)
        {
            // The exporter always starts at the current project, whatever models were selected.
            // File and stream are both passed on, and XmlExport prefers the file when its name is
            // set.
            XmlExport lExporter = new XmlExport(Models.ElravoApp.Instance.CurrentProject)
                                    {
                                        FileName = ExportSettings.Filename,
                                        ExportStream = ExportSettings.ExportStream,
                                        ReportHandle = ReportHandle
                                    };
            return lExporter;
        }

        #region IReport Members

        /// <summary>
        /// Report handle used for referencing this report 
        /// </summary>
        /// <value>The report handle.</value>
        public IReportingPluginHandle ReportHandle { get; set; }
        #endregion

        #endregion
    }
}
