using System;
using System.Collections.Generic;
using Elravo.Utils.Qml;

namespace QuataTro.VersionInfo
{
    /// <summary>
    /// The list of product versions announced by the license server:
    /// &lt;VersionInfos&gt;&lt;VersionInfo .../&gt;...&lt;/VersionInfos&gt;.
    /// </summary>
    public class VersionInfo : IQmlSerializable, IQmlDeserializable, ICloneable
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
            aNode.AddNode(lNode);
        }

        /// <summary>
        /// Reads the items of the VersionInfos node, sorted by product, platform and newest version first.
        /// </summary>
        public void ReadFromQml(QmlElementNode aNode)
        {
            Items.Clear();
            foreach (QmlElementNode lNode in aNode.SelectNodes(VersionInfoItem.TagVersionInfo))
            {
                var lItem = new VersionInfoItem();
                lItem.ReadFromQml(lNode);
                Items.Add(lItem);
            }
            Items.Sort();
        }

        public object Clone()
        {
            var lNew = new VersionInfo();
            foreach (VersionInfoItem lItem in Items)
            {
                lNew.Items.Add((VersionInfoItem)lItem.Clone());
            }
            return lNew;
        }
    }
}
