using System;
using System.Collections.Generic;
using Elravo.Models;
using Elravo.ModelFramework;
using Elravo.Reporting.Shared;
using Elravo.Reporting.Shared.ViewModels;
using QuataTro;
using QuataTro.Manifests;
using QuataTro.StaticUtils;
using Elravo.Utils.QmlClasses;
using Elravo.Utils.StaticUtils;
using Elravo.Wpf.Framework.Commands;
using System.Windows.Input;
using System.IO;

namespace Elravo.Reporting.XmlContentExport.ViewModels
{

    public class XmlContentSettingsViewModel : ReportSettingsViewModel
    {
        public ICommand ChooseCommand { get; private set; }

        public XmlContentSettingsViewModel(ReportPluginInfo aInfo, XmlReportSettingsModel aModel)
            : base(aInfo)
        {
            Model = aModel;
            // The filter restricts the picker to project roots.
            Filter = new XmlExportModelFilter();

            // The default target is the user's Personal folder. The project's display name is
            // turned into a file name and given the .xml extension.
            Filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                    FileUtils.ToFilename(Models.ElravoApp.Instance.CurrentProject.DisplayName) + ".xml");

            ChooseCommand = new DelegateCommand(OnChooseFileNameClicked);
        }

        /// <summary>
        /// Macro for Caption
        /// </summary>
        public string CaptionLid { get { return "Elravo.Export.Xml.Title.Caption"; } }

        public string DescriptionLid { get { return "Elravo.Export.Xml.Title.Description"; } }

        protected override Guid SettingsGuid
        {
            // A fixed Guid. Changing it separates these settings from values that were stored
            // under the old one.
            get { return new Guid("{7A8EBC57-EEB8-4050-B305-92E706DB4522}"); }
        }

        #region Event Handler

        /// <summary>
        /// Called when someone wants to change the destination file name an xml.
        /// </summary>
        /// <param name="aParameter">Unused parameter.</param>
        public override void OnChooseFileNameClicked(object aParameter)
        {
            // Only .xml files are offered in the file dialog, and .xml is the default extension.
            SelectFile(null, "Elravo-Export (*.xml)|*.xml", ".xml");
        }
        #endregion
        /// <summary>
        /// Initializes the initial default for model selection, which is the top level model.
        /// This will select the hierarchy, thus comprising all working models.
        /// </summary>
        /// <param name="aCurrentModel">The selected model.</param>
        protected override void ResolveInitialSelection(BusinessModel aCurrentModel, List<BusinessModel> aSelectedModels, bool aRecursive)
        {
            // The arguments are ignored. The selection is always the default root model, so the
            // whole project is checked.
            mModelPicker.CheckedModels.Add(RootModel.Instance.DefaultModel());
        }
    }
}
