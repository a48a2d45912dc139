/*
 * Extends base license parsing by loading the root's Properties value, with string.Empty as
 * fallback argument, into a fresh CustomProperties dictionary.
 */
using Elravo.Utils.Data;
using Elravo.Utils.Qml;

namespace QuataTro.Licensing
{
	public class ProductLicense : License
	{
		public PropertyDictionary CustomProperties { get; private set; }

		public override void ParseFromQml(QmlElementNode aRoot)
		{
			base.ParseFromQml(aRoot);
			CustomProperties = new PropertyDictionary();
			CustomProperties.ImportFromString(aRoot["Properties", string.Empty]);
		}
	}
}
