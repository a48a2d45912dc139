// Stand-in for the desktop host application (Elravo.Models.General): localised texts, preview
// images, attachments, model templates, file categories, comments and links.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using Elravo.Localization;
using Elravo.ModelFramework;
using QuataTro.StaticUtils;

namespace Elravo.Models.General
{
    /// <summary>
    /// A text in several languages.
    /// </summary>
    public class ElravoMultiLanguageText
    {
        public ElravoMultiLanguageText()
        {
            Strings = new LanguageTextsDictionary();
        }

        public ElravoMultiLanguageText(int aLanguageId, string aText) : this()
        {
            Strings[aLanguageId] = aText;
        }

        public LanguageTextsDictionary Strings { get; private set; }

        public bool HasStrings { get { return Strings.Count > 0; } }
    }

    /// <summary>
    /// Holds a business model's localised texts by property name (DisplayName, Text, ...).
    /// </summary>
    public class ElravoLocalizedTextAttachedModel : AttachedModel
    {
        private readonly Dictionary<string, ElravoMultiLanguageText> mTexts = new Dictionary<string, ElravoMultiLanguageText>();

        public ElravoMultiLanguageText GetPropertyValue(string aPropertyName)
        {
            ElravoMultiLanguageText lText;
            return mTexts.TryGetValue(aPropertyName, out lText) ? lText : null;
        }

        /// <summary>
        /// Sets one language of a model's localised property, attaching the text model on first
        /// use.
        /// </summary>
        public static void SetText(BusinessModel aModel, string aPropertyName, int aLanguageId, string aText)
        {
            var lTypeInfo = TypeInfoManager.GetTypeInfo(typeof(ElravoLocalizedTextAttachedModel));
            var lTexts = aModel.AttachedModels[lTypeInfo] as ElravoLocalizedTextAttachedModel;
            if (lTexts == null)
            {
                lTexts = new ElravoLocalizedTextAttachedModel { Parent = aModel };
                aModel.AttachedModels[lTypeInfo] = lTexts;
            }
            var lText = lTexts.GetPropertyValue(aPropertyName);
            if (lText == null)
            {
                lText = new ElravoMultiLanguageText();
                lTexts.mTexts[aPropertyName] = lText;
            }
            lText.Strings[aLanguageId] = aText;
        }
    }

    public enum PreviewImageViewBoxModes
    {
        FromAsset
    }

    public interface IPreviewImageViewBoxContainer
    {
        Guid Id { get; }

        Rect PreviewImageViewBox { get; }
    }

    public interface IPreviewImageContainer : IPreviewImageViewBoxContainer
    {
        ModelDependency PreviewImageAsset { get; }

        object PreviewImageViewBoxMode { get; }
    }

    /// <summary>
    /// The preview image of a model, as the project file names its parts.
    /// </summary>
    public class ElravoPreviewImage
    {
        public object Mode { get; set; }

        public ElravoRectangle ViewBox { get; set; }
    }

    public class ElravoRectangle
    {
        public double MinX { get; set; }

        public double MinY { get; set; }

        public double MaxX { get; set; }

        public double MaxY { get; set; }
    }

    public interface IAttachmentsHolder
    {
        /// <summary>
        /// ModelDependency items.
        /// </summary>
        ICollection Attachments { get; }
    }

    /// <summary>
    /// A template for models of one type; its children are the template's features.
    /// </summary>
    public class ModelTemplate : BusinessModel
    {
        public TypeInfo ModelType { get; set; }
    }

    public class FileCategory
    {
        [Flags]
        public enum Names
        {
            None = 0,
            Image = 1
        }
    }

    public class Comment : DiagramItem
    {
        public DateTime CreatedOn { get; set; }

        public string CreatedBy { get; set; }
    }

    public class Link : DiagramItem
    {
        public Link()
        {
            Target = new ModelDependency { Parent = this };
        }

        public ModelDependency Target { get; set; }
    }
}

namespace Elravo.Models.General.ProjectSettings
{
    public class ProjectSettingsFlow : BaseModel
    {
    }

    public class ProjectSettingsFolder : HierarchicalModel
    {
    }

    public class ProjectSettingsGeneral : BaseModel
    {
    }

    public class ProjectSettingsJourneys : BaseModel
    {
    }
}
