namespace Elravo.Utils.Qml
{
	/// <summary>
	/// An object that reads itself from a Qml element.
	/// </summary>
	public interface IQmlDeserializable
	{
		void ReadFromQml(QmlElementNode aNode);
	}
}
