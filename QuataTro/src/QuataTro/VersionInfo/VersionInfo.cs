/*
 * Holds the product versions as a list of items and writes them into a QML node as one
 * VersionInfos element that contains each item's own node. Clone builds a new list from each
 * item's Clone.
 */
using System;
using System.Collections.Generic;
using Elravo.Utils.Qml;

namespace QuataTro.VersionInfo
{
    /// <summary>
    /// The list of product versions announced by the license server:
    /// &lt;VersionInfos&gt;&lt;VersionInfo .../&gt;...&lt;/VersionInfos&gt;.
    /// </summary>
    public class VersionInfo : IQmlSerializable, ICloneable
    {
        public const string TagVersionInfos = "VersionInfos";

        public List<VersionInfoItem> Items { get; private set; }

        public VersionInfo()
        {
            Items = new List<VersionInfoItem>();
        }

        public void AddToQml(QmlElementNode aNode)
        {
            var lNode = new QmlElementNode(TagVersionInfos);
            foreach (VersionInfoItem lItem in Items)
            {
                lItem.AddToQml(lNode);
            }
            // The container is added only after every item is inside it; with no items an empty
            // VersionInfos element is still written.
            aNode.AddNode(lNode);
        }

        public object Clone()
        {
            var lNew = new VersionInfo();
            foreach (VersionInfoItem lItem in Items)
            {
                // The cast needs each item's Clone to return a VersionInfoItem, or it throws
                // InvalidCastException.
                lNew.Items.Add((VersionInfoItem)lItem.Clone());
            }
            return lNew;
        }
    }
}
