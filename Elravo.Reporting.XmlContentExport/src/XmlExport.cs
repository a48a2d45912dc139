#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using Elravo.Localization;
using Elravo.ModelFramework;
using Elravo.ModelFramework.LowLevel;
using Elravo.ModelFramework.ProjPartitioning;
using Elravo.ModelFramework.SystemModelFinder;
using Elravo.ModelFramework.Utils;
using Elravo.Models;
using Elravo.Models.Entities;
using Elravo.Models.General;
using Elravo.Models.General.ModelCustomization;
using Elravo.Models.General.ModelCustomization.Tools;
using Elravo.Models.General.ProjectSettings;
using Elravo.Models.Journeys;
using Elravo.Models.Story;
using Elravo.Models.Worlds;
using Elravo.Reporting.Shared;
using Elravo.Reporting.XmlContentExport.Aggregators;
using Elravo.Reporting.XmlContentExport.Converters;
using QuataTro.StaticUtils;
using Elravo.Utils;
using Elravo.Utils.Manifests;
using Elravo.Utils.Qml;
using Image = System.Windows.Controls.Image;
using Size = System.Windows.Size;

#endregion

namespace Elravo.Reporting.XmlContentExport
{
    /// <summary>
    /// Xml export class, used for both serialization and deserialization of xml files. To export an item,
    /// simply add the respective xml attributes to <see cref="BaseModel"/>-derived model classes.
    /// </summary>
    /// <seealso cref="Elravo.Reporting.Shared.IReportWorker"/>
    /// <seealso cref="ReportXmlContentExport"/>
    public class XmlExport : IReportWorker
    {
        #region Constants 

        private const SystemModelFinder.OdtTraversalFlags ParsingFlags = (SystemModelFinder.OdtTraversalFlags)19;

        #endregion

        #region Properties

        /// <summary>
        /// The report handle associated with this instance.
        /// </summary>
        public IReportingPluginHandle ReportHandle { get; set; }

        /// <summary>
        /// Entry in which progress will be notified.
        /// </summary>
        public ProgressSegment Progress { get; set; }

        /// <summary>
        /// QML configuration for this export.
        /// </summary>
        public QmlDocument Configuration { get; set; }

        /// <summary>
        /// File name the export will be written into.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Stream the exported xml will be written into.
        /// </summary>
        public Stream ExportStream { get; set; }

        /// <summary>
        /// Current ExportContext.  This object represents the current place where data will be written into.
        /// </summary>
        private ExportContext Context { get; set; }

        #endregion

        #region Exposed to unittest via InternalsVisibleTo

        /// <summary>
        /// Root of the model tree, this is where the parsing starts.
        /// </summary>
        public BaseModel RootModel { get; private set; }

        /// <summary>
        /// Counter of new IDs found, used for the PropertyBag dictionary to give IDs to all new instances.
        /// </summary>
        private int mRegisteredObjects;

        /// <summary>
        /// Enumerates all types that are to be exported. Each type dictionary each a hash table containing all ids
        /// of exportable models.
        /// </summary>
        public Dictionary<Type, HashSet<Guid>> TypeDictionary { get; private set; }

        /// <summary>
        /// Root node of the hierarchy, this actually doubles a container for the TypeDictionary
        /// </summary>
        public ExportNode RootNode { get; private set; }

        /// <summary>
        /// Ref to the current node during scanning.
        /// </summary>
        private ExportNode mCurrentNode;

        #endregion

        #region Construction

        /// <summary>
        /// Creates a new instance with the given root model to start export from
        /// </summary>
        /// <param name="aRootModel">The TopLevelFlow to start processing from</param>
        public XmlExport(BaseModel aRootModel)
        {
            TypeDictionary = new Dictionary<Type, HashSet<Guid>>();
            RootModel = aRootModel;
            Context = new ExportContext(this);
        }

        #endregion

        #region Methodes

        /// <summary>
        /// Cancels a running export.
        /// </summary>
        public virtual void Cancel()
        {
        }

        /// <summary>
        /// Executes the XML export.
        /// </summary>
        /// <returns>True on success, false on error.</returns>
        public bool Execute()
        {
            try
            {
                // Both conditions are checked before any shared state is cleared, so an
                // uninitialised export leaves the singleton caches untouched.
                if (RootModel == null || Context == null)
                {
                    throw new ArgumentException("Processing error, export not initialized properly");
                }

                // register a converter for every exported model type
                ConverterRegistration.Instance.Create();
                // start by clearing the internal cache, just to be sure
                ConverterRegistration.Instance.Clear();
                // The feature and trait aggregators are singletons shared across exports. Without
                // this reset, entries from a previous export would leak into this one.
                FeatureAggregator.Instance.Reset();
                TraitAggregator.Instance.Reset();

                LogInfo("Elravo.Export.Xml.OdtScanning.Info");

                // build the node hierarchy to allow for pre/postconversion pairing later on
                BuildTree();

                // start the actual export process, writing all information into the export context
                Context.Begin("Export");

                // The meta information has to be written right after Begin("Export"), so that it
                // lands as properties of the root element before any child element is opened.
                WriteMetaInformation();

                LogInfo("Elravo.Export.Xml.WriteFlatModels.Info");
                WriteFlatModels();

                LogInfo("Elravo.Export.Xml.WriteTopology.Info");
                WriteHierarchy();

                // Dead references can only be calculated once all flat models and the hierarchy
                // have been written. The errors they add are written by the next step, so these
                // two steps must stay in this order.
                AddDeadReferences();

                WriteExportErrors();

                // all done
                Context.End();

                // A non-empty FileName takes precedence, and ExportStream is then ignored even
                // when it is set.
                if (!string.IsNullOrEmpty(FileName))
                {
                    LogInfo("Elravo.Export.Xml.WriteExportFile.Info");
                    Context.SaveToFile(FileName);
                }
                else if (ExportStream != null)
                {
                    LogInfo("Elravo.Export.Xml.WriteExportStream.Info");
                    Context.SaveToStream(ExportStream);
                }
                else
                {
                    throw new ArgumentException("Processing error, neither filename nor stream are set to write data to");
                }

                return true;
            }
            catch (Exception e)
            {
                // Errors are logged to the progress view first, whether the run is interactive or
                // not.
                LogError("Elravo.Export.Xml.Unexpected.Error", e.Message);

                // only write exceptions if we are non-headless, otherwise, rethrow
                if (ApplicationManifest.Instance.IsInteractive)
                {
                    ApplicationManifest.GetLogger().DumpException(e, "Failed to create XML Export");
                    return false;
                }
                
                // In headless mode the caller receives the original exception instead of a false
                // result.
                throw;
            }
        }

        /// <summary>
        /// Registers a new model with an ID after validation.
        /// </summary>
        /// <param name="aObject">The object to register. If not yet found in the object field, this will receive an ID</param>
        internal void RegisterAdditionalObject(BaseModel aObject)
        {
            // Only objects registered for the first time are attached. A duplicate call adds no
            // second node. The node always goes under the root node, wherever the object sits in
            // the project.
            if (RegisterObject(aObject))
            {
                // we are technically allowed to add arbitrary nodes as children to all objects, 
                // including those which aren't exported
                RootNode.NewChild(aObject);
            }
        }

        /// <summary>
        /// Writes the initial meta information for the export.
        /// </summary>
        private void WriteMetaInformation()
        {
            Context.AddProperty("xmlns:n", "http://www.talmevia.com/schemas/articydraft/1.2/ScratchpadDocument.xsd");
            Context.AddProperty("xmlns", "http://www.talmevia.com/schemas/articydraft/1.4/XmlContentExport_FullProject.xsd");
            Context.AddProperty("Version", "1.4");
            Context.AddProperty("CreatorTool", "elravo:draft");
            Context.AddProperty("CreatorVersion", GeneralUtils.GetAppVersionString());
            Context.AddProperty("CreatedOn", DateTime.Now);
        }

        /// <summary>
        /// The static part of the parsing, writes all models without hierarchy information
        /// </summary>
        /// <param name="aCallback">Method called with every exported item.
        /// Sadly, this has to cast back into type-unspecific contextes to not break the cache, otherwise we'd need 3 states or invalidation.
        /// </param>
        private void WriteFlatModels(Action<ConverterBase, BaseModel> aCallback)
        {
            // Converters are walked in registration order, so this order, not the order of
            // discovery, decides the grouping of the flat output.
            List<ConverterBase> lConverters = ConverterRegistration.Instance.ExporterTypeInstances;

            foreach (ConverterBase lConverter in lConverters)
            {
                // check if the given converter class contains a list of classes to export
                HashSet<Guid> lGuids;
                // A type without a converter is never reached, even when it was registered in
                // TypeDictionary.
                if (!TypeDictionary.TryGetValue(lConverter.ExportClassType, out lGuids))
                {
                    // no instance of this type exists in this export
                    continue;
                }

                // now walk over each of the guid
                foreach (Guid lGuid in lGuids)
                {
                    // retrieve model from repository
                    BaseModel lModelRef = ModelRepository.Instance.GetModel(lGuid);

                    // A model that is no longer in the repository is skipped without an error
                    // entry.
                    if (lModelRef != null)
                    {
                        aCallback(lConverter, lModelRef);
                    }
                }
            }
        }

        /// <summary>
        /// Writes all models which are to be exported to the Context, grouped and not in hierarchical order
        /// </summary>
        private void WriteFlatModels()
        {
            // write the shared properties first
            WriteFlatModels((aConverter, aModelRef) =>
                                {
                                    // This first pass runs before Begin("Content"), so anything
                                    // PrepareConvert writes lands outside the Content element and
                                    // can fill the aggregators before any model is converted.
                                    aConverter.PrepareConvert(aModelRef, Context);
                                });

            // write out the actual content
            Context.Begin("Content");
            WriteFlatModels((aConverter, aModelRef) =>
                {
                    if (Progress != null)
                    {
                        // There is one step per model visited in the second pass, which matches
                        // the count passed to SetMaxProgress in BuildTree.
                        Progress.Step(1);
                    }

                    // start export and remember how deeply we have nested
                    if (aConverter.ConvertBegin(aModelRef, Context))
                    {
                        // Convert and ConvertEnd only run when the previous stage returned true. A
                        // converter that returns false from ConvertBegin has to leave the context
                        // balanced by itself.
                        if (aConverter.Convert(aModelRef, Context))
                        {
                            aConverter.ConvertEnd(aModelRef, Context);
                        }
                    }
                });

            Context.End();
        }

        /// <summary>
        /// Walks the exporter node tree to write out the hierarchical information
        /// </summary>
        private void WriteHierarchy()
        {
            Context.Begin("Hierarchy");
            // Only the first child of the root node is written. Additional nodes attached through
            // RegisterAdditionalObject after it are left out of the hierarchy.
            if (RootNode.Children.Count > 0)
            {
                WriteHierarchyNode(RootNode.Children[0]);
            }
            Context.End();
        }

        /// <summary>
        /// Writes a single hierarchy node and recurses down along its children.
        /// </summary>
        /// <param name="aRootElement">The export node</param>
        private void WriteHierarchyNode(ExportNode aRootElement)
        {
            Context.Begin("Node");
            Context.AddProperty("Guid", aRootElement.Object.Id);
            // Types without a converter fall back to the CLR class name.
            Context.AddProperty("Type", GetTypeExportName(aRootElement.Object.GetType()));

            foreach (ExportNode lChildNode in aRootElement.Children)
            {
                WriteHierarchyNode(lChildNode);
            }
            Context.End();
        }

        /// <summary>
        /// Creates error entries for all dead references.
        /// </summary>
        private void AddDeadReferences()
        {
            Context.CalculateDeadReferences();
            // If DeadReferences is null or empty, no log line and no error entries are produced.
            if (Context.DeadReferences == null || Context.DeadReferences.Count == 0)
            {
                return;
            }

            LogInfo("Elravo.Export.Xml.WriteDeadReferences.Info");
            foreach (Guid lDeadReference in Context.DeadReferences)
            {
                Context.AddError(
                    String.Format(
                        "Model {0} is referenced but not exported!",
                        lDeadReference));
            }
        }


        /// <summary>
        /// Write all error information to the context
        /// </summary>
        private void WriteExportErrors()
        {
            // When there are no errors, the ExportErrors element is left out of the document
            // entirely.
            if (Context.Errors.Count <= 0)
            {
                return;
            }

            LogInfo("Elravo.Export.Xml.WriteExportErrors.Info");
            Context.Begin("ExportErrors");
            foreach (string lExportError in Context.Errors)
            {
                Context.Begin("Error");
                Context.SetValue(lExportError);
                Context.End();
            }
            Context.End();
        }

        #region Logging helpers

        /// <summary>
        /// Just a simple wrapper for localized string info logging.
        /// </summary>
        /// <param name="aFormat">format string</param>
        /// <param name="aParams">format replacements</param>
        private void LogInfo(string aFormat, params object[] aParams)
        {
            AddLogEntry(aFormat, LogEntryType.Details, aParams);
        }

        /// <summary>
        /// Just a simple wrapper for log output which is only active when scanning trace ids.
        /// </summary>
        /// <param name="aFormat">format string</param>
        /// <param name="aParams">format replacements</param>
        [Conditional("DEBUG")]
        private void LogTrace(string aFormat, params object[] aParams)
        {
            AddLogEntry(aFormat, LogEntryType.Trace, aParams);
        }

        /// <summary>
        /// For really detailled non-localized output in debug, used for debug output only.
        /// </summary>
        /// <param name="aFormat">format string</param>
        /// <param name="aParams">format replacements</param>
        [Conditional("DEBUG")]
        private void ImplementationError(string aFormat, params object[] aParams)
        {
            if (Progress == null)
            {
                return;
            }

            // With null parameters the format string is reported verbatim, so braces in it are not
            // treated as placeholders.
            Progress.ReportProgress(aParams == null ? aFormat : String.Format(aFormat, aParams), LogEntryType.ImplementationError);
        }

        /// <summary>
        /// Just a simple wrapper for error logging with localized string.
        /// </summary>
        /// <param name="aFormat">format string</param>
        /// <param name="aParams">format replacements</param>
        private void LogError(string aFormat, params object[] aParams)
        {
            AddLogEntry(aFormat, LogEntryType.Error, aParams);
        }

        /// <summary>
        /// Adds an entry to the progress log.
        /// </summary>
        /// <param name="aFormat">Format to use for log entry</param>
        /// <param name="aType">Type of log entry</param>
        /// <param name="aParams">Parameters for format</param>
        private void AddLogEntry(string aFormat, LogEntryType aType, params object[] aParams)
        {
            if (Progress == null)
            {
                return;
            }

            ApplicationTextRepository lRepo = ApplicationManifest.Instance.TextRepository;
            // The parameters go both to the localizer and to String.Format. A localized text
            // containing literal braces would make the format call throw.
            string lStr = String.Format(lRepo.LocalizeString(aFormat, aParams), aParams);
            Progress.ReportProgress(lStr, true, aType);
        }
        #endregion

        /// <summary>
        /// Gets the parent-described export name for an object
        /// </summary>
        /// <param name="aType">Type of requested model</param>
        /// <returns>Export name of matching parser</returns>
        private string GetTypeExportName(Type aType)
        {
            ConverterBase lConv = ConverterRegistration.Instance.GetConverter(aType);
            if (lConv == null)
            {
                return aType.Name; // fall back to class name, but really shouldn't happen
            }

            return lConv.ExportName;
        }

        /// <summary>
        /// Registers a new object, adding it to the right inner dictionary.
        /// </summary>
        /// <param name="aObject">Object to register</param>
        /// <returns>True if the object is new, false if not</returns>
        private bool RegisterObject(BaseModel aObject)
        {
            if (aObject == null)
            {
                return false;
            }

            HashSet<Guid> lGuids;
            if (!TypeDictionary.TryGetValue(aObject.GetType(), out lGuids))
            {
                lGuids = new HashSet<Guid>();
                TypeDictionary.Add(aObject.GetType(), lGuids);
            }

            // The duplicate check is per concrete type, since the same Guid under two types would
            // count twice. The counter only grows for new entries, so it equals the number of
            // distinct registrations.
            bool lIsNew = !lGuids.Contains(aObject.Id);
            if (lIsNew)
            {
                lGuids.Add(aObject.Id);
                mRegisteredObjects++;
            }

            return lIsNew;
        }

        /// <summary>
        /// Run a preparse to build up the sight of the export
        /// </summary>
        private void BuildTree()
        {
            if (RootModel == null)
            {
                return;
            }

            // prepare the root node
            RootNode = ExportNode.CreateRoot();
            // The current node starts at the root and is moved down by PreConversion and back up
            // by PostConversion during traversal.
            mCurrentNode = RootNode;
            mRegisteredObjects = 0;

            // start a prepass to create all entries required for the final export
            SystemModelFinder.TraverseOdt(RootModel, ParsingFlags, null, PreConversion, null, PostConversion, Context);

            // unlike the conversion to and from unity, we cannot rely on the references leading to other TraitsGroups for all
            // of the basic traits, so we use the TraitManager method to acquire the missing items manually
            HashSet<ModelReference<TraitOverride>> lRefs = TraitManager.Instance.BasicTraitsReferences;
            foreach(ModelReference<TraitOverride> lTrait in lRefs)
            {
                // Basic traits not reached by the traversal are still registered here, so they get
                // flat output and appear under the root node.
                RegisterAdditionalObject(lTrait.Model);                
            }

            // generate max number for progress bar to work properly
            if (Progress != null)
            {
                // The maximum is set after the extra basic traits have been added, so the bar
                // reaches its maximum at the end of WriteFlatModels.
                Progress.SetMaxProgress(mRegisteredObjects);
            }
        }

        /// <summary>
        /// A normal block.
        /// </summary>
        /// <param name="aModel">The next element</param>
        /// <param name="aPropertyName">The property which this object hangs under</param>
        /// <param name="aPayload">The payload (given to the algorithm in the call)</param>
        /// <returns>False if the TraverseOdt method should not descend along this path</returns>
        private bool PreConversion(BaseModel aModel, string aPropertyName, object aPayload)
        {
            // Only business models can produce nodes. Everything else is ignored.
            BusinessModel lBuss = aModel as BusinessModel;
            if (lBuss == null)
            {
                return false;
            }

            ConverterBase lConv = ConverterRegistration.Instance.GetConverter(lBuss.GetType());
            bool lHasConverter = (lConv != null);

            // Only models that hang directly at the traversal root or under a Children property
            // become hierarchy nodes. Models under other properties are neither registered nor
            // nested.
            if ((string.IsNullOrEmpty(aPropertyName) || aPropertyName == "Children") && lHasConverter)
            {
                if (lConv.IsExportable)
                {
                    LogTrace("Elravo.Export.Xml.Export.Trace", aPayload, mCurrentNode.Depth, lBuss.GetType().Name, lConv.ExportName,
                            aPropertyName);

                    // The current node only moves down for a first registration. A model seen
                    // again does not descend, yet PostConversion still moves up for it.
                    if (RegisterObject(aModel))
                    {
                        mCurrentNode = mCurrentNode.NewChild(aModel);
                    }
                }
            }

            // The return value is always false, and the traversal flags decide the descent.
            return false;
        }

        /// <summary>
        /// This mirrors PreConversion's conditions, so each downward move for a node is paired with
        /// exactly one move back to its parent.
        /// </summary>
        private bool PostConversion(BaseModel aModel, string aPropertyName, object aPayload)
        {
            BusinessModel lBuss = aModel as BusinessModel;
            if (lBuss == null)
            {
                return false;
            }

            ConverterBase lConv = ConverterRegistration.Instance.GetConverter(lBuss.GetType());
            bool lHasConverter = (lConv != null);

            // only return from models that we actually have a converter for - otherwise, we never left and
            // wouldn't return, merging siblings into their parent node
            if (lHasConverter && lConv.IsExportable)
            {
                // check if this is a collection and write endmarkers if yes
                if (string.IsNullOrEmpty(aPropertyName) || aPropertyName == "Children")
                {
                    // This climbs back to the parent node after the model's subtree has been
                    // visited.
                    mCurrentNode = mCurrentNode.Parent;
                }
            }
            return false;
        }
        #endregion
    }
}
