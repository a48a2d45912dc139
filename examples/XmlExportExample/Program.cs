/*
 * Builds a small project tree in memory, makes it the current project and runs the XML content
 * export on it, writing to the file named on the command line. BuildProject creates each model
 * through helpers that name it, add feature properties, layer traits and apply a template to an
 * entity. Each model registers itself in the model repository when it is constructed, so
 * references by Id resolve while the export walks the tree. Features and templates must exist
 * before the entities that use them.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Elravo.Localization;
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
using Elravo.Reporting.XmlContentExport;
using Elravo.Utils.Qml;
using Elravo.Wpf.Framework.Diagram.Model;
using QuataTro.StaticUtils;

#endregion

namespace XmlExportExample
{
    /// <summary>
    /// Does the host's part of an XML content export: builds a small project in the stand-in
    /// host, makes it the current project and runs the plug-in's report worker.
    /// Usage: XmlExportExample.exe [output.xml]
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Windows language ids, used as keys of every multi-language text here; English is also
        /// the language of each display name that Named sets.
        /// </summary>
        private const int cEnglish = 1033;
        private const int cGerman = 1031;

        public static int Main(string[] aArgs)
        {
            // A relative argument becomes an absolute path against the current directory, so the
            // printed name is the file actually written; with no argument the file is export.xml
            // there.
            string lFileName = Path.GetFullPath(aArgs.Length > 0 ? aArgs[0] : "export.xml");

            // Must be set before the worker runs, because RootModel.DefaultModel returns this
            // project as the default for whole-project selections.
            ElravoApp.Instance.CurrentProject = BuildProject();

            var lReport = new ReportXmlContentExport { ExportSettings = new XmlReportSettingsModel { Filename = lFileName } };
            // Execute's result alone decides both the message and the exit code: true gives 0,
            // false gives 1.
            bool lDone = lReport.CreateReportWorker(new List<BusinessModel>()).Execute();

            Console.WriteLine(lDone ? "XML export written to " + lFileName : "XML export failed");
            return lDone ? 0 : 1;
        }

        /// <summary>
        /// The top-level flow of the project, with everything else below it.
        /// </summary>
        public static FlowFragment BuildProject()
        {
            var lProject = Named(new FlowFragment(), "Example Project");

            // template design: a feature with five properties, and a template for characters
            var lStats = lProject.AddChild(Named(new FeatureBlueprint { TechnicalName = "Stats", ExternalId = "F-1", ShortId = 0x101 }, "Stats"));
            // Each property is a TraitOverride over a built-in template at the all-flows layer;
            // Strength gets a default of 10 in the range 0 to 100.
            var lStrength = AddProperty<NumberTraitTemplate>(lStats, "Strength", "Strength", "Stärke");
            lStrength.SetProperty("Value", 10.0);
            lStrength.SetProperty("MinValue", 0.0);
            lStrength.SetProperty("MaxValue", 100.0);
            var lIsHero = AddProperty<BooleanTraitTemplate>(lStats, "IsHero", "Hero", "Held");
            var lMotto = AddProperty<ShortTextTraitTemplate>(lStats, "Motto", "Motto", "Motto");
            var lMood = AddProperty<EnumTraitTemplate>(lStats, "Mood", "Mood", "Laune");
            var lMoods = new EnumTraitValueDefinition();
            lMoods.Entries.Add(Named(new EnumTraitValueEntry { Value = 10, TechnicalName = "Calm" }, "Calm"));
            lMoods.Entries.Add(Named(new EnumTraitValueEntry { Value = 20, TechnicalName = "Angry" }, "Angry"));
            lMood.SetProperty("Definition", lMoods);
            lMood.SetProperty("Value", 0);
            var lHome = AddProperty<ReferenceSlotTraitTemplate>(lStats, "Home", "Home", "Zuhause");
            // Limits the reference to Location models, matched through TypeInfo, which compares by
            // manager index; the asset categories and the template list are left empty.
            lHome.SetProperty("AllowedModelTypes", new List<TypeInfo> { TypeInfoManager.GetTypeInfo(typeof(Location)) });
            lHome.SetProperty("AllowedAssetCategories", FileCategory.Names.None);
            lHome.SetProperty("AllowedModelTemplates", new List<ModelReference<ModelTemplate>>());

            var lCharacter = lProject.AddChild(new ModelTemplate { TechnicalName = "Character", ModelType = TypeInfoManager.GetTypeInfo(typeof(Entity)) });
            // This is the character template's own layer of the Stats feature, found through the
            // Id of Stats; the entity layers that Instantiate builds sit on top of it.
            var lCharacterStats = lCharacter.AddChild(new FeatureOverride { FeatureLayer = FeatureOverride.FeatureLayers.FeatureOverriden, BaseFeature = new ModelReference<FeatureBase>(lStats.Id) });
            // characters are stronger than the feature says; the other properties pass through
            Layer(lCharacterStats, lStrength, TraitOverride.TraitLayers.OverrideForCurrentFlow).SetProperty("Value", 50.0);
            // The other four properties get a Template-layer trait, so this feature ends up with
            // five traits, one per Stats property in the same order, with Strength first.
            foreach (var lTrait in new TraitOverride[] { lIsHero, lMotto, lMood, lHome })
            {
                Layer(lCharacterStats, lTrait, TraitOverride.TraitLayers.Template);
            }

            // locations and assets
            var lTownMap = lProject.AddChild(Named(new Asset { AssetFilename = "town.png", OriginalSource = @"C:\art\town.png", Category = FileCategory.Names.Image }, "Town map"));
            var lTown = lProject.AddChild(Named(new Location { BackgroundWidth = 1024, BackgroundHeight = 768 }, "Town"));
            // The dependency is owned by the town and points at the asset by Id, so it resolves
            // only while the asset is in the repository.
            lTown.BackgroundImageAsset = new ModelDependency(lTown, lTownMap);
            var lWell = lTown.AddChild(Named(new Spot(), "Well"));
            // Attach stores the diagram data under the TypeInfo of its own type, so a second
            // attachment of that type would replace this one.
            lWell.AttachedModels.Attach(new DiagramItemModel { Position = new Point(120.5, 80) });

            // entities made from the template
            var lAlice = lProject.AddChild(Named(new Entity { ExternalId = "E-1", ShortId = 0x201 }, "Alice"));
            ElravoLocalizedTextAttachedModel.SetText(lAlice, DiagramItem.TextProperty, cEnglish, "The baker's daughter.\nBrave.");
            lAlice.PreviewImageAsset = new ModelDependency(lAlice, lTownMap);
            lAlice.Attach(lTown);
            // Instantiate runs only after the template feature has all five traits, because it
            // copies just the traits present at that moment.
            var lAliceStats = Instantiate(lAlice, lCharacter, lCharacterStats);
            Value(lAliceStats, "Strength", 70.0);
            Value(lAliceStats, "IsHero", true);
            Value(lAliceStats, "Motto", new ElravoMultiLanguageText(cEnglish, "Never give up"));
            Value(lAliceStats, "Mood", 1);
            Value(lAliceStats, "Home", new ModelDependency(lAlice, lTown));
            var lBob = lProject.AddChild(Named(new Entity { ExternalId = "E-2", ShortId = 0x202 }, "Bob"));
            // The second entity sets only Strength; its other four value layers are still created
            // but get no value.
            Value(Instantiate(lBob, lCharacter, lCharacterStats), "Strength", 150.0);

            // a flow fragment with a dialog, a hub, a jump, a comment and a note
            var lChapter = lProject.AddChild(Named(new FlowFragment { ExternalId = "C-1", ShortId = 0x301 }, "Chapter 1"));
            // The pin expressions are empty, and each PinIndex is the count of pins on that side
            // before the pin was added, so these pins get index 0.
            lChapter.AddInputPin("");
            lChapter.AddOutputPin("");
            var lGreeting = lChapter.AddChild(Named(new Dialog { ExternalId = "D-1", ShortId = 0x302 }, "Greeting"));
            ElravoLocalizedTextAttachedModel.SetText(lGreeting, DiagramItem.TextProperty, cEnglish, "Hello <stranger>!");
            ElravoLocalizedTextAttachedModel.SetText(lGreeting, DiagramItem.TextProperty, cGerman, "Hallo Fremder!");
            var lGreetingIn = lGreeting.AddInputPin("");
            lGreeting.AddOutputPin("seen = true");
            var lHub = lChapter.AddChild(Named(new Hub(), "Crossing"));
            lHub.AddInputPin("");
            lHub.AddOutputPin("");
            var lJump = lChapter.AddChild(Named(new Jump(), "Back"));
            lJump.AddInputPin("");
            lJump.Target = new ModelDependency(lJump, lGreeting);
            // The jump names the dialog through a dependency and the pin by Id; the same input pin
            // is also the journey's last point.
            lJump.TargetPinReference = new ModelReference<Pin>(lGreetingIn.Id);
            var lComment = lChapter.AddChild(new Comment { CreatedBy = "author", CreatedOn = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc) });
            ElravoLocalizedTextAttachedModel.SetText(lComment, DiagramItem.TextProperty, CommonConsts.sUnlocalizedStringLanguageId, "Shorten this dialog");
            var lNote = lChapter.AddChild(Named(new Note(), "Idea"));
            // The scratch markup embeds the first entity's Id, so that entity has to exist before
            // this text is built.
            lNote.CachedScratchMl = QmlDocument.CreateFromString(
                "<ScratchDocument><Content><Paragraph Style=\"Normal\">Ask <Entity EntityGuid=\"" + lAlice.Id + "\">Alice</Entity> first.</Paragraph>"
                + "<Selection Start=\"0\" /></Content></ScratchDocument>");

            // a link to an entity, and one whose target was deleted since
            var lLink = lProject.AddChild(new Link());
            lLink.Target = new ModelDependency(lLink, lAlice);
            var lGone = Named(new Entity(), "Deleted entity");
            var lBroken = lProject.AddChild(Named(new Link(), "Broken link"));
            lBroken.Target = new ModelDependency(lBroken, lGone);
            // Removing the entity after the link is built makes the link's dependency resolve to
            // null, so IsCurrentModelValid is false; the entity was never a child of the project.
            ModelRepository.Instance.Remove(lGone);

            // a journey through the chapter
            var lWalk = lProject.AddChild(Named(new Journey(), "Walkthrough"));
            // The first point is reached by Start on the chapter node and gets an external id; the
            // second is reached by Continue on the greeting's input pin.
            lWalk.AddPoint(JourneyPointTypes.Node, JourneyReachedByActionTypes.Start, lChapter).ExternalId = "J-1";
            lWalk.AddPoint(JourneyPointTypes.Pin, JourneyReachedByActionTypes.Continue, lGreetingIn);

            return lProject;
        }

        #region Helpers

        /// <summary>
        /// Sets the plain DisplayName and the English localized DisplayName text to the same
        /// string, then returns the model so the call can nest inside AddChild.
        /// </summary>
        private static T Named<T>(T aModel, string aName) where T : BusinessModel
        {
            aModel.DisplayName = aName;
            ElravoLocalizedTextAttachedModel.SetText(aModel, "DisplayName", cEnglish, aName);
            return aModel;
        }

        /// <summary>
        /// A property of a feature blueprint, based on the built-in property template T.
        /// </summary>
        private static TraitOverride AddProperty<T>(FeatureBlueprint aFeature, string aTechnicalName, string aEnglish, string aGerman) where T : TraitTemplate
        {
            // The English name comes in through the constructor and the German one is added under
            // its own id, giving a two-language display name.
            var lName = new ElravoMultiLanguageText(cEnglish, aEnglish);
            lName.Strings[cGerman] = aGerman;
            return aFeature.AddTrait(new TraitOverride
                                         {
                                             TechnicalName = aTechnicalName,
                                             DisplayNameMultiLanguageText = lName,
                                             TraitLayer = TraitOverride.TraitLayers.OverrideForAllFlows,
                                             BaseTrait = new ModelReference<TraitBase>(TraitManager.Instance.GetBasicTrait<T>().Id)
                                         });
        }

        private static TraitOverride Layer(FeatureBase aFeature, TraitOverride aBase, TraitOverride.TraitLayers aLayer)
        {
            return aFeature.AddTrait(new TraitOverride { TraitLayer = aLayer, BaseTrait = new ModelReference<TraitBase>(aBase.Id) });
        }

        /// <summary>
        /// Gives the entity the template and its own layer of the template's feature.
        /// </summary>
        private static FeatureOverride Instantiate(Entity aEntity, ModelTemplate aTemplate, FeatureOverride aTemplateFeature)
        {
            // Replaces any earlier feature storage; the new one records the template by Id and is
            // parented to the entity.
            aEntity.FeatureStorage = new FeatureStorage { OriginTemplate = new ModelReference<ModelTemplate>(aTemplate.Id), Parent = aEntity };
            var lFeature = aEntity.FeatureStorage.AddFeature(new FeatureOverride
                                                                 {
                                                                     FeatureLayer = FeatureOverride.FeatureLayers.Template,
                                                                     BaseFeature = new ModelReference<FeatureBase>(aTemplateFeature.Id)
                                                                 });
            // Adds one Value-layer trait per trait of the template feature, in the same order, so
            // the entity's properties line up with the template's.
            foreach (var lTrait in aTemplateFeature.Traits)
            {
                Layer(lFeature, lTrait, TraitOverride.TraitLayers.Value);
            }
            return lFeature;
        }

        private static void Value(FeatureOverride aFeature, string aTechnicalName, object aValue)
        {
            // Sets Value on every trait whose GetCmtTechnicalName equals aTechnicalName; a name
            // that matches none changes nothing, and if several match, all of them get the value.
            foreach (var lTrait in aFeature.Traits)
            {
                if (lTrait.GetCmtTechnicalName() == aTechnicalName)
                {
                    lTrait.SetProperty("Value", aValue);
                }
            }
        }

        #endregion
    }
}
