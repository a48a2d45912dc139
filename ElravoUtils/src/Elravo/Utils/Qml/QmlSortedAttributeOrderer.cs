using System;
using System.Collections.Generic;
using System.Linq;

namespace Elravo.Utils.Qml
{
	/// <summary>
	/// Writes attributes sorted by name (ordinal), so the written form does not depend on the order
	/// in which they were set.
	/// </summary>
	public class QmlSortedAttributeOrderer
	{
		public IEnumerable<KeyValuePair<string, string>> Order(IEnumerable<KeyValuePair<string, string>> aAttributes)
		{
			return aAttributes.OrderBy(aPair => aPair.Key, StringComparer.Ordinal);
		}
	}
}
