/*
 * Report settings that add an output stream for the XML export and raise a change notification
 * under ExportStreamProperty whenever it is set; QML reading is left entirely to the base
 * settings.
 */
using System.IO;
using Elravo.Reporting.Shared;
using Elravo.Utils.Qml;

namespace Elravo.Reporting.XmlContentExport
{
    public class XmlReportSettingsModel : ReportSettingsModel
    {
        public const string ExportStreamProperty = "ExportStream";

        // fields
        private Stream mExportStream;

        public Stream ExportStream
        {
            get { return mExportStream; }
            set
            {
                mExportStream = value;
                // Raised on every assignment, even when the same stream is set again.
                RaisePropertyChanged(ExportStreamProperty);                
            }
        }

        public override void ReadFromQml(QmlElementNode aNode)
        {
            base.ReadFromQml(aNode);
        }
    }
}
