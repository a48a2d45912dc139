/*
 * Project type codes; ElravoDraft is the only member and the zero value.
 */
namespace Elravo.Server.Shared.Rows
{
    public enum ProjectTypeCode
    {
        ElravoDraft
    }
}
