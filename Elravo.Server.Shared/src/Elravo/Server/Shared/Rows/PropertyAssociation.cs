/*
 * Kinds of owner that a property can be associated with.
 */
namespace Elravo.Server.Shared.Rows
{
    public enum PropertyAssociation
    {
        Server,
        User,
        Project,
        UserAtProject
    }
}
