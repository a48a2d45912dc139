using System.Collections.Generic;

namespace Elravo.Utils.Qml
{
	/// <summary>
	/// The elements a selection found, in document order.
	/// </summary>
	public class QmlNodeList : List<QmlElementNode>
	{
	}
}
