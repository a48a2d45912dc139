// Stand-in for the desktop host application (Elravo.Reporting.Shared and .ViewModels): the
// report plug-in interfaces, the settings model and view model base classes and the progress
// segment a report writes to.

using System;
using System.Collections.Generic;
using System.ComponentModel;
using Elravo.ModelFramework;
using Elravo.Utils;
using Elravo.Utils.Qml;

namespace Elravo.Reporting.Shared
{
    /// <summary>
    /// A report plug-in; the host sets its settings and handle, then runs its worker.
    /// </summary>
    public interface IReport
    {
        IReportWorker CreateReportWorker(List<BusinessModel> aSelectedModels);

        IReportingPluginHandle ReportHandle { get; set; }
    }

    public interface IReportWorker
    {
        ProgressSegment Progress { get; set; }

        bool Execute();
    }

    /// <summary>
    /// Identifies a loaded report plug-in to the host.
    /// </summary>
    public interface IReportingPluginHandle
    {
    }

    public class ReportSettingsModel : INotifyPropertyChanged
    {
        private const string cFilenameProperty = "Filename";

        private string mFilename;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Filename
        {
            get { return mFilename; }
            set
            {
                mFilename = value;
                RaisePropertyChanged(cFilenameProperty);
            }
        }

        protected void RaisePropertyChanged(string aPropertyName)
        {
            var lHandler = PropertyChanged;
            if (lHandler != null)
            {
                lHandler(this, new PropertyChangedEventArgs(aPropertyName));
            }
        }

        /// <summary>
        /// Restores stored settings; the stand-in stores none.
        /// </summary>
        public virtual void ReadFromQml(QmlElementNode aNode)
        {
        }
    }

    /// <summary>
    /// Decides which models a report's model picker offers.
    /// </summary>
    public interface IModelFilter
    {
        bool IsExportable(BaseModel aModel);

        bool IsDescendable(BaseModel aModel);

        bool IsCheckable(BaseModel aModel);
    }

    /// <summary>
    /// The part of the host's progress view a report writes to: a bar and a log. The stand-in
    /// draws no bar; it keeps the log.
    /// </summary>
    public class ProgressSegment
    {
        public ProgressSegment()
        {
            Entries = new List<KeyValuePair<LogEntryType, string>>();
        }

        public List<KeyValuePair<LogEntryType, string>> Entries { get; private set; }

        public void SetMaxProgress(int aMaximum)
        {
        }

        public void Step(int aSteps)
        {
        }

        public void ReportProgress(string aMessage, LogEntryType aType)
        {
            ReportProgress(aMessage, false, aType);
        }

        /// <summary>
        /// aIsLocalized tells that aMessage is already the text to show.
        /// </summary>
        public void ReportProgress(string aMessage, bool aIsLocalized, LogEntryType aType)
        {
            Entries.Add(new KeyValuePair<LogEntryType, string>(aType, aMessage));
        }
    }
}

namespace Elravo.Reporting.Shared.ViewModels
{
    /// <summary>
    /// What the host knows of a loaded report plug-in.
    /// </summary>
    public class ReportPluginInfo
    {
    }

    /// <summary>
    /// The model picker of a report's settings page.
    /// </summary>
    public class ModelPickerViewModel
    {
        public ModelPickerViewModel()
        {
            CheckedModels = new List<BusinessModel>();
        }

        public List<BusinessModel> CheckedModels { get; private set; }
    }

    /// <summary>
    /// Base of a report's settings page: target file, model filter and model selection.
    /// </summary>
    public abstract class ReportSettingsViewModel
    {
        protected ModelPickerViewModel mModelPicker = new ModelPickerViewModel();
        private string mFilename;

        protected ReportSettingsViewModel(ReportPluginInfo aInfo)
        {
        }

        public ReportSettingsModel Model { get; set; }

        public Shared.IModelFilter Filter { get; set; }

        public ModelPickerViewModel ModelPicker { get { return mModelPicker; } }

        /// <summary>
        /// The target file; it is passed on to the settings model.
        /// </summary>
        public string Filename
        {
            get { return mFilename; }
            set
            {
                mFilename = value;
                if (Model != null)
                {
                    Model.Filename = value;
                }
            }
        }

        /// <summary>
        /// Identifies the stored settings of this report.
        /// </summary>
        protected abstract Guid SettingsGuid { get; }

        /// <summary>
        /// The file dialog: given the initial folder, the filter and the default extension, it
        /// returns the chosen path, or null when cancelled. Without a desktop it cancels.
        /// </summary>
        public static Func<string, string, string, string> FileDialog = (aFolder, aFilter, aExtension) => null;

        public abstract void OnChooseFileNameClicked(object aParameter);

        protected void SelectFile(string aInitialFolder, string aFilter, string aDefaultExtension)
        {
            string lPath = FileDialog(aInitialFolder, aFilter, aDefaultExtension);
            if (lPath != null)
            {
                Filename = lPath;
            }
        }

        /// <summary>
        /// Called when the page opens: fills the model picker's checked models.
        /// </summary>
        public void InitSelection(BusinessModel aCurrentModel, List<BusinessModel> aSelectedModels, bool aRecursive)
        {
            mModelPicker.CheckedModels.Clear();
            ResolveInitialSelection(aCurrentModel, aSelectedModels, aRecursive);
        }

        protected abstract void ResolveInitialSelection(BusinessModel aCurrentModel, List<BusinessModel> aSelectedModels, bool aRecursive);
    }
}
