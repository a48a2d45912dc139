using Elravo.Utils.Qml;

namespace QuataTro.Licensing
{
    /// <summary>
    /// The licensee of a license file: &lt;Licensee&gt;&lt;Name Value="..."/&gt;&lt;/Licensee&gt;.
    /// </summary>
    public class LicenseeInfo
    {
        public string DisplayName { get; private set; }

        public void ParseFromQml(QmlElementNode aNode)
        {
            DisplayName = aNode["Name", "Value"];
        }
    }
}
