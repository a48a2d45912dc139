/*
 * Kinds of server event, covering logins, project and user lifecycle, licensing, partition claims
 * and membership changes. Members take implicit values starting at 0, so inserting one shifts the
 * numbers of all the members after it.
 */
namespace Elravo.Server.Shared.Rows
{
    public enum ServerEventType 
    {
        UserLogin,
        UserLogout,
        OpenProject,
        CloseProject,
        CreateProject,
        ImportProject,
        DeleteProject,
        DeactivateProject,
        ActivateProject,
        CreateUser,
        DeleteUser,
        DeactivateUser,
        ActivateUser,
        AquireLicense,
        ClaimPartition,
        UnclaimPartition,
        PublishPartition,
        TerminateClaim,
        EditUser,
        AddUserToProject,
        RemoveUserFromProject,
        EditUserInProject,
        UpdateProject,
    }
}
