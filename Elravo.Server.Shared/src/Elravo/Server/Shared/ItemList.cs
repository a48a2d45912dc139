/*
 * Wraps a sequence of QML-serializable items so that the whole sequence serializes as one
 * container element, named by the caller, with one child per item.
 */
using System.Collections.Generic;
using Elravo.Utils.Qml;

namespace Elravo.Server.Shared
{
    public class ItemList<TItemType> : IQmlSerializable where TItemType : IQmlSerializable
    {
        private readonly IEnumerable<TItemType> mList;
        private readonly string                 mContainerTagName;

        public ItemList( IEnumerable<TItemType> aList, string aContainerTagName )
        {
            mList = aList;
            mContainerTagName = aContainerTagName;
        }

        /// <summary>
        /// The container is added even when the sequence is empty, and the sequence is enumerated
        /// again on each call.
        /// </summary>
        public void AddToQml( QmlElementNode aNode )
        {
            var listNode = new QmlElementNode( mContainerTagName );
            aNode.AddNode( listNode );

            foreach ( TItemType item in mList )
                item.AddToQml( listNode );
        }
    }
}
