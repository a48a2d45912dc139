namespace AlteTec.Rpc
{
    #region Namespace Imports

    using System.Collections.Generic;
    using Elravo.Utils.Qml;

    #endregion

    /// <summary>
    /// Represents the content of a response
    /// </summary>
    public class ResponsePayload
    {
        #region Members

        /// <summary>
        /// List of possible data fragments.
        /// </summary>
        public List<IQmlSerializable> ContentFrags { get; private set; }

        #endregion

        #region Constructor and Destructor

        /// <summary>
        /// Creates a new payload element
        /// </summary>
        public ResponsePayload()
        {
            // ContentFrags is never null, so callers can add fragments right away.
            this.ContentFrags = new List<IQmlSerializable>();
        }
        #endregion

        #region Public Methods
        
        /// <summary>
        /// QML Output to string (XmlNodeList)
        /// </summary>
        /// <param name="aNode">The parent node</param>
        public void AddToQml(QmlElementNode aNode)
        {
            // Create content node
            QmlElementNode lContentNode = new QmlElementNode(RpcImplementation.TagContent, "xml:space", "preserve");

            // Append the node
            aNode.AddNode(lContentNode);

            // Then add all content elements
            foreach (IQmlSerializable lFragment in this.ContentFrags)
            {
                // The Content node is added even when the list is empty, so every response
                // contains it. Null fragments are skipped and add nothing.
                if (lFragment != null)
                {
                    lFragment.AddToQml(lContentNode);
                }
            }
        }
        #endregion
    }
}
