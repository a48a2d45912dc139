using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Elravo.ModelFramework;
using Elravo.Models;
using Elravo.Models.Assets;
using Elravo.Models.Entities;
using Elravo.Models.General;
using Elravo.Models.General.ModelCustomization;
using Elravo.Models.General.ModelCustomization.Tools;
using Elravo.Models.Journeys;
using Elravo.Models.Notes;
using Elravo.Models.Story;
using Elravo.Models.Worlds;
using Elravo.Reporting.Shared;
using Elravo.Reporting.Shared.ViewModels;
using Elravo.Reporting.XmlContentExport;
using Elravo.Reporting.XmlContentExport.ViewModels;
using Elravo.Utils.Manifests;
using Elravo.Utils.Qml;
using Elravo.Utils.StaticUtils;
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
			sNs = aDoc.Root.Name.Namespace;
			sNoteNs = aDoc.Root.GetNamespaceOfPrefix("n");
			return aDoc;
		}
		private const int cEnglish = 1033;
		private const int cGerman = 1031;

		private FlowFragment mProject;
		private FeatureBlueprint mStats;
		private TraitOverride mStrength, mMotto;
		private FeatureOverride mCharacterStats;
		private TraitOverride mCharacterStrength;
		private Entity mAlice;
		private Dialog mGreeting;
		private Pin mGreetingIn;
		private Jump mJump;
		private Entity mGone;

		#region Project

		private static T Named<T>(T aModel, string aName) where T : BusinessModel
		{
			aModel.DisplayName = aName;
			ElravoLocalizedTextAttachedModel.SetText(aModel, "DisplayName", cEnglish, aName);
			return aModel;
		}

		private static TraitOverride Layer(FeatureBase aFeature, TraitBase aBase, TraitOverride.TraitLayers aLayer)
		{
			return aFeature.AddTrait(new TraitOverride { TraitLayer = aLayer, BaseTrait = new ModelReference<TraitBase>(aBase.Id) });
		}

		private static TraitOverride Property<T>(FeatureBlueprint aFeature, string aTechnicalName) where T : TraitTemplate
		{
			var lTrait = Layer(aFeature, TraitManager.Instance.GetBasicTrait<T>(), TraitOverride.TraitLayers.OverrideForAllFlows);
			lTrait.TechnicalName = aTechnicalName;
			lTrait.DisplayNameMultiLanguageText = new ElravoMultiLanguageText(cEnglish, aTechnicalName);
			lTrait.DisplayNameMultiLanguageText.Strings[cGerman] = aTechnicalName + "-de";
			return lTrait;
		}

		private Entity Character(string aName, double aStrength)
		{
			var lEntity = mProject.AddChild(Named(new Entity(), aName));
			lEntity.FeatureStorage = new FeatureStorage { OriginTemplate = new ModelReference<ModelTemplate>(mCharacterStats.Parent.Id), Parent = lEntity };
			var lFeature = lEntity.FeatureStorage.AddFeature(new FeatureOverride { BaseFeature = new ModelReference<FeatureBase>(mCharacterStats.Id) });
			foreach (var lTrait in mCharacterStats.Traits)
			{
				Layer(lFeature, lTrait, TraitOverride.TraitLayers.Value);
			}
			lFeature.Traits.First().SetProperty("Value", aStrength);
			return lEntity;
		}

		/// <summary>
		/// A top-level flow with a feature, a template, two entities made from it, a chapter with a
		/// dialog, a hub, a jump, a comment and a note, a location with a spot, an asset, links
		/// (one to a deleted entity) and a journey; it becomes the current project.
		/// </summary>
		private void BuildProject()
		{
			mProject = Named(new FlowFragment(), "Project: One");
			mStats = mProject.AddChild(Named(new FeatureBlueprint { TechnicalName = "Stats" }, "Stats"));
			mStrength = Property<NumberTraitTemplate>(mStats, "Strength");
			mStrength.SetProperty("Value", 10.0);
			mMotto = Property<ShortTextTraitTemplate>(mStats, "Motto");
			var lCharacter = mProject.AddChild(new ModelTemplate { TechnicalName = "Character" });
			mCharacterStats = lCharacter.AddChild(new FeatureOverride { FeatureLayer = FeatureOverride.FeatureLayers.FeatureOverriden, BaseFeature = new ModelReference<FeatureBase>(mStats.Id) });
			mCharacterStrength = Layer(mCharacterStats, mStrength, TraitOverride.TraitLayers.OverrideForCurrentFlow);
			mCharacterStrength.SetProperty("Value", 50.0);
			Layer(mCharacterStats, mMotto, TraitOverride.TraitLayers.Template);
			mAlice = Character("Alice", 70.0);
			Character("Bob", 20.0);

			var lMap = mProject.AddChild(Named(new Asset { AssetFilename = "map.png", Category = FileCategory.Names.Image }, "Map"));
			var lTown = mProject.AddChild(Named(new Location(), "Town"));
			lTown.BackgroundImageAsset = new ModelDependency(lTown, lMap);
			lTown.AddChild(Named(new Spot(), "Well"));

			var lChapter = mProject.AddChild(Named(new FlowFragment(), "Chapter"));
			mGreeting = lChapter.AddChild(Named(new Dialog(), "Greeting"));
			ElravoLocalizedTextAttachedModel.SetText(mGreeting, DiagramItem.TextProperty, cEnglish, "Hello <you>!");
			ElravoLocalizedTextAttachedModel.SetText(mGreeting, DiagramItem.TextProperty, cGerman, "Hallo!");
			mGreetingIn = mGreeting.AddInputPin("");
			mGreeting.AddOutputPin("seen = true");
			lChapter.AddChild(new Hub());
			mJump = lChapter.AddChild(new Jump());
			mJump.Target = new ModelDependency(mJump, mGreeting);
			mJump.TargetPinReference = new ModelReference<Pin>(mGreetingIn.Id);
			var lComment = lChapter.AddChild(new Comment { CreatedBy = "me" });
			ElravoLocalizedTextAttachedModel.SetText(lComment, DiagramItem.TextProperty, CommonConstsId, "plain");
			lChapter.AddChild(new Note { CachedScratchMl = QmlDocument.CreateFromString("<Doc><Content><P>Ask <E EntityGuid=\"" + mAlice.Id + "\">Alice</E></P><Selection /></Content></Doc>") });

			mProject.AddChild(new Link()).Target = new ModelDependency(mProject, mAlice);
			mGone = new Entity();
			mProject.AddChild(new Link()).Target = new ModelDependency(mProject, mGone);
			ModelRepository.Instance.Remove(mGone);
			mProject.AddChild(Named(new Journey(), "Walk")).AddPoint(JourneyPointTypes.Pin, JourneyReachedByActionTypes.Start, mGreetingIn);

			ElravoApp.Instance.CurrentProject = mProject;
		}

		private static int CommonConstsId { get { return Elravo.Localization.CommonConsts.sUnlocalizedStringLanguageId; } }

		private static bool Run(XmlReportSettingsModel aSettings, ProgressSegment aProgress = null)
		{
			IReportWorker lWorker = new ReportXmlContentExport { ExportSettings = aSettings }.CreateReportWorker(new List<BusinessModel>());
			lWorker.Progress = aProgress;
			return lWorker.Execute();
		}

		private XDocument Export()
		{
			BuildProject();
			var lStream = new MemoryStream();
			Assert.True(Run(new XmlReportSettingsModel { ExportStream = lStream }));
			return WithNamespaces(XDocument.Parse(System.Text.Encoding.UTF8.GetString(lStream.ToArray()).TrimStart('\uFEFF')));
		}

		private static XElement ById(XDocument aDoc, Guid aId)
		{
			return aDoc.Root.Element(sNs + "Content").Elements().Single(aE => (string)aE.Attribute("Guid") == aId.ToString());
		}

		#endregion

		[Fact]
		public void ExportToFile_WritesEveryModelKindHierarchyAndErrors()
		{
			BuildProject();
			string lPath = Path.Combine(Path.GetTempPath(), "p004-" + Guid.NewGuid() + ".xml");
			try
			{
				Assert.True(Run(new XmlReportSettingsModel { Filename = lPath, ExportStream = new MemoryStream() }));
				byte[] lBytes = File.ReadAllBytes(lPath);
				Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, lBytes.Take(3));
				XDocument lDoc = WithNamespaces(XDocument.Load(lPath));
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
				Assert.Equal("2", (string)lContent.Element(sNs + "Dialog").Element(sNs + "Pins").Attribute("Count"));
				Assert.Equal(@"Assets\Image\", (string)lContent.Element(sNs + "Asset").Element(sNs + "AssetPath"));
				Assert.Equal("me", (string)lContent.Element(sNs + "Comment").Element(sNs + "CreatedBy"));
				Assert.Equal((string)lContent.Element(sNs + "Asset").Attribute("Guid"), (string)lContent.Element(sNs + "Location").Element(sNs + "BackgroundImage").Attribute("GuidRef"));
				var lNote = lContent.Element(sNs + "Note").Element(sNs + "NoteContent").Element(sNoteNs + "Content");
				Assert.Equal(mAlice.Id.ToString(), (string)lNote.Descendants(sNoteNs + "E").Single().Attribute(sNoteNs + "EntityGuid"));
				Assert.Empty(lNote.Descendants(sNoteNs + "Selection"));
				var lPoint = lContent.Element(sNs + "Journey").Element(sNs + "JourneyPoints").Element(sNs + "JourneyPoint");
				Assert.Equal(mGreeting.Id.ToString(), (string)lPoint.Element(sNs + "Target").Attribute("GuidRef"));
				var lAliceFeature = ById(lDoc, mAlice.Id).Element(sNs + "Features").Element(sNs + "Feature");
				Assert.Equal("Stats", (string)lAliceFeature.Attribute("Name"));
				Assert.Equal("70", (string)lAliceFeature.Element(sNs + "Properties").Element(sNs + "Strength"));

				var lRoot = lDoc.Root.Element(sNs + "Hierarchy").Elements(sNs + "Node").Single();
				Assert.Equal(mProject.Id.ToString(), (string)lRoot.Attribute("Guid"));
				Assert.Equal("FlowFragment", (string)lRoot.Attribute("Type"));
				Assert.Contains(lRoot.Descendants(sNs + "Node"), aN => (string)aN.Attribute("Guid") == mGreeting.Id.ToString() && (string)aN.Parent.Attribute("Type") == "FlowFragment");

				var lErrors = lDoc.Root.Element(sNs + "ExportErrors").Elements(sNs + "Error").Select(aE => aE.Value).ToList();
				Assert.Contains(lErrors, aE => aE.Contains("has broken reference to " + mGone.Id));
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

			var lSettings = new XmlReportSettingsModel();
			var lProgress = new ProgressSegment();
			bool lWasInteractive = ApplicationManifest.Instance.IsInteractive;
			try
			{
				ApplicationManifest.Instance.IsInteractive = true;
				Assert.False(Run(lSettings, lProgress));
				Assert.Contains(lProgress.Entries, aE => aE.Key == Elravo.Utils.LogEntryType.Error);

				ApplicationManifest.Instance.IsInteractive = false;
				var lError = Assert.Throws<ArgumentException>(() => Run(lSettings));
				Assert.Contains("neither filename nor stream", lError.Message);
			}
			finally
			{
				ApplicationManifest.Instance.IsInteractive = lWasInteractive;
			}
		}

		[Fact]
		public void SettingsViewModel_DefaultsChoosesAndSelects_FilterTakesProjectRootsOnly()
		{
			BuildProject();
			var lSettings = new XmlReportSettingsModel();
			var lViewModel = new XmlContentSettingsViewModel(new ReportPluginInfo(), lSettings);
			string lDefault = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), FileUtils.ToFilename("Project: One") + ".xml");
			Assert.Equal(lDefault, lViewModel.Filename);
			Assert.Equal(lDefault, lSettings.Filename);

			var lDialog = ReportSettingsViewModel.FileDialog;
			string lAsked = null;
			try
			{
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
			Assert.Equal(new BusinessModel[] { mProject }, lViewModel.ModelPicker.CheckedModels);

			var lFilter = new XmlExportModelFilter();
			Assert.True(lFilter.IsExportable(RootModel.Instance) && lFilter.IsCheckable(RootModel.Instance));
			Assert.False(lFilter.IsExportable(mProject) || lFilter.IsCheckable(mProject));
			Assert.False(lFilter.IsDescendable(RootModel.Instance));
		}

		[Fact]
		public void Definitions_AreWrittenOnce_BasedOnTheirParents()
		{
			XDocument lDoc = Export();
			var lGuids = lDoc.Root.Element(sNs + "Content").Elements().Select(aE => (string)aE.Attribute("Guid")).ToList();
			Assert.Equal(lGuids.Count, lGuids.Distinct().Count());

			// blueprint, template layer and property template chain
			Assert.Null(ById(lDoc, mStats.Id).Attribute("BasedOn"));
			Assert.Equal(mStats.Id.ToString(), (string)ById(lDoc, mCharacterStats.Id).Attribute("BasedOn"));
			Assert.Equal(mStrength.Id.ToString(), (string)ById(lDoc, mCharacterStrength.Id).Attribute("BasedOn"));
			var lNumber = TraitManager.Instance.GetBasicTrait<NumberTraitTemplate>();
			Assert.Equal(lNumber.Id.ToString(), (string)ById(lDoc, mStrength.Id).Attribute("BasedOn"));
			Assert.Equal("NumberPropertyDefinition", ById(lDoc, lNumber.Id).Name.LocalName);
			Assert.Equal("50", (string)ById(lDoc, mCharacterStrength.Id).Element(sNs + "DefaultValue"));

			// a template layer that changes nothing is not written: its feature points at the blueprint's property
			var lRefs = ById(lDoc, mCharacterStats.Id).Element(sNs + "PropertyDefinitions").Elements().Select(aE => (string)aE.Attribute("GuidRef"));
			Assert.Equal(new[] { mCharacterStrength.Id.ToString(), mMotto.Id.ToString() }, lRefs);
			Assert.Equal(2, lDoc.Descendants(sNs + "TextPropertyDefinition").Count());

			// both entities point at the one definition of the template's feature
			var lFeatureRefs = lDoc.Descendants(sNs + "Feature").Select(aE => (string)aE.Attribute("GuidRef")).ToList();
			Assert.Equal(new[] { mCharacterStats.Id.ToString(), mCharacterStats.Id.ToString() }, lFeatureRefs);
		}

		[Fact]
		public void Texts_AreWrittenPerLanguage_OrPlain()
		{
			XDocument lDoc = Export();
			var lText = ById(lDoc, mGreeting.Id).Element(sNs + "Text");
			Assert.Equal("2", (string)lText.Attribute("Count"));
			var lStrings = lText.Elements(sNs + "LocalizedString").ToDictionary(aE => (string)aE.Attribute("Lang"), aE => aE);
			Assert.Equal("Hello <you>!", lStrings["en-US"].Value);
			Assert.IsType<XCData>(lStrings["en-US"].FirstNode);
			Assert.Equal("Hallo!", lStrings["de-DE"].Value);

			var lComment = lDoc.Root.Element(sNs + "Content").Element(sNs + "Comment");
			Assert.Equal("", (string)lComment.Element(sNs + "Text").Element(sNs + "LocalizedString").Attribute("Lang"));
			Assert.Null(lComment.Element(sNs + "DisplayName"));
			Assert.Equal("0", (string)ById(lDoc, mJump.Id).Element(sNs + "Text").Attribute("Count"));
			Assert.Equal("Jump to Greeting", ById(lDoc, mJump.Id).Element(sNs + "DisplayName").Value);

			var lNames = ById(lDoc, mStrength.Id).Element(sNs + "DisplayName").Elements().Select(aE => (string)aE.Attribute("Lang") + "=" + aE.Value);
			Assert.Equal(new[] { "en-US=Strength", "de-DE=Strength-de" }, lNames);
			Assert.Equal("Strength", ById(lDoc, mStrength.Id).Element(sNs + "TechnicalName").Value);
		}
	}
}
