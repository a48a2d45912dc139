namespace Elravo.Utils.Qml
{
	/// <summary>
	/// Base of the nodes that carry text content: plain text and CDATA.
	/// </summary>
	public abstract class QmlTextNodeBase : QmlNode
	{
		protected QmlTextNodeBase(string aText)
		{
			Text = aText ?? string.Empty;
		}

#region Properties
		public string Text { get; private set; }
#endregion
	}
}
