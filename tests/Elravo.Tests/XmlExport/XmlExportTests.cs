/*
 * Runs the XML content export the way its host would, over the example project made the host's
 * current project, and checks the written XML. The checks cover every model kind, references and
 * pins, the hierarchy, the error list, definitions written once with their BasedOn chain, counts
 * of accepted references, and texts per language. Export builds the project, applies an optional
 * change, writes to a memory stream and parses the result. WithNamespaces has to run before any
 * element lookup, because sNs and sNoteNs hold the namespaces of the last document read. Other
 * tests cover the settings view model, the file dialog hook and the model filter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Elravo.ModelFramework;
using Elravo.Models;
using Elravo.Models.Entities;
using Elravo.Models.General;
using Elravo.Models.General.ModelCustomization;
using Elravo.Models.General.ModelCustomization.Tools;
using Elravo.Models.Story;
using Elravo.Reporting.Shared;
using Elravo.Reporting.Shared.ViewModels;
using Elravo.Reporting.XmlContentExport;
using Elravo.Reporting.XmlContentExport.ViewModels;
using Elravo.Utils.Manifests;
using Xunit;

namespace Elravo.Tests.XmlExport
{
	/// <summary>
	/// The plug-in as the host runs it: ReportXmlContentExport with settings, CreateReportWorker,
	/// Execute, over a small project in the stand-in host. One class, because the export works on
	/// the host's and the plug-in's singletons.
	/// </summary>
	public class XmlExportTests
	{
		// the export's default and "n" namespaces, as the last read document declares them
		private static XNamespace sNs;
		private static XNamespace sNoteNs;

		private static XDocument WithNamespaces(XDocument aDoc)
		{
			// GetNamespaceOfPrefix gives null when the root does not declare n.
			sNs = aDoc.Root.Name.Namespace;
			sNoteNs = aDoc.Root.GetNamespaceOfPrefix("n");
			return aDoc;
		}
		/// <summary>
		/// BuildProject picks these models from the current project; each test builds the project
		/// again before using them.
		/// </summary>
		private FlowFragment mProject;
		private FeatureBlueprint mStats;
		private TraitOverride mStrength;
		private FeatureOverride mCharacterStats;
		private TraitOverride mCharacterStrength;
		private Entity mAlice;
		private Dialog mGreeting;
		private Pin mGreetingIn;
		private Jump mJump;
		private Guid mGoneId;

		#region Project

		/// <summary>
		/// The example's project (XmlExportExample builds it as the host would) becomes the current
		/// project; the models the tests look at are picked from it.
		/// </summary>
		private void BuildProject()
		{
			mProject = XmlExportExample.Program.BuildProject();
			// Run passes the worker an empty model list, yet the output covers this project.
			ElravoApp.Instance.CurrentProject = mProject;
			mStats = Child<FeatureBlueprint>(mProject, "Stats");
			mStrength = mStats.Traits.First();
			// A null name takes the first ModelTemplate; its single child is the feature override
			// that the tests expect to be based on Stats.
			mCharacterStats = (FeatureOverride)Child<ModelTemplate>(mProject, null).Children.Single();
			mCharacterStrength = mCharacterStats.Traits.First();
			mAlice = Child<Entity>(mProject, "Alice");
			var lChapter = Child<FlowFragment>(mProject, "Chapter 1");
			mGreeting = Child<Dialog>(lChapter, "Greeting");
			mGreetingIn = mGreeting.InputPins[0];
			mJump = Child<Jump>(lChapter, "Back");
			// The id of the model the broken link points at; the error list is expected to name
			// it.
			mGoneId = Child<Link>(mProject, "Broken link").Target.CurrentModel.Guid;
		}

		private static T Child<T>(HierarchicalModel aParent, string aName) where T : BaseModel
		{
			// A null name takes the first child of type T; First throws if nothing matches.
			return aParent.Children.OfType<T>().First(aM => aName == null || aM.DisplayName == aName);
		}

		private static bool Run(XmlReportSettingsModel aSettings, ProgressSegment aProgress = null)
		{
			// The worker gets an empty model list; the settings decide where the output goes.
			IReportWorker lWorker = new ReportXmlContentExport { ExportSettings = aSettings }.CreateReportWorker(new List<BusinessModel>());
			lWorker.Progress = aProgress;
			return lWorker.Execute();
		}

		private XDocument Export(Action aChange = null)
		{
			BuildProject();
			if (aChange != null)
			{
				aChange();
			}
			var lStream = new MemoryStream();
			Assert.True(Run(new XmlReportSettingsModel { ExportStream = lStream }));
			// UTF-8 decoding keeps the byte order mark as a leading U+FEFF character, which is
			// trimmed before parsing.
			return WithNamespaces(XDocument.Parse(System.Text.Encoding.UTF8.GetString(lStream.ToArray()).TrimStart('\uFEFF')));
		}

		private static XElement ById(XDocument aDoc, Guid aId)
		{
			// Guids are compared in their default ToString form; Single fails on a missing or
			// repeated id.
			return aDoc.Root.Element(sNs + "Content").Elements().Single(aE => (string)aE.Attribute("Guid") == aId.ToString());
		}

		#endregion

		[Fact]
		public void ExportToFile_WritesEveryModelKindHierarchyAndErrors()
		{
			BuildProject();
			string lPath = Path.Combine(Path.GetTempPath(), "xmlexport-" + Guid.NewGuid() + ".xml");
			try
			{
				// Both a file name and a stream are set; the checks read the file.
				Assert.True(Run(new XmlReportSettingsModel { Filename = lPath, ExportStream = new MemoryStream() }));
				byte[] lBytes = File.ReadAllBytes(lPath);
				// The file starts with the UTF-8 byte order mark.
				Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, lBytes.Take(3));
				XDocument lDoc = WithNamespaces(XDocument.Load(lPath));
				// Two tabs before an element show tab indentation at the second level.
				Assert.Contains("\n\t\t<", File.ReadAllText(lPath));

				var lContent = lDoc.Root.Element(sNs + "Content");
				var lKinds = new HashSet<string>(lContent.Elements().Select(aE => aE.Name.LocalName));
				foreach (string lKind in new[] { "Entity", "Dialog", "Hub", "Jump", "Comment", "Note", "Location", "Spot", "Asset", "Link", "FlowFragment", "Journey",
				                                 "FeatureDefinition", "NumberPropertyDefinition", "TextPropertyDefinition" })
				{
					Assert.Contains(lKind, lKinds);
				}

				var lTarget = lContent.Element(sNs + "Jump").Element(sNs + "Target");
				Assert.Equal(mGreeting.Id.ToString(), (string)lTarget.Attribute("GuidRef"));
				Assert.Equal(mGreetingIn.Id.ToString(), (string)lTarget.Attribute("PinRef"));
				// The greeting dialog is written with two pins.
				Assert.Equal("2", (string)lContent.Element(sNs + "Dialog").Element(sNs + "Pins").Attribute("Count"));
				Assert.Equal(@"Assets\Image\", (string)lContent.Element(sNs + "Asset").Element(sNs + "AssetPath"));
				Assert.Equal("author", (string)lContent.Element(sNs + "Comment").Element(sNs + "CreatedBy"));
				// The location's background image refers to the asset by its Guid.
				Assert.Equal((string)lContent.Element(sNs + "Asset").Attribute("Guid"), (string)lContent.Element(sNs + "Location").Element(sNs + "BackgroundImage").Attribute("GuidRef"));
				var lNote = lContent.Element(sNs + "Note").Element(sNs + "NoteContent").Element(sNoteNs + "Content");
				// Note content is in the n namespace, and its entity mark carries Alice's id in an
				// n-prefixed attribute; no Selection element is written.
				Assert.Equal(mAlice.Id.ToString(), (string)lNote.Descendants(sNoteNs + "Entity").Single().Attribute(sNoteNs + "EntityGuid"));
				Assert.Empty(lNote.Descendants(sNoteNs + "Selection"));
				// Of the journey's points, the one of type Pin refers to the greeting dialog.
				var lPoint = lContent.Element(sNs + "Journey").Element(sNs + "JourneyPoints").Elements().Single(aP => (string)aP.Attribute("Type") == "Pin");
				Assert.Equal(mGreeting.Id.ToString(), (string)lPoint.Element(sNs + "Target").Attribute("GuidRef"));
				var lAliceFeature = ById(lDoc, mAlice.Id).Element(sNs + "Features").Element(sNs + "Feature");
				Assert.Equal("Stats", (string)lAliceFeature.Attribute("Name"));
				Assert.Equal("70", (string)lAliceFeature.Element(sNs + "Properties").Element(sNs + "Strength"));

				// The hierarchy has a single root node, the project.
				var lRoot = lDoc.Root.Element(sNs + "Hierarchy").Elements(sNs + "Node").Single();
				Assert.Equal(mProject.Id.ToString(), (string)lRoot.Attribute("Guid"));
				Assert.Equal("FlowFragment", (string)lRoot.Attribute("Type"));
				// The greeting sits below a FlowFragment node.
				Assert.Contains(lRoot.Descendants(sNs + "Node"), aN => (string)aN.Attribute("Guid") == mGreeting.Id.ToString() && (string)aN.Parent.Attribute("Type") == "FlowFragment");

				var lErrors = lDoc.Root.Element(sNs + "ExportErrors").Elements(sNs + "Error").Select(aE => aE.Value).ToList();
				// The broken link shows up in ExportErrors with the id it points at.
				Assert.Contains(lErrors, aE => aE.Contains("has broken reference to " + mGoneId));
			}
			finally
			{
				File.Delete(lPath);
			}
		}

		[Fact]
		public void ExportWithoutFileName_GoesToStream_AndWithoutEitherFails()
		{
			XDocument lDoc = Export();
			Assert.Equal("Export", lDoc.Root.Name.LocalName);
			Assert.Equal(mProject.Id.ToString(), (string)lDoc.Root.Element(sNs + "Hierarchy").Element(sNs + "Node").Attribute("Guid"));

			// These settings have neither a file name nor a stream.
			var lSettings = new XmlReportSettingsModel();
			var lProgress = new ProgressSegment();
			bool lWasInteractive = ApplicationManifest.Instance.IsInteractive;
			try
			{
				ApplicationManifest.Instance.IsInteractive = true;
				// In interactive mode the failure becomes an error entry in the progress, and
				// Execute returns false.
				Assert.False(Run(lSettings, lProgress));
				Assert.Contains(lProgress.Entries, aE => aE.Key == Elravo.Utils.LogEntryType.Error);

				ApplicationManifest.Instance.IsInteractive = false;
				// Outside interactive mode the same settings throw ArgumentException.
				var lError = Assert.Throws<ArgumentException>(() => Run(lSettings));
				Assert.Contains("neither filename nor stream", lError.Message);
			}
			finally
			{
				// IsInteractive belongs to a shared singleton, so its old value is restored.
				ApplicationManifest.Instance.IsInteractive = lWasInteractive;
			}
		}

		[Fact]
		public void SettingsViewModel_DefaultsChoosesAndSelects_FilterTakesProjectRootsOnly()
		{
			BuildProject();
			var lSettings = new XmlReportSettingsModel();
			var lViewModel = new XmlContentSettingsViewModel(new ReportPluginInfo(), lSettings);
			string lDefault = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Example Project.xml");
			// The default is Example Project.xml in the Personal folder, and the view model writes
			// it into the settings as well.
			Assert.Equal(lDefault, lViewModel.Filename);
			Assert.Equal(lDefault, lSettings.Filename);

			var lDialog = ReportSettingsViewModel.FileDialog;
			string lAsked = null;
			try
			{
				// The static FileDialog hook is swapped to record the filter and extension and to
				// return a fixed path; the finally block puts the old hook back.
				ReportSettingsViewModel.FileDialog = (aFolder, aFilter, aExtension) => { lAsked = aFilter + " " + aExtension; return "/tmp/chosen.xml"; };
				lViewModel.ChooseCommand.Execute(null);
			}
			finally
			{
				ReportSettingsViewModel.FileDialog = lDialog;
			}
			Assert.Equal("Elravo-Export (*.xml)|*.xml .xml", lAsked);
			Assert.Equal("/tmp/chosen.xml", lSettings.Filename);

			lViewModel.InitSelection(mGreeting, new List<BusinessModel> { mAlice }, false);
			// Though a dialog and an entity are passed, only the project ends up checked.
			Assert.Equal(new BusinessModel[] { mProject }, lViewModel.ModelPicker.CheckedModels);

			var lFilter = new XmlExportModelFilter();
			// The filter allows the root model and nothing below it: the project is neither
			// exportable nor checkable, and the root is not descended into.
			Assert.True(lFilter.IsExportable(RootModel.Instance) && lFilter.IsCheckable(RootModel.Instance));
			Assert.False(lFilter.IsExportable(mProject) || lFilter.IsCheckable(mProject));
			Assert.False(lFilter.IsDescendable(RootModel.Instance));
		}

		[Fact]
		public void Definitions_AreWrittenOnce_BasedOnTheirParents()
		{
			XDocument lDoc = Export();
			var lGuids = lDoc.Root.Element(sNs + "Content").Elements().Select(aE => (string)aE.Attribute("Guid")).ToList();
			// No Guid appears twice in Content, so each definition is written once.
			Assert.Equal(lGuids.Count, lGuids.Distinct().Count());

			// blueprint, template layer and property template chain
			Assert.Null(ById(lDoc, mStats.Id).Attribute("BasedOn"));
			Assert.Equal(mStats.Id.ToString(), (string)ById(lDoc, mCharacterStats.Id).Attribute("BasedOn"));
			Assert.Equal(mStrength.Id.ToString(), (string)ById(lDoc, mCharacterStrength.Id).Attribute("BasedOn"));
			var lNumber = TraitManager.Instance.GetBasicTrait<NumberTraitTemplate>();
			// Strength is based on the host's basic number trait, which is written as a
			// NumberPropertyDefinition.
			Assert.Equal(lNumber.Id.ToString(), (string)ById(lDoc, mStrength.Id).Attribute("BasedOn"));
			Assert.Equal("NumberPropertyDefinition", ById(lDoc, lNumber.Id).Name.LocalName);
			// The template layer's default for Strength is 50.
			Assert.Equal("50", (string)ById(lDoc, mCharacterStrength.Id).Element(sNs + "DefaultValue"));

			// a template layer that changes nothing is not written: its feature points at the blueprint's property
			var lRefs = ById(lDoc, mCharacterStats.Id).Element(sNs + "PropertyDefinitions").Elements().Select(aE => (string)aE.Attribute("GuidRef"));
			// The overridden Strength comes first, then the blueprint's other traits by their own
			// ids.
			Assert.Equal(new[] { mCharacterStrength.Id }.Concat(mStats.Traits.Skip(1).Select(aT => aT.Id)).Select(aId => aId.ToString()), lRefs);
			// Exactly two text property definitions are written.
			Assert.Equal(2, lDoc.Descendants(sNs + "TextPropertyDefinition").Count());

			// both entities point at the one definition of the template's feature
			var lFeatureRefs = lDoc.Descendants(sNs + "Feature").Select(aE => (string)aE.Attribute("GuidRef")).ToList();
			// Both entities refer to the one feature definition of the template layer.
			Assert.Equal(new[] { mCharacterStats.Id.ToString(), mCharacterStats.Id.ToString() }, lFeatureRefs);
		}

		[Fact]
		public void EnumerationNumbersAndCountsOfAcceptedReferences()
		{
			TraitOverride lMood = null;
			XDocument lDoc = Export(() =>
			{
				// a number the host holds as a double, and a reference whose model is gone
				lMood = mStats.Traits.Single(aT => aT.TechnicalName == "Mood");
				// The value is set as the double 1.0 and must be written as 1, without a decimal
				// part.
				lMood.SetProperty("Value", 1.0);
				var lGone = new Entity();
				// Alice gets a reference to an entity that is then removed from the repository.
				mAlice.Attach(lGone);
				ModelRepository.Instance.Remove(lGone);
			});
			Assert.Equal("1", (string)ById(lDoc, lMood.Id).Element(sNs + "DefaultValue"));
			// The removed entity is not counted among Alice's references.
			Assert.Equal("1", (string)ById(lDoc, mAlice.Id).Element(sNs + "References").Attribute("Count"));
		}

		[Fact]
		public void Texts_AreWrittenPerLanguage_OrPlain()
		{
			XDocument lDoc = Export();
			var lText = ById(lDoc, mGreeting.Id).Element(sNs + "Text");
			// The greeting has texts in two languages.
			Assert.Equal("2", (string)lText.Attribute("Count"));
			var lStrings = lText.Elements(sNs + "LocalizedString").ToDictionary(aE => (string)aE.Attribute("Lang"), aE => aE);
			Assert.Equal("Hello <stranger>!", lStrings["en-US"].Value);
			// The en-US text holds angle brackets and is written as CDATA.
			Assert.IsType<XCData>(lStrings["en-US"].FirstNode);
			Assert.Equal("Hallo Fremder!", lStrings["de-DE"].Value);

			var lComment = lDoc.Root.Element(sNs + "Content").Element(sNs + "Comment");
			// The comment's text is written as one LocalizedString with an empty Lang, and the
			// comment has no DisplayName element.
			Assert.Equal("", (string)lComment.Element(sNs + "Text").Element(sNs + "LocalizedString").Attribute("Lang"));
			Assert.Null(lComment.Element(sNs + "DisplayName"));
			// The jump has no text entries but a plain DisplayName.
			Assert.Equal("0", (string)ById(lDoc, mJump.Id).Element(sNs + "Text").Attribute("Count"));
			Assert.Equal("Jump to Greeting", ById(lDoc, mJump.Id).Element(sNs + "DisplayName").Value);

			var lNames = ById(lDoc, mStrength.Id).Element(sNs + "DisplayName").Elements().Select(aE => (string)aE.Attribute("Lang") + "=" + aE.Value);
			// A localized display name is written per language, en-US then de-DE; the technical
			// name stays plain.
			Assert.Equal(new[] { "en-US=Strength", "de-DE=Stärke" }, lNames);
			Assert.Equal("Strength", ById(lDoc, mStrength.Id).Element(sNs + "TechnicalName").Value);
		}
	}
}
