namespace Elravo.Utils.Qml
{
	public enum IndentionMode
	{
		/// <summary>
		/// No line breaks or indentation are added.
		/// </summary>
		Off,
		/// <summary>
		/// Each element on its own line, indented by one tab per level; elements holding text
		/// stay on one line.
		/// </summary>
		Tabs
	}
}
