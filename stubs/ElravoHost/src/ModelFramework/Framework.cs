// Stand-in for the desktop host application (Elravo.ModelFramework.*): colour, model helpers,
// the model tree traversal and the partitioning and placeholder types the XML export plug-in
// names.

using System;

namespace Elravo.ModelFramework.Types
{
    /// <summary>
    /// An RGB colour; NativeColor gives the WPF colour (PresentationCore, absent under Mono).
    /// </summary>
    public struct Color
    {
        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public System.Windows.Media.Color NativeColor
        {
            get { return System.Windows.Media.Color.FromRgb(R, G, B); }
        }
    }
}

namespace Elravo.ModelFramework.Utils
{
    public static class ModelHelper
    {
        /// <summary>
        /// The short id as the user sees it, eight hex digits with a 0x prefix.
        /// </summary>
        public static string GetFormattedShortId(this IDiagramItem aItem)
        {
            return string.Format("0x{0:X8}", aItem.ShortId);
        }
    }
}

namespace Elravo.ModelFramework.SystemModelFinder
{
    /// <summary>
    /// Called for every model visited; aPropertyName is null for the root and "Children" below.
    /// </summary>
    public delegate bool OdtTraversalCallback(BaseModel aModel, string aPropertyName, object aPayload);

    public static class SystemModelFinder
    {
        [Flags]
        public enum OdtTraversalFlags
        {
            /// <summary>Descend along Children.</summary>
            Children = 1,
            /// <summary>Visit the start model itself.</summary>
            IncludeRoot = 2,
            /// <summary>Call the post callbacks after a model's children.</summary>
            PostOrder = 16
        }

        /// <summary>
        /// Walks the model tree from aRoot depth first. A filter that returns false skips the
        /// model with its subtree; the callbacks' results do not steer the walk.
        /// </summary>
        public static void TraverseOdt(BaseModel aRoot, OdtTraversalFlags aFlags, OdtTraversalCallback aPreFilter, OdtTraversalCallback aPreCallback,
                                       OdtTraversalCallback aPostFilter, OdtTraversalCallback aPostCallback, object aPayload)
        {
            if ((aFlags & OdtTraversalFlags.IncludeRoot) != 0)
            {
                Visit(aRoot, null, aFlags, aPreFilter, aPreCallback, aPostFilter, aPostCallback, aPayload);
            }
            else
            {
                VisitChildren(aRoot, aFlags, aPreFilter, aPreCallback, aPostFilter, aPostCallback, aPayload);
            }
        }

        private static void Visit(BaseModel aModel, string aPropertyName, OdtTraversalFlags aFlags, OdtTraversalCallback aPreFilter, OdtTraversalCallback aPreCallback,
                                  OdtTraversalCallback aPostFilter, OdtTraversalCallback aPostCallback, object aPayload)
        {
            if (aPreFilter != null && !aPreFilter(aModel, aPropertyName, aPayload))
            {
                return;
            }
            if (aPreCallback != null)
            {
                aPreCallback(aModel, aPropertyName, aPayload);
            }

            VisitChildren(aModel, aFlags, aPreFilter, aPreCallback, aPostFilter, aPostCallback, aPayload);

            if ((aFlags & OdtTraversalFlags.PostOrder) != 0 && aPostCallback != null && (aPostFilter == null || aPostFilter(aModel, aPropertyName, aPayload)))
            {
                aPostCallback(aModel, aPropertyName, aPayload);
            }
        }

        private static void VisitChildren(BaseModel aModel, OdtTraversalFlags aFlags, OdtTraversalCallback aPreFilter, OdtTraversalCallback aPreCallback,
                                          OdtTraversalCallback aPostFilter, OdtTraversalCallback aPostCallback, object aPayload)
        {
            var lParent = aModel as HierarchicalModel;
            if ((aFlags & OdtTraversalFlags.Children) == 0 || lParent == null)
            {
                return;
            }
            foreach (BaseModel lChild in lParent.Children)
            {
                Visit(lChild, "Children", aFlags, aPreFilter, aPreCallback, aPostFilter, aPostCallback, aPayload);
            }
        }
    }
}

namespace Elravo.ModelFramework.ProjPartitioning
{
    public class ProjPartitionConfModel : BaseModel
    {
    }

    public class ProjPartitionRootModel : HierarchicalModel
    {
    }

    public class ProjPartitionTypeRestrictedModel : HierarchicalModel
    {
    }
}

namespace Elravo.ModelFramework.Localization
{
    /// <summary>
    /// Placeholder: the plug-in imports this namespace without naming a type from it.
    /// </summary>
    public static class LocalizationNamespace
    {
    }
}

namespace Elravo.ModelFramework.LowLevel
{
    /// <summary>
    /// Placeholder: the plug-in imports this namespace without naming a type from it.
    /// </summary>
    public static class LowLevelNamespace
    {
    }
}

namespace Elravo.ModelFramework.Metadata
{
    /// <summary>
    /// Placeholder: the plug-in imports this namespace without naming a type from it.
    /// </summary>
    public static class MetadataNamespace
    {
    }
}
