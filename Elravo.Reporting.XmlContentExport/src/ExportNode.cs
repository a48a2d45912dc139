#region Using Directives

using System.Collections.Generic;
using Elravo.ModelFramework;

#endregion

namespace Elravo.Reporting.XmlContentExport
{
    /// <summary>
    /// A node of the export hierarchy: the exported model and the nodes of the models exported
    /// below it. The root node holds no model.
    /// </summary>
    public class ExportNode
    {
        #region Construction

        private ExportNode(ExportNode aParent, BaseModel aObject)
        {
            Parent = aParent;
            Object = aObject;
            Depth = aParent == null ? 0 : aParent.Depth + 1;
            Children = new List<ExportNode>();
        }

        /// <summary>
        /// Creates the root node of a new hierarchy.
        /// </summary>
        public static ExportNode CreateRoot()
        {
            return new ExportNode(null, null);
        }

        #endregion

        #region Properties

        public ExportNode Parent { get; private set; }

        public BaseModel Object { get; private set; }

        /// <summary>
        /// 0 for the root node, one more for each level below it.
        /// </summary>
        public int Depth { get; private set; }

        public List<ExportNode> Children { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Appends a node for the model as the last child of this node.
        /// </summary>
        /// <returns>The new node.</returns>
        public ExportNode NewChild(BaseModel aObject)
        {
            ExportNode lChild = new ExportNode(this, aObject);
            Children.Add(lChild);
            return lChild;
        }

        #endregion
    }
}
