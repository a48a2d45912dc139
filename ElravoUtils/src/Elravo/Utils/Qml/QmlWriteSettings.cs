using System.Text;

namespace Elravo.Utils.Qml
{
	/// <summary>
	/// How a Qml document or element is written.
	/// </summary>
	public class QmlWriteSettings
	{
		public QmlWriteSettings()
		{
			IndentionMode = IndentionMode.Off;
			PreferEmptyElement = true;
		}

#region Properties
		public IndentionMode IndentionMode { get; set; }

		/// <summary>
		/// Attribute order; null keeps the order in which they were set.
		/// </summary>
		public QmlSortedAttributeOrderer AttributeOrderer { get; set; }

		/// <summary>
		/// Comments are written as they were read or given, so their lines keep their alignment.
		/// </summary>
		public bool AlignMultiLineComments { get; set; }

		/// <summary>
		/// A childless element is written as &lt;x/&gt;, else as &lt;x&gt;&lt;/x&gt;.
		/// </summary>
		public bool PreferEmptyElement { get; set; }

		/// <summary>
		/// Indentation characters come from IndentionMode; this flag adds nothing to it.
		/// </summary>
		public bool UseTabs { get; set; }

		/// <summary>
		/// Encoding of written bytes, named in the declaration; null is UTF-8 without byte order mark.
		/// </summary>
		public Encoding DeclarationEncoding { get; set; }
#endregion
	}
}
