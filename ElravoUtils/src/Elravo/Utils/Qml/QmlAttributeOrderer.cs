using System.Collections.Generic;

namespace Elravo.Utils.Qml
{
	/// <summary>
	/// Decides the order in which an element's attributes are written.
	/// </summary>
	public abstract class QmlAttributeOrderer
	{
		public abstract IEnumerable<KeyValuePair<string, string>> Order(IEnumerable<KeyValuePair<string, string>> aAttributes);
	}
}
