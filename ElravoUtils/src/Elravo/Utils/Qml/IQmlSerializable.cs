namespace Elravo.Utils.Qml
{
	/// <summary>
	/// An object that writes itself as element(s) below a Qml node.
	/// </summary>
	public interface IQmlSerializable
	{
		/// <summary>
		/// Appends the object's element(s) to aParent.
		/// </summary>
		void AddToQml(QmlElementNode aParent);
	}
}
