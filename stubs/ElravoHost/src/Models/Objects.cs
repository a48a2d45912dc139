// Stand-in for the desktop host application (Elravo.Models.*): the application object, the
// project's object types (entities, flow, locations, assets, notes, journeys) and their helpers.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using Elravo.ModelFramework;
using Elravo.Models.General;
using Elravo.Utils.Qml;

namespace Elravo.Models
{
    public class ElravoApp
    {
        private static ElravoApp sInstance;

        public static ElravoApp Instance
        {
            get { return sInstance ?? (sInstance = new ElravoApp()); }
        }

        /// <summary>
        /// The top-level model of the open project.
        /// </summary>
        public BusinessModel CurrentProject { get; set; }
    }
}

namespace Elravo.Models.Entities
{
    public class Entity : DiagramItem, IPreviewImageContainer
    {
        public Entity()
        {
            PreviewImageViewBox = Rect.Empty;
            PreviewImageViewBoxMode = PreviewImageViewBoxModes.FromAsset;
        }

        /// <summary>
        /// Null when the model has no preview image.
        /// </summary>
        public ModelDependency PreviewImageAsset { get; set; }

        public object PreviewImageViewBoxMode { get; set; }

        public Rect PreviewImageViewBox { get; set; }
    }
}

namespace Elravo.Models.Story
{
    public class FlowFragment : ConnectableModel
    {
    }

    public class Dialog : ConnectableModel
    {
    }

    public class Hub : ConnectableModel
    {
    }

    public class Jump : ConnectableModel
    {
        public Jump()
        {
            Target = new ModelDependency { Parent = this };
            TargetPinReference = new ModelReference<Pin>(Guid.Empty);
        }

        public ModelDependency Target { get; set; }

        public ModelReference<Pin> TargetPinReference { get; set; }
    }
}

namespace Elravo.Models.Story.Tools
{
    public static class StoryHelper
    {
        /// <summary>
        /// A jump is named after its target.
        /// </summary>
        public static string GetJumpName(Jump aJump)
        {
            var lTarget = aJump.Target.CurrentModel.Model;
            return lTarget == null ? "Jump" : "Jump to " + lTarget.DisplayName;
        }
    }
}

namespace Elravo.Models.Tools
{
    public static class LinkHelper
    {
        /// <summary>
        /// A link shows its target's name; a link without a resolvable target its own.
        /// </summary>
        public static string GetLinkDisplayName(Link aLink)
        {
            var lTarget = aLink.Target.CurrentModel.Model;
            return lTarget == null ? aLink.DisplayName : lTarget.DisplayName;
        }
    }
}

namespace Elravo.Models.Assets
{
    public class Asset : DiagramItem, IPreviewImageContainer
    {
        public Asset()
        {
            PreviewImageViewBox = Rect.Empty;
            PreviewImageViewBoxMode = PreviewImageViewBoxModes.FromAsset;
        }

        public string AssetFilename { get; set; }

        public string OriginalSource { get; set; }

        public FileCategory.Names Category { get; set; }

        /// <summary>
        /// Null when the model has no preview image.
        /// </summary>
        public ModelDependency PreviewImageAsset { get; set; }

        public object PreviewImageViewBoxMode { get; set; }

        public Rect PreviewImageViewBox { get; set; }

        /// <summary>
        /// Assets are kept in one folder per category below the project's Assets folder.
        /// </summary>
        public string GetSubdir()
        {
            return Category.ToString();
        }
    }
}

namespace Elravo.Models.Worlds
{
    public class Location : DiagramItem
    {
        public Location()
        {
            BackgroundImageAsset = new ModelDependency { Parent = this };
        }

        public ModelDependency BackgroundImageAsset { get; set; }

        public double BackgroundWidth { get; set; }

        public double BackgroundHeight { get; set; }
    }

    /// <summary>
    /// A spot on a location; its position is in the attached DiagramItemModel.
    /// </summary>
    public class Spot : DiagramItem
    {
    }

    public class WorldPoint : BaseModel
    {
        public double X { get; set; }

        public double Y { get; set; }
    }
}

namespace Elravo.Models.Notes
{
    public class Note : DiagramItem
    {
        /// <summary>
        /// The note's rich text as a scratch document, its text under the Content element.
        /// </summary>
        public QmlDocument CachedScratchMl { get; set; }
    }
}

namespace Elravo.Models.Assets.Tools
{
    /// <summary>
    /// Placeholder: the plug-in imports this namespace without naming a type from it.
    /// </summary>
    public static class AssetToolsNamespace
    {
    }
}

namespace Elravo.Models.Flow
{
    /// <summary>
    /// Placeholder: the plug-in imports this namespace without naming a type from it.
    /// </summary>
    public static class FlowNamespace
    {
    }
}

namespace Elravo.Models.Parcel
{
    /// <summary>
    /// Placeholder: the plug-in imports this namespace without naming a type from it.
    /// </summary>
    public static class ParcelNamespace
    {
    }
}

namespace Elravo.Models.Project
{
    /// <summary>
    /// Placeholder: the plug-in imports this namespace without naming a type from it.
    /// </summary>
    public static class ProjectNamespace
    {
    }
}

namespace Elravo.Models.Utils
{
    /// <summary>
    /// Placeholder: the plug-in aliases this namespace without naming a type from it.
    /// </summary>
    public static class ModelsUtilsNamespace
    {
    }
}
